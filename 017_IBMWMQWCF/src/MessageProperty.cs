/*
 * Carries one message property as a name, a value of any type and a ValueType, each a body member
 * in the IBM.WMQ.WCF namespace; WmqMessage keeps an array of these as its RFH2 message properties.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IBM.WMQ.WCF
{
    class MessageProperty
    {
        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public String Name { get; set; }

        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public Object Value { get; set; }

        [DataMember]
        [MessageBodyMember(Namespace = "http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
        public ValueType ValueType { get; set; }

    }
}
