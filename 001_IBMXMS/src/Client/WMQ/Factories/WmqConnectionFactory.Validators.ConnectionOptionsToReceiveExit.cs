/*
 * Checks connection-factory property values before they are accepted, with one nested validator
 * class per property. Each class registers its property name for the admin, short admin and, for
 * most classes, canonical domains, and some also register admin text-to-value tables. Each
 * Validate override follows the same route: a string is turned into an int or bool, through an
 * admin table or by parsing. A value that cannot be converted, or has the wrong type, returns
 * false. A converted value outside the allowed range throws an XMSException. Every exit is traced
 * with true or false and a numbered reason code.
 */
using System;
using System.Collections;
using IBM.XMS.Client.WMQ.Common;
using static IBM.XMS.Client.WMQ.Common.WmqStandardValidators;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Factories
{
    public partial class WmqConnectionFactory : WmqPropertyContext,
        ProviderConnectionFactory
    {

        #region Validators
        internal partial class WMQConnectionOptionsPropertyValidator : WmqPropertyValidator
        {
            /// <summary>
            /// Returns false when the value cannot be turned into an int, and true when the mask
            /// passes all three checks. It throws XMSException when a bit rule is broken. A null
            /// value is neither int nor string, so it reaches the final false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                if (value is int || value is string)
                {
                    // Working copy of the mask. Both the int and string branches fill it before
                    // the bit checks.
                    int newVValue = 0;
                    if (value is int)
                    {
                        newVValue = (int)value;
                    }
                    else
                    {
                        // Admin and short admin strings are looked up as whole keys, not parsed.
                        // Both domains read the table stored under the ADMIN key, so the admin and
                        // short admin spellings must be the same keys in that one table.
                        if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                            || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                        {
                            //Map the value from the Admin console to the API value

                            Hashtable mapping = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                            // Hashtable lookup uses the string's default equality, so only an
                            // exact key matches. A key that is not in the table is reported as
                            // false (reason 1), not as an exception.
                            if (mapping.ContainsKey(value))
                            {
                                // The table entry is unboxed straight to int, so every value
                                // stored in this table must be a boxed int or this cast throws
                                // InvalidCastException.
                                newVValue = (int)mapping[value];
                            }
                            else
                            {
                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                                return false;
                            }
                        }
                        else
                        {
                            // Canonical-domain strings are parsed as plain decimal integers. Text
                            // that is not a number or does not fit in an int returns false with
                            // reason 2.
                            try
                            {
                                // Int32.Parse can also throw ArgumentNullException, which
                                // propagates to the caller; FormatException and
                                // OverflowException are caught.
                                newVValue = Int32.Parse((string)value);
                            }
                            catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                            {
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, fe);

                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                                return false;
                            }
                        }
                    }

                    //The value passes basic validation. 
                    int testOptions = 0;
                    if ((newVValue & 8) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    if ((newVValue & 16) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    if ((newVValue & 2) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    if ((newVValue & 4) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    // For example, a mask of 6 sets both 2 and 4, so the count is 2 and the method
                    // throws with reason 3.
                    if (testOptions > 1)
                    {
                        XMSException e1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSMQ0003", //"INVALID_VALUE_CWSMQ0003"
                      new Object[] { "ProviderConnection options", newVValue }, null, null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e1);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                        throw e1;
                    }

                    // The counter is reset and reused for the second group, 1, 512 and 256, which
                    // has the same limit of at most one bit.
                    testOptions = 0;
                    if ((newVValue & 1) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    if ((newVValue & 512) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    if ((newVValue & 256) != 0)
                    {
                        testOptions = testOptions + 1;
                    }

                    if (testOptions > 1)
                    {
                        // This error gets its inserts as a Hashtable of name and value. The other
                        // two errors in this method pass the name and value directly in the object
                        // array.
                        Hashtable args = new Hashtable();
                        args["XMSC_INSERT_VALUE"] = Convert.ToString(newVValue);
                        args["XMSC_INSERT_NAME"] = "ProviderConnection options";
                        XMSException e2 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                                                  "INVALID_VALUE_CWSMQ0003",//INVALID_VALUE_CWSMQ0003
                                                                                  new object[] { args }, null, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, e2);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                        throw e2;
                    }

                    // Masking out the seven known bits leaves only unknown bits. For example, 8|64
                    // = 72 leaves 64, which is greater than 0, so the method throws with reason 5.
                    testOptions = newVValue;
                    //Zeroise the allowed (i.e. mutually exclusive) options
                    testOptions = testOptions & ~(1 | 2 | 4 | 8 | 16 | 256 | 512);

                    if (testOptions > 0)
                    {
                        XMSException e2 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSMQ0003",//"INVALID_VALUE_CWSMQ0003"
                      new Object[] { "ProviderConnection options", newVValue }, null, null);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e2);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 5 });
                        throw e2;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { true, 6 });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 7 });
                return false;

            }


        }

        /// <summary>
        /// Validates the message batch size. The value can be an int or a numeric string, and zero
        /// or any positive value is accepted.
        /// </summary>
        internal class WMQMsgBatchSizePropertyValidator : WmqPropertyValidator
        {

            /// <summary>
            /// Registers the property under its admin, short admin and canonical names in the
            /// domainNames table inherited from the base class.
            /// </summary>
            public WMQMsgBatchSizePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MSGBATCHSZ");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MBS");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_MSG_BATCH_SIZE");
            }

            /// <summary>
            /// A string is parsed into value, but only the local parameter changes, so the caller
            /// keeps its original object. The converted int is used just for the range check below.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                if (value is string)
                {
                    try
                    {
                        value = Int32.Parse((string)value);
                    }
                    catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, fe);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                // Reached both for an int that was passed in and for a string that parsed. Any
                // other type, including null, falls through to false with reason 4.
                if (value is int)
                {
                    int iValue = (int)value;

                    // Only negative values are rejected, and these throw instead of returning
                    // false. For example, -5 throws with reason 2, while 0 returns true.
                    if (iValue < 0)
                    {
                        XMSException e1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                          "INVALID_VALUE_CWSMQ0003",//"INVALID_VALUE_CWSMQ0003"
                          new Object[] { "MsgBatchSize", iValue }, null, null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e1);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                        throw e1;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                return false;

            }

        }

        /// <summary>
        /// Validates the polling interval. It uses the same string parsing and non-negative check
        /// as the batch size validator.
        /// </summary>
        internal class WMQPollingIntervalPropertyValidator : WmqPropertyValidator
        {

            public WMQPollingIntervalPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "POLLINGINT");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PINT");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_POLLING_INTERVAL");
            }

            /// <summary>
            /// A string that fails to parse returns false with reason 1. A parsed or int value
            /// below zero throws with reason 2, and zero or above returns true.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                if (value is string)
                {
                    try
                    {
                        value = Int32.Parse((string)value);
                    }
                    catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, fe);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int)
                {
                    int iValue = (int)value;

                    if (iValue < 0)
                    {
                        XMSException e1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                          "INVALID_VALUE_CWSMQ0003",//"INVALID_VALUE_CWSMQ0003"
                          new Object[] { "XMSC_WMQ_POLLING_INTERVAL", iValue }, null, null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e1);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                        throw e1;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }
                // This exit trace gives the class name as the method name and puts the method
                // signature into the argument array, unlike the other exits in this class.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPollingIntervalPropertyValidator",
                      new Object[] { "Validate(Object,Object)", false, 4 });
                return false;

            }

        }


        /// <summary>
        /// Validates the optimistic publication flag as a boolean. Only admin and short admin names
        /// are registered here.
        /// </summary>
        internal class WMQOptPubPropertyValidator : WmqPropertyValidator
        {
            public WMQOptPubPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "OPTIMISTICPUBLICATION");

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "OPTPUB");

                // A single YES/NO to bool table is shared by both admin domains.
                // ReverseValueMappings is called only after both entries are added, so it sees the
                // full table.
                Hashtable hash = new Hashtable();

                hash["YES"] = true;
                hash["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, hash);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, hash);
                ReverseValueMappings();
            }
            /// <summary>
            /// Strings are compared after upper-casing, so "yes", "Yes" and "TRUE" all become true,
            /// and "no" or "false" become false. Any other string stays a string, fails the bool
            /// test and returns false with reason 2.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQOptPubPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                // The admin table is not consulted here. Its YES/NO keys are covered by the
                // case-insensitive comparison instead.
                if (value is string)
                {
                    if ((((string)value).ToUpper().Equals(((string)"true").ToUpper())) ||
                        (((string)value).ToUpper().Equals(((string)"yes").ToUpper())))
                    {
                        value = true;
                    }
                    else if ((((string)value).ToUpper().Equals(((string)"false").ToUpper())) ||
                             (((string)value).ToUpper().Equals(((string)"no").ToUpper())))
                    {
                        value = false;
                    }
                }

                // A bool passed in directly is accepted as it is. The converted value is local
                // only and is not handed back to the caller.
                if (value is bool)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQOptPubPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQOptPubPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                return false;

            }

        }

        /// <summary>
        /// Validates the outcome notification flag as a boolean. It registers the same YES/NO table
        /// and follows the same rules as the optimistic publication validator.
        /// </summary>
        internal class WMQOutNotifyPropertyValidator : WmqPropertyValidator
        {

            public WMQOutNotifyPropertyValidator(int domain)
                : base(domain)
            {


                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "OUTCOMENOTIFICATION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "NOTIFY");

                Hashtable hash = new Hashtable();

                hash["YES"] = true;
                hash["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, hash);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, hash);
                ReverseValueMappings();
            }


            /// <summary>
            /// "true" and "yes" (any case) count as true, and "false" and "no" count as false. Any
            /// other string, a non-bool object or null returns false with reason 2, and no
            /// exception is thrown.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQOutNotifyPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                if (value is string)
                {
                    if ((((string)value).ToUpper().Equals(((string)"true").ToUpper())) ||
                        (((string)value).ToUpper().Equals(((string)"yes").ToUpper())))
                    {
                        value = true;
                    }
                    else if ((((string)value).ToUpper().Equals(((string)"false").ToUpper())) ||
                             (((string)value).ToUpper().Equals(((string)"no").ToUpper())))
                    {
                        value = false;
                    }
                }

                if (value is bool)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQOutNotifyPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQOutNotifyPropertyValidator.Validate(Object,Object)",
                     new Object[] { false, 2 });
                return false;

            }

        }

        /// <summary>
        /// Validates the port number and checks it against the connection mode. Admin and short
        /// admin both use the name "PORT".
        /// </summary>
        internal class WMQPortPropertyValidator : WmqPropertyValidator
        {
            public WMQPortPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PORT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PORT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_PORT");

            }
            /// <summary>
            /// An int or numeric string is accepted when it is zero or more. A non-numeric string
            /// returns false with reason 1, and a negative number throws with reason 2. There is no
            /// upper bound here.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPortPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                // Types other than int or string, including null, skip conversion and return false
                // with reason 4.
                if (value is int || value is string)
                {
                    int newVValue = 0;
                    if (value is int)
                    {
                        newVValue = (int)value;
                    }
                    else
                    {
                        try
                        {
                            newVValue = Int32.Parse((string)value);
                        }
                        catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, fe);

                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });

                            return false;
                        }
                    }
                    if (newVValue < 0)
                    {
                        XMSException e1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSMQ0003",//"INVALID_VALUE_CWSMQ0003"
                      new Object[] { "XMSC_WMQ_PORT", newVValue }, null, null);

                        // The exception is traced when entry tracing is on, not under the debug
                        // flag that the other validators use.
                        if (tc.EntryEnabled)
                            Tr.Exception(tc, e1);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                        throw e1;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                return false;


            }
            /// <summary>
            /// Checks the stored port against the stored connection mode, reading both from parent.
            /// Parent must be an XmsPropertyContext, or the cast throws InvalidCastException.
            /// </summary>
            public override bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)",
                      new Object[] { parent });

                // Fails only when the port is neither 1414 nor 1506 and the connection mode is 0.
                // For example, port 1414 with mode 0 gives true, port 2000 with mode 0 gives
                // false, and port 2000 with mode 1 gives true.
                if (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_PORT") != 1414 &&
                    ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_PORT") != 1506 &&
                    (((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 0))
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }
                else
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                    return true;
                }
            }

        }

        /// <summary>
        /// Validates the process duration, which must end up as 0 or 1. Admin strings are mapped
        /// through a table with the keys UNKNOWN, SHORT and DEFAULT.
        /// </summary>
        internal class WMQProcessDurationPropertyValidator : WmqPropertyValidator
        {

            public WMQProcessDurationPropertyValidator(int domain)
                : base(domain)
            {

                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PROCESSDURATION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PROCDUR");

                // UNKNOWN and DEFAULT both map to 0 and SHORT maps to 1. Both admin domains share
                // this one table.
                Hashtable hash = new Hashtable();

                hash["UNKNOWN"] = 0;
                hash["SHORT"] = 1;
                hash["DEFAULT"] = 0;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, hash);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, hash);
                ReverseValueMappings();
            }


            /// <summary>
            /// Strings in the admin domains are looked up in the table, and strings in other
            /// domains are parsed as integers. Either way the result is then range-checked as an
            /// int.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                if (value is string)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        //Map the value from the Admin console to the API value

                        Hashtable mapping = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        // The lookup needs an exact, case-matching key, so "short" is not found
                        // and returns false with reason 1.
                        if (mapping.ContainsKey(value))
                        {
                            // Only the local parameter is replaced, so the int check below can
                            // handle mapped, parsed and direct int values the same way.
                            value = (int)mapping[value];
                        }
                        else
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((string)value);
                        }
                        catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, fe);

                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                            return false;
                        }
                    }
                }
                if (value is int)
                {
                    int iValue = (int)value;
                    // Only 0 and 1 pass. For example, "SHORT" maps to 1 and returns true, while a
                    // parsed "2" throws with reason 4.
                    if ((iValue >= 0) && (iValue <= 1))
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                        return true;
                    }
                    else
                    {
                        // The rejected value is written with dump tracing before the exception is
                        // built.
                        if (tc.DumpEnabled)
                            Tr.Dump(tc, "invalid parameter specified. Not setting", new Object[] { value });
                        XMSException e1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                      "INVALID_VALUE_CWSMQ0003",//"INVALID_VALUE_CWSMQ0003"
                      new Object[] { "XMSC_WMQ_PROCESS_DURATION", iValue }, null, null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e1);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                        throw e1;
                    }
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", new Object[] { false, 5 });
                return false;

            }

        }

        /// <summary>
        /// Validates the publish acknowledgement interval. Zero, positive values and -1 are
        /// allowed.
        /// </summary>
        internal class WMQPubAckIntervalPropertyValidator : WmqPropertyValidator
        {

            public WMQPubAckIntervalPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PUBACKINT");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PAI");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_PUB_ACK_INTERVAL");
            }

            /// <summary>
            /// Numeric strings are parsed first. A parse failure returns false with reason 1, and a
            /// non-int, non-string value returns false with reason 4.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)",
                      new Object[] { value, parent });

                if (value is string)
                {
                    try
                    {
                        value = Int32.Parse((string)value);
                    }
                    catch (Exception fe) when (fe is FormatException || fe is OverflowException)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, fe);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int)
                {
                    int iValue = (int)value;
                    // -1 is excluded from the negative test, so it is accepted. For example, -1
                    // returns true, -2 throws with reason 2, and 0 returns true.
                    if ((iValue != -1) && (iValue < 0))
                    {
                        XMSException e1 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                          "INVALID_VALUE_CWSMQ0003",//"INVALID_VALUE_CWSMQ0003"
                          new Object[] { "XMSC_WMQ_PUB_ACK_INTERVAL", iValue }, null, null);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e1);

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                        throw e1;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                return false;

            }

        }



        /// <summary>
        /// Registers the queue manager property names. Validation is inherited from the queue name
        /// validator base class, which this class does not override.
        /// </summary>
        internal class WMQQueueManagerPropertyValidator : WmqQueueNamePropertyValidator
        {

            public WMQQueueManagerPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "QMANAGER");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "QMGR");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_QUEUE_MANAGER");
            }

        }



        /// <summary>
        /// Registers the receive exit property names. Validation is inherited from the string
        /// validator base class without any override.
        /// </summary>
        internal class WMQReceiveExitPropertyValidator : WmqStringPropertyValidator
        {
            public WMQReceiveExitPropertyValidator(int domain)
                : base(domain)
            {


                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RECEXIT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RCX");
                domainNames.Add
                 (WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_RECEIVE_EXIT");
            }

        }
        #endregion
    }
}
