using System;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Trace Constants for XMS.
  /// </summary>
	internal struct XMSTraceConstants
	{
    /// <summary>
    /// External message group - all base classes
    /// </summary>
    public const String MSG_GROUP_EXT = "XmsExternal";
    /// <summary>
    /// All three groups use the same resource bundle.
    /// </summary>
    public const String MSG_BUNDLE_EXT = "amqmxmsstd.NLS.CWSIAXMSMessages";

    /// <summary>
    /// Internal message group - everything in the impl package
    /// </summary>
    public const String MSG_GROUP_INT = "XmsInternal"; 
    public const String MSG_BUNDLE_INT = "amqmxmsstd.NLS.CWSIAXMSMessages";
    
    /// <summary>
    /// Default Message group.
    /// </summary>
    public const String MSG_GROUP = "XmsExternal";
    public const String MSG_BUNDLE = "amqmxmsstd.NLS.CWSIAXMSMessages";
	}
}
