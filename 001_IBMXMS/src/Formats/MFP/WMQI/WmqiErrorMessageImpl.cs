using IBM.XMS;
using IBM.XMS.Util;
using WmqiEnvelopAccess = IBM.XMS.Formats.MFP.Schema.WmqiEnvelopAccess;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the ErrorMessage message.
  // </summary>
  // Description
  //   This message carries an error from the broker.
  internal class WmqiErrorMessageImpl : WmqiAdminMessageImpl, IWmqiErrorMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiErrorMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiErrorMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiErrorMessageImpl(int flag) : base(flag)
    {
      // Selects the error payload before its fields are set. The fields belong to that branch of
      // the envelope.
      jmo_.SetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_error);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.Id = 0;
      // Leaving a field unset makes the length calculation fail, so both fields get default
      // values.
      this.Code = 0;
    }

    // for internal use
    internal WmqiErrorMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // 8 bytes for the long Id plus 4 for the int Code, 12 in total.
        return 8+4;
      }
    }

    /// <summary>
    /// Stored as a 64-bit field.
    /// </summary>
    public long Id 
    {
      get 
      {
        return jmo_.GetLongField((int)WmqiEnvelopAccess.WmqiEnvelop.errordata.id);
      }
      set 
      {
        jmo_.SetLongField((int)WmqiEnvelopAccess.WmqiEnvelop.errordata.id, value);
      }
    }

    /// <summary>
    /// Stored as a 32-bit field.
    /// </summary>
    public int Code
    {
      get 
      {
        return jmo_.GetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.errordata.code);
      }
      set 
      {
        jmo_.SetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.errordata.code, value);
      }
    }
  }
}
