using System;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// The message-class, flag and mask values repeat those in XMSWMQC, so change both together. With
  /// the masks, encoding 0x222 gives an integer part of 0x2 and a float part of 0x200.
  /// </summary>
  public struct XMSInternalConstants
  {
    // message class for type XMS_MESSAGE_TYPE_BASE
    public const String MESSAGE_CLASS_NONE = "XMS_MESSAGE_TYPE_BASE";

    // message class for type XMS_MESSAGE_TYPE_TEXT
    public const String MESSAGE_CLASS_TEXT = "XMS_MESSAGE_TYPE_TEXT";

    // message class for type XMS_MESSAGE_TYPE_OBJECT
    public const String MESSAGE_CLASS_OBJECT = "XMS_MESSAGE_TYPE_OBJECT";

    // message class for type XMS_MESSAGE_TYPE_MAP
    public const String MESSAGE_CLASS_MAP = "XMS_MESSAGE_TYPE_MAP";

    // message class for type XMS_MESSAGE_TYPE_STREAM
    public const String MESSAGE_CLASS_STREAM = "XMS_MESSAGE_TYPE_STREAM";

    // message class for type XMS_MESSAGE_TYPE_BYTES
    public const String MESSAGE_CLASS_BYTES = "XMS_MESSAGE_TYPE_BYTES";

    // reply data missing flag
    public const int PSB_REPLY_DATA_MISSING = 1;

    // blocked destination code
    public const string BLOCKED_DESTINATION = "blockedDestinationCode";

    // Mask that will allow the extraction of the pure Integer encoding
    // information from the complete NumberEncoding field
    public const int ENC_INTEGER_MASK = 0x0f;

    // Mask that will allow the extraction of the pure Float encoding
    // information from the complete NumberEncoding field
    public const int ENC_FLOAT_MASK = 0xf00;

    /// <summary>
    /// Type names are held as strings, so renaming those types is not caught at compile time.
    /// </summary>
    public const String WPM_FACTORY_FACTORY =
      "IBM.XMS.Provider.WpmFactoryFactoryImpl";

    public const String WMQI_FACTORY_FACTORY =
      "IBM.XMS.Provider.WmqiFactoryFactoryImpl";

    public const String XMS_IMPL_ASSEMBLY =
      "IBM.XMS.Impl.XmsFactoryFactoryImpl";

    public const String XMS_UTIL_ASSEMBLY =
      "IBM.XMS.Util";

    /// <summary>
    /// The resource bundle is named by string as well, so it must match the embedded resource name
    /// exactly.
    /// </summary>
    public const String XMS_API_RESOURCE_BUNDLE =
      "IBM.XMS.NLS.XMSAPMessages";

  }
}
