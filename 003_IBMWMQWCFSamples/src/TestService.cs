using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;

namespace IBM.WMQ.WCF.Samples
{
    /// <summary>
    /// Exception details are sent in faults, but the operations are one way, so no caller receives
    /// a fault reply.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)] 
    internal class TestService : IWMQSampleContract
    {
        public void printStringPayLoad(WmqStringMessage msg)
        {
            // A message with null Data prints nothing and the call still returns normally.
            if(msg.Data != null)
            {
                Console.Out.WriteLine("printStrigPayLoad:" + msg.Data);
            }
            return;
        }

        public void printXMLPayLoad(WmqXmlMessage msg)
        {
            if(msg.Data != null)
            {
                // Only the text content of the XML is printed; element names and attributes are
                // dropped.
                Console.WriteLine("printXMLPayLoad:" + msg.Data.InnerText);
                return;
            }
            return;
        }

        public void printBytePayLoad(WmqBytesMessage msg)
        {
            if(msg.Data != null)
            {
                // Bytes are decoded as ASCII, so any byte above 127 prints as '?' rather than
                // failing.
                string value = Encoding.ASCII.GetString(msg.Data);
                Console.Out.WriteLine("printBytePayLoad is:" + value);
            }
            return;
        }
    }

    public class TestServiceInvoker
    {
        public static void StartService()
        {
            Console.Out.WriteLine("Starting test service...");

            // The service implementation type
            Type contractType = typeof(TestService);

            //only IBM.WMQ.WCF.WmqBinding is used in this sample <code>new WmqBinding()</code>
            WmqBinding myWMQBinding = new WmqBinding();

            //Create an endpoint address to contain the URl for the queue and queue manager to connect to.
            //In this sample MQ listener is started on port 1414, on the same machine where the service is
            //running. The URL also specifies the queue for listening and the queue manger to connect to on 
            //MQ.
            Uri queueURL = new Uri("wmq://localhost:1414/msg/queue/Q1?connectQueueManager=QM1");

            //starting the host with the service type and an http base address.
            ServiceHost serviceHost = new ServiceHost(contractType, new Uri("http://localhost:8000/IBM.WMQ.WCF/samples/"));

            //Publish the service metadata over http.
            serviceHost.Description.Behaviors.Add(new ServiceMetadataBehavior() { HttpGetEnabled = true });
            // The relative "mex" address resolves against the HTTP base address, giving
            // .../samples/mex.
            serviceHost.AddServiceEndpoint(typeof(IMetadataExchange),
            MetadataExchangeBindings.CreateMexHttpBinding(), "mex");

            //Add service endpoint to the host using the contract {IWMQSampleContract}; binding {myWMQBinding} 
            // and address {queueURL};
            serviceHost.AddServiceEndpoint(typeof(IWMQSampleContract), myWMQBinding, queueURL);

            //To run the WCF service without any time outs when setting it up. NOT RECOMMENDED BUT THIS IS JUST A SAMPLE.
            serviceHost.OpenTimeout = TimeSpan.MaxValue;

            try
            {
                serviceHost.Open();
                Console.WriteLine("Service started.");
                Console.WriteLine("Press <ENTER> to exit");

                // Blocks the console thread; the host keeps handling queue messages on its own
                // threads until Enter is pressed.
                Console.ReadLine();

                // Close runs only after Enter; if Open or Close throws, the matching catch below
                // aborts the host instead.
                serviceHost.Close();
            }
            catch (TimeoutException exception)
            {
                Console.Out.WriteLine(exception);
				serviceHost.Abort();
            }
            catch (CommunicationException exception)
            {
                Console.Out.WriteLine(exception);
                serviceHost.Abort();
            }
            catch (Exception exception)
            {
                Console.Out.WriteLine(exception);
                serviceHost.Abort();
            }
        }


        private static void Main(string[] args)
        {
            StartService();
        }
    }

    //please do make sure the WCF interface used for clients is also used on the server.
    [ServiceContract(Namespace = "http://IBM.WMQ.WCF.samples")]
    public interface IWMQSampleContract
    {
        //The message exchange pattern is one way here.
        [OperationContract(IsOneWay = true)]
        void printStringPayLoad(WmqStringMessage msgBody);

        /// <summary>
        /// Clients must declare the same one-way operations, or their calls will not be dispatched
        /// here.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void printBytePayLoad(WmqBytesMessage msgBody);

        [OperationContract(IsOneWay = true)]
        void printXMLPayLoad(WmqXmlMessage msgBody);
    }
}
