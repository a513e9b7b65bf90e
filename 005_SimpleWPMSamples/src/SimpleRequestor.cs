/*
 * Runs a one-shot request/reply exchange over XMS. Main parses the command-line flags into the bus
 * name, endpoint, queue name and transport chain fields. SendRequest then uses those fields to
 * configure a connection factory, open a connection and a non-transacted session, and send a fixed
 * text message to the queue through a Requestor. The reply's text is printed, and the objects are
 * released in reverse order of creation. Main catches and prints argument errors, XMS errors and
 * any other exception, so the closing banner is printed in every case.
 */
using System;
using IBM.XMS;

namespace SimpleWPMSamples
{
    class SimpleRequestor
    {
        /// <summary>
        /// Fixed body of every request message sent.
        /// </summary>
        private const string serviceRequest = "GET STOCK QOUTE OF MYCOMP";
        /// <summary>
        /// Default transport chain, kept unless -t replaces it.
        /// </summary>
        private string transportChain = "InboundBasicMessaging";
        /// <summary>
        /// Set only by ParseCommandline; a flag that is not supplied leaves its field null, and
        /// that null is passed to the factory as-is.
        /// </summary>
        private string busName;
        private string endPoint;
        private string queueName;

        static void Main(string[] args)
        {
            Console.WriteLine(
                "===> START of Simple Requestor sample for WPM transport <===\n");
            try
            {
                SimpleRequestor sample = new SimpleRequestor();

                // SendRequest runs only when parsing returns true. A too-short argument list
                // prints usage and returns false, while bad flags throw ArgumentException, which
                // is handled below.
                if (sample.ParseCommandline(args))
                {
                    sample.SendRequest();
                }
            }
            catch (ArgumentException argErr)
            {
                Console.WriteLine("Invalid arguments!\n{0}", argErr);
            }
            catch (XMSException xmsErr)
            {
                Console.WriteLine("XMSException caught: {0}", xmsErr);
                // The linked exception, when present, carries the underlying cause, so its stack
                // trace is printed too.
                if (xmsErr.LinkedException != null)
                {
                    Console.WriteLine("Stack Trace:\n {0}", xmsErr.LinkedException.StackTrace);
                }
                Console.WriteLine("Sample execution  FAILED!");
            }
            catch (Exception exp)
            {
                Console.WriteLine("Exception caught: {0}", exp);
                Console.WriteLine("Sample execution  FAILED!");
            }
            Console.WriteLine(
                "===> END of Simple Requestor sample for WPM transport <===\n\n");
        }

        private void SendRequest()
        {
            /* Create an XMS connection factory of the WPM connection type */
            XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(3);
            IConnectionFactory cf = factoryFactory.CreateConnectionFactory();

            // These values come from the parsed arguments; endPoint is null when -e was not given.
            cf.SetStringProperty("busName", busName);
            cf.SetStringProperty("XMSC_WPM_PROVIDER_ENDPOINTS", endPoint);
            cf.SetStringProperty("XMSC_WPM_TARGET_TRANSPORT_CHAIN", transportChain);

            IConnection connection = cf.CreateConnection();
            Console.WriteLine("Connection created");

            // Create the session
            ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
            Console.WriteLine("Session created");

            IDestination destination = session.CreateQueue(queueName);
            Console.WriteLine("Created destination : "+ destination.Name);

            Requestor requestor = new Requestor(session, destination);

            // Start is called before Request because a stopped connection does not deliver
            // incoming messages such as the reply.
            connection.Start();
            ITextMessage request = session.CreateTextMessage(serviceRequest);

            Console.WriteLine("Submitting request");
            // The reply is cast to ITextMessage; a reply of another message type throws
            // InvalidCastException, which Main's general handler reports.
            ITextMessage response = (ITextMessage)requestor.Request(request);

            Console.Write("Response Received:\n" + response.Text+"\n");

            //Clean up
            requestor.Dispose();
            // Cleanup runs in reverse order of creation and is skipped if any earlier step throws.
            destination.Dispose();
            session.Dispose();
            connection.Close();
        }

        bool ParseCommandline(string[] args)
        {

            // Only the count is checked: four entries allow -b and -d with their values, but which
            // flags are present is not verified.
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: SimpleRequestor -b busName -d queueDestinationURI" +
                    " [-e endPoint -t transportChain]");
                Console.WriteLine("Ex: SimpleRequestor -b myBus -d QA");
                Console.WriteLine("    SimpleRequestor -b myBus -d queue://QA");
                return false;
            }
            else
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Each recognised flag consumes the following entry as its value, and the i++
                    // in its branch skips over that value.
                    string arg = (string)args.GetValue(i);
                    if (arg == "-e")
                    {
                        endPoint = (string)args.GetValue(i + 1);
                        i++;
                    }
                    else if (arg == "-d")
                    {
                        String ds = (string)args.GetValue(i + 1);
                        if (ds.StartsWith("queue://"))
                        {
                            ds = ds.Remove(0, 8);
                            queueName = ds;
                        }
                        else if (ds.StartsWith("topic://"))
                        {
                            // Topic destinations are rejected.
                            throw new ArgumentException("Invalid arugment");
                        }
                        else //assume it is a queue
                        {
                            queueName = ds;
                        }
                        i++;
                    }
                    else if (arg == "-b")
                    {
                        busName = (string)args.GetValue(i + 1);
                        i++;
                    }
                    else if (arg == "-t")
                    {
                        transportChain = (string)args.GetValue(i + 1);
                        i++;
                    }
                    else
                    {
                        // Any unrecognised entry, including a stray value, ends parsing with an
                        // exception.
                        throw new ArgumentException("Invalid argument", arg);
                    }
                }
            }
            return true;
        }
    }
}
