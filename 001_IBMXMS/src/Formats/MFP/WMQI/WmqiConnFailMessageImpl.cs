using System;
using IBM.XMS;
using IBM.XMS.Util;
using WmqiEnvelopAccess = IBM.XMS.Formats.MFP.Schema.WmqiEnvelopAccess;

namespace IBM.XMS.Formats.MFP.WMQI
{

  // <summary>
  // Describe the ConnFail message.
  // </summary>
  // Description
  //   This is a message sent to the client upon a unsuccessful conn request.
  internal class WmqiConnFailMessageImpl : WmqiAdminMessageImpl, IWmqiConnFailMessage
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiConnFailMessageImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiConnFailMessageImpl() : base()
    {
    }

    // for internal use
    internal WmqiConnFailMessageImpl(int flag) : base(flag)
    {
      // Selects the connFail payload, then defaults both ints so the length can be computed.
      jmo_.SetChoiceField((int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_connFail);
      // When we do not set the value, we get ... 
      // SIBJMSMessage.ApproximateLength.getter : 
      // SIApproximateLengthException: Length cannot be determined 
      this.Code = 0;
      this.Version = 0;
    }
    
    // for internal use
    internal WmqiConnFailMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        // Two 4-byte ints, Code and Version, 8 bytes in total.
        return 4+4;
      }
    }

    public int Code 
    {
      get 
      {
        return jmo_.GetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.connFailData.code);
      }
      set 
      {
        jmo_.SetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.connFailData.code, value);
      }
    }

    /// <summary>
    /// Maps to the largestVersionPossible field, not to a field named Version.
    /// </summary>
    public int Version
    {
      get 
      {
        return jmo_.GetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.connFailData.largestVersionPossible);
      }
      set 
      {
        jmo_.SetIntField((int)WmqiEnvelopAccess.WmqiEnvelop.connFailData.largestVersionPossible, value);
      }
    }
  }
}
