namespace IBM.XMS.Impl
{
	/// <summary>
	/// Represents the definition of a topic
	/// </summary>
	internal interface ITopic : IDestination
	{
		/// <summary>
		/// Gets and sets the topic name. 
		/// The topic name is the name of an IBM MQSeries object 
		/// that identifies the topic or topic tree on which messages 
		/// will be delivered or received.
		/// For example, "SAMPLE.TOPIC.NAME".
		/// 
		/// If TOPIC objects are being used (TOPIC objects are IBM MQSeries objects
		/// with TOPDEF type), then this value may specify the name of the TOPIC 
		/// object. The property value is defined by the user when defining the
		/// topic object. It may be used to differentiate between multiple instances
		/// of XMS Topic Objects in the code.
		/// 
		/// For MQ Events, this property defines the topic name of the event topic,
		/// such as SYSTEM.ADMIN.QMGR.EVENT.
		/// </summary>
		string TopicName {get;set;}

		/// <summary>
		/// Gets and sets the subscription identifier of this topic. 
		/// The subscription identifier is used to identify each (unique) subscription. 
		/// It is used to form the subscription name as seen by XMS publish/subscribe 
		/// administered objects. The value of this property is concatenated with the 
		/// "clientId" to form the <c>fully qualified subscription name</c> 
		/// that will be used by XMS.
		/// 
		/// NOTE: Subscription name could be set by a user, if needed, in which case the 
		/// automatically generated names are not used.
		/// </summary>
		string TopicSpace {get;set;}

		/// <summary>
		/// Gets and sets the readAhead property
		/// </summary>
		int ReadAhead {get; set;}

		/// <summary>
		/// Redeclared so that topics expose ToString as part of the interface.
		/// </summary>
		string ToString();
	}
}
