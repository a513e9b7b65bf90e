/*
 * Maps a fixed set of identifier names to distinct string values, all held as constants on one
 * internal class with no state and no methods. Each name joins a class name, a member name and a
 * counter, such as MsgProducer_SendMessage_1 through _3. Each value is the text XMS_IMPL_ followed
 * by a number. The numbers run from 1 to 80 in declaration order, one per entry, so no two names
 * share a value. The name prefixes include Session, MsgConsumer and MsgProducer, the base types
 * that TopicSession, TopicSubscriber and TopicPublisher extend.
 */
namespace IBM.XMS.Impl
{
  /// <summary>
  /// Holds only const fields, which C# treats as static, so callers read them as XmsProbeIds.Name
  /// without creating an instance. Being internal keeps them out of the public API.
  /// </summary>
  internal class XmsProbeIds
  {
    /// <summary>
    /// The suffix after the class and member names counts entries within that member, while the
    /// number in the value counts across the whole class. So Destination_Destination_1 and
    /// Session_Session_1 map to XMS_IMPL_1 and XMS_IMPL_73.
    /// </summary>
    internal const string Destination_Destination_1                           = "XMS_IMPL_1";
    internal const string XmsErrUtil_NewException_1                           = "XMS_IMPL_2";
    internal const string MsgConsumer_EmergencyClose_1                        = "XMS_IMPL_3";
    internal const string MsgConsumer_AsyncConsumeMessageHandler_1            = "XMS_IMPL_4";
    /// <summary>
    /// Three entries for one member take consecutive values: AsyncConsumeMessageHandler_1, _2 and
    /// _3 map to XMS_IMPL_4, 5 and 6.
    /// </summary>
    internal const string MsgConsumer_AsyncConsumeMessageHandler_2            = "XMS_IMPL_5";
    internal const string MsgConsumer_AsyncConsumeMessageHandler_3            = "XMS_IMPL_6";
    internal const string MsgConsumer_MsgConsumer_1                           = "XMS_IMPL_7";
    internal const string MsgConsumer_CreateCoreConsumerSession_1             = "XMS_IMPL_8";
    internal const string MsgConsumer_CreateCoreConsumerSession_2             = "XMS_IMPL_9";
    internal const string MsgConsumer_SetAsyncHandler_1                       = "XMS_IMPL_10";
    internal const string MsgConsumer_RemoveAsyncHandler_1                    = "XMS_IMPL_11";
    /// <summary>
    /// AsyncConsumeMessagesHandler differs from the entries above by one letter and has its own
    /// value, XMS_IMPL_12, so the two names are not interchangeable.
    /// </summary>
    internal const string MsgConsumer_AsyncConsumeMessagesHandler_1           = "XMS_IMPL_12";
    internal const string MsgProducer_MsgProducer_1                           = "XMS_IMPL_13";
    internal const string MsgProducer_MsgProducer_2                           = "XMS_IMPL_14";
    /// <summary>
    /// The three SendMessage entries take 15, 16 and 17, directly after the two constructor entries
    /// at 13 and 14.
    /// </summary>
    internal const string MsgProducer_SendMessage_1                           = "XMS_IMPL_15";
    internal const string MsgProducer_SendMessage_2                           = "XMS_IMPL_16";
    internal const string MsgProducer_SendMessage_3                           = "XMS_IMPL_17";
    internal const string URIDestinationCreator_ProcessNVPs_1                 = "XMS_IMPL_18";
    internal const string URIDestinationCreator_ProcessNVPs_2                 = "XMS_IMPL_19";
    internal const string URIDestinationCreator_ConfigureDestinationFromMap_1 = "XMS_IMPL_20";
    /// <summary>
    /// MsgDestEncodingUtils entries run from 21 to 31. LoadPropertyInfo, GetDefaultValueDecoding
    /// and SetDestinationProperty take two values each, with GetNativePropertyType alone at 29.
    /// </summary>
    internal const string MsgDestEncodingUtils_GetMessageRepresentationFromDest_1 = "XMS_IMPL_21";
    internal const string MsgDestEncodingUtils_GetDestinationFromMsgRepresentation_1 = "XMS_IMPL_22";
    internal const string MsgDestEncodingUtils_ShortenValueEncoding_1             = "XMS_IMPL_23";
    internal const string MsgDestEncodingUtils_LengthenValueEncoding_1         = "XMS_IMPL_24";
    internal const string MsgDestEncodingUtils_LoadPropertyInfo_1                     = "XMS_IMPL_25";
    internal const string MsgDestEncodingUtils_LoadPropertyInfo_2                     = "XMS_IMPL_26";
    internal const string MsgDestEncodingUtils_GetDefaultValueDecoding_1    = "XMS_IMPL_27";
    internal const string MsgDestEncodingUtils_GetDefaultValueDecoding_2    = "XMS_IMPL_28";
    internal const string MsgDestEncodingUtils_GetNativePropertyType_1         = "XMS_IMPL_29";
    internal const string MsgDestEncodingUtils_SetDestinationProperty_1           = "XMS_IMPL_30";
    internal const string MsgDestEncodingUtils_SetDestinationProperty_2           = "XMS_IMPL_31";
    internal const string WmqiDestEncodingUtils_GetMessageRepresentationFromDest_1 = "XMS_IMPL_32";
    internal const string WmqiDestEncodingUtils_GetDestinationFromMsgRepresentation_1 = "XMS_IMPL_33";
    internal const string Message_ObtainMFPFactory_1                                 = "XMS_IMPL_34";
    internal const string Message_Message_1                                               = "XMS_IMPL_35";
    internal const string Message_JMSDeliveryMode_1                                = "XMS_IMPL_36";
    internal const string Message_JMSCorrelationIDAsBytes_1            = "XMS_IMPL_37";
    internal const string BytesMessage_ExportBody_1                                = "XMS_IMPL_38";
    internal const string BytesMessage_ReadDouble_1                                    = "XMS_IMPL_39";
    internal const string BytesMessage_ReadUTF_1                                        = "XMS_IMPL_40";
    /// <summary>
    /// The BytesMessage write members come in _1 and _2 pairs. WriteInt_1 and WriteInt_2 are
    /// XMS_IMPL_41 and 42, and the pairs continue up to WriteUTF_2 at 58.
    /// </summary>
    internal const string BytesMessage_WriteInt_1                                          = "XMS_IMPL_41";
    internal const string BytesMessage_WriteInt_2                                          = "XMS_IMPL_42";
    internal const string BytesMessage_WriteShort_1                                        = "XMS_IMPL_43";
    internal const string BytesMessage_WriteShort_2                                        = "XMS_IMPL_44";
    internal const string BytesMessage_WriteFloat_1                                        = "XMS_IMPL_45";
    internal const string BytesMessage_WriteFloat_2                                        = "XMS_IMPL_46";
    internal const string BytesMessage_WriteDouble_1                                       = "XMS_IMPL_47";
    internal const string BytesMessage_WriteDouble_2                                       = "XMS_IMPL_48";
    internal const string BytesMessage_WriteByte_1                                         = "XMS_IMPL_49";
    internal const string BytesMessage_WriteByte_2                                         = "XMS_IMPL_50";
    internal const string BytesMessage_WriteBytes_1                                        = "XMS_IMPL_51";
    internal const string BytesMessage_WriteBytes_2                                        = "XMS_IMPL_52";
    internal const string BytesMessage_WriteLong_1                                         = "XMS_IMPL_53";
    internal const string BytesMessage_WriteLong_2                                         = "XMS_IMPL_54";
    internal const string BytesMessage_WriteChar_1                                         = "XMS_IMPL_55";
    internal const string BytesMessage_WriteChar_2                                         = "XMS_IMPL_56";
    internal const string BytesMessage_WriteUTF_1                                          = "XMS_IMPL_57";
    internal const string BytesMessage_WriteUTF_2                                          = "XMS_IMPL_58";
    /// <summary>
    /// The ObjectMessage, ConnectionFactory, Connection and ConnectionListener entries continue the
    /// count from 59 through 64, with one value each.
    /// </summary>
    internal const string ObjectMessage_get_Object_1                                  = "XMS_IMPL_59";
    internal const string ObjectMessage_set_Object_1                                  = "XMS_IMPL_60";
    internal const string ConnectionFactory_CreateConnection_1               = "XMS_IMPL_61";
    internal const string Connection_Dispose_1                                                = "XMS_IMPL_62";
    internal const string ConnectionListener_CommsFailure_1             = "XMS_IMPL_63";
    internal const string ConnectionListener_AsynchronousException_1    = "XMS_IMPL_64";
    internal const string XmsUtils_InboundMessagePath_1                             = "XMS_IMPL_65";
    internal const string XmsUtils_InboundMessagePath_2                             = "XMS_IMPL_66";
    /// <summary>
    /// The DurableSubscriber entries take 67 and 68, right after the two XmsUtils entries at 65 and
    /// 66.
    /// </summary>
    internal const string DurableSubscriber_CreateCoreConsumerSession_1        = "XMS_IMPL_67";
    internal const string DurableSubscriber_CreateCoreConsumerSession_2        = "XMS_IMPL_68";
    internal const string QueueBrowser_QueueBrowser_1                          = "XMS_IMPL_69";
    internal const string QueueBrowser_InstantiateBrowser_1                    = "XMS_IMPL_70";
    internal const string QueueBrowser_InstantiateBrowser_2                    = "XMS_IMPL_71";
    internal const string QueueBrowser_InstantiateBrowser_3                    = "XMS_IMPL_72";
    /// <summary>
    /// Session entries fill 73 to 80. Session_DeleteTemporaryDestination has two values, 78 and 79,
    /// between the create and rollback entries.
    /// </summary>
    internal const string Session_Session_1                                    = "XMS_IMPL_73";
    internal const string Session_Unsubscribe_1                                = "XMS_IMPL_74";
    internal const string Session_get_Transaction_1                            = "XMS_IMPL_75";
    internal const string Session_CommitTransaction_1                          = "XMS_IMPL_76";
    internal const string Session_CreateTemporaryDestination_1                 = "XMS_IMPL_77";
    internal const string Session_DeleteTemporaryDestination_1                 = "XMS_IMPL_78";
    internal const string Session_DeleteTemporaryDestination_2                 = "XMS_IMPL_79";
    /// <summary>
    /// This entry holds the highest value, XMS_IMPL_80. A further entry given XMS_IMPL_81 keeps
    /// every value distinct, while reusing an existing string would let two names match the same
    /// text.
    /// </summary>
    internal const string Session_RollbackTransaction_1                        = "XMS_IMPL_80";
  }
}
