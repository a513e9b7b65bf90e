[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class WMQSampleContractClient : System.ServiceModel.ClientBase<IWMQSampleContract>, IWMQSampleContract {
    
    public WMQSampleContractClient() {
    }
    
    public WMQSampleContractClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public WMQSampleContractClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public WMQSampleContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public WMQSampleContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    void IWMQSampleContract.printStringPayLoad(IBM.WMQ.WCF.WmqStringMessage request) {
        base.Channel.printStringPayLoad(request);
    }
    
    public void printStringPayLoad(string AccountingToken, string ApplicationIdData, string ApplicationOriginData, int BackoutCount, int CharacterSet, byte[] CorrelationId, IBM.WMQ.WCF.WmqEncoding Encoding, int Expiry, IBM.WMQ.WCF.WmqFeedback Feedback, IBM.WMQ.WCF.WmqMessageFormat Format, byte[] GroupId, IBM.WMQ.WCF.WmqMessageFlags MessageFlags, byte[] MessageId, int MessageSequenceNumber, IBM.WMQ.WCF.WmqMessageType MessageType, int Offset, int OriginalLength, IBM.WMQ.WCF.WmqPersistence Persistence, int Priority, string PutApplicationName, IBM.WMQ.WCF.WmqPutApplicationType PutApplicationType, System.DateTime PutDateTime, string ReplyToQueueManagerName, string ReplyToQueueName, int Report, string UserId, IBM.WMQ.WCF.MQMDVersion Version, string Data) {
        IBM.WMQ.WCF.WmqStringMessage inValue = new IBM.WMQ.WCF.WmqStringMessage();
        inValue.AccountingToken = AccountingToken;
        inValue.ApplicationIdData = ApplicationIdData;
        inValue.ApplicationOriginData = ApplicationOriginData;
        inValue.BackoutCount = BackoutCount;
        inValue.CharacterSet = CharacterSet;
        inValue.CorrelationId = CorrelationId;
        inValue.Encoding = Encoding;
        inValue.Expiry = Expiry;
        inValue.Feedback = Feedback;
        inValue.Format = Format;
        inValue.GroupId = GroupId;
        inValue.MessageFlags = MessageFlags;
        inValue.MessageId = MessageId;
        inValue.MessageSequenceNumber = MessageSequenceNumber;
        inValue.MessageType = MessageType;
        inValue.Offset = Offset;
        inValue.OriginalLength = OriginalLength;
        inValue.Persistence = Persistence;
        inValue.Priority = Priority;
        inValue.PutApplicationName = PutApplicationName;
        inValue.PutApplicationType = PutApplicationType;
        inValue.PutDateTime = PutDateTime;
        inValue.ReplyToQueueManagerName = ReplyToQueueManagerName;
        inValue.ReplyToQueueName = ReplyToQueueName;
        inValue.Report = Report;
        inValue.UserId = UserId;
        inValue.Version = Version;
        inValue.Data = Data;
        ((IWMQSampleContract)(this)).printStringPayLoad(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    void IWMQSampleContract.printBytePayLoad(IBM.WMQ.WCF.WmqBytesMessage request) {
        base.Channel.printBytePayLoad(request);
    }
    
    public void printBytePayLoad(string AccountingToken, string ApplicationIdData, string ApplicationOriginData, int BackoutCount, int CharacterSet, byte[] CorrelationId, IBM.WMQ.WCF.WmqEncoding Encoding, int Expiry, IBM.WMQ.WCF.WmqFeedback Feedback, IBM.WMQ.WCF.WmqMessageFormat Format, byte[] GroupId, IBM.WMQ.WCF.WmqMessageFlags MessageFlags, byte[] MessageId, int MessageSequenceNumber, IBM.WMQ.WCF.WmqMessageType MessageType, int Offset, int OriginalLength, IBM.WMQ.WCF.WmqPersistence Persistence, int Priority, string PutApplicationName, IBM.WMQ.WCF.WmqPutApplicationType PutApplicationType, System.DateTime PutDateTime, string ReplyToQueueManagerName, string ReplyToQueueName, int Report, string UserId, IBM.WMQ.WCF.MQMDVersion Version, byte[] Data) {
        IBM.WMQ.WCF.WmqBytesMessage inValue = new IBM.WMQ.WCF.WmqBytesMessage();
        inValue.AccountingToken = AccountingToken;
        inValue.ApplicationIdData = ApplicationIdData;
        inValue.ApplicationOriginData = ApplicationOriginData;
        inValue.BackoutCount = BackoutCount;
        inValue.CharacterSet = CharacterSet;
        inValue.CorrelationId = CorrelationId;
        inValue.Encoding = Encoding;
        inValue.Expiry = Expiry;
        inValue.Feedback = Feedback;
        inValue.Format = Format;
        inValue.GroupId = GroupId;
        inValue.MessageFlags = MessageFlags;
        inValue.MessageId = MessageId;
        inValue.MessageSequenceNumber = MessageSequenceNumber;
        inValue.MessageType = MessageType;
        inValue.Offset = Offset;
        inValue.OriginalLength = OriginalLength;
        inValue.Persistence = Persistence;
        inValue.Priority = Priority;
        inValue.PutApplicationName = PutApplicationName;
        inValue.PutApplicationType = PutApplicationType;
        inValue.PutDateTime = PutDateTime;
        inValue.ReplyToQueueManagerName = ReplyToQueueManagerName;
        inValue.ReplyToQueueName = ReplyToQueueName;
        inValue.Report = Report;
        inValue.UserId = UserId;
        inValue.Version = Version;
        inValue.Data = Data;
        ((IWMQSampleContract)(this)).printBytePayLoad(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    void IWMQSampleContract.printXMLPayLoad(IBM.WMQ.WCF.WmqXmlMessage request) {
        base.Channel.printXMLPayLoad(request);
    }
    
    public void printXMLPayLoad(string AccountingToken, string ApplicationIdData, string ApplicationOriginData, int BackoutCount, int CharacterSet, byte[] CorrelationId, IBM.WMQ.WCF.WmqEncoding Encoding, int Expiry, IBM.WMQ.WCF.WmqFeedback Feedback, IBM.WMQ.WCF.WmqMessageFormat Format, byte[] GroupId, IBM.WMQ.WCF.WmqMessageFlags MessageFlags, byte[] MessageId, int MessageSequenceNumber, IBM.WMQ.WCF.WmqMessageType MessageType, int Offset, int OriginalLength, IBM.WMQ.WCF.WmqPersistence Persistence, int Priority, string PutApplicationName, IBM.WMQ.WCF.WmqPutApplicationType PutApplicationType, System.DateTime PutDateTime, string ReplyToQueueManagerName, string ReplyToQueueName, int Report, string UserId, IBM.WMQ.WCF.MQMDVersion Version, System.Xml.XmlElement Data) {
        IBM.WMQ.WCF.WmqXmlMessage inValue = new IBM.WMQ.WCF.WmqXmlMessage();
        inValue.AccountingToken = AccountingToken;
        inValue.ApplicationIdData = ApplicationIdData;
        inValue.ApplicationOriginData = ApplicationOriginData;
        inValue.BackoutCount = BackoutCount;
        inValue.CharacterSet = CharacterSet;
        inValue.CorrelationId = CorrelationId;
        inValue.Encoding = Encoding;
        inValue.Expiry = Expiry;
        inValue.Feedback = Feedback;
        inValue.Format = Format;
        inValue.GroupId = GroupId;
        inValue.MessageFlags = MessageFlags;
        inValue.MessageId = MessageId;
        inValue.MessageSequenceNumber = MessageSequenceNumber;
        inValue.MessageType = MessageType;
        inValue.Offset = Offset;
        inValue.OriginalLength = OriginalLength;
        inValue.Persistence = Persistence;
        inValue.Priority = Priority;
        inValue.PutApplicationName = PutApplicationName;
        inValue.PutApplicationType = PutApplicationType;
        inValue.PutDateTime = PutDateTime;
        inValue.ReplyToQueueManagerName = ReplyToQueueManagerName;
        inValue.ReplyToQueueName = ReplyToQueueName;
        inValue.Report = Report;
        inValue.UserId = UserId;
        inValue.Version = Version;
        inValue.Data = Data;
        ((IWMQSampleContract)(this)).printXMLPayLoad(inValue);
    }
}

namespace IBM.WMQ.WCF {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MQMDVersion", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    public enum MQMDVersion : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQMD_DEFAULT = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQMD_VERSION_1 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQMD_VERSION_2 = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WmqEncoding", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    public enum WmqEncoding : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_NATIVE = 546,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_MASK = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_MASK = 240,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_MASK = 3840,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_UNDEFINED = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_NORMAL = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_REVERSED = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_UNDEFINED = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_NORMAL = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_REVERSED = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_UNDEFINED = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_IEEE_NORMAL = 256,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_IEEE_REVERSED = 512,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_S390 = 768,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_TNS = 1024,
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://IBM.WMQ.WCF.samples", ConfigurationName="IWMQSampleContract")]
public interface IWMQSampleContract {
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://IBM.WMQ.WCF.samples/IWMQSampleContract/printStringPayLoad")]
    void printStringPayLoad(IBM.WMQ.WCF.WmqStringMessage request);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://IBM.WMQ.WCF.samples/IWMQSampleContract/printBytePayLoad")]
    void printBytePayLoad(IBM.WMQ.WCF.WmqBytesMessage request);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://IBM.WMQ.WCF.samples/IWMQSampleContract/printXMLPayLoad")]
    void printXMLPayLoad(IBM.WMQ.WCF.WmqXmlMessage request);
}
