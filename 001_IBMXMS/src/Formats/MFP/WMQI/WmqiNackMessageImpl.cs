using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the Nack message.
  // </summary>
  // Description
  //   This is a message received by the client to resend non-acked messages.
  internal class WmqiNackMessageImpl : WmqiAdminMessageImpl, IWmqiNackMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiNackMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiNackMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiNackMessageImpl(int flag) : base(flag)
    {
      // Selects the nack payload. Stamps, flags and cell strings all get defaults so the length
      // can be computed.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_nack);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.StartStamp = 0;
      this.EndStamp = 0;
      this.NackForce = false;
      this.IsCs = false;
      this.NackCuriousD = false;
      this.SrcCellFrom = null;
      this.SrcCellTo = null;
      this.DstCellFrom = null;
      this.DstCellTo = null;
    }
    
    // for internal use
    internal WmqiNackMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // 200 bytes allowed for the four cell strings.
        int proto_reliability_guess_bytes = 4 * 50;
        // Two 8-byte stamps = 16, plus 3 one-byte flags, plus 200, 219 in total.
        return 2 * 8 + 3 + proto_reliability_guess_bytes;
      }
    }

    /// <summary>
    /// StartStamp and EndStamp are separate 64-bit fields. The code does not check their order.
    /// </summary>
    public long StartStamp
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.startStamp);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.startStamp, value);
      }
    }

    public long EndStamp
    {
      get 
      {
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.endStamp);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.endStamp, value);
      }
    }

    // Note that this returns the BOOLEAN field, not the value of any character.
    public bool NackForce
    {
      // Backed by the nackForce boolean field.
      get 
      {
        return jmo_.GetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.nackForce);
      }
      set 
      {
        jmo_.SetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.nackForce, value);
      }
    }

    // Note that this returns the BOOLEAN field, not the value of any character.
    public bool IsCs
    {
      get 
      {
        // Maps to the isCS field.
        return jmo_.GetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.isCS);
      }
      set 
      {
        jmo_.SetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.isCS, value);
      }
    }

    // Note that this returns the BOOLEAN field, not the value of any character.
    public bool NackCuriousD
    {
      get 
      {
        return jmo_.GetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.nackCuriousD);
      }
      set 
      {
        jmo_.SetBooleanField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.nackCuriousD, value);
      }
    }

    public string SrcCellFrom
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.srcCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.srcCellFrom, value);
      }
    }

    public string SrcCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.srcCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.srcCellTo, value);
      }
    }

    public string DstCellFrom
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.dstCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.dstCellFrom, value);
      }
    }

    public string DstCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.dstCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.nack.dstCellTo, value);
      }
    }
  }
}
