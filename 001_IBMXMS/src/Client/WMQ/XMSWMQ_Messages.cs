namespace IBM.XMS.Client.WMQ
{
    using System;

    /// <summary>
    /// Provides definitions for messages in bundle XMSWMQ.
    /// </summary>
    internal class XMSWMQ_Messages
    {
        /// <summary>
        /// An XMS system exception has occured.
        /// </summary>
        /// <remarks>
        /// Explanation:
        /// A common wrapper exception for exceptions that do not have XMS definitions.
        /// Ensure for this exception that the logs, FFSTs and trace information are obtained
        /// and analyzed to determine the root cause.
        /// System action:
        /// No system action taken.
        /// User response:
        /// None.
        /// </remarks>
        public const String ASF_EXCEPTION = "XMSWMQ0036";

        /// <summary>
        /// Method ({0}) failed for asynchronous consumer destination ({1}). Return code was ({2}), reason code was ({3}). See the linked exception for more information.
        /// </summary>
        /// <remarks>
        /// Explanation:
        /// An asynchronous consumer will often use an underlying MQCB to listen for messages asynchronously. See the linked exception for more information about
        /// the cause of this. To continue processing the receipt of messages further messages, this method
        /// must complete successfully. For example, if the underlying connection has closed then the MQCTL_START cannot be
        /// completed successfully to continue processing.
        /// The response varies from reason code to reason code, alter the reason code for relevant actions.
        /// System action:
        /// This is processing a client has requested in this error case, so no direct system response will exist.
        /// User response:
        /// See linked Exception for more information on this exception.
        /// See WebSphere MQ Knowledge Center for more information on reason codes.
        /// </remarks>
        public const String ASYNC_PUT_ERROR = "XMSWMQ0028";

        /// <summary>
        /// The message body is 7-bit DBCS data but ue CCSID says the code page is non-DBCS.
        /// </summary>
        /// <remarks>
        /// The text message attempted to contain double byte character sets, but the connection is not using a double byte code page.
        /// </remarks>
        public const String BAD_ENCODING = "XMSWMQ0027";

        /// <summary>
        /// The MQ client could not move the current message to the backout queue.
        /// </summary>
        /// <remarks>
        /// A problem occurred when attempting to undo operation of the current message. The information may
        /// have been locally lost. The linked exception will provide more information.
        /// </remarks>
        public const String CANT_CONVERT_BORQ = "XMSWMQ0033";

        /// <summary>
        /// The MQ client could not move the current message to the dead letter queue.
        /// </summary>
        /// <remarks>
        /// A problem occurred when attempting to undo operation of the current message. The information may
        /// have been locally lost. The linked exception will provide more information.
        /// </remarks>
        public const String CANT_CONVERT_DLQ = "XMSWMQ0034";

        /// <summary>
        /// A feature is not available at this level of the queue manager.
        /// </summary>
        /// <remarks>
        /// A feature was requested (e.g. a durable subscriber) which was not available at the
        /// level of queue manager to which the application was connected.
        /// </remarks>
        public const String COMMAND_LEVEL_ERROR = "XMSWMQ0010";

        /// <summary>
        /// Failed to connect to the given queue manager {0}, host {1} and port {2}.
        /// </summary>
        /// <remarks>
        /// The clients attempt to connect to the queue manager has failed maybe because of a communications problem or unknown hostname.
        /// Please check this and also ensure that MCA is running in the queue manager and that the port number is correct.
        /// </remarks>
        public const String CONNECT_FAILED = "XMSWMQ0018";

        /// <summary>
        /// Unable to connect to queue manager when connectionUsage is EXISTING_ONLY.
        /// </summary>
        public const String CONNECT_FAILED_CCDT = "XMSWMQ2020";

        /// <summary>
        /// Call to message listener's {0} method failed.
        /// </summary>
        /// <remarks>
        /// The MQ client could not get the required underlying HCONN for deregistering the messageConsumer's MessageListener.
        /// </remarks>
        public const String DEREGISTER_CALLBACK_FAILED = "XMSWMQ0021";

        /// <summary>
        /// Method deregisterExceptionListener failed for reason code ({0}).
        /// </summary>
        public const String DEREGISTER_EXCEPTION_LISTENER_FAILED = "XMSWMQ2017";

        /// <summary>
        /// The MQ connection failed to disconnect from the queue manager.
        /// </summary>
        /// <remarks>
        /// The MQ client could not successfully close the MQ connection to the queue manager, though internally the disconnect proceeded.
        /// </remarks>
        public const String DISCONNECT_FAILED = "XMSWMQ0019";

        /// <summary>
        /// The end of the stream has been reached.
        /// </summary>
        /// <remarks>
        /// End of data
        /// </remarks>
        public const String END_OF_STREAM = "XMSWMQ0017";

        /// <summary>
        /// Exception listener received an exception {0}.
        /// </summary>
        /// <remarks>
        /// A request to the queue manager or publish/subscribe broker failed and the reason was passed on by MQ.
        /// </remarks>
        public const String EXCEPTION_LISTENER = "XMSWMQ1107";

        /// <summary>
        /// Method ({0}) to get messages failed for reason code ({1}).
        /// Get failed.
        /// </summary>
        public const String GET_MSG_FAILED = "XMSWMQ2002";

        /// <summary>
        /// Ignoring Exception {0} reported since no ExceptionListener registered yet.
        /// </summary>
        /// <remarks>
        /// The client attempted to notify the application of an error via a callback exception listener but
        /// the application has not yet setup that method of notification.
        /// </remarks>
        public const String IGNORE_EX_NO_EXPT_LSTNR = "XMSWMQ2018";

        /// <summary>
        /// Attempting to set a disallowed non-persistent messages HIGH property on a destination.
        /// </summary>
        public const String INVALID_DEST_FOR_NPMHIGH = "XMSWMQ2010";

        /// <summary>
        /// Failed to initialize MQI.
        /// </summary>
        /// <remarks>
        /// Probably caused by lack of environment support.  Check the environment is correctly setup.
        /// </remarks>
        public const String JMQI_INIT_ERROR = "XMSWMQ0011";

        /// <summary>
        /// Method ({0}) failed for destination ({1}) and compCode ({2}), reason code ({3}).
        /// Check reason code for cause.
        /// </summary>
        /// <remarks>
        /// A method, such as MQPUT, failed and cannot continue to complete its processing. The applications that 
        /// were invoked are likely to have thrown the reason code in error in the related linked error. It is now the
        /// responsibility of the application to take appropriate action by catching this exception and determining
        /// how to proceed. Normal MQ reason codes can be used to determine the cause of the failure.
        /// </remarks>
        public const String METHOD_FAILED_FOR_DEST = "XMSWMQ0030";

        /// <summary>
        /// Method ({0}) failed for QM ({1}) and compCode ({2}), reason code ({3}).
        /// Check reason code for cause.
        /// </summary>
        /// <remarks>
        /// A method, such as MQPUT, failed and cannot continue to complete its processing. The applications that 
        /// were invoked are likely to have thrown the reason code in error in the related linked error. It is now the
        /// responsibility of the application to take appropriate action by catching this exception and determining
        /// how to proceed. Normal MQ reason codes can be used to determine the cause of the failure.
        /// </remarks>
        public const String METHOD_FAILED_FOR_QM = "XMSWMQ0031";

        /// <summary>
        /// Failed to close queue for asynchronous deliveries.
        /// </summary>
        public const String MQ_ASYNC_Q_CLOSE_FAILED = "XMSWMQ2001";

        /// <summary>
        /// Authentication failed.
        /// </summary>
        public const String MQ_AUTHENITCATION_FAILED = "XMSWMQ2013";

        /// <summary>
        /// Unable to connect to queue manager when connectionUsage is EXISTING_ONLY.
        /// Authentication failed.
        /// </summary>
        public const String MQ_AUTHENITCATION_FAILED_CCDT = "XMSWMQ2021";

        /// <summary>
        /// Opening a resolved model queue failed.
        /// </summary>
        public const String MQ_NONLOCAL_Q_OPEN_FAILED = "XMSWMQ1017";

        /// <summary>
        /// MQ Queue close failed.
        /// </summary>
        public const String MQ_Q_CLOSE_FAILED = "XMSWMQ2000";

        /// <summary>
        /// Open of queue ({0}) failed for QM ({1}).
        /// </summary>
        public const String MQ_Q_OPEN_FAILED = "XMSWMQ2008";

        /// <summary>
        /// The defined dynamic queue is in use by another set of consumers.
        /// </summary>
        public const String MQ_TMP_Q_INUSE = "XMSWMQ2009";

        /// <summary>
        /// Failed to be close topic.
        /// </summary>
        public const String MQ_TOPIC_CLOSE_FAILED = "XMSWMQ2003";

        /// <summary>
        /// Opening a used topic failed.
        /// </summary>
        public const String MQ_TOPIC_OPEN_FAILED = "XMSWMQ2006";

        /// <summary>
        /// MQ Unexpected failure {0}.
        /// </summary>
        public const String MQ_UNEXPECTED_FAILURE = "XMSWMQ2019";

        /// <summary>
        /// Event raised by {0} - {1}.
        /// </summary>
        public const String MQASYNC_EVENT = "XMSWMQ2014";

        /// <summary>
        /// MQCTL_RESUME failed.
        /// </summary>
        /// <remarks>
        /// Attempt to resume messages on async callback of connection failed.
        /// The connection should be stopped and restarted.
        /// </remarks>
        public const String MQCTL_RESUME_FAILED = "XMSWMQ0024";

        /// <summary>
        /// MQCTL_START failed.
        /// </summary>
        /// <remarks>
        /// Attempt to enable messages on async callback of connection failed
        /// Connection should be stopped and restarted.
        /// </remarks>
        public const String MQCTL_START_FAILED = "XMSWMQ0022";

        /// <summary>
        /// MQCTL_SUSPEND failed.
        /// </summary>
        /// <remarks>
        /// Attempt to stop async callback messages failed.
        /// </remarks>
        public const String MQCTL_SUSPEND_FAILED = "XMSWMQ0023";

        /// <summary>
        /// Unsupported or unrecognized value {0} for the provider property XMSC_MQENCODING_CCSID.
        /// </summary>
        public const String MQXMS_E_BAD_CCSID = "XMSWMQ1046";

        /// <summary>
        /// A valid message was not recieved. Unable to handle message {0}.
        /// </summary>
        /// <remarks>
        /// The message format was not what was expected and therefore cannot be processed.
        /// </remarks>
        public const String MQXMS_E_BAD_RFH2 = "XMSWMQ1050";

        /// <summary>
        /// Timeout value {0} is not valid. Value must be positive.
        /// </summary>
        /// <remarks>
        /// An invalid timeout value has been specified which cannot be processed.
        /// </remarks>
        public const String MQXMS_E_BAD_TIMEOUT = "XMSWMQ1067";

        /// <summary>
        /// Specified destination {0} isn't a topic destination.
        /// </summary>
        /// <remarks>
        /// An invalid destination type has been specified.
        /// </remarks>
        public const String MQXMS_E_BAD_TYPE = "XMSWMQ1055";

        /// <summary>
        /// The exception listener was not called because dead letter queue operation failed.
        /// </summary>
        /// <remarks>
        /// A problem occurred when attempting to undo operation of the current message. The information may
        /// have been locally lost. The linked exception will provide more information.
        /// </remarks>
        public const String MQXMS_E_DLQ_FAILED = "XMSWMQ1079";

        /// <summary>
        /// The exception listener was not called because dead letter queue operation failed. Cause of DLQ failure: {0}.
        /// </summary>
        /// <remarks>
        /// A problem occurred when attempting to undo operation of the current message. The information may
        /// have been locally lost. The linked exception will provide more information.
        /// </remarks>
        public const String MQXMS_E_DLQ_FAILED_EX = "XMSWMQ0035";

        /// <summary>
        /// Not a valid hex string.
        /// </summary>
        /// <remarks>
        /// Property contains invalid hex string.
        /// </remarks>
        public const String MQXMS_E_INVALID_HEX_STRING = "XMSWMQ1044";

        /// <summary>
        /// A valid Map message body was not received. Unable to handle message body type {0}.
        /// </summary>
        /// <remarks>
        /// The message format was not what was expected and therefore cannot be processed.
        /// </remarks>
        public const String MQXMS_E_INVALID_MAP_MESSAGE = "XMSWMQ1047";

        /// <summary>
        /// A XMS message reference object must not be passed to MQ.
        /// </summary>
        /// <remarks>
        /// The message object is not something that was created via XMS and is
        /// hence unusable by WebSphere MQ.
        /// </remarks>
        public const String MQXMS_E_INVALID_MESSAGE_REFERENCE = "XMSWMQ1096";

        /// <summary>
        /// A valid Stream message body was not received. Unable to handle message body type {0}.
        /// </summary>
        /// <remarks>
        /// The message format was not what was expected and therefore cannot be processed.
        /// </remarks>
        public const String MQXMS_E_INVALID_STREAM_MESSAGE = "XMSWMQ1048";

        /// <summary>
        /// There is no backout queue defined for the current message. No destination has been specified for use.
        /// </summary>
        /// <remarks>
        /// A problem occurred when attempting to undo operation of the current message. The information may
        /// have been locally lost. The linked exception will provide more information.
        /// </remarks>
        public const String MQXMS_E_NO_BORQ = "XMSWMQ1080";

        /// <summary>
        /// UTF8 encoding is not supported by this platform.
        /// </summary>
        /// <remarks>
        /// The WebSphere MQ client requires the UTF8 encoding of strings and this is not supported on the platform being used.
        /// </remarks>
        public const String MQXMS_E_NO_UTF8 = "XMSWMQ1059";

        /// <summary>
        /// XARM was not initialized. You must specify the XARM environment variable.
        /// </summary>
        public const String MQXMS_E_NO_XARESOURCE = "XMSWMQ1068";

        /// <summary>
        /// Unsupported or unrecognized value {0} for provider property {1}. Valid values are: {2}.
        /// </summary>
        public const String MQXMS_EXCEPTION_BAD_VALUE = "XMSWMQ1006";

        /// <summary>
        /// Cannot write an invalid message body type {0}.
        /// </summary>
        /// <remarks>
        /// You cannot force a message into a wrong format which it was created for. Eg. Casting a Text message to a Stream message
        /// </remarks>
        public const String MQXMS_EXCEPTION_MESSAGE_FORMAT = "XMSWMQ0006";

        /// <summary>
        /// A valid message body was not received. Unable to handle invalid message body type {0}.
        /// </summary>
        /// <remarks>
        /// The message format was not what was expected and therefore cannot be processed. You cannot force a message into a wrong format which it
        /// was created for, for eg. Casting a Text message to a Stream message.
        /// </remarks>
        public const String MQXMS_EXCEPTION_MESSAGE_NOT_READABLE = "XMSWMQ0007";

        /// <summary>
        /// Message is in write mode.
        /// </summary>
        /// <remarks>
        /// Message has been opened for write through another interface.
        /// </remarks>
        public const String MQXMS_EXCEPTION_MESSAGE_NOT_WRITABLE = "XMSWMQ0008";

        /// <summary>
        /// Provider property names must not be null or empty strings.
        /// </summary>
        /// <remarks>
        /// Property names cannot be null or empty.
        /// </remarks>
        public const String MQXMS_EXCEPTION_NULL_PROPERTY_NAME = "XMSWMQ1000";

        /// <summary>
        /// Error allocating MQI resources.
        /// </summary>
        /// <remarks>
        /// The client was unable to allocate the MQI resources it required to perform an operation.
        /// </remarks>
        public const String MQXMS_EXCEPTION_RESOURCE_ALLOCATION = "XMSWMQ0009";

        /// <summary>
        /// MQ Error: XA close failed, QM {0}.
        /// </summary>
        /// <remarks>
        /// XA caused an error on commit or rollback. Check underlying processing and XA environment.
        /// </remarks>
        public const String MQXMS_EXCEPTION_XACLOSE_FAILED = "XMSWMQ2012";

        /// <summary>
        /// XMSC.MESSAGE_CREATE_ERROR
        /// Failed to create a message.
        /// </summary>
        /// <remarks>
        /// Message Creation Error utility could not create the message specified.
        /// </remarks>
        public const String MQXMS_EXCEPTION_MSG_CREATE_ERROR = "XMSCMQ1000";

        /// <summary>
        /// Failed to create a message of type {0}.
        /// </summary>
        /// <remarks>
        /// Explanation:
        /// A message could not be constructed becauase the type was unknown.
        /// User Response:
        /// Ensure the type passed is a supported XMS message type.
        /// </remarks>
        public const String MQXMS_MSG_CLASS = "XMSWMQ1051";

        /// <summary>
        /// Unable to set model queue while in use.
        /// The defined model Queue within the destination is currently in use.
        /// </summary>
        /// <remarks>
        /// The Model Queue is in use, and consequently cannot be set as a tempory/dynamic queue.
        /// </remarks>
        public const String MQXMS_MODEL_Q_IN_USE = "XMSWMQ2022";

        /// <summary>
        /// Target queue open with MQOO_INPUT_AS_Q_DEF. Option changed to MQOO_INPUT_EXCLUSIVE because multiple readers on a model queue.
        /// Queue in use.
        /// </summary>
        /// <remarks>
        /// Multi-threaded self describing message reply. Multiple replies to queue manager
        /// </remarks>
        public const String MQSTAT_INFO = "XMSWMQ0002";

        /// <summary>
        /// Unable to connect to queue manager because your XMS assembly has version {0}.{1}, yet the installation being used is version {2}.{3} or later.
        /// Wrong MQ library version used by application.
        /// </summary>
        /// <remarks>
        /// Trying to use newer version of IBM.XMS.WMQ dll against older .Net SupportPac.
        /// </remarks>
        public const String WRONG_QUEUEMANAGER_VERSION = "XMSWMQ0003";

        /// <summary>
        /// There is no destination for undeliverable messages. The message has been lost.
        /// Cannot accept message.
        /// </summary>
        public const String NO_DLQ = "XMSWMQ0032";

        /// <summary>
        /// A null value was used when setting property {0} of type {1}.
        /// Null not applicable.
        /// </summary>
        /// <remarks>
        /// Explanation:
        /// A user provided a null value for an input that should have a value.
        /// The source of the null could also be a default or optional value.
        /// User Response:
        /// Check the log and your calls to XMS and ensure that all values specified within the exception are valid and non-null.
        /// </remarks>
        public const String NULL_NUMBER = "XMSWMQ0014";

        /// <summary>
        /// A null value was used when setting property {0}.
        /// Null not valid.
        /// </summary>
        /// <remarks>
        /// Explanation:
        /// A user provided a null value for an input that should have a value.
        /// The source of the null could also be a default or optional value.
        /// User Response:
        /// Check the log and your calls to XMS and ensure that all values specified within the exception are valid and non-null.
        /// </remarks>
        public const String NULL_VALUE = "XMSWMQ0015";

        /// <summary>
        /// There is a poison message and a poison message destination (backout queue or dead letter queue) has not been supplied.
        /// The message has been swallowed and lost.
        /// Cannot accept message.
        /// </summary>
        public const String POISON_EXCEPTION = "XMSWMQ0037";

        /// <summary>
        /// Open of queue ({0}) failed for QM ({1}).
        /// </summary>
        public const String PUT_MSG_FAILED = "XMSWMQ2007";

        /// <summary>
        /// Registering message listener's {0} method failed.
        /// </summary>
        /// <remarks>
        /// The MQ client could not get the required underlying HCONN for registering the messageConsumer's MessageListener.
        /// </remarks>
        public const String REGISTER_CALLBACK_FAILED = "XMSWMQ0020";

        /// <summary>
        /// Method registerExceptionListener failed for reason code ({0}).
        /// </summary>
        public const String REGISTER_EXCEPTION_LISTENER_FAILED = "XMSWMQ2016";

        /// <summary>
        /// MQ returned reason code {0} following MQPUT of message descriptor (MQMD) to the reply-to queue manager. As a result the client could not perform the MQPUT for its report messages.
        /// The linked exception will have more information.
        /// Send report failed.
        /// </summary>
        /// <remarks>
        /// MQ Team Message: WS_SR_FAILED_HC_NQ_DM_EXPL 
        /// Your procedure logic sent a message to a queue manager and in its MQMD (message descriptor) requested a report of either failure or 
        /// success to be returned. In this case, the queue manager specified in the ReplyToQMgr field, stated to deliver that report back to the 
        /// queue manager where your procedure is running. Either the channel/connection to that queue manager specified in ReplyToQMgr is not 
        /// currently available, or that queue manager/reply-to queue were not configured properly.
        /// </remarks>
        public const String SEND_REPORT_FAILED = "XMSWMQ0029";

        /// <summary>
        /// Failed to deserialize object from bytes.
        /// </summary>
        /// <remarks>
        /// The method or information can't be deserialized length or checksum problems.
        /// </remarks>
        public const String SERIALIZATION_FAILED = "XMSWMQ0016";

        /// <summary>
        /// Subscription using Broker ({0}), TopicNamespace ({1}) and Topic ({2}) failed for reason code ({3}).
        /// Failed to subscribe to broker.
        /// </summary>
        public const String SUBSCRIBE_FAILED = "XMSWMQ0026";

        /// <summary>
        /// ClientIDReadOnly exception if the administered object that is set as ReadOnly by administrator attempts to setClientId(), Where the given subscription(s) has been created with a fixed client ID (through a JMS administration).
        /// ClientIDReadOnlyException. Admin configured object that is set as ReadOnly
        /// </summary>
        public const String SUBSCRIPTION_NAME_USED_LOCALLY = "XMSWMQ2011";

        /// <summary>
        /// Unsubscription using Broker ({0}), TopicNamespace ({1}) and Topic ({2}) failed for reason code ({3}).
        /// Unsubscribe failed for topic.
        /// </summary>
        public const String UNSUBSCRIBE_FAILED = "XMSWMQ0025";

        /// <summary>
        /// Nest of namespace for including in messages.
        /// </summary>
        public const String NAMESPACE = "XMSWMQ";
    }
}
