/*
 * Supplies string constants for this component's tracing and diagnostics. The message group and
 * resource bundle name are given to Tr.Register, and the probe id table holds the same strings
 * that FFDCFilter.ProcessException calls pass, each named after the class and method that raise
 * it.
 */
namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Constants used for WebSphere message processor component.
  /// </summary>
  class MFPTraceConstants
  {
    /// <summary>
    /// Message group passed as the second argument of Tr.Register by CompHandshakeImpl,
    /// JsJmsMessageFactory and JsMessageHandleFactory.
    /// </summary>
    internal const string MSG_GROUP = "XmsFormats";
    /// <summary>
    /// Resource bundle name; HexString builds its NLSHelper from the same string, so its error text
    /// comes from this bundle.
    /// </summary>
    internal const string MSG_BUNDLE = "amqmxmsstd.NLS.CWSIFMessages";
  }

  /// <summary>
  /// The file contains a list of probe Ids that is as unique as
  /// possible.
  ///
  /// Each probe Id is based upon the probable catch block that
  /// it will be used in. 
  /// </summary>
  class MFPProbeIds
  {
    /// <summary>
    /// Numbers after XMS_MFP_ are handed out in sequence, so one class's ids need not be
    /// contiguous: JsMsgObject uses 14 to 23, then 38, 55 and 57, and a new entry takes an unused
    /// number.
    /// </summary>
    internal const string CompHandshakeFactory_GetInstance_1 = "XMS_MFP_1";
    /// <summary>
    /// JsJmsMessageFactory.GetInstance passes the literal "XMS_MFP_2" rather than this constant, so
    /// changing it here does not reach that call.
    /// </summary>
    internal const string JsJmsMessageFactory_GetInstance_1 = "XMS_MFP_2";
    internal const string JsMessageFactory_JsMessageFactory_1 = "XMS_MFP_3";
    internal const string TrmMessageFactory_TrmMessageFactory_1 = "XMS_MFP_4";

    /// <summary>
    /// CompHandshakeImpl passes "XMS_MFP_5", "XMS_MFP_6" and "XMS_MFP_7" as literals in CompData,
    /// CompHandshakeData and CompStartHandshake, matching these three names.
    /// </summary>
    internal const string CompHandshakeImpl_CompData_1 = "XMS_MFP_5";
    internal const string CompHandshakeImpl_CompHandshakeData_1 = "XMS_MFP_6";
    internal const string CompHandshakeImpl_CompStartHandshake_1 = "XMS_MFP_7";

    internal const string JsApiHdrsImpl_JmsXAppId_get_1 = "XMS_MFP_8";

    internal const string JsHdrsImpl_ExceptionInserts_get_1 = "XMS_MFP_9";

    internal const string JsMessageFactoryImpl_JmsFactoryInstance_1 = "XMS_MFP_10";

    internal const string JsMessageImpl_CreateNew_1 = "XMS_MFP_11";
    internal const string JsMessageImpl_JmsFactory_1 = "XMS_MFP_12";
    internal const string JsMessageImpl_TrmFactory_1 = "XMS_MFP_13";

    internal const string JsMsgObject_Copy_1 = "XMS_MFP_14";
    internal const string JsMsgObject_Encode_1 = "XMS_MFP_15";
    internal const string JsMsgObject_Encode_2 = "XMS_MFP_16";
    internal const string JsMsgObject_EncodedLength_get_1 = "XMS_MFP_17";
    internal const string JsMsgObject_EncodePart_1 = "XMS_MFP_18";
    internal const string JsMsgObject_EncodePart_2 = "XMS_MFP_19";
    internal const string JsMsgObject_EncodingSchemas_get_1 = "XMS_MFP_20";
    internal const string JsMsgObject_Flatten_1 = "XMS_MFP_21";
    internal const string JsMsgObject_Flatten_2 = "XMS_MFP_22";
    internal const string JsMsgObject_InitializePart_1 = "XMS_MFP_23";

    internal const string JsMsgPart_GetBooleanField_1 = "XMS_MFP_24";
    internal const string JsMsgPart_GetChoiceField_1 = "XMS_MFP_25";
    internal const string JsMsgPart_GetField_1 = "XMS_MFP_26";
    internal const string JsMsgPart_GetIntField_1 = "XMS_MFP_27";
    internal const string JsMsgPart_GetLongField_1 = "XMS_MFP_28";
    internal const string JsMsgPart_GetPart_1 = "XMS_MFP_29";
    internal const string JsMsgPart_SetBooleanField_1 = "XMS_MFP_30";
    internal const string JsMsgPart_SetChoiceField_1 = "XMS_MFP_31";
    internal const string JsMsgPart_SetField_1 = "XMS_MFP_32";
    internal const string JsMsgPart_SetIntField_1 = "XMS_MFP_33";
    internal const string JsMsgPart_SetLongField_1 = "XMS_MFP_34";
    internal const string JsMsgPart_SetPart_1 = "XMS_MFP_35";

    internal const string SchemaManager_Init_1 = "XMS_MFP_36";

	/// <summary>
	/// JsMessageHandleFactory.CreateFactoryInstance writes "XMS_MFP_37" as a literal, matching this
	/// entry.
	/// </summary>
	internal const string JsMessageHandleFactory_CreateFactoryInstance_1 = "XMS_MFP_37";

    internal const string JsMsgObject_GetPart_1 = "XMS_MFP_38";

    /// <summary>
    /// The entries from here to WmqiMessageFactory_WmqiMessageFactory_1 cover the WMQI-side
    /// classes, numbered 39 to 53.
    /// </summary>
    internal const string WmqiApiHdrsImpl_JmsXAppId_get_1 = "XMS_MFP_39";
    internal const string WmqiHdrsImpl_ExceptionInserts_get_1 = "XMS_MFP_40";

    internal const string WmqiMessageFactoryImpl_JmsFactoryInstance_1 = "XMS_MFP_41";
    internal const string WmqiMessageImpl_CreateNew_1 = "XMS_MFP_42";
    internal const string WmqiMessageImpl_JmsFactory_1 = "XMS_MFP_43";
    internal const string WmqiMessageImpl_TrmFactory_1 = "XMS_MFP_44";
    internal const string WmqiMsgObject_Copy_1 = "XMS_MFP_45";
    internal const string WmqiMsgObject_Encode_1 = "XMS_MFP_46";
    internal const string WmqiMsgObject_Encode_2 = "XMS_MFP_47";
    internal const string WmqiMsgObject_EncodedLength_get_1 = "XMS_MFP_48";
    internal const string WmqiMsgObject_EncodingSchemas_get_1 = "XMS_MFP_49";
    internal const string WmqiMsgObject_InitializePart_1 = "XMS_MFP_50";

    internal const string WmqiMessageHandleFactory_CreateFactoryInstance_1 = "XMS_MFP_51";

    internal const string WmqiMsgObject_GetPart_1 = "XMS_MFP_52";
    internal const string WmqiMessageFactory_WmqiMessageFactory_1 = "XMS_MFP_53";

	internal const string SchemaManager_GetEncodedSchemasBySchemaIDs_1 = "XMS_MFP=54";
    
    internal const string JsMsgObject_JsMsgObject_1 = "XMS_MFP_55";
    
    internal const string JsMessageFactoryImpl_CreateInboundJsMessage_1 = "XMS_MFP_56";

    internal const string JsMsgObject_InitializePart_2 = "XMS_MFP_57";
  }
}
