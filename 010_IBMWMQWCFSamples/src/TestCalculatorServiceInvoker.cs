/*
 * Runs the calculator service as a console program. Main calls StartService, which builds a
 * ServiceHost with an HTTP base address for metadata and a wmq endpoint for the contract. It opens
 * the host, waits for Enter, then closes it. Any exception during open or close is printed and the
 * host is aborted.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace IBM.WMQ.WCF.Samples
{
    class TestCalculatorServiceInvoker
    {
        private static void StartService()
        {
            Console.Out.WriteLine("Starting test calculator service...");

            // create service host and start listening for requests
            WmqBinding binding = new WmqBinding();
            // Requests are read from queue Q1 on queue manager QM1 at port 1414, and the replyTo
            // query parameter names Q2.
            Uri endpointAddress = new Uri("wmq://localhost:1414/msg/queue/Q1?connectQueueManager=QM1&replyTo=Q2");
            
            // The HTTP base address serves only metadata: HTTP GET and the relative "mex" address
            // resolve against it.
            ServiceHost serviceHost = new ServiceHost(typeof(TestCalculatorService), new Uri("http://localhost:8000/IBM.WMQ.WCF/samples/"));

            // metadata service

            ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
            smb.HttpGetEnabled = true;
            serviceHost.Description.Behaviors.Add(smb);
            serviceHost.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpBinding(), "mex");

            serviceHost.AddServiceEndpoint(typeof(IWMQSampleCalculatorContract), binding, endpointAddress);
            try
            {
                serviceHost.Open();
                Console.WriteLine("Service started.");
                Console.WriteLine("Press <ENTER> to exit");
                Console.ReadLine();
                serviceHost.Close();
            }
            catch (TimeoutException timeoutException)
            {
                Console.Out.WriteLine(timeoutException);
                // Abort tears the host down at once, because a faulted host cannot be closed
                // gracefully.
                serviceHost.Abort();
            }
            catch (CommunicationException communicationException)
            {
                Console.Out.WriteLine(communicationException);
                serviceHost.Abort();
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e);
                serviceHost.Abort();
            }
        }

        static void Main(string[] args)
        {
            StartService();
      }
    }
}
