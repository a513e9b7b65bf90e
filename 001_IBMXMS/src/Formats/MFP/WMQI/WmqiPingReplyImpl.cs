using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the PingReply message.
  // </summary>
  // Description
  //   This is a data class to hold the Ping message from the 
  //   broker.
  internal class WmqiPingReplyImpl : WmqiAdminMessageImpl, IWmqiPingReply
  {
    /// <summary>
    /// Trace component for this class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiPingReplyImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiPingReplyImpl() : base()
    {
    }

    // for internal use
    internal WmqiPingReplyImpl(int flag) : base(flag)
    {
      // Overrides the admin choice with pingReply. No data fields need to be initialised.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_pingReply);
    }


    // for internal use
    internal WmqiPingReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

  }
}
