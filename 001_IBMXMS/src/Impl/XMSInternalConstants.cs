namespace IBM.XMS.Impl
{
	/// <summary>
  /// Defines some constants that are XMS specific
	/// </summary>
	internal struct XMSInternalConstants 
	{
		/// <summary>
		/// Message class names are compared as exact strings, so keep the names unchanged.
		/// </summary>
		public const string MESSAGE_CLASS_NONE   = "XMS_MESSAGE_TYPE_BASE";
		public const string MESSAGE_CLASS_TEXT   = "XMS_MESSAGE_TYPE_TEXT";
		public const string MESSAGE_CLASS_OBJECT = "XMS_MESSAGE_TYPE_OBJECT";
		public const string MESSAGE_CLASS_MAP    = "XMS_MESSAGE_TYPE_MAP";
		public const string MESSAGE_CLASS_STREAM = "XMS_MESSAGE_TYPE_STREAM";
		public const string MESSAGE_CLASS_BYTES  = "XMS_MESSAGE_TYPE_BYTES";
		public const int PSB_REPLY_DATA_MISSING	= 1;
    public const string BLOCKED_DESTINATION  = "blockedDestinationCode";

		/// <summary>
    /// Bit mask constants for encoding (integer and float restricted values are only used)
		/// </summary>
		public const int ENC_INTEGER_MASK        = 0x0000000F;
    public const int ENC_FLOAT_MASK     = 0x00000F00;
	}
}
