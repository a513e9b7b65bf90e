using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the ReleaseReply message.
  // </summary>
  // Description
  //   This is a message received by the client for releasing a reliable 
  //   subscription.
  internal class WmqiReleaseReplyImpl : WmqiAdminMessageImpl, IWmqiReleaseReply
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiReleaseReplyImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiReleaseReplyImpl() : base()
    {
    }

    // for internal use
    internal WmqiReleaseReplyImpl(int flag) : base(flag)
    {
      // Selects the releaseReply payload. All five fields get defaults so the length can be
      // computed.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_releaseReply);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.ReleasePrefix = 0;
      this.SrcCellFrom = null;
      this.SrcCellTo = null;
      this.DstCellFrom = null;
      this.DstCellTo = null;
    }

    // for internal use
    internal WmqiReleaseReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // 4 * 50 = 200 bytes allowed for the four cell strings.
        int proto_reliability_guess_bytes = 4 * 50;
        // 8 + 200 = 208, the same estimate as for Ack.
        return 2 * 4 + proto_reliability_guess_bytes;
      }
    }

    /// <summary>
    /// Stored as a 64-bit field.
    /// </summary>
    public long ReleasePrefix
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.releasePrefix);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.releasePrefix, value);
      }
    }

    public string SrcCellFrom
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.srcCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.srcCellFrom, value);
      }
    }

    public string SrcCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.srcCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.srcCellTo, value);
      }
    }

    public string DstCellFrom
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.dstCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.dstCellFrom, value);
      }
    }

    public string DstCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.dstCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.releaseReply.dstCellTo, value);
      }
    }
  }
}
