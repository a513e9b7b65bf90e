/*
 * Implements the contract by printing each incoming message body to the console and returning the
 * same message object with its data replaced by "Hi".
 */
using System;
using System.ServiceModel;
using System.Text;

namespace IBM.WMQ.WCF.Samples
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    class TestCalculatorService : IWMQSampleCalculatorContract
    {
        public WmqStringMessage printWmqStringMessage(WmqStringMessage msg)
        {
            Console.WriteLine("String Message received from client : " + msg.Data);
            msg.Data = "Hi";
            return msg;
        }
        public WmqBytesMessage printWmqBytesMessage(WmqBytesMessage msg)
        {
            // ASCII decoding prints any non-ASCII byte as a question mark.
            Console.WriteLine("Bytes Message received from client :" + Encoding.ASCII.GetString(msg.Data));
            msg.Data = Encoding.ASCII.GetBytes("Hi");
            return msg;
        }
    }
}
