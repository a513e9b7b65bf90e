using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the PreValue message.
  // </summary>
  // Description
  //   This is an internal message so users will not see this message.
  internal class WmqiPreValueMessageImpl : WmqiAdminMessageImpl, IWmqiPreValueMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiPreValueMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiPreValueMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiPreValueMessageImpl(int flag) : base(flag)
    {
      // Selects the preValue payload. All six fields get defaults so the length can be computed.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_preValue);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.LPrefix = 0;
      this.FinalPrefix = 0;
      this.StartStamp = 0;
      this.EndStamp = 0;
      this.SrcCellFrom = null;
      this.SrcCellTo = null;
    }

    // for internal use
    internal WmqiPreValueMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // For 8 bit strings SIBJMSBuffer encodes to UTF-8 which doubles the byte length. See SIBJMSBuffer.cs
        int proto_reliability_guess_bytes = 2 + 2 * 57;
        // 4 * 4 = 16 for the numeric fields, plus 2 + 2 * 57 = 116 for strings, 132 in total.
        return 4 * 4 + proto_reliability_guess_bytes;
      }
    }

    /// <summary>
    /// Every long in this message is a 64-bit field stored through jmo_.
    /// </summary>
    public long LPrefix
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.lPrefix);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.lPrefix, value);
      }
    }

    public long FinalPrefix
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.finalPrefix);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.finalPrefix, value);
      }
    }

    public long StartStamp
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.startStamp);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.startStamp, value);
      }
    }

    public long EndStamp
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.endStamp);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.endStamp, value);
      }
    }

    /// <summary>
    /// The cell strings may be null. The constructor sets them to null.
    /// </summary>
    public string SrcCellFrom
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.srcCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.srcCellFrom, value);
      }
    }

    public string SrcCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.srcCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.preValue.srcCellTo, value);
      }
    }
  }
}
