/*
 * Carries the addressing and delivery properties of one XMS message, each paired with a flag
 * saying whether it was supplied. The IMessage constructor fills every property from a received
 * message, while the parameterless one leaves all flags false so a caller can set only what it
 * needs. ConvertToReply derives, from a request's details, the details its reply is expected to
 * carry. SendProperties groups priority, time-to-live and delivery mode, and one instance can be
 * shared between a request and the reply derived from it.
 */
using System;
using IBM.XMS;
namespace IBM.XMS.WCF
{
    /// <summary>
    /// Class to contain the properties of an XMS message needed to build
    /// one or to retrieve data from one.
    /// </summary>
    public class XmsMessageDetails
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsMessageDetails));

        /// <summary>
        /// Each value field is paired with a Set flag. For reference-typed values the setter
        /// derives the flag from non-null, so assigning null clears it again. The two report-option
        /// booleans are flagged on any assignment, including false.
        /// </summary>
        IDestination destination_;
        bool destinationSet_ = false;
        IDestination replyDestination_;
        bool replyDestinationSet_ = false;
        String msgId_;
        bool msgIdSet_ = false;
        String correlId_;
        bool correlIdSet_ = false;
        bool reportOptionPassMsgId_;
        bool reportOptionPassMsgIdSet_ = false;
        bool reportOptionPassCorrelId_;
        bool reportOptionPassCorrelIdSet_ = false;
        SendProperties sendProperties_;
        bool sendPropertiesSet_ = false;

        internal XmsMessageDetails()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsMessageDetails()");
            if (trace_.EntryEnabled) trace_.Exit("<init>XmsMessageDetails()");
        } // End of <init>XmsMessageDetails()

        /// <summary>
        /// Fills every property through its setter, so the reference-typed flags are true only for
        /// values the message actually carries. SendPropertiesSet and both report-option flags
        /// always end up true.
        /// </summary>
        internal XmsMessageDetails(IMessage xmsMessage)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsMessageDetails(IMessage)", xmsMessage);
            Destination = xmsMessage.JMSDestination;
            ReplyDestination = xmsMessage.JMSReplyTo;
            MessageId = xmsMessage.JMSMessageID;
            CorrelationId = xmsMessage.JMSCorrelationID;
            // JMSExpiration of zero means the message never expires, so it stays zero; otherwise
            // the lifetime is measured from the send timestamp. Example: expiration 5000 and
            // timestamp 1000 give 4000.
            long expiry = (xmsMessage.JMSExpiration != 0 ? xmsMessage.JMSExpiration - xmsMessage.JMSTimestamp : 0);
            // The JMS delivery mode is cast straight to the DeliveryMode enum, so the mapping
            // rests on their numeric values lining up.
            SendProperties = new SendProperties(
                xmsMessage.JMSPriority,
                expiry,
                (DeliveryMode)xmsMessage.JMSDeliveryMode);
            // A report option counts as on only when the string property equals the decimal text
            // of the MQ constant. A property holding any other value, or null, compares unequal
            // and gives false, while the Set flag still becomes true.
            ReportOptionPassMsgId = ((int)IBM.WMQ.MQC.MQRO_PASS_MSG_ID).ToString().Equals(((IPropertyContext)xmsMessage).GetStringProperty("JMS_IBM_Report_Pass_Msg_ID"));
            ReportOptionPassCorrelId = ((int)IBM.WMQ.MQC.MQRO_PASS_CORREL_ID).ToString().Equals(((IPropertyContext)xmsMessage).GetStringProperty("JMS_IBM_Report_Pass_Correl_ID"));
            if (trace_.EntryEnabled) trace_.Exit("<init>XmsMessageDetails(IMessage)");
        } // End of <init>XmsMessageDetails(IMessage)

        /* Getters & Setters */

        internal IDestination Destination
        {
            get
            {
                return destination_;
            }
            set
            {
                destinationSet_ = (value != null);
                destination_ = value;
            }
        }

        internal bool DestinationSet
        {
            get
            {
                return destinationSet_;
            }
        }

        internal IDestination ReplyDestination
        {
            get
            {
                return replyDestination_;
            }
            set
            {
                replyDestinationSet_ = (value != null);
                replyDestination_ = value;
            }
        }

        internal bool ReplyDestinationSet
        {
            get
            {
                return replyDestinationSet_;
            }
        }

        internal String MessageId
        {
            get
            {
                return msgId_;
            }
            set
            {
                msgIdSet_ = (value != null);
                msgId_ = value;
            }
        }

        /// <summary>
        /// Returns null when no message ID is set; otherwise it passes the stored ID string to
        /// RequestIdGenerator.Hex2Bin and returns that result.
        /// </summary>
        internal byte[] MessageIdAsBytes
        {
            get
            {
                if (!msgIdSet_) return null;
                return RequestIdGenerator.Hex2Bin(msgId_);
            }
        }

        internal bool MessageIdSet
        {
            get
            {
                return msgIdSet_;
            }
        }

        internal String CorrelationId
        {
            get
            {
                return correlId_;
            }
            set
            {
                correlIdSet_ = (value != null);
                correlId_ = value;
            }
        }

        internal bool CorrelationIdSet
        {
            get
            {
                return correlIdSet_;
            }
        }

        internal SendProperties SendProperties
        {
            get
            {
                return sendProperties_;
            }
            set
            {
                sendPropertiesSet_ = (value != null);
                sendProperties_ = value;
            }
        }

        internal bool SendPropertiesSet
        {
            get
            {
                return sendPropertiesSet_;
            }
        }

        internal bool ReportOptionPassMsgId
        {
            get
            {
                return reportOptionPassMsgId_;
            }
            set
            {
                reportOptionPassMsgIdSet_ = true;
                reportOptionPassMsgId_ = value;
            }
        }

        internal bool ReportOptionPassMsgIdSet
        {
            get
            {
                return reportOptionPassMsgIdSet_;
            }
        }

        internal bool ReportOptionPassCorrelId
        {
            get
            {
                return reportOptionPassCorrelId_;
            }
            set
            {
                reportOptionPassCorrelIdSet_ = true;
                reportOptionPassCorrelId_ = value;
            }
        }

        internal bool ReportOptionPassCorrelIdSet
        {
            get
            {
                return reportOptionPassCorrelIdSet_;
            }
        }

        /* End of Getters & Setters */

        /*
         * Convert 'this' into one that we would expect on a queue where it is
         * a reply to 'this'.
         * Internal Use Only
         */
        internal XmsMessageDetails ConvertToReply()
        {
            if (trace_.EntryEnabled) trace_.Entry("ConvertToReply()");
            // The result starts with every flag false, so anything not assigned below, such as
            // ReplyDestination, reads as unset.
            XmsMessageDetails rc = new XmsMessageDetails();
            // The request's reply-to becomes the reply's destination; if the request had none, the
            // reply's DestinationSet is false.
            rc.Destination = ReplyDestination;
            // The same SendProperties object is assigned rather than a copy, so a change made
            // through either instance is seen by both.
            rc.SendProperties = SendProperties;
            // Without the pass-correlation-ID option, the request's message ID becomes the reply's
            // correlation ID; with the option, the request's own correlation ID is carried over.
            // Example: message ID "A1" and correlation ID "B2" give "A1" without the option and
            // "B2" with it. ReplyHelper matches incoming replies on the received correlation ID.
            rc.CorrelationId = ReportOptionPassCorrelId ? CorrelationId : MessageId;
            // Without the pass-message-ID option the reply's message ID is left unset, so its
            // MessageIdSet stays false.
            if (ReportOptionPassMsgId)
            {
                rc.MessageId = MessageId;
            }
            if (trace_.EntryEnabled) trace_.Exit("ConvertToReply()", rc);
            return rc;
        } // End of ConvertToReply()

    } // End of XmsMessageDetails

    /// <summary>
    /// Class to hold JMS message send properties.
    /// </summary>
    class SendProperties
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(SendProperties));

        private int priority_;
        private long timeToLive_;
        private DeliveryMode deliveryMode_;

        /// <summary>
        /// The time-to-live holds whatever the caller passes; the message constructor passes an
        /// expiry relative to the send timestamp, or zero.
        /// </summary>
        internal SendProperties(int priority, long timeToLive, DeliveryMode deliveryMode)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>SendProperties(int,long,DeliveryMode)", priority, timeToLive, deliveryMode);
            this.priority_ = priority;
            this.timeToLive_ = timeToLive;
            this.deliveryMode_ = deliveryMode;
            if (trace_.EntryEnabled) trace_.Exit("<init>SendProperties(int,long,DeliveryMode)");
        } // End of <init>SendProperties(int,long,DeliveryMode)

        /// <summary>
        /// These properties have no Set flags and no validation: each setter stores the value as
        /// given.
        /// </summary>
        internal int Priority
        {
            get
            {
                return priority_;
            }
            set
            {
                priority_ = value;
            }
        }

        internal long TimeToLive
        {
            get
            {
                return timeToLive_;
            }
            set
            {
                timeToLive_ = value;
            }
        }

        internal DeliveryMode DeliveryMode
        {
            get
            {
                return deliveryMode_;
            }
            set
            {
                deliveryMode_ = value;
            }
        }

    } // class SendProperties

} // end of namespace IBM.XMS.WCF
