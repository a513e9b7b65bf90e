/*
 * Translates report-related message properties between the integer values the XMS API uses and the
 * fields of an ISIBusMessage. SetIntegerReportOption switches on the property name, checks the
 * integer against the values allowed for that option through a byte or boolean helper, and stores
 * the result on the core message. GetReportOption runs the same mapping backwards and returns a
 * boxed integer or null. Feedback goes through XMSUtils conversion routines in both directions,
 * while the message type is worked out from the stored feedback instead of being stored. The class
 * holds no state beyond constant tables and its trace component, so its calls need no particular
 * order.
 */
using System;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;


namespace IBM.XMS.Impl
{
    /// <summary>
    /// ReportMessageConverter converts between XMS report message properties and Core report message properties
    /// </summary>
    class ReportMessageConverter
    {
        /// <summary>
        /// TraceComponent for CmafTrace
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(
            typeof(ReportMessageConverter),
            "XmsExternal",
            "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Byte Constants used in JS SIBus 'byte' fields of the SIBusMessage
        /// </summary>
        private const byte byte_REPORT_NO_DATA = 0;
        /// <summary>
        /// The codes 0, 1 and 2 stand for the three levels every byte report field can take here:
        /// plain, with data and with full data. The Set helper writes them into the core message
        /// and the Get helper reads them back.
        /// </summary>
        private const byte byte_REPORT_WITH_DATA = 1;
        private const byte byte_REPORT_WITH_FULL_DATA = 2;
        private const byte byte_REPORT_EXPIRY = 3;
        private const byte byte_REPORT_EXCEPTION = 4;
        private const byte byte_REPORT_COA = 5;
        private const byte byte_REPORT_COD = 6;
        private const byte byte_REPORT_PAN = 7;
        private const byte byte_REPORT_NAN = 8;
        /// <summary>
        /// Object Constants used in XMS report options with 'Enum' values
        /// </summary>
        private static readonly object Obj_MQRO_EXCEPTION               = 16777216;
        /// <summary>
        /// Each byte report kind has a triple of XMS values in the order plain, with data, with
        /// full data. SetIntegerReportOption uses the same numbers as literals, so for example
        /// 50331648 for JMS_IBM_Report_Exception is stored as byte_REPORT_WITH_DATA, and reading it
        /// back returns this boxed object.
        /// </summary>
        private static readonly object Obj_MQRO_EXCEPTION_WITH_DATA     = 50331648;
        private static readonly object Obj_MQRO_EXCEPTION_WITH_FULL_DATA= 117440512;
        private static readonly object Obj_MQRO_EXPIRATION              = 2097152;
        private static readonly object Obj_MQRO_EXPIRATION_WITH_DATA    = 6291456;
        private static readonly object Obj_MQRO_EXPIRATION_WITH_FULL_DATA=14680064;
        /// <summary>
        /// These objects are boxed once when the class is initialised, so the Get path hands back
        /// the same boxed instance on every call instead of boxing a new integer.
        /// </summary>
        private static readonly object Obj_MQRO_COA                     = 256;
        private static readonly object Obj_MQRO_COA_WITH_DATA           = 768;
        private static readonly object Obj_MQRO_COA_WITH_FULL_DATA      = 1792;
        private static readonly object Obj_MQRO_COD                     = 2048;
        private static readonly object Obj_MQRO_COD_WITH_DATA           = 6144;
        private static readonly object Obj_MQRO_COD_WITH_FULL_DATA      = 14336;
        private static readonly object Obj_MQRO_NAN                     = 2;
        private static readonly object Obj_MQRO_PAN                     = 1;
        /// <summary>
        /// MQRO_NONE, MQRO_NEW_MSG_ID and MQRO_COPY_MSG_ID_TO_CORREL_ID are all 0. So
        /// GetReportOptionBoolProp returns 0 for any false boolean, which matches the Set path
        /// accepting 0 as false for every boolean option.
        /// </summary>
        private static readonly object Obj_MQRO_NONE                    = 0;
        private static readonly object Obj_MQRO_PASS_MSG_ID             = 128;
        private static readonly object Obj_MQRO_NEW_MSG_ID              = 0;
        private static readonly object Obj_MQRO_PASS_CORREL_ID          = 64;
        private static readonly object Obj_MQRO_COPY_MSG_ID_TO_CORREL_ID= 0;
        private static readonly object Obj_MQRO_DISCARD_MSG             = 134217728;
        private static readonly object Obj_MQFB_COA                     = 259;
        private static readonly object Obj_MQFB_COD                     = 260;
        private static readonly object Obj_MQFB_EXPIRATION              = 258;
        private static readonly object Obj_MQFB_PAN                     = 275;
        private static readonly object Obj_MQFB_NAN                     = 276;
        /// <summary>
        /// GetReportOption returns this value for JMS_IBM_MsgType only when feedback is present and
        /// non-zero.
        /// </summary>
        private static readonly object Obj_MQMT_REPORT                  = 4;


        /// <summary>
        /// Writes one named report property onto coreMsg. Byte options accept exactly three
        /// integers and boolean options exactly two, and any other value throws XMSException. An
        /// unrecognised property name, including JMS_IBM_MsgType, falls through to the default case
        /// and leaves coreMsg unchanged without an error.
        /// </summary>
        public static void SetIntegerReportOption(String      propName,
                                                  Int32       propValue,
                                                  ISIBusMessage coreMsg)
        {
            // The entry and exit traces are guarded by EntryEnabled, so no trace call is made when
            // tracing is off.
            if ( tc.EntryEnabled )
            {
                Tr.Entry(tc, "SetIntegerReportOption()");
            }

            switch (propName)
            {
                case "JMS_IBM_Report_Exception" :
                    // Example: propValue 117440512 is the third literal, so ReportException
                    // becomes byte_REPORT_WITH_FULL_DATA (2). A value such as 1, which matches
                    // none of the three literals, throws before the field is assigned.
                    coreMsg.ReportException = SetIntegerReportOptionByteProp(
                                                  propName,
                                                  propValue,
                                                  16777216,            byte_REPORT_NO_DATA,
                                                  50331648,            byte_REPORT_WITH_DATA,
                                                  117440512,           byte_REPORT_WITH_FULL_DATA);
                                                  break;
                                                  
                case "JMS_IBM_Report_Expiration" :
                    // Same three-level mapping as the exception case, with the expiration values.
                    // For example, 6291456 is stored as byte_REPORT_WITH_DATA.
                    coreMsg.ReportExpiry = SetIntegerReportOptionByteProp(
                                                  propName,
                                                  propValue,
                                                  2097152,             byte_REPORT_NO_DATA,
                                                  6291456,             byte_REPORT_WITH_DATA,
                                                  14680064,            byte_REPORT_WITH_FULL_DATA);
                                                  break;

                case "JMS_IBM_Report_COA" :
                    // The COA literals 256, 768 and 1792 are the same numbers as Obj_MQRO_COA and
                    // its two data variants, so GetReportOption gives back exactly the integer
                    // passed in here.
                    coreMsg.ReportCOA = SetIntegerReportOptionByteProp(
                                                  propName,
                                                  propValue,
                                                  256,                 byte_REPORT_NO_DATA,
                                                  768,                 byte_REPORT_WITH_DATA,
                                                  1792,                byte_REPORT_WITH_FULL_DATA);
                                                  break;

                case "JMS_IBM_Report_COD" :
                    // The COD literals 2048, 6144 and 14336 pair with byte codes 0, 1 and 2, in
                    // the same order that GetReportOption reverses.
                    coreMsg.ReportCOD = SetIntegerReportOptionByteProp(
                                                  propName,
                                                  propValue,
                                                  2048,                byte_REPORT_NO_DATA,
                                                  6144,                byte_REPORT_WITH_DATA,
                                                  14336,               byte_REPORT_WITH_FULL_DATA);
                                                  break;

                case "JMS_IBM_Report_PAN" :
                    // Only 1 (true) and 0 (false) are accepted. For example, passing 2 throws
                    // instead of being read as true.
                    coreMsg.ReportPAN        = SetIntegerReportOptionBoolProp(
                                                  propName,
                                                  propValue,
                                                  1,  /*set*/  true,
                                                  0, /*set*/  false);
                                                  break;

                case "JMS_IBM_Report_NAN" :
                    // The accepted non-zero value here is 2, not 1, so 1, which is valid for PAN,
                    // throws for NAN.
                    coreMsg.ReportNAN        = SetIntegerReportOptionBoolProp(
                                                  propName,
                                                  propValue,
                                                  2,/*set*/    true,
                                                  0, /*set*/  false);
                                                  break;

                case "JMS_IBM_Report_Pass_Msg_ID" :
                    // 128 sets the pass-message-id flag and 0 clears it. GetReportOption maps
                    // these back to Obj_MQRO_PASS_MSG_ID and Obj_MQRO_NEW_MSG_ID.
                    coreMsg.ReportPassMsgId  = SetIntegerReportOptionBoolProp(
                                                  propName, 
                                                  propValue,
                                                  128,/*set*/    true,
                                                  0, /*set*/    false);
                                                  break;

                case "JMS_IBM_Report_Pass_Correl_ID" :
                    // 64 sets the pass-correlation-id flag and 0 clears it. When cleared,
                    // GetReportOption returns Obj_MQRO_COPY_MSG_ID_TO_CORREL_ID, which is also 0.
                    coreMsg.ReportPassCorrelId=SetIntegerReportOptionBoolProp(
                                                  propName,
                                                  propValue,
                                                  64,/*set*/      true,
                                                  0, /*set*/      false);
                                                  break;
                
                case "JMS_IBM_Report_Discard_Msg" :
                    // 134217728 sets the discard flag and 0 clears it. As with the other boolean
                    // options, every other integer is rejected.
                    coreMsg.ReportDiscardMsg =
                                               SetIntegerReportOptionBoolProp(
                                                  propName,
                                                  propValue,
                                                  134217728,/*set*/    true,
                                                  0, /*set*/      false);
                                                  break;

                case "JMS_IBM_Feedback" :
                    // Convert the passed MQ feedback to SIBus
                    int jsFeedback = XMSUtils.ConvertMQFeedbackToJS( propValue );
                    // Feedback is not range-checked here. Whatever ConvertMQFeedbackToJS returns
                    // is traced and stored as it is.
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug(tc, "SetIntegerReportOption(): " + propName
                                              + " set to : " + jsFeedback);
                    }
                    // Storing feedback here is also what GetReportOption later uses to decide
                    // whether JMS_IBM_MsgType reads as a report type.
                    coreMsg.ReportFeedback = jsFeedback;
                                                  break;

                default :                         break;
            } // switch

            if ( tc.EntryEnabled )
            {
                Tr.Exit(tc, "SetIntegerReportOption()");
            }            
        }
        
        
        /// <summary>
        /// Maps propValue to one of three byte codes by comparing it with the three XMS values in
        /// order, returning the first match. With no match it throws XMSException with the key
        /// INVALID_VALUE_CWSIA0321, passing the property name and the value as text for the
        /// message, so the caller's field is never assigned.
        /// </summary>
        private static Byte SetIntegerReportOptionByteProp( String propName,
                                                             Int32 propValue,
                                                             Int32 mqValue1,
                                                              Byte mfpValue1,
                                                             Int32 mqValue2,
                                                              Byte mfpValue2,
                                                             Int32 mqValue3,
                                                              Byte mfpValue3)
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry(tc, "SetIntegerReportOptionByteProp()");
            }

            Byte b;
            // The comparisons are exact equality, not bit tests. A value that combines flags from
            // two report kinds therefore matches none of the three and throws.
            if ( propValue == mqValue1 )
            {
                b = mfpValue1;
            }
            else if ( propValue == mqValue2 )
            {
                b = mfpValue2;
            }
            else if ( propValue == mqValue3 )
            {
                b = mfpValue3;
            }
            else
            {
                // The exception is built and thrown here, so neither the debug trace nor the exit
                // trace below runs on this path.
                throw XMSErrUtils.NewException(typeof(XMSException), 
                                               "INVALID_VALUE_CWSIA0321",
                                               new Object[] {propName, propValue.ToString()},
                                               null,
                                               typeof(ReportMessageConverter),                                             
                                               tc,
                                               null);
            }

            // The debug line logs the chosen byte code, not the original XMS integer.
            if ( tc.DebugEnabled )
            {
                Tr.Debug(tc, "SetIntegerReportOptionByteProp(): " + propName
                                      + " set to : " + b);
                                      
            }
            if ( tc.EntryEnabled )
            {
                Tr.Exit(tc, "SetIntegerReportOptionByteProp()");
            }            
            return b; 
        }
        
        
        /// <summary>
        /// Two-way version of the byte helper. propValue must equal mqValue1 or mqValue2, and it
        /// returns the paired boolean or throws the same INVALID_VALUE_CWSIA0321 XMSException.
        /// Every caller passes true with its non-zero value and false with 0.
        /// </summary>
        private static Boolean SetIntegerReportOptionBoolProp( String propName,
                                                                Int32 propValue,
                                                                Int32 mqValue1,
                                                              Boolean mfpValue1,
                                                                Int32 mqValue2,
                                                              Boolean mfpValue2)
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry(tc, "SetIntegerReportOptionBoolProp()");
            }

            Boolean b;
            // mqValue1 is checked first. This only matters if both values are equal, which no
            // caller here does.
            if ( propValue == mqValue1 )
            {
                b = mfpValue1;
            }
            else if ( propValue == mqValue2 )
            {
                b = mfpValue2;
            }
            else
            {
                throw XMSErrUtils.NewException(typeof(XMSException), 
                                               "INVALID_VALUE_CWSIA0321",
                                               new Object[] {propName, propValue.ToString()},
                                               null,
                                               typeof(ReportMessageConverter),                                             
                                               tc,
                                               null);
            }
            if ( tc.DebugEnabled )
            {
                Tr.Debug(tc, "SetIntegerReportOptionBoolProp(): Boolean " + propName
                                      + " set to : " + b);
                                      
            }
            if ( tc.EntryEnabled )
            {
                Tr.Exit(tc, "SetIntegerReportOptionBoolProp()");
            }            
            return b; 
        }
        
        
        /// <summary>
        /// Reads one named report property from coreMsg and returns a boxed integer or null. Byte
        /// options give null when their present flag is false or the stored code is not 0, 1 or 2.
        /// Boolean options always give a value. Feedback and message type give null when no
        /// feedback is present. Unknown names return null.
        /// </summary>
        public static Object GetReportOption(String propName, ISIBusMessage coreMsg)
        {
            switch (propName)
            {
                case "JMS_IBM_Report_Exception" :
                    // Uses IsReportExceptionPresent so an option never set reads as null instead
                    // of the plain value that byte 0 would otherwise map to.
                    return GetReportOptionByteProp(
                                                     propName,
                                                     coreMsg.IsReportExceptionPresent,
                                                     coreMsg.ReportException,
                                                     byte_REPORT_NO_DATA,             Obj_MQRO_EXCEPTION,
                                                     byte_REPORT_WITH_DATA,           Obj_MQRO_EXCEPTION_WITH_DATA,
                                                     byte_REPORT_WITH_FULL_DATA,      Obj_MQRO_EXCEPTION_WITH_FULL_DATA);

                case "JMS_IBM_Report_Expiration" :
                    return GetReportOptionByteProp(
                                                     propName,
                                                     coreMsg.IsReportExpiryPresent,
                                                     coreMsg.ReportExpiry,
                                                     byte_REPORT_NO_DATA,             Obj_MQRO_EXPIRATION,
                                                     byte_REPORT_WITH_DATA,           Obj_MQRO_EXPIRATION_WITH_DATA,
                                                     byte_REPORT_WITH_FULL_DATA,      Obj_MQRO_EXPIRATION_WITH_FULL_DATA);

                case "JMS_IBM_Report_COA" :
                    return GetReportOptionByteProp(
                                                     propName,
                                                     coreMsg.IsReportCOAPresent,
                                                     coreMsg.ReportCOA,
                                                     byte_REPORT_NO_DATA,             Obj_MQRO_COA,
                                                     byte_REPORT_WITH_DATA,           Obj_MQRO_COA_WITH_DATA,
                                                     byte_REPORT_WITH_FULL_DATA,      Obj_MQRO_COA_WITH_FULL_DATA);

                case "JMS_IBM_Report_COD" :
                    return GetReportOptionByteProp(
                                                     propName,
                                                     coreMsg.IsReportCODPresent,
                                                     coreMsg.ReportCOD,
                                                     byte_REPORT_NO_DATA,             Obj_MQRO_COD,
                                                     byte_REPORT_WITH_DATA,           Obj_MQRO_COD_WITH_DATA,
                                                     byte_REPORT_WITH_FULL_DATA,      Obj_MQRO_COD_WITH_FULL_DATA);

                case "JMS_IBM_Report_PAN" :
                    // Boolean options have no present flag, so an unset PAN reads back as
                    // Obj_MQRO_NONE (0) instead of null.
                    return GetReportOptionBoolProp(
                                                     propName,
                                                     coreMsg.ReportPAN,
                                                     Obj_MQRO_PAN,
                                                     Obj_MQRO_NONE);

                case "JMS_IBM_Report_NAN" :
                    return GetReportOptionBoolProp(
                                                     propName,
                                                     coreMsg.ReportNAN,
                                                     Obj_MQRO_NAN,
                                                     Obj_MQRO_NONE);

                case "JMS_IBM_Report_Pass_Msg_ID" :
                    return GetReportOptionBoolProp(
                                                     propName, 
                                                     coreMsg.ReportPassMsgId,
                                                     Obj_MQRO_PASS_MSG_ID,
                                                     Obj_MQRO_NEW_MSG_ID);

                case "JMS_IBM_Report_Pass_Correl_ID" :
                    return GetReportOptionBoolProp(
                                                     propName,
                                                     coreMsg.ReportPassCorrelId,
                                                     Obj_MQRO_PASS_CORREL_ID,
                                                     Obj_MQRO_COPY_MSG_ID_TO_CORREL_ID);
                
                case "JMS_IBM_Report_Discard_Msg" :
                    return GetReportOptionBoolProp(
                                                     propName,
                                                     coreMsg.ReportDiscardMsg,
                                                     Obj_MQRO_DISCARD_MSG,
                                                     Obj_MQRO_NONE);
                                                  
                case "JMS_IBM_Feedback" :
                    // Feedback is returned only when the core message reports it as present.
                    // Otherwise the property reads as null.
                    object feedbackResult;
                    if ( coreMsg.IsReportFeedbackPresent )
                    {
                        // Feedback present, so convert it from the core format to the XMS (aka MQ) constants
                        feedbackResult = XMSUtils.ConvertJSFeedbackToMQ( coreMsg.ReportFeedback );
                    }
                    else
                    {
                        // No feedback present, we have to return null as the Get result
                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug(tc, "GetReportOption(): propName: " + propName
                                                               + ", returning null, since IsReportFeedbackPresent is false");
                        }
                        feedbackResult = null;
                    }

                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug(tc, "GetReportOption(): propName: " + propName
                                           + ", result: " + feedbackResult);
                    }
                    return feedbackResult;

                case "JMS_IBM_MsgType" :
                    object msgTypeResult;
                    // The message type has no field of its own and is derived from the feedback
                    // field. It is checked for presence and then for non-zero.
                    if ( coreMsg.IsReportFeedbackPresent )
                    {
                        // Feedback present, so if it is non-zero, then we return MQMT_REPORT as the msg types
                        // JS Avoids setting this field for normal app-2-app - So maps exactly to MQ
                        msgTypeResult = (coreMsg.ReportFeedback == 0) ? null : Obj_MQMT_REPORT;
                    }
                    else
                    {
                        // No feedback present, we have to return null as the Get result
                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug(tc, "GetReportOption(): propName: " + propName
                                                               + ", returning null, since IsReportFeedbackPresent is false");
                        }
                        msgTypeResult = null;
                    }

                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug(tc, "GetReportOption(): propName: " + propName
                                           + ", result: " + msgTypeResult);
                    }
                    return msgTypeResult;
                                                  
                // Unrecognised names return null instead of throwing, unlike the rejected values
                // on the Set path.
                default :                         return null;
            } // switch
        }

        /// <summary>
        /// Reverse of SetIntegerReportOptionByteProp. If IsPresent is true, the stored byte is
        /// compared with the three core codes in order and the paired XMS object is returned. If it
        /// is absent or matches none, the result is null.
        /// </summary>
        private static Object GetReportOptionByteProp(
                                                   String   propName,
                                                  Boolean   IsPresent,
                                                    Byte    propValue,
                                                    Byte    mfpValue1,   Object mqValue1,
                                                    Byte    mfpValue2,   Object mqValue2,
                                                    Byte    mfpValue3,   Object mqValue3)
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry(tc, "GetReportOptionByteProp()");
            }
            Object o;
            if ( IsPresent )
            {
                // Example: propValue 2 with the COD triple skips the first two tests and returns
                // Obj_MQRO_COD_WITH_FULL_DATA, 14336.
                if ( propValue == mfpValue1  )
                {
                    o = mqValue1;
                }
                else if ( propValue == mfpValue2  )
                {
                    o = mqValue2;
                }
                else if ( propValue == mfpValue3  )
                {
                    o = mqValue3;
                }
                else
                {
                    // A present but unknown code is not an error here. It is traced and turned
                    // into null, the same as an absent value.
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName
                                           + ", Unexpected property value received: " + propValue);
                    }
                    o = null;
                }
            }
            else
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName
                                           + ", IsPresent is false");
                }
                o = null;
            }
            // This final trace only records the outcome. When the result is null, propValue is
            // still logged, even if it was never present.
            if ( o == null )
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName
                                               + ", propValue: " + propValue
                                               + ", result is <null>");
                }
            }
            else
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName
                                               + ", propValue: " + propValue
                                               + ", result: " + o);
                }
            }

            if ( tc.EntryEnabled )
            {
                Tr.Exit(tc, "GetReportOptionByteProp()");
            }
            return o;
        }

	
        /// <summary>
        /// Picks between two prepared objects by the stored flag: mqValue1 when true, mqValue2 when
        /// false. It never returns null as long as both arguments are non-null, which holds for
        /// every caller here.
        /// </summary>
        private static Object GetReportOptionBoolProp(
                                                   String  propName,
                                                  Boolean  propValue,
                                                   Object  mqValue1,
                                                   Object  mqValue2)
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry(tc, "GetReportOptionBoolProp()");
            }
            Object o;
            // There is no present check, so a flag that was never set reads as false and yields
            // mqValue2.
            if ( propValue  )
            {
                o = mqValue1;
            }
            else 
            {
                o = mqValue2;
            }
            if ( tc.DebugEnabled )
            {
                Tr.Debug(tc, "GetReportOptionBoolProp(): propName: " + propName
                                           + ", propValue: " + propValue
                                           + ", result: " + o);
            }

            if ( tc.EntryEnabled )
            {
                Tr.Exit(tc, "GetReportOptionBoolProp()");
            }
            return o;
        }
    }

}
