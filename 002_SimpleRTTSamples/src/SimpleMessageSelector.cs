using System;
using IBM.XMS;

namespace SimpleRTTSamples
{
    internal class SimpleMessageSelector
    {
        private static void Main(string[] args)
        {
            Console.WriteLine("===> START of Simple Message Selector sample for RTT transport <===\n");
            try
            {
                SimpleMessageSelector sample = new SimpleMessageSelector();

                if(sample.ParseCommandline(args))
                {
                    sample.MessageSelectorTest();
                }
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Invalid arguments!\n{0}", e);
            }
            catch (XMSException e)
            {
                Console.WriteLine("XMSException caught: {0}", e);
                // The linked exception holds the underlying cause, so its stack trace is printed
                // as well.
                if (e.LinkedException != null)
                {
                    Console.WriteLine("Stack Trace:\n {0}", e.LinkedException.StackTrace);
                }
                Console.WriteLine("Sample execution  FAILED!");
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception caught: {0}", e);
                Console.WriteLine("Sample execution  FAILED!");
            }

            Console.WriteLine("===> END of Simple Message Selector sample for RTT transport <===\n\n");
        }
        
        private const string simpleMessage = "This is a simple message from XMS.NET producer";
        private const string simpleMessageWithProperty = "This is a simple message with user property from a XMS.NET producer";
        /// <summary>
        /// In milliseconds: 30000 / 1000 gives the 30 seconds printed before waiting.
        /// </summary>
        private const int TIMEOUTTIME = 30000;

        private string hostName = "localhost";
        private int port = 1506;
        private string topicString;

        /*
        * Sends two messages and receives the one that matches the selector.
        * 
        * @throws XMSException  Any Exception thrown by XMS is simply passed on
        */
        void MessageSelectorTest()
        {
            // Create RTT ConnectionFactory
            XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(2);
            IConnectionFactory cf = factoryFactory.CreateConnectionFactory();

            // Set the properties
            cf.SetStringProperty("XMSC_RTT_HOST_NAME", hostName);
            cf.SetIntProperty("XMSC_RTT_PORT", port);
            cf.SetIntProperty("XMSC_RTT_CONNECTION_PROTOCOL", 1);
            // Multicast is not available in this version of RTT transport
            cf.SetIntProperty("multicast", 0);

            IConnection connection = cf.CreateConnection();
            Console.WriteLine("Connection created");

            // Create session
            ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
            Console.WriteLine("Session created");

            // Create a topic object for tx topic
            IDestination destination = session.CreateTopic(this.topicString);
            Console.WriteLine("Destination created: " + destination.Name);

            // Create consumer with for a specific type of messages
            IMessageConsumer consumer = session.CreateConsumer(destination, "MYSTRING_PROPERTY = 'This a value for MYSTRING_PROPERTY'");
            Console.WriteLine("Consumer with selector MYSTRING_PROPERTY created");

            // Create producer
            IMessageProducer producer = session.CreateProducer(destination);
            Console.WriteLine("Producer created");

            // For RTT, start connection when consumer/durableSubscriber are created
            connection.Start();
            Console.WriteLine("Connection started");

            // Send text message with no properties
            ITextMessage sentMessage = session.CreateTextMessage(simpleMessage);
            // The consumer already exists at this point; a topic delivers only to subscribers
            // present when a message is published.
            producer.Send(sentMessage);
            Console.WriteLine("Message with no properties sent");

            // Send 2nd text message with a user property
            ITextMessage sentMessageWithProperty = session.CreateTextMessage(simpleMessageWithProperty);

            // This value must match the selector's literal exactly, or this message is filtered
            // out too and Receive times out.
            sentMessageWithProperty.SetStringProperty("MYSTRING_PROPERTY", "This a value for MYSTRING_PROPERTY");

            producer.Send(sentMessageWithProperty);
            Console.WriteLine("Message with properties sent");

            // Now use receive method and wait till timeout for 2 message sent above
            Console.WriteLine("Wait " + (TIMEOUTTIME / 1000) + " seconds for messages");

            // Receive returns null once TIMEOUTTIME ms pass with no matching message. Only the
            // message carrying the property passes the selector, so a single call is enough.
            ITextMessage message = (ITextMessage)consumer.Receive(TIMEOUTTIME);

            if (message != null)
            {
                // Log message headers and content, if any exist
                Console.Write(message);
                Console.WriteLine("\n");
            }
            else
            {
                Console.WriteLine("Wait timed out");
            }

            Console.WriteLine("Hit any key to end program");
            // Blocks until Enter is pressed, keeping the output visible before the objects are
            // closed.
            Console.ReadLine();

            // Close objects
            consumer.Close();
            producer.Close();
            destination.Dispose();
            session.Dispose();
            connection.Close();
        }

        /// <summary>
        /// Verifies a valid commandline has been supplied.
        /// </summary>
        /// <param name="args">command-line arguments</param>
        /// <returns>true if a valid commandline has been supplied</returns>
        private bool ParseCommandline(string[] args)
        {
            // Any command line with fewer than four tokens prints usage and stops before any
            // connection is made.
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: SimpleMessageSelector -d destinationURI [-h host -p port]");
                Console.WriteLine("Ex: SimpleMessageSelector -d TopicA");
                Console.WriteLine("    SimpleMessageSelector -d topic://TopicA -h remotehost -p 1900"); 
                return false; 
            }

            string arg;
            // Flags are read in pairs, so a value that itself looks like a flag is taken as a
            // value, not parsed again.
            for (int i = 0; i < args.Length; i++)
            {
                arg = (string)args.GetValue(i);
                if (arg == "-d")
                {
                    // If -d is the last token, reading i + 1 throws IndexOutOfRangeException,
                    // which Main reports through its general Exception handler.
                    string objectURI = (string)args.GetValue(i + 1);

                    ////Simple parsing of the object URI
                    if (objectURI.StartsWith("topic://"))
                    {
                        objectURI = objectURI.Remove(0, 8);
                        topicString = objectURI;
                    }
                    else if (objectURI.StartsWith("queue://"))
                    {
                        // Queue URIs are rejected; Main reports this ArgumentException as invalid
                        // arguments.
                        throw new System.ArgumentException("Invalid destination", objectURI);
                    }
                    else
                    {
                        //Assume a topic name
                        topicString = objectURI;
                    }

                    // Skips the value token so the next pass starts at the following flag.
                    i++;
                }
                else if (arg == "-h")
                {
                    hostName = (string)args.GetValue(i + 1);
                    i++;
                }
                else if (arg == "-p")
                {
                    // A non-numeric port throws FormatException, which is not an ArgumentException
                    // and so reaches the general handler in Main.
                    port = Convert.ToInt32((string)args.GetValue(i + 1));
                    i++;
                }
                else
                {
                    // Any token that is not a known flag or a flag's value ends parsing with an
                    // error.
                    throw new System.ArgumentException("Invalid argument", arg);
                }
            }

            return true;
        }
    }
}
