/*
 * Declares the WCF service contract: two request-reply operations, one exchanging string messages
 * and one exchanging bytes messages.
 */
using System.ServiceModel;

namespace IBM.WMQ.WCF.Samples
{
    [ServiceContract(Namespace = "http://IBM.WMQ.WCF.samples")]
    public interface IWMQSampleCalculatorContract
    {
       
        [OperationContract]
        WmqStringMessage printWmqStringMessage(WmqStringMessage msg);
        [OperationContract]
        WmqBytesMessage printWmqBytesMessage(WmqBytesMessage msg);
    }
}
