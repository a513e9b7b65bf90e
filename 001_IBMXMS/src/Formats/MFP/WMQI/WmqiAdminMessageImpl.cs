using IBM.XMS.Util;
using WmqiMsgObject = IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject;
using WmqiEnvelopAccess = IBM.XMS.Formats.MFP.Schema.WmqiEnvelopAccess;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // Description
  //   This class implements WmqiAdminMessage. Descendant classes
  //   implement the other actual Admin Message interfaces.
  internal class WmqiAdminMessageImpl : WmqiMessageImpl, IWmqiAdminMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiAdminMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiAdminMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiAdminMessageImpl(int flag) : base(flag)
    {
      // Marks the payload as admin. Subclass constructors run after this one and overwrite the
      // choice with their own payload kind.
      jmo_.SetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_admin);
    }

    // for internal use
    internal WmqiAdminMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

    /// <summary>
    /// The estimate is the envelope length plus each subclass's payload guess. An underestimate
    /// risks buffers that are too small.
    /// </summary>
    public override int ApproximateLength
    {
      get 
      {
        return base.ApproximateLength + GuessPayloadLength;
      }
    }

    ///<summary> Return true length if possible, else estimate in bytes
    ///
    /// This should be at least as long as the real length
    ///</summary>
    protected virtual int GuessPayloadLength
    {
      // Admin messages without a payload of their own add 0 bytes.
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// Fixed for the whole admin family.
    /// </summary>
    public override MessageType JsMessageType
    {
      get 
      {
        return MessageType.WMQIAdmin;
      }
      // Assignments are ignored silently so that the type cannot change.
      set  // No good - it's immutable
      {
      }
    }
  }
}
