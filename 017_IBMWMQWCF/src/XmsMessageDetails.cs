/*
 * Carries the addressing and delivery details of an XMS message: destinations, message and
 * correlation IDs, report-pass options and send properties. Each value has a companion flag
 * telling whether it was given, so callers can apply only the values that were supplied. One
 * constructor copies the details from a received message, and ConvertToReply turns those request
 * details into the details for its reply.
 */
using System;
using System.ServiceModel;
using IBM.XMS;

namespace IBM.WMQ.WCF {
  public class XmsMessageDetails {
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsMessageDetails));

    /// <summary>
    /// Each field is paired with a ...Set flag. For reference values the setter sets the flag only
    /// for non-null, so assigning null clears it again.
    /// </summary>
    private IDestination destination_;
    private bool destinationSet_;
    private IDestination replyDestination_;
    private bool replyDestinationSet_;
    private string msgId_;
    private bool msgIdSet_;
    private string correlId_;
    private bool correlIdSet_;
    private bool reportOptionPassMsgId_;
    private bool reportOptionPassMsgIdSet_;
    private bool reportOptionPassCorrelId_;
    private bool reportOptionPassCorrelIdSet_;
    private SendProperties sendProperties_;
    private bool sendPropertiesSet_;


    internal XmsMessageDetails() {
      if(trace_.EntryEnabled) { trace_.Entry("<init>" + nameof(XmsMessageDetails) + "()"); }
      if(trace_.EntryEnabled) { trace_.Exit("<init>" + nameof(XmsMessageDetails) + "()"); }
    }

    /// <summary>
    /// Every detail is assigned through the property setters, so the Set flags reflect what the
    /// message actually held.
    /// </summary>
    internal XmsMessageDetails(IMessage xmsMessage) {
      if(trace_.EntryEnabled) { trace_.Entry("<init>" + nameof(XmsMessageDetails) + "(IMessage)", new object[] { xmsMessage }); }
      Destination = xmsMessage.JMSDestination;
      ReplyDestination = xmsMessage.JMSReplyTo;
      MessageId = xmsMessage.JMSMessageID;
      CorrelationId = xmsMessage.JMSCorrelationID;
      // An expiration of 0 means no expiry and stays 0; otherwise the timestamp is taken from it,
      // e.g. 31000 - 1000 gives 30000.
      long expiry = (xmsMessage.JMSExpiration == 0) ? 0 : xmsMessage.JMSExpiration - xmsMessage.JMSTimestamp;
      SendProperties = new SendProperties(xmsMessage.JMSPriority, expiry, xmsMessage.JMSDeliveryMode);
      // Each option is on only when its string property equals the text "128" or "64" exactly. A
      // missing property or any other value leaves it false, though the setter still marks the
      // option as set.
      ReportOptionPassMsgId = 128.ToString().Equals(((IPropertyContext)xmsMessage).GetStringProperty("JMS_IBM_Report_Pass_Msg_ID"));
      ReportOptionPassCorrelId = 64.ToString().Equals(((IPropertyContext)xmsMessage).GetStringProperty("JMS_IBM_Report_Pass_Correl_ID"));
      if(trace_.EntryEnabled) { trace_.Exit("<init>" + nameof(XmsMessageDetails) + "(IMessage)"); }
    }

    internal IDestination Destination {
      get {
        return destination_;
      }
      set {
        destinationSet_ = (value != null);
        destination_ = value;
      }
    }

    internal bool DestinationSet {
      get {
        return destinationSet_;
      }
    }

    internal IDestination ReplyDestination {
      get {
        return replyDestination_;
      }
      set {
        replyDestinationSet_ = (value != null);
        replyDestination_ = value;
      }
    }

    internal bool ReplyDestinationSet {
      get {
        return replyDestinationSet_;
      }
    }

    internal string MessageId {
      get {
        return msgId_;
      }
      set {
        msgIdSet_ = (value != null);
        msgId_ = value;
      }
    }

    /// <summary>
    /// Returns null when no ID is set instead of converting; otherwise the stored string goes
    /// through RequestIdGenerator.Hex2Bin.
    /// </summary>
    internal byte[] MessageIdAsBytes {
      get {
        if(!msgIdSet_) {
          return null;
        }
        return RequestIdGenerator.Hex2Bin(msgId_);
      }
    }

    internal bool MessageIdSet {
      get {
        return msgIdSet_;
      }
    }

    internal string CorrelationId {
      get {
        return correlId_;
      }
      set {
        correlIdSet_ = (value != null);
        correlId_ = value;
      }
    }

    internal bool CorrelationIdSet {
      get {
        return correlIdSet_;
      }
    }

    internal SendProperties SendProperties {
      get {
        return sendProperties_;
      }
      set {
        sendPropertiesSet_ = (value != null);
        sendProperties_ = value;
      }
    }

    internal bool SendPropertiesSet {
      get {
        return sendPropertiesSet_;
      }
    }

    internal bool ReportOptionPassMsgId {
      get {
        return reportOptionPassMsgId_;
      }
      // Unlike the reference properties, assigning any value, false included, marks the option as
      // set.
      set {
        reportOptionPassMsgIdSet_ = true;
        reportOptionPassMsgId_ = value;
      }
    }

    internal bool ReportOptionPassMsgIdSet {
      get {
        return reportOptionPassMsgIdSet_;
      }
    }

    internal bool ReportOptionPassCorrelId {
      get {
        return reportOptionPassCorrelId_;
      }
      set {
        reportOptionPassCorrelIdSet_ = true;
        reportOptionPassCorrelId_ = value;
      }
    }

    internal bool ReportOptionPassCorrelIdSet {
      get {
        return reportOptionPassCorrelIdSet_;
      }
    }

    /// <summary>
    /// Builds a fresh details object aimed at the request's reply destination. The SendProperties
    /// instance is shared, not copied, so changing it on the reply also changes it here. The
    /// correlation ID is the request's correlation ID when pass-correlation is on, and the
    /// request's message ID otherwise. The message ID carries over only with pass-message-ID and
    /// stays unset otherwise.
    /// </summary>
    internal XmsMessageDetails ConvertToReply() {
      if(trace_.EntryEnabled) { trace_.Entry(nameof(ConvertToReply) + "()"); }
      XmsMessageDetails replyMsg = new XmsMessageDetails();
      replyMsg.Destination = ReplyDestination;
      replyMsg.SendProperties = this.SendProperties;
            if (ReportOptionPassCorrelId)
            {
                replyMsg.CorrelationId = CorrelationId;
            } else {
                replyMsg.CorrelationId = this.MessageId;
            }
      if(ReportOptionPassMsgId) {
        replyMsg.MessageId = this.MessageId;
      }
      if(trace_.EntryEnabled) { trace_.Exit(nameof(ConvertToReply) + "()", replyMsg); }
      return replyMsg;
    }
  }
}
