using System;
using ConnectionFactory = IBM.XMS.Impl.ConnectionFactory;

using IBM.XMS;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;


namespace IBM.XMS.Impl
{
  /// <summary>
  /// A collection of Helper clases that XMS and its stubs use
  /// </summary>
  sealed class XMSUtils
  {

    // The tracing component for these classes
    private static readonly TraceComponent tc = Tr.Register(
      typeof(XMSUtils),
      "XmsExternal",
      "amqmxmsstd.NLS.CWSIAXMSMessages");


    /// <summary>
    /// Goes between client id and subscription name; with client "c1" and name "sub" the core name
    /// is "c1##sub".
    /// </summary>
    private const string SUB_CONCATENATOR = "##";



    /// <summary>
    /// For publish to a Subscriber, it is necessary to put a delimiting String in between a 
    /// subscribers JMSClientID and the subscription name. This method gets the subscription
    /// name as understood by Core SPI. (And conforming to this delimiting construct).
    /// 
    /// </summary>
    /// <returns>The subscriptionName as understood by Core SPI.</returns>
    public static String GetCoreDurableSubName(String clientId, String subName)
    {


      // A null client id or name turns into an empty string here, so a null client id with "sub"
      // gives "##sub".
      return clientId + SUB_CONCATENATOR + subName;
    }
    /// <summary>
    /// Wraps an inbound bus message as an XMS message. It returns null for a null message, and a
    /// null session is passed through as a null consumer session.
    /// </summary>
    public static IMessage InboundMessagePath(ISIBusMessage sibMsg, ISession session)
    {
      const string METHOD_NAME = "InboundMessagePath()";
      if (tc.EntryEnabled) { Tr.Entry(tc, METHOD_NAME); }

      if (tc.DebugEnabled)
      {
        string debugParams = String.Format("Params: sibMsg = {0}, session = {1}", sibMsg, session);
        Tr.Debug(tc, METHOD_NAME + ": " + debugParams);
      }


      try
      {
        IMessage ret = null;

        // This cast throws when the message is not an IJsMessage, and that failure is mapped to an
        // XMSException below. A null message casts without error.
        IJsMessage jsMsg = (IJsMessage)sibMsg;

        Session cons = null;

        if (session != null)
          cons = (Session)session;
        if (sibMsg != null)
          ret = Message.InboundXMSInstance(jsMsg.MakeInboundJmsMessage(), cons);



        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, METHOD_NAME + ": " + "Returns Message : " + (ret == null ? null : ret.ToString()));
        }
        return ret;
      }
      catch (InvalidCastException icEx)
      {
        // Both failure kinds are raised as the same XMSException message; only the final code
        // differs, which tells them apart in trace.
        throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0022",
          new Object[] { icEx, "InboundMessagePath" }, icEx, typeof(XMSUtils), tc, "XMS_IMPL_65");
      }
      catch (Formats.MFP.IncorrectMessageTypeException imtEx)
      {
        throw XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0022",
          new Object[] { imtEx, "InboundMessagePath" }, imtEx, typeof(XMSUtils), tc, "XMS_IMPL_66");
      }
      finally
      {
        if (tc.EntryEnabled) { Tr.Exit(tc, METHOD_NAME); }
      }
    }


    /// <summary>
    /// Maps the five feedback codes 258, 259, 260, 275 and 276 to 3, 5, 6, 7 and 8. Every other
    /// value passes through unchanged, so for example 259 becomes 5 and 100 stays 100.
    /// </summary>
    public static int ConvertMQFeedbackToJS(int fb)
    {
      switch (fb)
      {
        case 259:
          return 5;
        case 260:
          return 6;
        case 258:
          return 3;
        case 275:
          return 7;
        case 276:
          return 8;

      }
      return fb;
    }

    /// <summary>
    /// The exact inverse of ConvertMQFeedbackToJS for the five mapped codes; other values pass
    /// through. Both tables must be edited together.
    /// </summary>
    public static int ConvertJSFeedbackToMQ(int fb)
    {
      if (fb == 5)
        return 259;
      if (fb == 6)
        return 260;
      if (fb == 3)
        return 258;
      if (fb == 7)
        return 275;
      if (fb == 8)
        return 276;

      return fb;
    }
  }
}
