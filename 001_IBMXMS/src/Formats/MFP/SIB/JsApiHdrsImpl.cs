using System;
using System.Text;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{
    internal abstract class JsApiHdrsImpl : JsMessageImpl
    {
        // Trace
        private static readonly TraceComponent tc = Tr.Register(
            typeof(JsApiHdrsImpl),
            "XmsFormats",
            "amqmxmsstd.NLS.CWSIFMessages");

        private static readonly NLSHelper nls = tc.NLSHelper;

        private const String ID_STRING = "ID:";

        private static UTF8Encoding utf8Encoder_ = new UTF8Encoding(false, true);

        // Part of the message object that holds the API schema
        private const int API_PART = 9;

        // Field indices in the message header, payload and API parts
        private const int JMO_DISCRIMINATOR = 0;
        private const int PAYLOAD_FORMAT = 0;

        private const int API_MESSAGEID = 0;
        private const int API_CORRELATIONIDBYTES = 1;
        private const int API_CORRELATIONIDSTRING = 2;
        private const int API_USERID = 3;
        private const int API_CONNECTIONUUID = 4;
        private const int API_REPLYDISC = 5;
        private const int API_REPLYPRIOR = 6;
        private const int API_REPLYREL = 7;
        private const int API_REPLYTTL = 8;
        private const int API_REPORT = 9;
        private const int API_REPPANOPT = 10;
        private const int API_REPNANOPT = 11;
        private const int API_REPPASSMSG = 12;
        private const int API_REPPASSCORREL = 13;
        private const int API_REPDISCMSG = 14;
        private const int API_REPFEED = 15;
        private const int API_FWDROUTPATH = 36;
        private const int API_REVROUTPATH = 37;
        private const int API_RECREPORTPATH = 38;
        private const int API_RECDISCMSGPATH = 39;
        private const int API_RECDEFSTATPATH = 40;
        private const int API_RECDISCMSGREPPATH = 41;
        private const int API_RECFEEDREPPATH = 42;
        private const int API_RECOTHERREPPATH = 43;

        // Variant (choice) indices in the API part
        private const int API_CORRELATIONID_CH = 45;
        private const int API_REPORTSINCSET_CH = 46;
        private const int API_REPLYREL_CH = 47;
        private const int API_REPLYTTL_CH = 48;
        private const int API_REPLYPRIOR_CH = 49;
        private const int API_REPLYDISC_CH = 50;
        private const int API_REPORT_CH = 51;
        private const int API_REPPANOPT_CH = 52;
        private const int API_REPNANOPT_CH = 53;
        private const int API_REPPASSMSG_CH = 54;
        private const int API_REPPASSCORREL_CH = 55;
        private const int API_REPDISCMSG_CH = 56;
        private const int API_REPFEED_CH = 57;
        private const int API_REPORTOPTS_CH = 58;
        private const int API_REPORTFLAGS_CH = 59;
        private const int API_PRIORITYSRC_CH = 60;

        // Variant values
        private const int CH_EMPTY = 0;
        private const int CORRELATIONID_BYTEVALUE = 1;
        private const int CORRELATIONID_STRINGVALUE = 2;
        private const int HDR2_XAPPID_ENUM = 1;

        // Field indices in the second header part
        private const int HDR2_PRIORITY = 8;
        private const int HDR2_RELIABILITY = 9;
        private const int HDR2_TTL = 10;
        private const int HDR2_JMSDELIVERYMODE = 50;
        private const int HDR2_JMSEXPIRATION = 51;
        private const int HDR2_JMSDESTINATION = 52;
        private const int HDR2_JMSREPLYTO = 53;
        private const int HDR2_JMSTYPE = 54;

        // Variant (choice) indices in the second header part
        private const int HDR2_XAPPID_CH = 56;
        private const int HDR2_JMSDELIVERYMODE_CH = 69;
        private const int HDR2_JMSEXPIRATION_CH = 70;
        private const int HDR2_JMSTYPE_CH = 73;

        static JsApiHdrsImpl()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/JsApiHdrsImpl.cs, netClient, nn00 1.19");
        }

        internal JsApiHdrsImpl()
            : base()
        {
        }

        // Construct a new JsApiHdrsImpl from a new empty JMO.
        // Set the correct JMO types.
        internal JsApiHdrsImpl(int flag)
            : base(flag)
        {
            // The API schema part has to be in place before the Api fields below can be set.
            jmo_.SetPart(API_PART, JsApiAccess.schema);

            this.ProducerType = ProducerType.API;
            JsMessageType = MessageType.API;

            // Set up the mandatory fields to a known state, because the
            // encoder requires this. Note this does not set them to valid
            // values, the application must do that.
            ApiMessageIdAsBytes = null;

            Api.SetChoiceField(API_CORRELATIONID_CH, CH_EMPTY);
            UserId = null;
            Api.SetChoiceField(API_REPORTSINCSET_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYREL_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYTTL_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYPRIOR_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYDISC_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPORT_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPPANOPT_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPNANOPT_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPPASSMSG_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPPASSCORREL_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPDISCMSG_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPFEED_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPORTOPTS_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPORTFLAGS_CH, CH_EMPTY);

            // The routing and report paths start as empty lists, not null.
            Api.SetField(API_FWDROUTPATH, MessageImpl.EmptyList_);
            Api.SetField(API_REVROUTPATH, MessageImpl.EmptyList_);

            Api.SetField(API_RECREPORTPATH, MessageImpl.EmptyList_);
            Api.SetField(API_RECDISCMSGPATH, MessageImpl.EmptyList_);
            Api.SetField(API_RECDEFSTATPATH, MessageImpl.EmptyList_);
            Api.SetField(API_RECDISCMSGREPPATH, MessageImpl.EmptyList_);
            Api.SetField(API_RECFEEDREPPATH, MessageImpl.EmptyList_);
            Api.SetField(API_RECOTHERREPPATH, MessageImpl.EmptyList_);

            Api.SetChoiceField(API_PRIORITYSRC_CH, CH_EMPTY);
        }

        // Construct a new JsApiHdrsImpl from an existing JMO.
        internal JsApiHdrsImpl(JsMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "<init>, inbound jmo_ ");
        }

        protected override Int32 GuessApproxLength
        {
            get
            {
                // Adds 100 to the base estimate to allow for the API header fields.
                return base.GuessApproxLength + 100;
            }
        }

        // ---- JMF header access methods ----

        /// <summary>
        /// Sets the Discriminator on the outbound message. The
        /// discriminator determines the destination of a message. A discriminator
        /// is a string of Unicode characters without any embedded NUL or '*' or
        /// ':' characters, which cannot start with a '/' or '.' and which should
        /// not end with a '/' or '.'.
        /// </summary>
        /// <param name="value">The Discriminator to be set.</param>
        public override String Discriminator
        {
            set
            {
                // For convenience, null is allowed as a synonym for the empty string.
                if (tc.EntryEnabled) Tr.Entry(tc, "Discriminator.set_()");

                try
                {
                    // Null skips validation and is stored directly.
                    if ((value == null) || (IsValidDiscriminator(value)))
                        jmo_.SetField(JMO_DISCRIMINATOR, value);
                    else
                        throw new ArgumentException(value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Discriminator.set_()");
                }
            }
            get
            {
                return base.Discriminator;
            }
        }


        /// <summary>
        /// Sets the Priority on the outbound message. This is a number in the
        /// range 0 to 9, where 0 is the lowest priority and 9 the highest. The default
        /// priority is 4.
        /// </summary>
        /// <param name="value">The Priority to be set.</param>
        public sealed override Int32 Priority
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set_()");

                try
                {
                    // Only 0 to 9 inclusive is accepted.
                    if ((value >= 0) && (value <= 9))
                    {
                        Hdr2.SetField(HDR2_PRIORITY, value);
                    }
                    else
                    {
                        throw new ArgumentException(value.ToString());
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set_()");
                }
            }

            get
            {
                return base.Priority;
            }
        }


        /// <summary>
        /// Sets the Reliability on the outbound message. This specifies the
        /// quality of service from the message store; other system gurarantees
        /// of delivery still apply. The default reliability is BestEffortNonPersistent.
        /// </summary>
        /// <param name="value">The Reliability to be set.</param>
        public sealed override Reliability Reliability
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Reliability.set_()");

                try
                {
                    // No range chck necessary, Reliability is a .NET enumeration
                    Hdr2.SetField(HDR2_RELIABILITY, (Byte)value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Reliability.set_()");
                }
            }

            get
            {
                return base.Reliability;
            }
        }


        /// <summary>
        /// Sets the TimeToLive on the outbound message. Message Eligible for expiry
        /// but held on queue until it is consumed. Default behaviour.
        /// The Time To Live field is used to control how long a subscription
        /// is valid for i.e. SubscriptionExpires and how long publication
        /// notifications will be held for a publication that is no longer available.
        /// </summary>
        /// <param name="value">The Time to Live to be set.</param>
        public sealed override Int64 TimeToLive
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set_(): value = " + value);

                try
                {
                    // Values outside 0 to 9191815209357175807 throw ArgumentException, and the
                    // stored value is left unchanged.
                    if ((value >= 0) && (value <= 9191815209357175807L))
                    {
                        Hdr2.SetLongField(HDR2_TTL, value);
                    }
                    else
                    {
                        throw new ArgumentException(value.ToString());
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set_()");
                }
            }

            get
            {
                return base.TimeToLive;
            }
        }


        /// <summary>
        /// Sets the ReplyDiscriminator on the outbound message. This supplies
        /// information to the recipient about where to send a reply.
        /// </summary>
        /// <param name="value">The ReplyDiscriminator to be set.</param>
        public override String ReplyDiscriminator
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyDiscriminator.set_()");

                // Null is ignored and leaves any existing reply discriminator in place.
                if (value != null)
                {
                    if (IsValidDiscriminator(value))
                        Api.SetField(API_REPLYDISC, value);
                    else
                        throw new ArgumentException(value);
                }
            }

            get
            {
                String replyDiscriminator = (String)Api.GetField(API_REPLYDISC);

                return replyDiscriminator;
            }
        }


        /// <summary>
        /// Sets the ReplyPriority on the outbound message. This supplies information
        /// to the recipient about the priority to be used on a reply message.
        /// </summary>
        /// <param name="value">
        /// the number in the range 0 to 9, where 0 is the
        /// lowest priority and 9 the highest. The default priority is 4.
        /// </param>
        public override Int32 ReplyPriority
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyPriority.set_()");

                try
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReplyPriority.set_(): value = " + value);
                    // Valid range is 0 to 9 inclusive, and anything else throws.
                    if ((value >= 0) && (value <= 9))
                    {
                        Api.SetIntField(API_REPLYPRIOR, value);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(value.ToString());
                    }
                }

                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReplyPriority.set_()");
                }
            }

            get
            {
                Object o;

                o = Api.GetField(API_REPLYPRIOR);
                // -1 is returned when no reply priority has been set.
                Int32 replyPriority = (o != null) ? (Int32)o : (-1);

                return replyPriority;
            }
        }


        /// <summary>
        /// Sets the ReplyReliability on the outbound message. This supplies information
        /// to the recipient about the Reliability to be used on a reply message.
        /// The default reliability is APIDefinedPersistence.
        /// </summary>
        /// <param name="value">The Reliability to be set.</param>
        public override Reliability ReplyReliability
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyReliability.set_()");

                try
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReplyReliability.set_(): value = " + value);
                    // NotSpecified is refused so that a stored value can always be told apart from
                    // an unset one.
                    if (value != Reliability.NotSpecified) // No range chck necessary, Reliability is a .NET enumeration
                    {
                        Api.SetField(API_REPLYREL, (Byte)value);
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ReplyReliability.set_(): Cannot set reliability to NotSpecified!");
                        throw new ArgumentOutOfRangeException(value.ToString());
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReplyPriority.set_()");
                }
            }

            get
            {
                Object o;

                o = Api.GetField(API_REPLYREL);
                // NotSpecified is returned when unset, which is why the setter refuses
                // NotSpecified as a value.
                Reliability replyReliability = (o != null) ? (Reliability)((Byte)o) : Reliability.NotSpecified;

                return replyReliability;
            }
        }

        /// <summary>
        /// Sets the ReplyTimeToLive on the outbound message. This supplies information
        /// to the recipient about the TimeToLive to be used on a reply message.
        /// </summary>
        /// <param name="value">The Time to Live to be set.</param>
        public override Int64 ReplyTimeToLive
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyTimeToLive.set_()");

                try
                {
                    // Same range as TimeToLive, but an out-of-range value throws
                    // ArgumentOutOfRangeException here.
                    if ((value >= 0) && (value <= 9191815209357175807L))
                    {
                        Api.SetLongField(API_REPLYTTL, value);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(value.ToString());
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReplyTimeToLive.set_()");
                }
            }

            get
            {
                Object o;

                o = Api.GetField(API_REPLYTTL);
                // -1 is returned when no reply time to live has been set.
                Int64 replyTimeToLive = (o != null) ? (Int64)o : (-1);

                return replyTimeToLive;
            }
        }


        //------ Reporting -----

        /// <summary>
        /// Determines whether the ReportException property is present in the
        /// message. That is, whether values have been set for both ReportException
        /// and ReportExceptionFeedback.
        /// </summary>
        public override bool IsReportExceptionPresent
        {
            get
            {
                // Present means the field reads back non-null. Clearing it goes through the choice
                // field in UnsetReportException.
                return Api.GetField(API_REPORT) != null;
            }
        }


        /// <summary>
        /// Gets or sets the ReportException of the message. This can either be
        /// none (don't generate report), or one of Report, Discard or Forward.
        /// Exception is deprecated, use report and discardMsg options instead.
        /// </summary>
        public override byte ReportException
        {
            set
            {
                Api.SetField(API_REPORT, value);
            }
            get
            {
                Object report = Api.GetField(API_REPORT);

                if (report != null)
                {
                    return (Byte)report;
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ReportException.get_(): ReportException not present. Call IsReportExceptionPresent first.");

                // The getter throws instead of returning a default, so callers check
                // IsReportExceptionPresent first.
                throw new InvalidOperationException("ReportException not present.");
            }
        }


        /// <summary>
        /// Deprecated, use discardMsg instead - Removes any value set for ReportException
        /// and ReportExceptionFeedback from the message.
        /// </summary>
        public override void UnsetReportException()
        {
            Api.SetChoiceField(API_REPORT_CH, CH_EMPTY);
        }


        /// <summary>
        /// Determines whether the message requests that positive action report be generated.
        /// Deprecated, use report and discard options instead.
        /// </summary>
        public override bool ReportPAN
        {
            set
            {
                Api.SetField(API_REPPANOPT, value);
            }
            get
            {
                Object report = Api.GetField(API_REPPANOPT);

                // An unset flag reads as false.
                return report != null && (Boolean)report;
            }
        }


        /// <summary>
        /// Unsets the positive action report flag, meaning that no action report is requested.
        /// </summary>
        public void UnsetReportPAN()
        {
            Api.SetChoiceField(API_REPPANOPT_CH, CH_EMPTY);
        }


        /// <summary>
        /// Determines whether the message requests that negative action report be generated.
        /// Deprecated, use report and discardMsg options instead.
        /// </summary>
        public override bool ReportNAN
        {
            get
            {
                Object report = Api.GetField(API_REPNANOPT);

                return report != null && (Boolean)report;
            }
            set
            {
                Api.SetField(API_REPNANOPT, value);
            }
        }


        /// <summary>
        /// Unsets the negative action report flag, meaning that no action report is requested.
        /// </summary>
        public void UnsetReportNAN()
        {
            Api.SetChoiceField(API_REPNANOPT_CH, CH_EMPTY);
        }


        /// <summary>
        /// Determines whether the message requests copying of the JMSMessageID field
        /// from the original message onto any reports or messages generated as a
        /// result of the original message passing through the message store.
        /// </summary>
        public override bool ReportPassMsgId
        {
            set
            {
                Api.SetField(API_REPPASSMSG, value);
            }
            get
            {
                Object report = Api.GetField(API_REPPASSMSG);

                return report != null && (Boolean)report;
            }
        }


        /// <summary>
        /// Unsets the report pass message identifier flag.
        /// </summary>
        public void UnsetReportPassMsgId()
        {
            Api.SetChoiceField(API_REPPASSMSG_CH, CH_EMPTY);
        }


        /// <summary>
        /// Determines whether the message requests copying of the JMSCorrelation
        /// field from the original message onto any reports or messages generated
        /// as a result of the original message passing through the message store.
        /// </summary>
        public override bool ReportPassCorrelId
        {
            set
            {
                Api.SetField(API_REPPASSCORREL, value);
            }
            get
            {
                Object report = Api.GetField(API_REPPASSCORREL);

                return report != null && (Boolean)report;
            }
        }


        /// <summary>
        /// Unsets the report pass correlation identifier flag.
        /// </summary>
        public void UnsetReportPassCorrelId()
        {
            Api.SetChoiceField(API_REPPASSCORREL_CH, CH_EMPTY);
        }

        //-----End Reporting -----

        // REPORT FEEDBACK

        /// <summary>
        /// Determines whether the ReportFeedback property is present in the
        /// message. This returns true only if the message contains ReportFeedback
        /// (and therefore also ReportException) by some means.
        /// </summary>
        public override bool IsReportFeedbackPresent
        {
            get
            {
                return Api.GetField(API_REPFEED) != null;
            }
        }


        /// <summary>
        /// Deprecated Enum, use reportDiscardMsg and reportNAN instead. Sets 
        /// whether an exception message should be discarded when a failure is encountered
        /// during delivery.
        /// </summary>
        public override int ReportFeedback
        {
            set
            {
                Api.SetField(API_REPFEED, (byte)value);
            }
            get
            {
                Object report = Api.GetField(API_REPFEED);

                if (report != null)
                {
                    return (Byte)report;
                }
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ReportFeedback.get_(): ReportFeedback not present. Call IsReportFeedbackPresent first.");

                // Throws when unset, so callers check IsReportFeedbackPresent first.
                throw new InvalidOperationException("ReportFeedback not present.");
            }
        }


        /// <summary>
        /// Deprecated, used reportDiscardMsg and reportNAN instead - Removes any value set 
        /// for ReportFeedback from the message, including any set by ReportException 
        /// (see Report Pending Section).
        /// </summary>
        public override void UnsetReportFeedback()
        {
            Api.SetChoiceField(API_REPFEED_CH, CH_EMPTY);
        }

        /// <summary>
        /// Determines whether the message requests that if the message cannot be
        /// delivered then it should be discarded. Deprecated use ReportFeedback
        /// and ReportExceptionFeedback instead.
        /// </summary>
        public override bool ReportDiscardMsg
        {
            set
            {
                Api.SetField(API_REPDISCMSG, value);
            }
            get
            {
                Object report = Api.GetField(API_REPDISCMSG);

                return report != null && (Boolean)report;
            }
        }

        /// <summary>
        /// Unsets the report discard message flag.
        /// </summary>
        public void UnsetReportDiscardMsg()
        {
            Api.SetChoiceField(API_REPDISCMSG_CH, CH_EMPTY);
        }

        // direct field access, no validation of values embedded.
        /// <summary>
        /// Provides access to the ApiMessageId field of the message.
        /// </summary>
        public String ApiMessageId
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ApiMessageId.set_(): value = " + value);

                try
                {
                    if (value == null)
                    {
                        // Null clears the stored message id.
                        Api.SetField(API_MESSAGEID, value);
                    }
                    else if (value.StartsWith(ID_STRING))
                    {
                        // Hex parsing starts at index 3 to skip the "ID:" prefix. Any other prefix
                        // is rejected below.
                        byte[] barray = HexString.HexToBin(value, 3);
                        Api.SetField(API_MESSAGEID, barray);
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.set_()");
                }
            }

            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.get_()");

                String apiMessageId = null;
                byte[] apiMessageIdBytes = (byte[])Api.GetField(API_MESSAGEID);
                if (apiMessageIdBytes != null)
                {
                    // The capacity is two hex characters per byte plus three for "ID:". Example: a
                    // 12-byte id gives 27 characters.
                    StringBuilder sid = new StringBuilder(apiMessageIdBytes.Length * 2 + 3); // capacity: 2 chars per byte + ID_STRING
                    sid.Append(ID_STRING);
                    HexString.BinToHex(apiMessageIdBytes, 0, apiMessageIdBytes.Length, sid);
                    apiMessageId = sid.ToString();
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ApiMessageId.get_(): Returns: " + apiMessageId);
                if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.get_()");

                return apiMessageId;
            }
        }


        // ---- Array versions of parameters ----
        //
        // Setters take deep copies

        /// <summary>
        /// Provides access to the ApiMessageId field of the message as a Byte Array.
        /// </summary>
        public override byte[] ApiMessageIdAsBytes
        {
            set
            {
                if (value != null)
                {
                    // The array is copied so later changes by the caller do not reach the stored
                    // field.
                    byte[] b_copy = new byte[value.Length];
                    Array.Copy(value, 0, b_copy, 0, value.Length);
                    Api.SetField(API_MESSAGEID, b_copy);
                }
                else
                {
                    Api.SetField(API_MESSAGEID, null);
                }
            }
            get
            {
                byte[] messageid = (byte[])Api.GetField(API_MESSAGEID);

                if (messageid == null)
                {
                    return null;
                }
                // Returns a copy so the caller cannot change the stored id through the returned
                // array.
                byte[] buf = new byte[messageid.Length];
                Array.Copy(messageid, 0, buf, 0, messageid.Length);
                return buf;
            }
        }


        /// <summary>
        /// This specifies an application-defined string that identifies a message.
        /// This can be used to determine which outgoing messages the incoming message relates to.
        /// </summary>
        public String CorrelationId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.get_()");

                String correlationId = null;
                int correlationType = Api.GetChoiceField(API_CORRELATIONID_CH);

                if (correlationType == CORRELATIONID_STRINGVALUE)
                {
                    correlationId = (String)Api.GetField(API_CORRELATIONIDSTRING);
                }
                else if (correlationType == CORRELATIONID_BYTEVALUE)
                {
                    byte[] correlationIdBytes = (byte[])Api.GetField(API_CORRELATIONIDBYTES);

                    if (correlationIdBytes != null)
                    {
                        StringBuilder cid = new StringBuilder(correlationIdBytes.Length * 2 + 3); // capacity: 2 chars per byte + ID_STRING
                        cid.Append(ID_STRING);
                        HexString.BinToHex(correlationIdBytes, 0, correlationIdBytes.Length, cid);
                        correlationId = cid.ToString();
                    }
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.get_(): Returning: " + correlationId);
                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.get_()");

                return correlationId;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_(): value = " + value);

                try
                {
                    if ((value != null) && (value.StartsWith(ID_STRING)))
                    {
                        bool jms_compatible = false;
                        int value_length = value.Length;

                        // Ensure that there is an even number of characters after the "ID:"
                        // This will ensure that this correlation ID can be translated into a byte array.
                        if (((value_length - 3) % 2) != 0)
                        {
                            String errorString = nls.FormatResString("BAD_HEX_STRING_CWSIF0191", value);

                            if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_() : " + errorString);
                            throw new ArgumentException(errorString);
                        }

                        // Each character after "ID:" must parse as one hex digit, otherwise the
                        // whole value is rejected with the CWSIF0191 message.
                        for (int cur = 3; cur < value_length; cur++)
                        {
                            Char ch = value[cur];

                            try
                            {
                                // Only the parse success matters here; Convert.ToInt32 throws on a
                                // non-hex character and that throw is the test.
                                int baseint = Convert.ToInt32(ch.ToString(), 16);
                            }
                            catch (Exception)
                            {
                                String errorString = nls.FormatResString("BAD_HEX_STRING_CWSIF0191", value);

                                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_(): " + errorString);
                                throw new ArgumentException(errorString);
                            }
                            // Any upper-case hex digit marks the value for lower-casing below, so
                            // "ID:0A" is stored as "ID:0a".
                            if (Char.IsUpper(ch))
                                jms_compatible = true;
                        }
                        // Fix the text by setting it to lower case.
                        if (jms_compatible)
                        {
                            value = ID_STRING + value.Substring(3).ToLower();
                        }
                    }

                    // A value without the "ID:" prefix is stored as is, with no hex check.
                    if (value != null)
                    {
                        Api.SetField(API_CORRELATIONIDSTRING, value);
                    }
                    else
                    {
                        // A null value empties the correlation id choice, so neither the string
                        // nor the byte form stays set.
                        Api.SetChoiceField(API_CORRELATIONID_CH, CH_EMPTY);
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.set_()");
                }
            }
        }

        /// <summary>
        /// Provides access to the correlation identifier of the message as a Byte Array.
        /// </summary>
        public override byte[] CorrelationIdAsBytes
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationIdAsBytes.get_()");

                byte[] correlationIdBytes = null;
                int correlationType = Api.GetChoiceField(API_CORRELATIONID_CH);

                // A byte-valued correlation id is returned as a copy, so the caller cannot change
                // the stored array.
                if (correlationType == CORRELATIONID_BYTEVALUE)
                {
                    byte[] storedBytes = (byte[])Api.GetField(API_CORRELATIONIDBYTES);
                    correlationIdBytes = new byte[storedBytes.Length];
                    Array.Copy(storedBytes, 0, correlationIdBytes, 0, storedBytes.Length);
                }
                else if (correlationType == CORRELATIONID_STRINGVALUE)
                {
                    String correlationId = (String)Api.GetField(API_CORRELATIONIDSTRING);

                    // A string that starts with "ID:" is read as hex after the three-character
                    // prefix and turned back into the bytes it names.
                    if (correlationId.StartsWith(ID_STRING))
                    {
                        correlationIdBytes = HexString.HexToBin(correlationId, 3);
                    }
                    else
                    {
                        try
                        {
                            // The encoder was built to throw on invalid input, so a string that
                            // cannot be encoded as UTF-8 ends up in the catch below and is not
                            // silently altered.
                            correlationIdBytes = utf8Encoder_.GetBytes(correlationId);
                        }
                        catch (ArgumentException)
                        {
                            // Not valid UTF-8, so store each character as two bytes
                            correlationIdBytes = new byte[correlationId.Length * 2];
                            // Each UTF-16 char is written as two bytes, low byte first. Example:
                            // 'A' (0x0041) becomes 0x41, 0x00, so the array is twice the string
                            // length.
                            for (int cur = 0; cur < correlationId.Length; cur++)
                            {
                                ushort ch = Convert.ToUInt16(correlationId[cur]);
                                correlationIdBytes[cur * 2] = (byte)(ch & 0xFF);
                                correlationIdBytes[cur * 2 + 1] = (byte)((ch & 0xFF00) >> 8);
                            }
                        }
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationIdAsBytes.get_()");

                // Returns null when no correlation id is set.
                return correlationIdBytes;
            }

            set
            {
                if (value != null)
                {
                    // The bytes are copied before storing so the caller keeps ownership of its own
                    // array.
                    byte[] b_copy = new byte[value.Length];
                    Array.Copy(value, 0, b_copy, 0, value.Length);
                    Api.SetField(API_CORRELATIONIDBYTES, b_copy);
                }
                else
                {
                    // Null empties the correlation id choice, clearing both the byte and the
                    // string form.
                    Api.SetChoiceField(API_CORRELATIONID_CH, CH_EMPTY);
                }
            }
        }

        public sealed override System.Collections.IList ForwardRoutingPath
        {
            get
            {
                return base.ForwardRoutingPath;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ForwardRoutingPath.set_()");

                if (value != null)
                {
                    // Every element must be a non-null ISIDestinationAddress, checked before
                    // anything is stored, so a bad list leaves the path unchanged.
                    foreach (object o in value)
                    {
                        if (o == null)
                            throw new System.NullReferenceException();

                        if (!(o is ISIDestinationAddress))
                            throw new System.ArgumentException(o.ToString());
                    }
                }

                SetFRP(value);

                if (tc.EntryEnabled) Tr.Exit(tc, "ForwardRoutingPath.set_()");
            }
        }

        public sealed override System.Collections.IList ReverseRoutingPath
        {
            get
            {
                return base.ReverseRoutingPath;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReverseRoutingPath.set_()");

                if (value != null)
                {
                    // Same element rules as the forward routing path, checked before storing.
                    foreach (object o in value)
                    {
                        if (o == null)
                            throw new System.NullReferenceException();

                        if (!(o is ISIDestinationAddress))
                            throw new System.ArgumentException(o.ToString());
                    }
                }

                SetRRP(value);

                if (tc.EntryEnabled) Tr.Exit(tc, "ReverseRoutingPath.set_()");
            }
        }

        /// <summary>
        /// Provides access to the UserId field of the message.
        /// </summary>
        public String UserId
        {
            set
            {
                Api.SetField(API_USERID, value);
            }

            get
            {
                return (String)Api.GetField(API_USERID);
            }
        }


        /// <summary>
        /// Retrieves the format which describes the format of this attribute type.
        /// 
        /// Allowable values are:-
        /// 
        /// RFH
        /// XML
        /// 
        /// </summary>
        public String Format
        {
            set
            {
                jmo_.PayloadPart.SetField(PAYLOAD_FORMAT, value);
            }

            get
            {
                return (String)jmo_.PayloadPart.GetField(PAYLOAD_FORMAT);
            }
        }


        /// <summary>
        /// This method returns the ConnectionUuid field of the message as a SIBUuid12
        /// </summary>

        public override SIBUuid12 ConnectionUuid
        {
            set
            {
                if (value != null)
                {
                    // Stored as bytes and rebuilt as a new SIBUuid12 on each read.
                    Api.SetField(API_CONNECTIONUUID, value.ToByteArray());
                }
                else
                {
                    Api.SetField(API_CONNECTIONUUID, null);
                }
            }

            get
            {
                byte[] result = (byte[])Api.GetField(API_CONNECTIONUUID);

                if (result != null)
                {
                    return new SIBUuid12(result);
                }
                return null;
            }
        }

        public override String ApiUserId
        {
            get { return UserId; }
            set { UserId = value; }
        }

        // Unlikely to be set by application but must be done for both inbound
        // and outbound messages.
        public virtual PersistenceType JmsDeliveryMode
        {
            // When no explicit delivery mode is stored, the value is derived from Reliability.
            get { return (Hdr2.GetChoiceField(HDR2_JMSDELIVERYMODE_CH) == CH_EMPTY) ? this.DerivedJmsDeliveryMode : ((PersistenceType)Hdr2.GetField(HDR2_JMSDELIVERYMODE)); }
            // The setter does nothing, so this value comes only from the stored field or from
            // derivation.
            set { return; }
        }

        public virtual long JmsExpiration
        {
            // When no explicit expiration is stored, it is derived from Timestamp plus TimeToLive.
            get { return (Hdr2.GetChoiceField(HDR2_JMSEXPIRATION_CH) == CH_EMPTY) ? this.DerivedJmsExpiration : ((long)Hdr2.GetField(HDR2_JMSEXPIRATION)); }
            set { return; }
        }

        public virtual byte[] JmsDestination
        {
            get { return (byte[])Hdr2.GetField(HDR2_JMSDESTINATION); }
            set { return; }
        }

        public virtual byte[] JmsReplyTo
        {
            get { return (byte[])Hdr2.GetField(HDR2_JMSREPLYTO); }
            set { return; }
        }

        public virtual String JmsType
        {
            // When no explicit JMS type is stored, Format is returned instead.
            get { return (Hdr2.GetChoiceField(HDR2_JMSTYPE_CH) == CH_EMPTY) ? this.DerivedJmsType : ((String)Hdr2.GetField(HDR2_JMSTYPE)); }
            set { Hdr2.SetField(HDR2_JMSTYPE, value); }
        }

        public virtual bool JmsRedelivered
        {
            // True once the redelivered count is above zero.
            get { return (this.RedeliveredCount > 0) ? (true) : (false); }
            set { return; }
        }

        public virtual Int32 JmsXDeliveryCount
        {
            // Zero until an arrival timestamp is set, and after that one more than the redelivered
            // count. Example: count 2 gives 3.
            get { return (CurrentMEArrivalTimestamp != 0) ? (this.RedeliveredCount + 1) : (0); }
            set { return; }
        }

        public virtual String JmsXAppId
        {
            get
            {
                // The choice says whether the app id is held as an index into
                // MfpConstants.JMSXAPPIDS or as a string.
                switch (Hdr2.GetChoiceField(HDR2_XAPPID_CH))
                {
                    case CH_EMPTY:
                        {
                            return null;
                        }
                    case HDR2_XAPPID_ENUM:
                        {
                            try
                            {
                                // An index outside the table is reported through FFDC and yields
                                // null rather than throwing.
                                return MfpConstants.JMSXAPPIDS[(Byte)Hdr2.GetField(17)];
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.JsApiHdrsImpl.JmsXAppId_get", "XMS_MFP_8", this);
                                return null;
                            }
                        }
                    default:
                        {
                            return (String)Hdr2.GetField(18);
                        }
                }
            }

            set { Hdr2.SetField(18, value); }
        }

        internal PersistenceType DerivedJmsDeliveryMode
        {
            get { return PersistenceTypeMapping.ReliabilityToPersistence(this.Reliability); }
        }

        internal long DerivedJmsExpiration
        {
            get
            {
                long timestamp = this.Timestamp;

                // A zero timestamp means not yet stamped, and gives expiry 0. A zero TTL means
                // never expire, and also gives expiry 0. Example: timestamp
                // 1000 with TTL 500 gives 1500.
                long ttl = TimeToLive;
                return ((timestamp == 0) || (ttl == 0)) ? (0) : (timestamp + ttl);
            }
        }

        internal String DerivedJmsType
        {
            get { return Format; }
        }

        // Method to validate the discriminator String supplied by an application.
        private Boolean IsValidDiscriminator(String s)
        {
            // Discriminator must not contain a ':' or a '*'
            if ((s.IndexOf(':') != -1) ||
                (s.IndexOf('*') != -1))
            {
                return false;
            }

            // An empty string skips the leading-character check and, having no '/', is accepted.
            int slen = s.Length;
            if (slen > 0)
            {
                // Must not start with a '/' or '.'
                if ((s[0] == '/') || (s[0] == '.'))
                {
                    return false;
                }
            }
            // Step through '/'s in the text and fail if we find any which are followed
            // by '/' at the end of the string or immediately preceeded by a '/' or '.'.
            int slash = s.IndexOf('/');
            // The post-increment moves the index past each '/' found, so the loop ends when
            // IndexOf returns -1. Example: "a//b" finds '/' at 1, checks index 2, sees '/' and
            // fails.
            while (slash++ != -1)
            {
                // A slash at the very end, or one followed by another '/' or a '.', makes the
                // discriminator invalid. "a/b" passes, "a/" and "a/.b" fail.
                if ((slash == slen) ||
                    (s[slash] == '/') ||
                    (s[slash] == '.'))
                {
                    return false;
                }
                // The search resumes from the character after the slash just checked, so each '/'
                // is visited once.
                slash = s.IndexOf('/', slash);
            }

            return true;
        }

        /// <summary>
        /// Clears the reply reliability, reply time to live, reply priority and
        /// reply discriminator fields of the message.
        /// </summary>
        public override void ClearReplyFields()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearReplyFields");

            // Emptying the choice fields makes the reply getters return their unset values: -1,
            // NotSpecified or null.
            Api.SetChoiceField(API_REPLYREL_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYTTL_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYPRIOR_CH, CH_EMPTY);
            Api.SetChoiceField(API_REPLYDISC_CH, CH_EMPTY);

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearReplyFields");
        }

        // drops just the message payload on this object. Actual work dependent on ME vs Lp.
        public abstract override void ClearMessagePayload();
    }
}
