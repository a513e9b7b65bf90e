/*
 * Base for the marshal objects that move message data between a provider message and an MQ message
 * descriptor. It keeps the per-use state that subclasses fill in: the descriptor, the provider
 * message, the destination and session, and whether persistence comes from the descriptor.
 * ResetState clears the message-related part of that state. UpdateProviderMessageFromMQMD copies
 * descriptor fields into JMS header fields and into JMSX and JMS_IBM properties. GetString and
 * GetBytes convert between strings and fixed-width, NUL-padded ASCII descriptor fields. mqmd and
 * providerMessage must be set before UpdateProviderMessageFromMQMD runs.
 */
namespace IBM.XMS.Client.WMQ.Messages
{
    using System;
    using IBM.XMS.Client.WMQ;
    using IBM.WMQ;
    using IBM.WMQ.Nmqi;
    using IBM.XMS.Util;

    /// <summary>
    /// Used to map WmqMessageImpl to its constituent bytes.
    /// </summary>
    public abstract class WmqMarshal
    {
        /// <summary>
        /// Cleared by ResetState together with providerMessage.
        /// </summary>
        protected bool imported;
        protected MQMessageDescriptor mqmd;
        protected WmqMessage providerMessage;

        protected IBM.XMS.Client.WMQ.Common.WmqDestination destination;
        protected WmqSession session;
        /// <summary>
        /// When true, UpdateProviderMessageFromMQMD replaces the delivery mode from the descriptor
        /// even if the message already has one.
        /// </summary>
        protected bool persistenceFromMD;


        protected NmqiEnvironment env;

        /// <summary>
        /// 1208 is the CCSID number for UTF-8, and CHAR_SET_UTF8 is the matching name string.
        /// </summary>
        protected static readonly int CCSID_UTF8 = 1208;
        protected static readonly string CHAR_SET_UTF8 = "UTF8";

        // Enable Trace
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqMarshal),
                   "XmsCommon",
                   "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Resets the State of the Marshal object
        /// </summary>
        protected void ResetState()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ResetState()");
            }

            // Only the imported flag and the provider message are cleared. The descriptor,
            // destination, session and persistenceFromMD keep their values for the next use.
            this.imported = false;
            this.providerMessage = null;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ResetState()");
            }
        }

        /// <summary>
        /// Copies the MQMD fields onto the provider message
        /// </summary>
        protected virtual void UpdateProviderMessageFromMQMD()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "UpdateProviderMessageFromMQMD()");
            }

            try
            {
                // Order is important
                WmqMarshalUtils.SetMQMDPropsFromHeader(destination, providerMessage, mqmd);

                // These assignments run after SetMQMDPropsFromHeader, so any field they share with
                // it ends up with the value set here.
                int mqmd_Priority = mqmd.Priority;
                // A negative priority is only traced: both branches copy the descriptor value
                // unchanged, so -1 reaches JMSPriority as -1.
                if (mqmd_Priority >= 0)
                {
                    providerMessage.JMSPriority = mqmd_Priority;
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "Unexpected or AS_Q_DEF value for MQMD.Priority", mqmd_Priority);
                    }
                    providerMessage.JMSPriority = mqmd_Priority;
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSPriority = ", providerMessage.JMSPriority);
                }

                // Delivery mode is overwritten only when it is not yet set, or when persistenceFromMD is true.
                if (providerMessage.JMSDeliveryMode == DeliveryMode.DELIVERY_MODE_NONE || persistenceFromMD == true)
                {
                    // Example: MQPER_PERSISTENT gives Persistent, while MQPER_NOT_PERSISTENT and
                    // any other value give NonPersistent.
                    int mqmd_Persistence = mqmd.Persistence;
                    if (mqmd_Persistence == MQC.MQPER_NOT_PERSISTENT)
                    {
                        providerMessage.JMSDeliveryMode = DeliveryMode.NonPersistent;
                    }
                    else if (mqmd_Persistence == MQC.MQPER_PERSISTENT)
                    {
                        providerMessage.JMSDeliveryMode = DeliveryMode.Persistent;
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", mqmd_Persistence);
                        }
                        providerMessage.JMSDeliveryMode = DeliveryMode.NonPersistent;
                    }

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSDeliveryMode = ", providerMessage.JMSDeliveryMode);
                    }
                }

                // A null MsgId, or one that IdToString turns into null, leaves JMSMessageID as it
                // was.
                byte[] byteArray_MsgId = mqmd.MsgId;
                if (byteArray_MsgId != null)
                {
                    String string_MsgId = WmqXmsUtils.IdToString(byteArray_MsgId);
                    if (string_MsgId != null)
                    {
                        providerMessage.JMSMessageID = string_MsgId;
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.MsgId is null", string_MsgId);
                        }
                    }

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), JMSMessageID = ", providerMessage.JMSMessageID);
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "byte[] value for MQMD.MsgId is null", byteArray_MsgId);
                    }
                }

                /* REGION :Following code sets XMS WMQ Specific Message Properties */

                // User ID message property
                String string_UserIdentifier = WmqMarshal.GetString(mqmd.UserID);
                // GetString trims trailing NUL padding, so an all-NUL user field is stored as an
                // empty string. A null UserID array throws inside GetString and surfaces as the
                // wrapped XMSException from the catch below.
                if (string_UserIdentifier != null)
                {
                    providerMessage.Properties["JMSXUserID"] = string_UserIdentifier;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMSX_USERID = ", string_UserIdentifier);
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.UserIdentifier is null", string_UserIdentifier);
                    }
                }

                // App ID message property
                String string_PutApplName = WmqMarshal.GetString(mqmd.PutApplName);
                if (string_PutApplName != null)
                {
                    providerMessage.Properties["JMSXAppID"] = string_PutApplName;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMSX_APPID = ", string_PutApplName);
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.PutApplName is null", string_PutApplName);
                    }
                }

                /*
                 * MQMD : MsgFlags
                 */
                int mqmd_MsgFlags = mqmd.MsgFlags;
                // Group properties are set only when the message is in a group or is the last one
                // in it; JMSXGroupSeq takes the descriptor sequence number.
                if (mqmd_MsgFlags != MQC.MQMF_NONE)
                {
                    /* If the message is part of a message group set the JMSXGroupSeq MQMD Message Property */

                    if ((mqmd_MsgFlags & MQC.MQMF_LAST_MSG_IN_GROUP) != 0 || (mqmd_MsgFlags & MQC.MQMF_MSG_IN_GROUP) != 0)
                    {
                        int mqmd_MsgSequenceNumber = mqmd.MsgSequenceNumber;
                        providerMessage.Properties["JMSXGroupSeq"] = mqmd_MsgSequenceNumber;

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMSX_GROUPSEQ = ", mqmd_MsgSequenceNumber);
                        }

                        byte[] mqmd_GroupId = mqmd.GroupID;
                        if (mqmd_GroupId != null)
                        {
                            // An existing JMSXGroupID string property is kept; the descriptor
                            // group id is converted and stored only when none is set.
                            if (providerMessage.GetStringProperty("JMSXGroupID") == null)
                            {
                                String string_GroupId = WmqXmsUtils.IdToString(mqmd_GroupId);
                                if (string_GroupId != null)
                                {
                                    providerMessage.Properties["JMSXGroupID"] = string_GroupId;

                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMSX_GROUPID = ", string_GroupId);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "Numeric value for MQMD.MsgFlags is MQMF_NONE", mqmd_MsgFlags);
                    }
                }

                /* Message property that contains the date on which the message was sent. The date is expressed in the form yyyymmdd, where yyyy represents a year, mm a month (in the range 01 through 12), and dd a day (in the range 01 through 31).
                 * For example, 19971116 represents the 16 November 1997.
                 */
                String string_PutDate = WmqMarshal.GetString(mqmd.PutDate);
                if (string_PutDate != null)
                {
                    providerMessage.Properties["JMS_IBM_PutDate"] = string_PutDate;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMS_IBM_PUTDATE = ", string_PutDate);
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.PutDate is null", string_PutDate);
                    }
                }

                /* Message property that contains the time at which the message was sent. The time is expressed in the form hhmmssth where
                 * hh represents the hour digits of the current time expressed in the range 00 through 23,
                 * mm the minutes digits in the range 00 through 59.
                 * ss the seconds digits in the range 00 through 59
                 * t the tenths digit.
                 * h the hundredths digit
                 */
                String string_PutTime = WmqMarshal.GetString(mqmd.PutTime);
                if (string_PutTime != null)
                {
                    providerMessage.Properties["JMS_IBM_PutTime"] = string_PutTime;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMS_IBM_PUTTIME = ", string_PutTime);
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.PutTime is null", string_PutTime);
                    }
                }

                /* Message property that identifies the type of application that put the message */
                int mqmd_PutApplType = mqmd.PutApplType;
                // Stored as the raw integer from the descriptor, with no null or range check.
                providerMessage.Properties["JMS_IBM_PutApplType"] = mqmd_PutApplType;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), Property JMS_IBM_PUTAPPLTYPE = ", mqmd_PutApplType);
                }
            }
            catch (Exception jmse)
            {
                // Any failure is traced with a distinct exit marker and rethrown as XMSException
                // XMSCMQ1000 wrapping the original, including one caused by a null descriptor or
                // provider message. The normal exit trace below is reached only on success.
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "UpdateProviderMessageFromMQMD().1");
                }

                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, jmse);
                }

                // CMQ1000: An unexpected exception has occurred.
                throw XMSErrUtils.NewException(typeof(XMSException), "XMSCMQ1000", null, jmse, null);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "UpdateProviderMessageFromMQMD()");
            }
        }

        /// <summary>
        /// Decodes a fixed-width descriptor field as ASCII and drops trailing NUL padding; bytes
        /// above 0x7F decode as '?'. Example: the bytes of "ab" followed by six NULs give "ab". A
        /// null array throws.
        /// </summary>
        internal static String GetString(byte[] value)
        {
            String encodedValue = System.Text.Encoding.ASCII.GetString(value, 0, value.Length).TrimEnd('\0');

            return encodedValue;
        }

        /// <summary>
        /// Writes value into the existing buffer as exactly buffer.Length ASCII bytes: a shorter
        /// value is NUL-padded and a longer one is cut. Example: with an 8-byte buffer, "abc"
        /// becomes abc plus five NULs, and "abcdefghij" becomes abcdefgh. The buffer is filled in
        /// place, not replaced, and characters outside ASCII become '?'.
        /// </summary>
        internal static void GetBytes(string value, ref byte[] buffer)
        {
            System.Text.Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'), 0, buffer.Length, buffer, 0);
        }
    }
}
