/*
 * Sends sample payloads to a service through a generated WCF client and prints progress to the
 * console. Main builds one XML, one byte and one string message, sends each of them through the
 * contract's three operations in repeated rounds, then closes the client; any exception is printed
 * and the client aborted. It then waits for Enter before exiting.
 */
namespace IBM.WMQ.WCF.Samples
{
    using System;
    using System.ServiceModel;
    using System.Xml;

    class TestClient
    {
        static void Main(string[] args)
        {
            Console.Out.WriteLine("WCF Test Client calling WCF .NET Service");
            // The string names an endpoint configuration that the client looks up in the
            // application's configuration file.
            WMQSampleContractClient client = new WMQSampleContractClient("WmqBinding_IWMQSampleCalculatorContract");

            try
            {
                // i takes only the value 0, so the build-and-send cycle runs once.
                for (int i = 0; i < 1; i++)
                {
                    Console.Out.WriteLine("Calling service...");
                    //Create the In/Out XML Message
                    XmlDocument inModelDoc = new XmlDocument();
                    XmlElement tree = inModelDoc.CreateElement("children");
                    inModelDoc.AppendChild(tree);
                    // Nine children: for j = 3 the element gets age "3", referenceNumber "ref-3"
                    // and text "child & content #3".
                    for (int j = 1; j < 10; j++)
                    {
                        XmlElement child = inModelDoc.CreateElement("child");
                        child.SetAttribute("age", j.ToString());
                        child.SetAttribute("referenceNumber", "ref-" + j);
                        // The ampersand is escaped as &amp; when serialized, so receivers see the
                        // literal text.
                        child.InnerText = "child & content #" + j;
                        tree.AppendChild(child);
                    }

                    WmqXmlMessage xmlMessage = new WmqXmlMessage();
                    // DocumentElement is the children root, so the whole tree is sent.
                    xmlMessage.Data = inModelDoc.DocumentElement;

                 

                   //Create the bytes Message
                   WmqBytesMessage bytesMessage = new WmqBytesMessage();
                    bytesMessage.Data = System.Text.Encoding.ASCII.GetBytes("Message in the form of bytes");

                    //Create the string Message
                    WmqStringMessage stringMessage = new WmqStringMessage();
                    stringMessage.Data = "Hello World";
                    // Only the string message sets Format; the other two keep the enum's default
                    // value.
                    stringMessage.Format = WmqMessageFormat.MQFMT_STRING;
                  
                

                    // Five rounds of three calls make 15 service calls that reuse the same three
                    // message objects.
                    for (int j = 0; j < 5; j++)
                    {
                        ((IWMQSampleContract)client).printBytePayLoad(bytesMessage);
                        ((IWMQSampleContract)client).printStringPayLoad(stringMessage);
                        ((IWMQSampleContract)client).printXMLPayLoad(xmlMessage);
                        
                    }
                }

                // Closing the client gracefully closes the connection and cleans up resources.
                client.Close();
            }
            catch (TimeoutException timeoutException)
            {
                // Handle the timeout exception.
                Console.Out.WriteLine(timeoutException);
                // Abort is used instead of Close because Close on a faulted channel can itself
                // throw.
                client.Abort();
            }
            catch (CommunicationException communicationException)
            {
                // Handle the communication exception.
                Console.Out.WriteLine(communicationException);
                client.Abort();
            }
            catch (Exception exception)
            {
                // Handle the other exception.
                Console.Out.WriteLine(exception);
                client.Abort();
            }

            // Leave time to see the output.
            Console.Out.WriteLine("Press <ENTER> to exit");
            Console.In.ReadLine();
        }
    }
}
