using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using System.Globalization;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Message Contract for WmqBinding. 
    /// This is the base class for WmqXmlMessage, WmqBytesMessage and WmqStringMessage.
    /// </summary>
    [Serializable]
    [MessageContract(WrapperNamespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    [KnownType(typeof(WmqBytesMessage))]
    [KnownType(typeof(WmqStringMessage))]
    [KnownType(typeof(WmqXmlMessage))]
    [DataContract]
    public class WmqMessage
    {
        /// <summary>
        /// Identification string; it is not used by the code.
        /// </summary>
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqMessage.cs";
        #region Public Properties
        /// <summary>
        /// Gets or Sets the data in the AccountingToken field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string AccountingToken
        {
            // Fixed-width descriptor field; trailing NUL padding is removed on read.
            get { return GetString(md.AccountingToken); }
            set
            {
                // A null value leaves the field as it is; a longer string is cut to the field
                // width and a shorter one is padded with NULs.
                if (value != null)
                {
                    byte[] buffer = md.AccountingToken;
                    GetBytes(value, ref buffer);
                    md.AccountingToken = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the ApplIdentityData field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string ApplicationIdData
        {
            get { return GetString(md.ApplIdentityData); }
            set
            {
                if (value != null)
                {
                    byte[] buffer = md.ApplIdentityData;
                    GetBytes(value, ref buffer);
                    md.ApplIdentityData = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the ApplOriginData field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string ApplicationOriginData
        {
            get { return GetString(md.ApplOriginData); }
            set
            {
                if (value != null)
                {
                    byte[] buffer = md.ApplOriginData;
                    GetBytes(value, ref buffer);
                    md.ApplOriginData = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the BackoutCount field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int BackoutCount
        {
            get { return md.BackoutCount; }
            set { md.BackoutCount = value; }
        }

        /// <summary>
        /// Gets or Sets the data in the CodedCharSetId field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int CharacterSet { get; set; }

        /// <summary>
        /// Gets or Sets the data in the CorrelId field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public byte[] CorrelationId
        {
            get { 
                // A copy is returned, so changing the array does not change the descriptor.
                return (byte[]) md.CorrelId.Clone();
            }
            set
            {
                // Copies into the existing field; an array longer than the field throws, a shorter
                // one leaves the remaining bytes as they were.
                if (value != null)
                    value.CopyTo(md.CorrelId, 0);
            }
        }

        /// <summary>
        /// Gets or Sets the data in the Encoding field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqEncoding Encoding { get; set; }

        /// <summary>
        /// Gets or Sets the data in the Expiry field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int Expiry
        {
            get { return md.Expiry; }
            set
            {
                // Zero is stored as -1; 0 is never kept in the field.
                if (value != 0)
                    md.Expiry = value;
                else
                    md.Expiry = -1;
            }
        }

        /// <summary>
        /// Gets or Sets the data in the Feedback field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqFeedback Feedback { get; set; }

        /// <summary>
        /// Gets or Sets the data in the Format field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqMessageFormat Format { get; set; }

        /// <summary>
        /// Gets or Sets the data in the GroupId field of the MQMD and the Version will be set to 2.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public byte[] GroupId
        {
            get { return (byte[]) md.GroupID.Clone(); }
            set
            {
                if (value != null)
                {
                    // Same copy rule as CorrelationId: a longer array throws.
                    value.CopyTo(md.GroupID, 0);
                    //Version needs to be 2 to use this data 
                    md.Version = 2;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the MsgFlags field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqMessageFlags MessageFlags { get; set; }

        /// <summary>
        /// Gets or Sets the data in the MsgId field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public byte[] MessageId
        {
            get { return (byte[]) md.MsgId.Clone(); }
            set
            {
                if (value != null)
                    value.CopyTo(md.MsgId, 0);
            }
        }

        /// <summary>
        /// Gets or Sets the data in the MsgSeqNumber field of the MQMD and the Version will be set to 2.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int MessageSequenceNumber
        {
            get { return md.MsgSequenceNumber; }
            set
            {
                // Zero is stored as 1 and leaves Version alone; any other value also sets Version
                // to 2.
                if (value != 0)
                {
                    md.MsgSequenceNumber = value;
                    //Version needs to be 2 to use this data 
                    md.Version = 2;
                }
                else
                    md.MsgSequenceNumber = 1;
            }
        }

        /// <summary>
        /// Gets or Sets the data in the MsgType field of the MQMD.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqMessageType MessageType { get; set; }

        /// <summary>
        /// Gets or Sets the data in the Offset field of the MQMD and the Version will be set to 2.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int Offset
        {
            get { return md.Offset; }
            set
            {
                // Version is set to 2 on every set, even for 0.
                md.Offset = value;
                //Version needs to be 2 to use this data 
                md.Version = 2;
            }
        }

        /// <summary>
        /// Gets or Sets the data in the OriginalLength field of the MQMD and the Version will be set to 2.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int OriginalLength
        {
            get { return md.OriginalLength; }
            set
            {
                md.OriginalLength = value;
                //Version needs to be 2 to use this data 
                md.Version = 2;
            }
        }

        /// <summary>
        /// Gets or Sets the data in the Persistence field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqPersistence Persistence { get; set; }

        /// <summary>
        /// Gets or Sets the data in the Priority field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int Priority
        {
            get { return md.Priority; }
            set { md.Priority = value; }
        }

        /// <summary>
        /// Gets or Sets the data in the PutApplName field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string PutApplicationName
        {
            get
            {
                return GetString(md.PutApplName);
            }
            set
            {
                if (value != null)
                {
                    byte[] buffer = md.PutApplName;
                    GetBytes(value, ref buffer);
                    md.PutApplName = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the PutApplType field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public WmqPutApplicationType PutApplicationType { get; set; }

        /// <summary>
        /// Gets or Sets the data in the PutDate and PutTime fields in the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public DateTime PutDateTime
        {
            get
            {
                DateTime retDateTime;
                String dateString = GetString(md.PutDate);
                String timeString = GetString(md.PutTime);

                // A date or time that is blank or all NULs gives DateTime.MinValue rather than a
                // parse error.
                if ((dateString.Trim().Length == 0) || (timeString.Trim().Length == 0))
                {
                    retDateTime = new DateTime();
                }
                else
                {
                    // Sixteen characters, for example "2024010112304550" for 12:30:45.50; a value
                    // that does not match throws FormatException.
                    retDateTime = DateTime.ParseExact(dateString + timeString, "yyyyMMddHHmmssff", dateTimeCulture);
                }
                return retDateTime;
            }
            set
            {
                int length;

                // The fixed en-US culture keeps the digits and calendar the same whatever the
                // thread culture.
                string dateString = value.ToString("yyyyMMdd", dateTimeCulture);
                // "yyyyMMdd" always gives 8 characters, so the cap of 12 never cuts it; the bytes
                // are written over PutDate, which must hold at least 8.
                length = dateString.Length < 12 ? dateString.Length : 12;
                
                System.Text.Encoding.ASCII.GetBytes(dateString,0,length,md.PutDate, 0);

                string timeString = value.ToString("HHmmssff", dateTimeCulture);
                // Exactly 8 characters; ff gives hundredths of a second.
                length = timeString.Length < 8 ? timeString.Length : 8;

                System.Text.Encoding.ASCII.GetBytes(timeString, 0, length, md.PutTime, 0);
            }
        }

        /// <summary>
        /// Gets or Sets the data in the ReplyToQMgr field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string ReplyToQueueManagerName
        {
            get { return GetString(md.ReplyToQueueMgr); }
            set
            {
                if (value != null)
                {
                    byte[] buffer = md.ReplyToQueueMgr;
                    GetBytes(value, ref buffer);
                    md.ReplyToQueueMgr = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the ReplyToQ field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string ReplyToQueueName
        {
            get { return GetString(md.ReplyToQueue); }
            set
            {
                if (value != null)
                {
                    byte[] buffer = md.ReplyToQueue;
                    GetBytes(value, ref buffer);
                    md.ReplyToQueue = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the Report field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public int Report { get; set; }

        /// <summary>
        /// Gets or Sets the data in the UserId field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public string UserId
        {
            get { return GetString(md.UserID); }
            set
            {
                if (value != null)
                {
                    byte[] buffer = md.UserID;
                    GetBytes(value, ref buffer);
                    md.UserID = buffer;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data in the Version field of the MQMD.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public MQMDVersion Version { get; set; }

        #endregion
        
        /// <summary>
        /// Every wrapper property reads from and writes to this descriptor; fields whose width is
        /// fixed keep their buffers.
        /// </summary>
        internal MQMessageDescriptor md = new MQMessageDescriptor();
        internal MessageProperty[] RFH2MessageProperties { get; set; }

        private static CultureInfo dateTimeCulture = new CultureInfo("en-US");

        /// <summary>
        /// Characters that are not ASCII become '?'; buffer.Length bytes are always written.
        /// </summary>
        private void GetBytes(string value, ref byte[] buffer)
        {
            System.Text.Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'),0,buffer.Length, buffer, 0);
        }

        private void GetBytesRightPad(string value, ref byte[] buffer)
        {
            // Pads with spaces rather than NULs, so GetString does not trim these.
            System.Text.Encoding.ASCII.GetBytes(value.PadRight(buffer.Length), 0, buffer.Length, buffer, 0);
        }

        private string GetString(byte[] value) 
        { 
            // Trailing NULs and blanks are removed: a blank field reads as empty, so Send does not copy it over the URI's MQMD.
            return System.Text.Encoding.ASCII.GetString(value, 0, value.Length).TrimEnd('\0', ' '); 
        }

        private string GetString(byte[] value, int nBytes)
        {
            return System.Text.Encoding.ASCII.GetString(value, 0, nBytes).TrimEnd('\0');
        }
    }

    /// <summary>
    /// This is the concrete class implementation of XML type message.  
    /// The data field is an XML type.  
    /// </summary>
    [Serializable]
    [MessageContract(WrapperNamespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    [DataContract]
    public class WmqXmlMessage : WmqMessage
    {
        private XmlElement payLoad;

        /// <summary>
        /// This is parameterless constructor.  If used, Data must be set prior to use.
        /// </summary>
        public WmqXmlMessage() { }
        /// <summary>
        /// This constructor takes an XMLElement as a parameter and assigns to the Data property.
        /// </summary>
        /// <param name="dataXml">Payload xml document.</param>
        public WmqXmlMessage(XmlElement dataXml)
        {
            this.Data = dataXml;
        }

        /// <summary>
        /// Gets or sets the XML element that contains the data.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order = 1)]
        public XmlElement Data
        {
            get { return this.payLoad; }
            set { this.payLoad = value; }
        }

        /// <summary>
        /// Counts characters of the inner text, not bytes; Data must not be null.
        /// </summary>
        private int DataLength
        {
            get { return Data.InnerText.Length; }
            
        }
    }

    /// <summary>
    /// This is the concrete class implementation of byte type message.  
    /// The data field is a byte[] type.  
    /// </summary>
    [Serializable]
    [MessageContract(WrapperNamespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    [DataContract]
    public class WmqBytesMessage : WmqMessage
    {
        private byte[] payLoad;

        /// <summary>
        /// This is parameterless constructor.  If used, Data must be set prior to use.
        /// </summary>
        public WmqBytesMessage() { }
        /// <summary>
        /// This constructor takes a byte[] as a parameter and assigns to the Data property.
        /// </summary>
        /// <param name="dataByte">Payload byte[].</param>
        public WmqBytesMessage(byte[] dataByte)
        {
            this.Data = dataByte;
        }

        /// <summary>
        /// Gets or sets the byte array containing the data.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order = 1)]
        public byte[] Data
        {
            get { return this.payLoad; }
            set { this.payLoad = value; }
        }

        private int DataLength
        {
            // Throws if Data is null.
            get { return Data.Length; }

        }
    }

    /// <summary>
    /// This is the concrete class implementation of string type message.  
    /// The data field is a string type.  
    /// </summary>
    [Serializable]
    [MessageContract(WrapperNamespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    [DataContract]
    public class WmqStringMessage : WmqMessage
    {
        /// <summary>
        /// This is parameterless constructor.  If used, Data must be set prior to use.
        /// </summary>
        public WmqStringMessage() { }
        /// <summary>
        /// This constructor takes a string as a parameter and assigns to the Data property.
        /// </summary>
        /// <param name="dataString">Payload string.</param>
        public WmqStringMessage(string dataString)
        {
            this.Data = dataString;
        }

        /// <summary>
        /// Gets or sets the string containing the data.
        /// </summary>
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF", Order = 1)]
        public string Data { get; set; }
    }
}
