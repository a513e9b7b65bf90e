using System;
using System.ServiceModel;
using System.Xml;
using IBM.WMQ.WCF;

namespace IBM.WMQ.WCF {

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="WmqStringMessage", WrapperNamespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", IsWrapped=true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class WmqStringMessage {
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=0)]
    public string AccountingToken;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=1)]
    public string ApplicationIdData;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=2)]
    public string ApplicationOriginData;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=3)]
    public int BackoutCount;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=4)]
    public int CharacterSet;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=5)]
    public byte[] CorrelationId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=6)]
    public WmqEncoding Encoding;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=7)]
    public int Expiry;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=8)]
    public WmqFeedback Feedback;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=9)]
    public WmqMessageFormat Format;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=10)]
    public byte[] GroupId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=11)]
    public WmqMessageFlags MessageFlags;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=12)]
    public byte[] MessageId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=13)]
    public int MessageSequenceNumber;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=14)]
    public WmqMessageType MessageType;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=15)]
    public int Offset;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=16)]
    public int OriginalLength;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=17)]
    public WmqPersistence Persistence;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=18)]
    public int Priority;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=19)]
    public string PutApplicationName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=20)]
    public WmqPutApplicationType PutApplicationType;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=21)]
    public System.DateTime PutDateTime;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=22)]
    public string ReplyToQueueManagerName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=23)]
    public string ReplyToQueueName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=24)]
    public int Report;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=25)]
    public string UserId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=26)]
    public MQMDVersion Version;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=27)]
    public string Data;
    
    public WmqStringMessage()
    {
    }
    
    public WmqStringMessage(string AccountingToken,string ApplicationIdData,string ApplicationOriginData,
        int BackoutCount,int CharacterSet,byte[] CorrelationId,WmqEncoding Encoding,
        int Expiry,WmqFeedback Feedback,WmqMessageFormat Format,byte[] GroupId,WmqMessageFlags MessageFlags,
        byte[] MessageId,int MessageSequenceNumber, WmqMessageType MessageType,int Offset, 
    int OriginalLength,WmqPersistence Persistence, int Priority, 
    string PutApplicationName,WmqPutApplicationType PutApplicationType, DateTime PutDateTime, 
    string ReplyToQueueManagerName, string ReplyToQueueName, int Report, string UserId, MQMDVersion Version, string Data)
    {
        
        this.AccountingToken = AccountingToken;
        this.ApplicationIdData = ApplicationIdData;
        this.ApplicationOriginData = ApplicationOriginData;
        this.BackoutCount = BackoutCount;
        this.CharacterSet = CharacterSet;
        this.CorrelationId = CorrelationId;
        this.Encoding =  Encoding;
        this.Expiry = Expiry;
        this.Feedback = Feedback;
        this.Format = Format;
        this.GroupId = GroupId;
        this.MessageFlags = MessageFlags;
        this.MessageId = MessageId;
        this.MessageSequenceNumber = MessageSequenceNumber;
        this.MessageType = MessageType;
        this.Offset = Offset;
        this.OriginalLength = OriginalLength;
        this.Persistence = Persistence;
        this.Priority = Priority;
        this.PutApplicationName = PutApplicationName;
        this.PutApplicationType = PutApplicationType;
        this.PutDateTime = PutDateTime;
        this.ReplyToQueueManagerName = ReplyToQueueManagerName;
        this.ReplyToQueueName = ReplyToQueueName;
        this.Report = Report;
        this.UserId = UserId;
        this.Version = Version;
        this.Data = Data;
    }
}


[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="WmqBytesMessage", WrapperNamespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", IsWrapped=true)]
public class WmqBytesMessage {
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=0)]
    public string AccountingToken;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=1)]
    public string ApplicationIdData;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=2)]
    public string ApplicationOriginData;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=3)]
    public int BackoutCount;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=4)]
    public int CharacterSet;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=5)]
    public byte[] CorrelationId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=6)]
    public WmqEncoding Encoding;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=7)]
    public int Expiry;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=8)]
    public WmqFeedback Feedback;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=9)]
    public WmqMessageFormat Format;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=10)]
    public byte[] GroupId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=11)]
    public WmqMessageFlags MessageFlags;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=12)]
    public byte[] MessageId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=13)]
    public int MessageSequenceNumber;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=14)]
    public WmqMessageType MessageType;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=15)]
    public int Offset;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=16)]
    public int OriginalLength;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=17)]
    public WmqPersistence Persistence;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=18)]
    public int Priority;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=19)]
    public string PutApplicationName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=20)]
    public WmqPutApplicationType PutApplicationType;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=21)]
    public System.DateTime PutDateTime;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=22)]
    public string ReplyToQueueManagerName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=23)]
    public string ReplyToQueueName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=24)]
    public int Report;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=25)]
    public string UserId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=26)]
    public MQMDVersion Version;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=27)]
    public byte[] Data;
    
    public WmqBytesMessage()
    {
    }
    
    public WmqBytesMessage(string AccountingToken,string ApplicationIdData,string ApplicationOriginData,
        int BackoutCount,int CharacterSet,byte[] CorrelationId,WmqEncoding Encoding,
        int Expiry,WmqFeedback Feedback,WmqMessageFormat Format,byte[] GroupId,WmqMessageFlags MessageFlags,
        byte[] MessageId,int MessageSequenceNumber, WmqMessageType MessageType,int Offset, 
    int OriginalLength,WmqPersistence Persistence, int Priority, 
    string PutApplicationName,WmqPutApplicationType PutApplicationType, DateTime PutDateTime, 
    string ReplyToQueueManagerName, string ReplyToQueueName, int Report, string UserId, MQMDVersion Version, byte[] Data)
    {
        
        this.AccountingToken = AccountingToken;
        this.ApplicationIdData = ApplicationIdData;
        this.ApplicationOriginData = ApplicationOriginData;
        this.BackoutCount = BackoutCount;
        this.CharacterSet = CharacterSet;
        this.CorrelationId = CorrelationId;
        this.Encoding =  Encoding;
        this.Expiry = Expiry;
        this.Feedback = Feedback;
        this.Format = Format;
        this.GroupId = GroupId;
        this.MessageFlags = MessageFlags;
        this.MessageId = MessageId;
        this.MessageSequenceNumber = MessageSequenceNumber;
        this.MessageType = MessageType;
        this.Offset = Offset;
        this.OriginalLength = OriginalLength;
        this.Persistence = Persistence;
        this.Priority = Priority;
        this.PutApplicationName = PutApplicationName;
        this.PutApplicationType = PutApplicationType;
        this.PutDateTime = PutDateTime;
        this.ReplyToQueueManagerName = ReplyToQueueManagerName;
        this.ReplyToQueueName = ReplyToQueueName;
        this.Report = Report;
        this.UserId = UserId;
        this.Version = Version;
        this.Data = Data;
    }
}

[System.ServiceModel.MessageContractAttribute(WrapperName="WmqXmlMessage", WrapperNamespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class WmqXmlMessage {
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=0)]
    public string AccountingToken;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=1)]
    public string ApplicationIdData;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=2)]
    public string ApplicationOriginData;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=3)]
    public int BackoutCount;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=4)]
    public int CharacterSet;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=5)]
    public byte[] CorrelationId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=6)]
    public WmqEncoding Encoding;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=7)]
    public int Expiry;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=8)]
    public WmqFeedback Feedback;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=9)]
    public WmqMessageFormat Format;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=10)]
    public byte[] GroupId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=11)]
    public WmqMessageFlags MessageFlags;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=12)]
    public byte[] MessageId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=13)]
    public int MessageSequenceNumber;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=14)]
    public WmqMessageType MessageType;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=15)]
    public int Offset;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=16)]
    public int OriginalLength;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=17)]
    public WmqPersistence Persistence;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=18)]
    public int Priority;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=19)]
    public string PutApplicationName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=20)]
    public WmqPutApplicationType PutApplicationType;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=21)]
    public System.DateTime PutDateTime;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=22)]
    public string ReplyToQueueManagerName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=23)]
    public string ReplyToQueueName;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=24)]
    public int Report;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=25)]
    public string UserId;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=26)]
    public MQMDVersion Version;
    
    [System.ServiceModel.MessageBodyMember(Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order=27)]
    public System.Xml.XmlElement Data;
    
    public WmqXmlMessage()
    {
    }
    
    public WmqXmlMessage(string AccountingToken,string ApplicationIdData,string ApplicationOriginData,
        int BackoutCount,int CharacterSet,byte[] CorrelationId,WmqEncoding Encoding,
        int Expiry,WmqFeedback Feedback,WmqMessageFormat Format,byte[] GroupId,WmqMessageFlags MessageFlags,
        byte[] MessageId,int MessageSequenceNumber, WmqMessageType MessageType,int Offset, 
    int OriginalLength,WmqPersistence Persistence, int Priority, 
    string PutApplicationName,WmqPutApplicationType PutApplicationType, DateTime PutDateTime, 
    string ReplyToQueueManagerName, string ReplyToQueueName, int Report, string UserId, MQMDVersion Version,System.Xml.XmlElement Data)
    {
        
        this.AccountingToken = AccountingToken;
        this.ApplicationIdData = ApplicationIdData;
        this.ApplicationOriginData = ApplicationOriginData;
        this.BackoutCount = BackoutCount;
        this.CharacterSet = CharacterSet;
        this.CorrelationId = CorrelationId;
        this.Encoding =  Encoding;
        this.Expiry = Expiry;
        this.Feedback = Feedback;
        this.Format = Format;
        this.GroupId = GroupId;
        this.MessageFlags = MessageFlags;
        this.MessageId = MessageId;
        this.MessageSequenceNumber = MessageSequenceNumber;
        this.MessageType = MessageType;
        this.Offset = Offset;
        this.OriginalLength = OriginalLength;
        this.Persistence = Persistence;
        this.Priority = Priority;
        this.PutApplicationName = PutApplicationName;
        this.PutApplicationType = PutApplicationType;
        this.PutDateTime = PutDateTime;
        this.ReplyToQueueManagerName = ReplyToQueueManagerName;
        this.ReplyToQueueName = ReplyToQueueName;
        this.Report = Report;
        this.UserId = UserId;
        this.Version = Version;
        this.Data = Data;
    }
}
}
