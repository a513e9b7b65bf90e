/*
 * Holds the reply-relevant details of a received MQMessage (request destination, reply-to queue,
 * message and correlation ids, report options, expiry, priority and persistence), pairing most
 * values with a flag that records whether it was given. The two-argument constructor fills these
 * from a request message, and ConvertToReply builds a new instance whose Destination is the
 * request's reply queue and whose MQMessageDescriptor is marked as a reply carrying the copied
 * expiry, persistence and priority. The id setters copy into arrays that must already exist, so
 * the constructor sizes those arrays before assigning the ids.
 */
using System;
using IBM.WMQ;

namespace IBM.WMQ.WCF
{

    /// <summary>
    /// Message details taken from an MQMessage.
    /// </summary>
    /// 
    public class WmqMessageDetails
    {
        public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqMessageDetails.cs";

        /// <summary>
        /// Each value with a matching ...Set_ flag is written through a setter that also updates
        /// the flag, so callers can tell "not given" apart from a default value.
        /// </summary>
        private string destination_;
        private bool destinationSet_;

        private string replyDestination_;
        private bool replyDestinationSet_;

        private byte[] msgId_;
        private bool msgIdSet_;

        private byte[] correlId_;
        private bool correlIdSet_;

        private bool reportOptionPassMsgId_;
        private bool reportOptionPassMsgIdSet_;

        private bool reportOptionPassCorrelId_;
        private bool reportOptionPassCorrelIdSet_;

        private int priority_;
        private int expiry_;
        private int persistence_;

        /// <summary>
        /// Only assigned on the instance that ConvertToReply creates; it stays null on request-side
        /// instances.
        /// </summary>
        private MQMessageDescriptor replyMqmd;

        /// <summary>
        /// Object identifier
        /// </summary>
        protected string objectId = string.Empty;

        // Trace helper
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqMessageDetails));

        /// <summary>
        /// Internal default constructor
        /// </summary>
        /// 
        internal WmqMessageDetails()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>WmqMessageDetails()");
            }
            
            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>WmqMessageDetails()");
            }
        }

        /// <summary>
        /// Internal constructor. Converts the MQMessage object into WmqMessageDetails object.
        /// </summary>
        /// <param name="mqMessage">The mq message</param>
        /// <param name="dstn">Request destination name</param>
        /// 
        internal WmqMessageDetails(MQMessage mqMessage, string dstn)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>WmqMessageDetails(IBM.WMQ.MQMessage,String)", new object[] { mqMessage, dstn });
            }

            // Joins the runtime type name with the hash code as eight hex digits, e.g. hash 255
            // gives "...#000000FF".
            objectId=GetType()+"#"+GetHashCode().ToString("X8");
            Destination = dstn;

            ReplyDestination = mqMessage.ReplyToQueueName;
            
            // Both arrays are sized to the incoming ids because the MessageId and CorrelationId
            // setters copy into the existing arrays; without this allocation the CopyTo calls
            // would have no target.
            correlId_ = new byte[mqMessage.CorrelationId.Length];
            msgId_ = new byte[mqMessage.MessageId.Length];

            MessageId = mqMessage.MessageId;
            CorrelationId = mqMessage.CorrelationId;

            if (trace_.DebugEnabled)
            {
                trace_.Debug("WmqMessageDetails MessageId - " + System.Text.Encoding.ASCII.GetString(MessageId));
                trace_.Debug("WmqMessageDetails CorrelationId - " + System.Text.Encoding.ASCII.GetString(CorrelationId));
            }
            //LOSS OF ACCURACY HERE
            expiry_ = mqMessage.Expiry != -1 ? Math.Max(1, mqMessage.Expiry - (mqMessage.PutDateTime.Millisecond / 100)) : mqMessage.Expiry;
            // Unlike expiry above, which subtracts the put time's millisecond part divided by 100
            // and floors at 1 (e.g. 50 with 700 ms becomes 43; -1 stays -1), priority and
            // persistence are copied unchanged.
            priority_ = mqMessage.Priority;
            persistence_ = mqMessage.Persistence;
            // Report is a bit mask, so each option is tested with a bitwise AND; assigning through
            // the property also marks the option as set, whether the bit is on or off.
            ReportOptionPassMsgId = (mqMessage.Report & IBM.WMQ.MQC.MQRO_PASS_MSG_ID) > 0;
            ReportOptionPassCorrelId = (mqMessage.Report & IBM.WMQ.MQC.MQRO_PASS_CORREL_ID) > 0;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>WmqMessageDetails(IBM.WMQ.MQMessage,String)");
            }
        }


        internal MQMessageDescriptor ReplyMqmd
        {
            get { return replyMqmd; }
        }

        #region Public properties

        internal string Destination
        {
            get { return destination_; }
            set
            {
                // Only null clears the flag; an empty string still counts as set.
                destinationSet_ = value == null ? false : true;
                destination_ = value;
            }
        }

        internal bool DestinationSet
        {
            get { return destinationSet_; }
        }

        internal string ReplyDestination
        {
            get { return replyDestination_; }
            set
            {
                // On null, the flag is cleared but the previously stored name is kept; non-null
                // names are stored trimmed of surrounding whitespace.
                replyDestinationSet_ = value == null ? false : true;

                if (replyDestinationSet_)
                {
                    replyDestination_ = value.Trim();
                }
            }
        }

        internal bool ReplyDestinationSet
        {
            get { return replyDestinationSet_; }
        }

        internal byte[] MessageId
        {
            get { return msgId_; }
            set
            {
                // A null or empty array clears the flag, but CopyTo still runs: a null value
                // throws, and a value longer than msgId_ does not fit.
                msgIdSet_ = (value == null || value.Length == 0) ? false : true;
                value.CopyTo(msgId_, 0);
            }
        }

        internal bool MessageIdSet
        {
            get { return msgIdSet_; }
        }

        internal byte[] CorrelationId
        {
            get { return correlId_; }
            set
            {
                correlIdSet_ = (value == null || value.Length == 0) ? false : true;
                value.CopyTo(correlId_, 0);
            }
        }

        internal string CorrelationIdString
        {
            get { return RequestIdGenerator.Bin2Hex(correlId_); }
        }

        internal bool CorrelationIdSet
        {
            get { return correlIdSet_; }
        }


        internal bool ReportOptionPassMsgId
        {
            get { return reportOptionPassMsgId_; }
            set
            {
                reportOptionPassMsgIdSet_ = true;
                reportOptionPassMsgId_ = value;
            }
        }

        internal bool ReportOptionPassMsgIdSet
        {
            get { return reportOptionPassMsgIdSet_; }
        }

        internal bool ReportOptionPassCorrelId
        {
            get { return reportOptionPassCorrelId_; }
            set
            {
                reportOptionPassCorrelIdSet_ = true;
                reportOptionPassCorrelId_ = value;
            }
        }

        internal bool ReportOptionPassCorrelIdSet
        {
            get { return reportOptionPassCorrelIdSet_; }
        }
        #endregion public properties


        /// <summary>
        /// internal method to create a WmqMessageDetails reply object from a request WmqMessageDetails object.
        /// </summary>
        /// <returns>WmqMessageDetails type reply object</returns>
        /// 
        internal WmqMessageDetails ConvertToReply()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ConvertToReply()");
            }

            // The default constructor leaves objectId empty and the id arrays null; only the
            // descriptor and destination are filled here.
            WmqMessageDetails replyDetails = new WmqMessageDetails();
            replyDetails.replyMqmd = new MQMessageDescriptor();

            replyDetails.replyMqmd.MsgType = IBM.WMQ.MQC.MQMT_REPLY;
            // If the request had no reply queue, the reply's DestinationSet stays false.
            replyDetails.Destination = ReplyDestination;

            replyDetails.ReplyMqmd.Expiry = expiry_;
            replyDetails.ReplyMqmd.Persistence = persistence_;
            replyDetails.ReplyMqmd.Priority = priority_;

            // With pass-correl-id the reply echoes the request's correlation id; otherwise the
            // request's message id becomes the reply's correlation id. For example, a request with
            // MsgId A and CorrelId B and no report options gives a reply CorrelId of A.
            replyDetails.ReplyMqmd.CorrelId = ReportOptionPassCorrelId ? CorrelationId : MessageId;
            // Without pass-msg-id the descriptor's MsgId is left at whatever MQMessageDescriptor
            // sets by default.
            if (ReportOptionPassMsgId)
            {
                replyDetails.ReplyMqmd.MsgId = MessageId;
            }

            if (trace_.DebugEnabled)
            {
                trace_.Debug("Reply msg, MessageId- " + System.Text.Encoding.ASCII.GetString(MessageId));
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("ConvertToReply()", replyDetails);
            }

            return replyDetails;
        }

    } // end of class WmqMessageDetails
}
