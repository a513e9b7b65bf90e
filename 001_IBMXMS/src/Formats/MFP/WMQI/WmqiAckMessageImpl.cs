/*
 * Ack admin message whose fields are read and written through the shared message object jmo_,
 * using indexes from the ack section of the WmqiEnvelop schema. The flag constructor switches the
 * payload choice to ack and writes a value into every ack field, while the other two constructors
 * either wrap an existing message object or leave all setup to the base. GuessPayloadLength adds
 * this message's estimate to the base ApproximateLength.
 */
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the Ack message.
  // </summary>
  internal class WmqiAckMessageImpl : WmqiAdminMessageImpl, IWmqiAckMessage
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiAckMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiAckMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiAckMessageImpl(int flag) : base(flag)
    {
      // base(flag) has already set payloadChoice to admin; this line overwrites it with the ack
      // choice.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_ack);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.AckPrefix = 0;
      // The four cell strings start as explicit nulls rather than being left unset.
      this.SrcCellFrom = null;
      this.SrcCellTo = null;
      this.DstCellFrom = null;
      this.DstCellTo = null;
    }

    // for internal use
    internal WmqiAckMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // This is a fixed allowance and does not depend on the actual cell string lengths.
        int proto_reliability_guess_bytes = 4 * 50;
        // 2 * 4 + 200 = 208 bytes, added to the base length by ApproximateLength.
        return 2 * 4 + proto_reliability_guess_bytes;
      }
    }

    public long AckPrefix
    {
      get 
      {
        // Stored as a long field in the ack section; the constructor starts it at 0.
        return jmo_.GetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.ackPrefix);
      }
      set 
      {
        jmo_.SetLongField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.ackPrefix, value);
      }
    }

    public string SrcCellFrom
    {
      get 
      {
        // The cast throws InvalidCastException if the stored field holds anything other than a
        // string.
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.srcCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.srcCellFrom, value);
      }
    }

    public string SrcCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.srcCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.srcCellTo, value);
      }
    }

    public string DstCellFrom
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.dstCellFrom);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.dstCellFrom, value);
      }
    }

    public string DstCellTo
    {
      get 
      {
        return (string)jmo_.GetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.dstCellTo);
      }
      set 
      {
        jmo_.SetField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.ack.dstCellTo, value);
      }
    }
  }
}
