using IBM.XMS;
using IBM.XMS.Util;
using WmqiEnvelopAccess = IBM.XMS.Formats.MFP.Schema.WmqiEnvelopAccess;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the QopUpdate message.
  // </summary>
  // Description
  //   This is a message sent by the client to the broker to update 
  //   the qop for a subscription.
  internal class WmqiQopUpdateMessageImpl : WmqiAdminMessageImpl, IWmqiQopUpdateMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiQopUpdateMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiQopUpdateMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiQopUpdateMessageImpl(int flag) : base(flag)
    {
      // Selects the qopUpdate payload, then defaults both fields so the length can be computed.
      jmo_.SetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_qopUpdate);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.QopCode = 0;
      this.Subject = null;
    }

    // for internal use
    internal WmqiQopUpdateMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

    ///<summary> Return true length if possible, else estimate in bytes
    ///
    /// This should be at least as long as the real length
    ///</summary>
    protected override int GuessPayloadLength
    {
      get
      {
        // A fixed estimate that does not depend on the Subject length.
        return 61;
      }
    }

    /// <summary>
    /// The stored object is unboxed straight to byte. Any other stored type throws
    /// InvalidCastException.
    /// </summary>
    public byte QopCode
    {
      get 
      {
        return (byte)jmo_.GetField((int)WmqiEnvelopAccess.WmqiEnvelop.qopUpdateMessage.qopCode);
      }
      set 
      {
        jmo_.SetField((int)WmqiEnvelopAccess.WmqiEnvelop.qopUpdateMessage.qopCode, value);
      }
    }
   
    public string Subject
    {
      get 
      {
        return (string)jmo_.GetField((int)WmqiEnvelopAccess.WmqiEnvelop.qopUpdateMessage.subject);
      }
      set 
      {
        jmo_.SetField((int)WmqiEnvelopAccess.WmqiEnvelop.qopUpdateMessage.subject, value);
      }
    }
  }
}
