using System;

namespace IBM.XMS.Client.WMQ
{
  // This class contains the constants for tracing
	internal struct XMSTraceConstants
	{

		// Default trace group to use
		public const String MSG_GROUP_EXT = "XmsExternal";
    
		// Name of the default trace message bundle to use
    public const String MSG_BUNDLE_EXT = "amqmxmsstd.NLS.CWSIAXMSMessages";

		// Default trace group to use for internal information
		public const String MSG_GROUP_INT = "WMQClient";

		// Name of the default trace message bundle to use for internal information
		public const String MSG_BUNDLE_INT = "amqmxmsstd.NLS.CWSMQMessages";

		// Legacy constants - DO NOT USE THEM
		public const String MSG_GROUP = MSG_GROUP_EXT;
		/// <summary>
		/// Both legacy names alias the external group and bundle, so they resolve to the same
		/// values.
		/// </summary>
		public const String MSG_BUNDLE = MSG_BUNDLE_EXT;

	}
}
