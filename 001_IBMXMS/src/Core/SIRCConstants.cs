namespace IBM.XMS.Core
{
	/// <summary>
	/// Defines constants for the SIRC messages as defined by the SIRC API specification.
	/// </summary>
	/// <see cref="SIConstants"/>
    public struct SIRCConstants
    {
        //A delivery error has occurred with the message within the ME during delivery of a message to a destination.
        public const int SIRC0001_DELIVERY_ERROR = 1;

        //The destination 'destination-name' does not allow PTP usage.
        public const int SIRC0002_INCORRECT_DESTINATION_USAGE_ERROR = 2;

        //The destination 'destination-name' does not allow publish/subscribe usage.
        public const int SIRC0003_INCORRECT_DESTINATION_USAGE_ERROR = 3;

        //The destination 'destination-name' does not allow sending messages.
        public const int SIRC0004_INCORRECT_DESTINATION_USAGE_ERROR = 4;

        //The destination 'destination-name' does not allow receiving messages.
        public const int SIRC0005_INCORRECT_DESTINATION_USAGE_ERROR = 5;

        //The destination 'destination-name' does not allow shared access to receive destinations.
        public const int SIRC0006_INCORRECT_DESTINATION_USAGE_ERROR = 6;

        //The destination 'destination-name' does not allow anonymous publishes.
        public const int SIRC0007_INCORRECT_DESTINATION_USAGE_ERROR = 7;

        //The destination 'destination-name' does not allow any producer overrides.
        public const int SIRC0008_INCORRECT_DESTINATION_USAGE_ERROR = 8;

        //Producer reliability override of 'reliability' is not allowed.
        public const int SIRC0009_INCORRECT_DESTINATION_USAGE_ERROR = 9;

        //Producer reliability override of 'reliability' is not allowed
        //as the destination has a maximum reliability of 'max-reliability'.
        public const int SIRC0010_INCORRECT_DESTINATION_USAGE_ERROR = 10;

        //The destination 'destination-name' is a link alias for 'link-name' which does not allow receiving messages.
        public const int SIRC0011_INCORRECT_DESTINATION_USAGE_ERROR = 11;

        //The destination 'destination-name' is a link alias for 'link-name' which does not allow sending messages.
        public const int SIRC0012_INCORRECT_DESTINATION_USAGE_ERROR = 12;

        //The destination 'destination-name' is an exception destination.
        public const int SIRC0013_INCORRECT_DESTINATION_USAGE_ERROR = 13;

        //The destination 'destination-name' has exception destination 'exception-destination-name' which allows sends but not receives.
        public const int SIRC0014_INCORRECT_DESTINATION_USAGE_ERROR = 14;

        //The destination 'destination-name' cannot be found.
        public const int SIRC0015_DESTINATION_NOT_FOUND_ERROR = 15;

        //Transactions may only be used for sending to an alias or queue.
        public const int SIRC0016_TRANSACTION_SEND_USAGE_ERROR = 16;

        //There are no receivers available for receive exclusive destination 'destination-name'.
        public const int SIRC0017_DESTINATION_LOCKED_ERROR = 17;

        //The user 'user-name' is not authorized to perform the CreateProducerSession operation on the destination 'destination-name'.
        public const int SIRC0018_USER_NOT_AUTH_SEND_ERROR = 18;

        //The user 'user-name' is not authorized to allow producers to override reliability on the destination 'destname'.
        public const int SIRC0019_USER_NOT_AUTH_SEND_ERROR = 19;

        //The user 'user-name' is not authorized to override the reply destination on the destination 'destname'.
        public const int SIRC0020_USER_NOT_AUTH_SEND_ERROR = 20;

        //Operation failed because the Connection is closed.
        public const int SIRC0021_OBJECT_CLOSED_ERROR = 21;

        //Operation failed because the ConsumerSession or ProducerSession is closed.
        public const int SIRC0022_OBJECT_CLOSED_ERROR = 22;

        //An exception occurred while sending a message to the exception destination 'destination-name' for an SI exception
        // with the ProblemDestination 'problem-destination' and the Reason 'reason'.
        public const int SIRC0023_EXCEPTION_DESTINATION_ERROR = 23;

        //Sending is not allowed on destination 'destination'.
        public const int SIRC0024_DESTINATION_SEND_DISALLOWED = 24;

        //A message arrived at destination 'destination-name' in the ME 'me-uuid' which has exceeded the
        //  maximum number of unconsumed messages.
        public const int SIRC0025_DESTINATION_HIGH_MESSAGES_ERROR = 25;

        //The destination 'destination-name' has localization 'localization-name' which has no localization points.
        public const int SIRC0026_NO_LOCALISATIONS_FOUND_ERROR = 26;

        // The destination 'destination-name' is corrupt because of 'exception-message'.
        public const int SIRC0027_DESTINATION_CORRUPT_ERROR = 27;

        //The target destination 'destination-name' of an alias cannot be found.
        public const int SIRC0028_ALIAS_TARGET_DESTINATION_NOT_FOUND_EXCEPTION = 28;

        //The target destination of a service destination cannot be an alias destination.
        public const int SIRC0029_ALIAS_TARGETS_SERVICE_DESTINATION_ERROR = 29;

        //The link 'link-name' cannot be found.
        public const int SIRC0030_LINK_NOT_FOUND_ERROR = 30;

        //The destination 'destination-name' already exists.
        public const int SIRC0031_DESTINATION_ALREADY_EXISTS_ERROR = 31;

        // The destination 'destination-name' has been deleted.
        public const int SIRC0032_DESTINATION_DELETED_ERROR = 32;

        //Message reliability setting of at least 'message-reliability' is required to send to destination 'destination-name'.
        public const int SIRC0033_MESSAGE_RELIABILITY_ERROR = 33;

        //The forward routing path is invalid.
        public const int SIRC0034_FORWARD_ROUTING_PATH_ERROR = 34;

        //It was determined that the message should be backed out to the exception
        //  destination however the message had already been delivered so many times
        //  that the application failure threshold has been exceeded.
        public const int SIRC0035_BACKOUT_THRESHOLD_ERROR = 35;

        //The message has been administratively rerouted to an exception destination.
        public const int SIRC0036_MESSAGE_ADMINISTRATIVELY_REROUTED_TO_EXCEPTION_DESTINATION = 36;

        //The routing path is invalid.
        public const int SIRC0037_INVALID_ROUTING_PATH_ERROR = 37;

        //Internal messaging error
        public const int SIRC0900_INTERNAL_MESSAGING_ERROR = 900;

        //Internal messaging error
        public const int SIRC0901_INTERNAL_MESSAGING_ERROR = 901;

        //Internal configuration error
        public const int SIRC0905_INTERNAL_CONFIGURATION_ERROR = 905;

        //The message will be rerouted to the exception destination 'destination-name' by the mediation 'mediation-name' so that it can be delivered.
        public const int SIRC0101_MESSAGE_REROUTED_TO_EXCEPTION_DESTINATION_BY_MEDIATION_WARNING = 101;

        //Message no longer conforms to the messageFormat at mediation point 'mediation-point-name' of service 'service-name'.
        public const int SIRC0102_MESSAGE_NO_LONGER_CONFORMS_TO_MESSAGE_FORMAT_AFTER_MEDIATION_ERROR = 102;

        //At mediation point 'mediation-point-name' of service 'service-name' message was malformed after mediation.
        public const int SIRC0103_MESSAGE_AFTER_MEDIATING_WAS_MALFORMED = 103;

        //Message cannot be delivered because it is too big for destination 'destination-name'.
        public const int SIRC0104_MESSAGE_TOO_BIG_ERROR = 104;

        //Message cannot be delivered because there is a format error in message.
        public const int SIRC0105_MESSAGE_FORMAT_ERROR = 105;
        }
}
