/*
 * Collects constants for WPM connection settings. It holds property key names such as
 * providerEndpoints, busName and targetType, and the allowed string values for delivery mode,
 * read-ahead, persistence mapping, target type, target significance, connection proximity, and the
 * inbound and bootstrap transport chains. Each DEFAULT constant for target type, significance,
 * proximity and the two chain kinds repeats one of the values listed beside it, so comparing
 * against either gives the same result. The integer sentinels sit beside the time-to-live and
 * priority keys.
 */
using System;

namespace IBM.XMS.Impl
{
	// Summary:
    //		Handling properties for WPM.
	// Detailed Description:  Version: DOTNET_FIRST	
    internal class SIBProperties
    {
		public const String WPM_PROVIDER_ENDPOINTS = "providerEndpoints";

		public const String PASSWORD = "password";
		public const String USERID = "userName";

		public const String WPM_BUS_NAME = "busName";
		public const String CLIENT_ID = "clientID";
		public const String WPM_DUR_SUB_HOME = "durableSubscriptionHome";
		public const String WPM_HOST_NAME = "serverName";
		public const String WPM_ME_NAME = "meName";
		public const String WPM_PORT = "portNumber";
		public const String WPM_READ_AHEAD = "readAhead";
		public const String WPM_TEMP_Q_NAME_PREFIX = "temporaryQueueNamePrefix";
		public const String WPM_TEMP_TOPIC_NAME_PREFIX = "temporaryTopicNamePrefix";
		public const String WPM_NON_PERSISTENT_MAP = "nonPersistentMapping";
		public const String WPM_PERSISTENT_MAP = "persistentMapping";		
		public const String WPM_MULTICAST = "subscriptionProtocol";
		public const String WPM_MULTICAST_INTERFACE = "multicastInterface";

		public const String WPM_TARGET_GROUP ="target";
		public const String WPM_TARGET_TYPE = "targetType";
		public const String WPM_TARGET_SIGNIFICANCE = "targetSignificance";
		public const String WPM_CONNECTION_PROXIMITY = "connectionProximity";
		public const String WPM_TARGET_TRANSPORT_CHAIN = "targetTransportChain";

		public const String WPM_TOPIC_SPACE = "topicSpace";
		public const String WPM_TOPIC_NAME = "topicName";
		public const String WPM_QUEUE_NAME = "queueName";

		/// <summary>
		/// These two keys are spelled in upper case with underscores, unlike the camel-case keys
		/// above, so a lookup must use this exact spelling.
		/// </summary>
		public const String DEST_NAME = "DEST_NAME";
		public const String DEST_DISCRIM = "DEST_DISCRIM";	

        // Stuff dealt with in the core		
		public const String TIME_TO_LIVE = "timeToLive";
		public const String DELIVERY_MODE = "deliveryMode";

		public const String PRIORITY = "priority";

		// Not defined in spec
		public const String WPM_INHIBIT_DESTINATION = "inhibitJMSDest";
		
		/// <summary>
		/// Delivery mode values; Application is a third choice beside the persistent and
		/// non-persistent pair.
		/// </summary>
		public const String DELIVERY_AS_APP = "Application";
		public const String DELIVERY_PERSISTENT = "Persistent" ;
		public const String DELIVERY_NOT_PERSISTENT = "NonPersistent" ;

		/// <summary>
		/// The sentinel -1 marks an unlimited time to live.
		/// </summary>
		public const int TIME_TO_LIVE_UNLIMITED = -1;

		/// <summary>
		/// The sentinel -1 marks a priority taken from the destination. It shares its value with
		/// TIME_TO_LIVE_UNLIMITED, so each must be compared only within its own property.
		/// </summary>
		public const int PRIORITY_AS_DEST = -1;

		/// <summary>
		/// Read-ahead values; Default and AsConnection are strings distinct from AlwaysOn and
		/// AlwaysOff, not aliases of them.
		/// </summary>
		public const String WPM_READ_AHEAD_DEFAULT = "Default";
		public const String WPM_READ_AHEAD_ON = "AlwaysOn";
		public const String WPM_READ_AHEAD_OFF = "AlwaysOff";
		public const String WPM_READ_AHEAD_AS_CONNECTION = "AsConnection";

		/// <summary>
		/// Values for the nonPersistentMapping and persistentMapping keys, from None through
		/// AsSIBDestination.
		/// </summary>
		public const String WPM_MAPPING_NONE = "None";
		public const String WPM_MAPPING_BEST_EFFORT_NON_PERSISTENT = "BestEffortNonPersistent";
		public const String WPM_MAPPING_EXPRESS_NON_PERSISTENT = "ExpressNonPersistent";
		public const String WPM_MAPPING_RELIABLE_NON_PERSISTENT = "ReliableNonPersistent";
		public const String WPM_MAPPING_RELIABLE_PERSISTENT = "ReliablePersistent";
		public const String WPM_MAPPING_ASSURED_PERSISTENT = "AssuredPersistent";
		public const String WPM_MAPPING_AS_DESTINATION = "AsSIBDestination";

		// Target type
		public const String WPM_TARGET_TYPE_BUSMEMBER = "BusMember";
		public const String WPM_TARGET_TYPE_CUSTOM = "Custom";
		public const String WPM_TARGET_TYPE_ME = "ME";
		public const String WPM_TARGET_TYPE_DESTINATION = "Destination";
		public const String WPM_TARGET_TYPE_MEUUID = "MEUuid";
		public const String WPM_TARGET_TYPE_DEFAULT = "BusMember";

		// Target significance
		public const String WPM_TARGET_SIGNIFICANCE_REQUIRED = "Required";
		public const String WPM_TARGET_SIGNIFICANCE_PREFERRED = "Preferred";	
		public const String WPM_TARGET_SIGNIFICANCE_DEFAULT = "Preferred";

		// Connection proximity
		public const String WPM_CONNECTION_PROXIMITY_SERVER = "Server";
		public const String WPM_CONNECTION_PROXIMITY_CLUSTER = "Cluster";
		public const String WPM_CONNECTION_PROXIMITY_HOST = "Host";
		public const String WPM_CONNECTION_PROXIMITY_BUS = "Bus";
		public const String WPM_CONNECTION_PROXIMITY_DEFAULT = "Bus";

		// Target transport channel chain
		public const String WPM_TARGET_TRANSPORT_CHAIN_BASIC = "InboundBasicMessaging";
		public const String WPM_TARGET_TRANSPORT_CHAIN_SECURE = "InboundSecureMessaging";
		public const String WPM_TARGET_TRANSPORT_CHAIN_DEFAULT = "InboundBasicMessaging";

        // Bootstrap transport channel chain
		public const String WPM_BOOTSTRAP_TRANSPORT_CHAIN_BASIC = "BootstrapBasicMessaging";
		public const String WPM_BOOTSTRAP_TRANSPORT_CHAIN_SECURE = "BootstrapSecureMessaging";
		public const String WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED = "BootstrapTunneledMessaging";
		public const String WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE = "BootstrapTunneledSecureMessaging";
		public const String WPM_BOOTSTRAP_TRANSPORT_CHAIN_DEFAULT = "BootstrapBasicMessaging";
    }
}
