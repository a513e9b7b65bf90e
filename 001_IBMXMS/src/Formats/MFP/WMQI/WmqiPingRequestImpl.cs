/*
 * Ping request admin message with no fields of its own. The flag constructor relabels the payload
 * choice as pingRequest, the other constructors defer to the admin base, and GuessPayloadLength
 * keeps the base value of 0.
 */
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
  // <summary>
  // Describe the PingRequest message.
  // </summary>
  internal class WmqiPingRequestImpl : WmqiAdminMessageImpl, IWmqiPingRequest
  {
    /// <summary>
    /// Registered for tracing, although no trace calls are made here.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiPingRequestImpl),
                                                            "XmsFormats",
                                                            "amqmxmsstd.NLS.CWSIFMessages");

    // for internal use
    internal WmqiPingRequestImpl() : base()
    {
    }

    // for internal use
    internal WmqiPingRequestImpl(int flag) : base(flag)
    {
      // This overwrites the admin choice that base(flag) has just written.
      jmo_.SetChoiceField((int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice, (int)Schema.WmqiEnvelopAccess.WmqiEnvelop.payloadChoice_pingRequest);
    }


    // for internal use
    internal WmqiPingRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

  }
}
