using System;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{

  // <summary>
  // Describe the NotUnderstood message.
  // </summary>
  // Description
  //   This is a message sent from the broker to indicate an unknown message.
  internal class WmqiNotUnderstoodMessageImpl : WmqiAdminMessageImpl, IWmqiNotUnderstoodMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiNotUnderstoodMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiNotUnderstoodMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiNotUnderstoodMessageImpl(int flag) : base(flag)
    {
      // Selects the notUnderstood payload and defaults Version so the length can be computed.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_notUnderstood);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.Version = 0;
    }

    // for internal use
    internal WmqiNotUnderstoodMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // One 4-byte int.
        return 4;
      }
    }

    /// <summary>
    /// Maps to largestVersionPossibleHere.
    /// </summary>
    public int Version
    {
      get 
      {
        return jmo_.GetIntField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.notUnderstoodData.largestVersionPossibleHere);
      }
      set 
      {
        jmo_.SetIntField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.notUnderstoodData.largestVersionPossibleHere, value);
      }
    }
  }
}
