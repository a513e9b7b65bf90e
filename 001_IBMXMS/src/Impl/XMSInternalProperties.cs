/*
 * String keys for properties passed between XMS layers: routing paths, destination name and
 * discriminator, subscriber and reliability flags, and delivery mode, priority and time to live
 * for each direction.
 */
namespace IBM.XMS.Impl
{
	/// <summary>
	/// Defines the internal properties used between the layers 
	/// of XMS.
	/// </summary>
	internal struct XMSInternalProperties
	{
		public const string FORWARD_ROUTING_PATH = "forwardRP";
		public const string REVERSE_ROUTING_PATH = "reverseRP";

		// XMS system properties
		public const string DEST_NAME                       = "DEST_NAME";
		public const string DEST_DISCRIM                    = "DEST_DISCRIM";

		public const string XMS_NO_LOCAL                    = "noLocal";
		public const string XMS_RELIABILITY                 = "reliability";
		public const string XMS_UNRECOVERABLE_RELIABILITY   = "unrecoverableReliability";

		public const string XMS_SUPPORTS_MULTIPLE_CONSUMERS = "supportsMultipleConsumers";

		/// <summary>
		/// Outbound and inbound keys are distinct strings, so the same attribute set for each
		/// direction never shares one name.
		/// </summary>
		public const string XMS_OUTBOUND_RELIABILITY        = "outboundReliability";
		public const string XMS_OUTBOUND_DELIVERY_MODE      = "outboundDeliveryMode";
		public const string XMS_OUTBOUND_PRIORITY           = "outboundPriority";
		public const string XMS_OUTBOUND_TTL                = "outboundTimeToLive";

		public const string XMS_INBOUND_DELIVERY_MODE       = "inboundDeliveryMode";
		public const string XMS_INBOUND_PRIORITY            = "inboundPriority";
		public const string XMS_INBOUND_TTL                 = "inboundTimeToLive";
	}
}
