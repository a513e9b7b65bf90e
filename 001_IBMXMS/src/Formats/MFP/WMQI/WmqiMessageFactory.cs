/*
 * Abstract factory for WMQI messages with one process-wide instance. The static constructor loads
 * the implementation type by name through reflection and, on failure, records the exception so
 * that Instance rethrows it on each access. The concrete subclass supplies one Create method per
 * message kind, plus a method that builds an inbound message from a slice of a byte array.
 */
using System;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /**
   * There is only one instance of this interface per process.
   *
   */
  public abstract class WmqiMessageFactory
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqiMessageFactory),
                                                               "XmsFormats",
                                                               "amqmxmsstd.NLS.CWSIFMessages");
    private static WmqiMessageFactory instance_ = null;
    private static Exception createException_ = null;

    // This is a singleton class, and will be initialised after all required
    // connecton factories have been initialised, so this should work ok.
    static WmqiMessageFactory()
    {
      // Entry and exit trace bracket the whole static initialisation, including the failure path.
      if (tc.EntryEnabled) Tr.Entry(tc, "static WmqiMessageFactory");
      // Every exception is caught, so type initialisation itself never fails; the error surfaces
      // later through Instance.
      try
      {
        // A namespace-qualified name without an assembly name is looked up only in the calling
        // assembly and the core library; if it is not found, the result is null and the next line
        // throws into the catch below.
        Type t = Type.GetType("IBM.XMS.Formats.MFP.WMQI.WmqiMessageFactoryImpl");
        // Activator.CreateInstance(Type) needs a public parameterless constructor, and the cast
        // throws if the type does not derive from WmqiMessageFactory.
        instance_ = (WmqiMessageFactory)Activator.CreateInstance(t);
      }
      catch (Exception e)
      {
        FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.WmqiMessageFactory.WmqiMessageFactory", "XMS_MFP_53");
        // The exception is logged both to FFDC and as a trace error before being kept.
        Tr.Error(tc, "UNABLE_TO_CREATE_TRMFACTORY_CWSIF0021", new Object[]{e});
        // The exception is stored rather than rethrown, so callers see the original failure when
        // they ask for Instance, not a type-initialisation error.
        createException_ = e;
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "static WmqiMessageFactory");
    }

    /**
     * Return the singleton instance of this class.
     */
    public static WmqiMessageFactory Instance
    {
      get {
        // instance_ stays null only when the static constructor failed.
        if (instance_ != null) 
        {
          return instance_;
        }
        else
        {
          // The same stored exception object is thrown on every call; throwing it again replaces
          // its stack trace with this location.
          throw createException_;
        }
      }
    }

    // Factory methods for all classes that the application should
    // be allowed to send down a producer. Private implementation
    // classes are hidden from the application so that the API is 
    // cleaner and API-compatibility at a binary level is not required.
    public abstract IJsMessage CreateInboundWmqiMessage(byte[] rawMessage, 
                                                        int offset,
                                                        int length);
    /// <summary>
    /// These methods are implemented by the subclass loaded above and are reached only through
    /// Instance.
    /// </summary>
    public abstract IWmqiAckExpectedMessage CreateAckExpectedMessage();
    public abstract IWmqiAckMessage CreateAckMessage();
    public abstract IWmqiConnFailMessage CreateConnFailMessage();
    public abstract IWmqiConnGrantMessage CreateConnGrantMessage();
    public abstract IWmqiEndOfCatchupMessage CreateEndOfCatchupMessage();
    public abstract IWmqiErrorMessage CreateErrorMessage();
    public abstract IWmqiFeatureExchangeMessage CreateFeatureExchangeMessage();
    public abstract IWmqiFreeWindowAdvertisementMessage CreateFreeWindowAdvertisementMessage();
    public abstract IWmqiGapMessage CreateGapMessage();
    public abstract IWmqiMulticastControlReply CreateMulticastControlReply();
    public abstract IWmqiMulticastControlRequest CreateMulticastControlRequest();
    public abstract IWmqiMulticastTopicsUpdateMessage CreateMulticastTopicsUpdateMessage();
    public abstract IWmqiMulticastTopicsUpdateRequest CreateMulticastTopicsUpdateRequest();
    public abstract IWmqiNackMessage CreateNackMessage();
    public abstract IWmqiNotUnderstoodMessage CreateNotUnderstoodMessage();
    public abstract IWmqiPingRequest CreatePingRequest();
    public abstract IWmqiPingReply CreatePingReply();
    public abstract IWmqiPreValueMessage CreatePreValueMessage();
    public abstract IWmqiQopUpdateMessage CreateQopUpdateMessage();
    public abstract IWmqiReleaseExpectedMessage CreateReleaseExpectedMessage();
    public abstract IWmqiReleaseReply CreateReleaseReply();
    public abstract IWmqiControlReleaseReply CreateControlReleaseReply();
    public abstract IWmqiControlReleaseRequest CreateControlReleaseRequest();
    public abstract IWmqiControlSilenceMessage CreateControlSilenceMessage();
    public abstract IWmqiSilenceMessage CreateSilenceMessage();
    public abstract IWmqiSubscribeReply CreateSubscribeReply();
    public abstract IWmqiSubscribeRequest CreateSubscribeRequest();
    public abstract IWmqiTopicQuery CreateTopicQuery();
    public abstract IWmqiTopicQueryReply CreateTopicQueryReply();
    public abstract IWmqiUnsubscribeReply CreateUnsubscribeReply();
    public abstract IWmqiUnsubscribeRequest CreateUnsubscribeRequest();

    // Control Input / Output
    public abstract IWmqiSetClientIdRequest CreateSetClientIdRequest();
    /// <summary>
    /// The control methods are declared as request and reply pairs, followed by a single
    /// not-understood creator.
    /// </summary>
    public abstract IWmqiSetClientIdReply CreateSetClientIdReply();
    public abstract IWmqiSetPublisherIdRequest CreateSetPublisherIdRequest();
    public abstract IWmqiSetPublisherIdReply CreateSetPublisherIdReply();
    public abstract IWmqiDeactivateRequest CreateDeactivateRequest();
    public abstract IWmqiDeactivateReply CreateDeactivateReply();
    public abstract IWmqiReactivateRequest CreateReactivateRequest();
    public abstract IWmqiReactivateReply CreateReactivateReply();
    public abstract IWmqiStartDeliveryRequest CreateStartDeliveryRequest();
    public abstract IWmqiStartDeliveryReply CreateStartDeliveryReply();
    public abstract IWmqiStopDeliveryRequest CreateStopDeliveryRequest();
    public abstract IWmqiStopDeliveryReply CreateStopDeliveryReply();
    public abstract IWmqiDisconnectRequest CreateDisconnectRequest();
    public abstract IWmqiDisconnectReply CreateDisconnectReply();
    public abstract IWmqiControlNotUnderstood CreateControlNotUnderstood();
  }
}
