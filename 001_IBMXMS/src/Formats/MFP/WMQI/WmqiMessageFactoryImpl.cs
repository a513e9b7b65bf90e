using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;
using IBM.XMS;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Implementation of the IWmqiMessageFactory interface.
  /// </summary>
  internal sealed class WmqiMessageFactoryImpl : WmqiMessageFactory
  {
    // A trace component for debug
    private static readonly TraceComponent tc =
      Tr.Register(typeof(WmqiMessageFactoryImpl),
      "XmsFormats",
      "amqmxmsstd.NLS.CWSIFMessages");

    // JMS message factory singleton
    private static WmqiJmsMessageFactoryImpl jmsFactory_ = null;

    // Array lists containing information about the payload
    // class to be instantiated depending on the value of
    // the control or payload flag bytes.
    private ArrayList controlMessageList;
    private ArrayList adminMessageList;

    /// <summary>
    /// Construct and initialize the message factory.
    /// </summary>
    public WmqiMessageFactoryImpl()
    {
      // Both lookup tables must be filled before CreateInboundWmqiMessage indexes into them.
      Initialize();
    }

    #region Properties 

    private static WmqiJmsMessageFactoryImpl JmsFactoryInstance
    {
      get
      {
        // The factory is created on first use. If GetInstance throws, the exception goes to FFDC,
        // null is returned, and the next access tries again.
        if (jmsFactory_ == null)
        {
          try
          {
            jmsFactory_ = (WmqiJmsMessageFactoryImpl) JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
          }
          catch (Exception e)
          {
            FFDCFilter.ProcessException(e, 
              "IBM.XMS.Formats.MFP.WMQI.WmqiMessageFactoryImpl.JmsFactoryInstance",
              "XMS_MFP_41");
          }
        }
        return jmsFactory_;
      }
    }

    #endregion Properties 

    #region Methods 

    private void Initialize()
    {
      // The ArrayLists wrap preallocated arrays, so Count is already 36 and 19 and entries can be
      // set by index. Valid control indexes are 0 to 35; valid admin indexes are 0 to 18. Unset
      // entries stay null.
      controlMessageList = 
        new ArrayList(new object[36]);

      adminMessageList =
        new ArrayList(new object[19]);

      // The index is the control payload flag value. A null entry has no specific class, so such
      // messages fall back to WmqiMessageImpl.
      controlMessageList[0] = null;
      controlMessageList[1] = typeof(WmqiSubscribeRequestImpl);
      controlMessageList[2] = typeof(WmqiSubscribeReplyImpl);
      controlMessageList[3] = typeof(WmqiUnsubscribeRequestImpl);
      controlMessageList[4] = typeof(WmqiUnsubscribeReplyImpl);
      controlMessageList[5] = typeof(WmqiStartDeliveryRequestImpl);
      controlMessageList[6] = typeof(WmqiStartDeliveryReplyImpl);
      controlMessageList[7] = typeof(WmqiStopDeliveryRequestImpl);
      controlMessageList[8] = typeof(WmqiStopDeliveryReplyImpl);
      controlMessageList[9] = typeof(WmqiDisconnectRequestImpl);
      controlMessageList[10] = typeof(WmqiDisconnectReplyImpl);
      controlMessageList[11] = null;
      controlMessageList[12] = typeof(WmqiControlNotUnderstoodImpl);
      controlMessageList[13] = typeof(WmqiPublishReplyImpl);
      controlMessageList[14] = typeof(WmqiTopicQueryImpl);
      controlMessageList[15] = typeof(WmqiTopicQueryReplyImpl);
      controlMessageList[16] = typeof(WmqiSetClientIdRequestImpl);
      controlMessageList[17] = typeof(WmqiSetClientIdReplyImpl);
      controlMessageList[18] = typeof(WmqiSetPublisherIdRequestImpl);
      controlMessageList[19] = typeof(WmqiSetPublisherIdReplyImpl);
      controlMessageList[20] = typeof(WmqiDeactivateRequestImpl);
      controlMessageList[21] = typeof(WmqiDeactivateReplyImpl);
      controlMessageList[22] = typeof(WmqiReactivateRequestImpl);
      controlMessageList[23] = typeof(WmqiReactivateReplyImpl);
      controlMessageList[24] = typeof(WmqiQuerySubscriptionsRequestImpl);
      controlMessageList[25] = typeof(WmqiQuerySubscriptionsReplyImpl);
      controlMessageList[26] = typeof(WmqiControlReleaseRequestImpl);
      controlMessageList[27] = typeof(WmqiControlReleaseReplyImpl);
      controlMessageList[28] = typeof(WmqiEndOfCatchupMessageImpl);
      controlMessageList[29] = typeof(WmqiGapMessageImpl);
      controlMessageList[30] = typeof(WmqiControlSilenceMessageImpl);
      controlMessageList[31] = typeof(WmqiFreeWindowAdvertisementMessageImpl);
      controlMessageList[32] = typeof(WmqiMulticastControlRequestImpl);
      controlMessageList[33] = typeof(WmqiMulticastControlReplyImpl);
      controlMessageList[34] = typeof(WmqiMulticastTopicsUpdateMessageImpl);
      controlMessageList[35] = typeof(WmqiMulticastTopicsUpdateRequestImpl);

      // Admin indexes 0, 1, 10 and 11 stay null and fall back to the control table or the generic
      // class.
      adminMessageList[2] = typeof(WmqiPingRequestImpl);
      adminMessageList[3] = typeof(WmqiPingReplyImpl);
      adminMessageList[4] = typeof(WmqiErrorMessageImpl);
      adminMessageList[5] = typeof(WmqiConnGrantMessageImpl);
      adminMessageList[6] = typeof(WmqiConnFailMessageImpl);
      adminMessageList[7] = typeof(WmqiFeatureExchangeMessageImpl);
      adminMessageList[8] = typeof(WmqiQopUpdateMessageImpl);
      adminMessageList[9] = typeof(WmqiNotUnderstoodMessageImpl);
      adminMessageList[12] = typeof(WmqiPreValueMessageImpl);
      adminMessageList[13] = typeof(WmqiAckMessageImpl);
      adminMessageList[14] = typeof(WmqiReleaseReplyImpl);
      adminMessageList[15] = typeof(WmqiNackMessageImpl);
      adminMessageList[16] = typeof(WmqiSilenceMessageImpl);
      adminMessageList[17] = typeof(WmqiAckExpectedMessageImpl);
      adminMessageList[18] = typeof(WmqiReleaseExpectedMessageImpl);
    }

    /// <summary>
    /// Given an endpoint message and an offset/length, returns a well typed IJsMessage.
    /// </summary>
    public override IJsMessage CreateInboundWmqiMessage(byte[] rawMessage, int offset, int length)
    {
      // Construct the wrapper around the WMQI message.  Client would otherwise have to call create on a subtype
      // to unmarshal the schema, but CreateInboundMessage was invented to solve this
      WmqiMsgObject inJmo = new WmqiMsgObject((JMFSchema) WmqiEnvelopAccess.schema, rawMessage, offset, length);

      // Check if we have a JMS message
      if (inJmo.GetChoiceField(149) == 1
        && inJmo.GetChoiceField(152) == 4)
      {
        // work out jms message body type and call jms Factory to create message
        JmsBodyType bodyType = JmsBodyType.Null;
        // Codes not listed here leave the body type as JmsBodyType.Null.
        switch (inJmo.GetChoiceField(157))
        {
          case 3: bodyType = JmsBodyType.Bytes; break;
          case 6: bodyType = JmsBodyType.Map; break;
          case 2: bodyType = JmsBodyType.Object; break;
          case 5: bodyType = JmsBodyType.Stream; break;
          case 4: bodyType = JmsBodyType.Text; break;
        }

        // JMS data messages go straight to the JMS factory and never reach the admin or control
        // tables.
        return JmsFactoryInstance.CreateInboundJmsMessage(inJmo, bodyType);
      }

      // If we have an Admin or Control message, mirror the JLite approach of linking to the correct
      // payload class (any special fields can be implemented on the subclass).
      // Non-JMS messages have embedded lengths so it is okay for this to be left unseparated (can't be partially read)
      // if a subclass doesn't extract everything from the JmsMsgObject

      // Work out the payload type
      int msgPayloadType = inJmo.GetChoiceField(149);

      // For Admin flags, also have a peek at the Control flag section inside the Admin payload (if applicable)
      int controlPayloadType = inJmo.GetChoiceField(162);

      // This is the fallback class when neither table gives a specific type.
      Type msgClass = typeof(WmqiMessageImpl);

      // The admin table is checked first, and the control flag is used only when the admin entry
      // is null. Control index 0 is excluded by the greater-than-zero test.
      if (msgPayloadType >= 0 && adminMessageList[msgPayloadType] != null)
      {
        msgClass = (Type)adminMessageList[msgPayloadType];
      }
      else if (controlPayloadType > 0 && controlMessageList[controlPayloadType] != null)
      {
        msgClass = (Type)controlMessageList[controlPayloadType];
      }
      else if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "No specific message type for payload ", msgPayloadType);
      }

      // Get constructor, which we *know* exists since it will either come from above or be WmqiMessageImpl
      ConstructorInfo[] ctors = msgClass.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

      // only need to look for one which takes an WmqiMsgObject, since any datatype will declare One
      ConstructorInfo ctor = null;
      // The search looks for a constructor taking exactly one WmqiMsgObject. Non-public
      // constructors are included because the message classes declare their constructors internal.
      for(int i=0; i < ctors.Length; i++)
      {
          ParameterInfo[] pinfos = ctors[i].GetParameters();
          if(pinfos.Length == 1 && pinfos[0].ParameterType == typeof(WmqiMsgObject))
          {
              ctor = ctors[i];
              break;
          }
      }
    
      // This is reached only when the chosen class has no single WmqiMsgObject constructor.
      if(ctor == null)
          throw new System.NotImplementedException("Inbound messages of type " + msgClass);

      // Reflection wraps any exception thrown by the constructor in a TargetInvocationException.
      return (IJsMessage) ctor.Invoke(new object[] { inJmo });

    }

    /// <summary>
    /// Creates an empty WmqiAckExpectedMessage
    /// </summary>
    public override IWmqiAckExpectedMessage CreateAckExpectedMessage()
    {
      // The int constructor builds a new outbound message rather than wrapping an inbound
      // envelope. Each Create method in this factory returns a fresh instance built this way.
      return new WmqiAckExpectedMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiAckMessage
    /// </summary>
    public override IWmqiAckMessage CreateAckMessage()
    {
      return new WmqiAckMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiConnFailMessage
    /// </summary>
    public override IWmqiConnFailMessage CreateConnFailMessage()
    {
      return new WmqiConnFailMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiConnGrantMessage
    /// </summary>
    public override IWmqiConnGrantMessage CreateConnGrantMessage()
    {
      return new WmqiConnGrantMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiEndOfCatchupMessage
    /// </summary>
    public override IWmqiEndOfCatchupMessage CreateEndOfCatchupMessage()
    {
      return new WmqiEndOfCatchupMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiErrorMessage
    /// </summary>
    public override IWmqiErrorMessage CreateErrorMessage()
    {
      return new WmqiErrorMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiFeatureExchangeMessage
    /// </summary>
    public override IWmqiFeatureExchangeMessage CreateFeatureExchangeMessage()
    {
      return new WmqiFeatureExchangeMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiFreeWindowAdvertisementMessage
    /// </summary>
    public override IWmqiFreeWindowAdvertisementMessage CreateFreeWindowAdvertisementMessage()
    {
      return new WmqiFreeWindowAdvertisementMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiGapMessage
    /// </summary>
    public override IWmqiGapMessage CreateGapMessage()
    {
      return new WmqiGapMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiMulticastControlReply
    /// </summary>
    public override IWmqiMulticastControlReply CreateMulticastControlReply()
    {
      return new WmqiMulticastControlReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiMulticastControlRequest
    /// </summary>
    public override IWmqiMulticastControlRequest CreateMulticastControlRequest()
    {
      return new WmqiMulticastControlRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiMulticastTopicsUpdateMessage
    /// </summary>
    public override IWmqiMulticastTopicsUpdateMessage CreateMulticastTopicsUpdateMessage()
    {
      return new WmqiMulticastTopicsUpdateMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiMulticastTopicsUpdateRequest
    /// </summary>
    public override IWmqiMulticastTopicsUpdateRequest CreateMulticastTopicsUpdateRequest()
    {
      return new WmqiMulticastTopicsUpdateRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiNackMessage
    /// </summary>
    public override IWmqiNackMessage CreateNackMessage()
    {
      return new WmqiNackMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiNotUnderstoodMessage
    /// </summary>
    public override IWmqiNotUnderstoodMessage CreateNotUnderstoodMessage()
    {
      return new WmqiNotUnderstoodMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiPingRequest
    /// </summary>
    public override IWmqiPingRequest CreatePingRequest()
    {
      return new WmqiPingRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiPingReply
    /// </summary>
    public override IWmqiPingReply CreatePingReply()
    {
      return new WmqiPingReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiPreValueMessage
    /// </summary>
    public override IWmqiPreValueMessage CreatePreValueMessage()
    {
      return new WmqiPreValueMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiQopUpdateMessage
    /// </summary>
    public override IWmqiQopUpdateMessage CreateQopUpdateMessage()
    {
      return new WmqiQopUpdateMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiReleaseExpectedMessage
    /// </summary>
    public override IWmqiReleaseExpectedMessage CreateReleaseExpectedMessage()
    {
      return new WmqiReleaseExpectedMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiReleaseReply
    /// </summary>
    public override IWmqiReleaseReply CreateReleaseReply()
    {
      return new WmqiReleaseReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiControlReleaseReply
    /// </summary>
    public override IWmqiControlReleaseReply CreateControlReleaseReply()
    {
      return new WmqiControlReleaseReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiControlReleaseRequest
    /// </summary>
    public override IWmqiControlReleaseRequest CreateControlReleaseRequest()
    {
      return new WmqiControlReleaseRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiControlSilenceMessage
    /// </summary>
    public override IWmqiControlSilenceMessage CreateControlSilenceMessage()
    {
      return new WmqiControlSilenceMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSilenceMessage
    /// </summary>
    public override IWmqiSilenceMessage CreateSilenceMessage()
    {
      return new WmqiSilenceMessageImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSubscribeReply
    /// </summary>
    public override IWmqiSubscribeReply CreateSubscribeReply()
    {
      return new WmqiSubscribeReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSubscribeRequest
    /// </summary>
    public override IWmqiSubscribeRequest CreateSubscribeRequest()
    {
      return new WmqiSubscribeRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiTopicQuery
    /// </summary>
    public override IWmqiTopicQuery CreateTopicQuery()
    {
      return new WmqiTopicQueryImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiTopicQueryReply
    /// </summary>
    public override IWmqiTopicQueryReply CreateTopicQueryReply()
    {
      return new WmqiTopicQueryReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiUnsubscribeReply
    /// </summary>
    public override IWmqiUnsubscribeReply CreateUnsubscribeReply()
    {
      return new WmqiUnsubscribeReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiUnsubscribeRequest
    /// </summary>
    public override IWmqiUnsubscribeRequest CreateUnsubscribeRequest()
    {
      return new WmqiUnsubscribeRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSetClientIdRequest
    /// </summary>
    public override IWmqiSetClientIdRequest CreateSetClientIdRequest()
    {
      return new WmqiSetClientIdRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSetClientIdReply
    /// </summary>
    public override IWmqiSetClientIdReply CreateSetClientIdReply()
    {
      return new WmqiSetClientIdReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSetPublisherIdRequest
    /// </summary>
    public override IWmqiSetPublisherIdRequest CreateSetPublisherIdRequest()
    {
      return new WmqiSetPublisherIdRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiSetPublisherIdReply
    /// </summary>
    public override IWmqiSetPublisherIdReply CreateSetPublisherIdReply()
    {
      return new WmqiSetPublisherIdReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiDeactivateRequest
    /// </summary>
    public override IWmqiDeactivateRequest CreateDeactivateRequest()
    {
      return new WmqiDeactivateRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiDeactivateReply
    /// </summary>
    public override IWmqiDeactivateReply CreateDeactivateReply()
    {
      return new WmqiDeactivateReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiReactivateRequest
    /// </summary>
    public override IWmqiReactivateRequest CreateReactivateRequest()
    {
      return new WmqiReactivateRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiReactivateReply
    /// </summary>
    public override IWmqiReactivateReply CreateReactivateReply()
    {
      return new WmqiReactivateReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiStartDeliveryRequest
    /// </summary>
    public override IWmqiStartDeliveryRequest CreateStartDeliveryRequest()
    {
      return new WmqiStartDeliveryRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiStartDeliveryReply
    /// </summary>
    public override IWmqiStartDeliveryReply CreateStartDeliveryReply()
    {
      return new WmqiStartDeliveryReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiStopDeliveryRequest
    /// </summary>
    public override IWmqiStopDeliveryRequest CreateStopDeliveryRequest()
    {
      return new WmqiStopDeliveryRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiStopDeliveryReply
    /// </summary>
    public override IWmqiStopDeliveryReply CreateStopDeliveryReply()
    {
      return new WmqiStopDeliveryReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiDisconnectRequest
    /// </summary>
    public override IWmqiDisconnectRequest CreateDisconnectRequest()
    {
      return new WmqiDisconnectRequestImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiDisconnectReply
    /// </summary>
    public override IWmqiDisconnectReply CreateDisconnectReply()
    {
      return new WmqiDisconnectReplyImpl(0);
    }

    /// <summary>
    /// Creates an empty WmqiControlNotUnderstood
    /// </summary>
    public override IWmqiControlNotUnderstood CreateControlNotUnderstood()
    {
      return new WmqiControlNotUnderstoodImpl(0);
    }

    #endregion Methods 
  } // End of Class WmqiMessageFactoryImpl
}// End of Namespace
