/*
 * Console program that sends a given number of messages, or an unbounded stream, to the chosen
 * topic or queue. Construction runs the full question sequence through the XMSApp base.
 * SendMessages then builds factory, connection, session, destination and producer through the base
 * helpers and sends in a loop, pausing for the interval after each send. Each message is built
 * fresh from the running count and either the user's text or two alternating built-in verses.
 */
using System;
using System.Text;
using System.Threading;

namespace IBM.XMS.Samples
{
    public class SampleProducer : XMSApp
    {
        private const string message1 = "But soft! What light through yonder window breaks? \nArise, fair sun, and kill the envious moon \nThat thou her maid art far more fair than she. \nHer vestal livery is but sick and green,";
        private const string message2 = "It is the East, and Juliet is the sun! \nWho is already sick and pale with grief \nBe not her maid, since she is envious. \nAnd none but fools do wear it. Cast it off.";

        /// <summary>
        /// Count of messages already sent. It numbers the next message and picks the alternating
        /// verse, and is incremented only after Send returns.
        /// </summary>
        private int messagesSent;
        /// <summary>
        /// Kept as the raw answer because it may be the literal "infinite"; it is converted to a
        /// number only when that literal does not match.
        /// </summary>
        private readonly string messagesInTotal;

        protected SampleProducer(string[] args)
            : base(args, Context.Producer)
        {
            messagesSent = 0;
            // Read after the base constructor has finished presenting the questions, so the answer
            // is already set.
            messagesInTotal = Options.NumberOfMessages.Value;
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // A first argument ending in "?", or in "help" regardless of case, prints usage and
            // exits before any question is asked.
            if (args.Length > 0)
            {
                if (args[0].EndsWith("?") || args[0].ToLower().EndsWith("help"))
                {
                    DisplayHelp();
                    return;
                }
            }

            // Invalid answers surface as ArgumentException, provider failures as XMSException with
            // the linked exception's stack trace, and anything else as a general failure. Every
            // path through the try then waits for input before returning.
            try
            {
                SampleProducer mqs = new SampleProducer(args);
                mqs.SendMessages();
            }
            catch (ArgumentException ae)
            {
                Console.WriteLine("Invalid arguments!\n{0}", ae);
            }
            catch (XMSException xmse)
            {
                Console.WriteLine("XMSException caught: {0}", xmse);

                if (xmse.LinkedException != null)
                {
                    Console.WriteLine("Stack Trace:\n {0}", xmse.LinkedException.StackTrace);
                }
                Console.WriteLine("Sample execution  FAILED!");
            }
            catch(Exception e)
            {
                Console.WriteLine("Exception caught: {0}", e);
                Console.WriteLine("Sample execution  FAILED!");
            }

            Console.Write("Press return key to continue...");
            Console.Read();
        }

        private void SendMessages()
        {
            IConnectionFactory factory = MyCreateConnectionFactory();
            Console.WriteLine("Connection Factory created.");
            // The nested using blocks dispose the producer, destination, session and connection in
            // reverse order of creation, even when a send throws.
            using (IConnection connection = MyCreateConnection(factory))
            {
                Console.WriteLine("Connection created.");
                using (ISession session = MyCreateSession(connection))
                {
                    Console.WriteLine("Session created.");
                    using (IDestination destination = MyCreateDestination(session))
                    {
                        Console.WriteLine("Destination created: {0}.", destination);
                        using (IMessageProducer producer = MyCreateProducer(session, destination))
                        {
                            Console.WriteLine("Producer created.");

                            connection.Start();

                            // With a count of 3, sends happen while messagesSent is 0, 1 and 2, so
                            // exactly three go out. A non-numeric count other than "infinite"
                            // makes Convert.ToInt32 throw FormatException.
                            while (messagesInTotal == Literals.Infinite
                                   || messagesSent < Convert.ToInt32(messagesInTotal))
                            {
                                IMessage msg = CreateNewMessage(session, Options.MessageType.Value);

                                producer.Send(msg);
                                messagesSent++;

                                DisplayMessage(msg);

                                // Interval is in seconds, so an answer of 2 sleeps 2000 ms,
                                // including after the last message.
                                Thread.Sleep(Options.Interval.ValueAsNumber * 1000);
                            }
                        }
                    }
                }
            }
            Console.WriteLine("\nSample execution SUCCESSFUL.\n");
        }

        /// <summary>
        /// The body text is "[This is message N in this sample run] " followed by the user's text,
        /// or by the first verse for even counts and the second for odd when no text was given. For
        /// example, the first message (messagesSent 0) is numbered 1 and carries the first verse.
        /// The type literal picks the message kind: a base message gets no body, and the object
        /// kind carries the text as UTF-8 bytes.
        /// </summary>
        private IMessage CreateNewMessage(ISession session, string type)
        {
            IMessage msg = null;
            StringBuilder tempMessage = new StringBuilder();
            tempMessage.Append("[This is message ");
            tempMessage.Append(messagesSent + 1);
            tempMessage.Append(" in this sample run] ");
            if (!Options.MessageText.IsNull())
            {
              tempMessage.Append(Options.MessageText.Value);
            }
            else
            {
              tempMessage.Append(messagesSent % 2 == 0 ? message1 : message2);
            }

            switch (type)
            {
                case Literals.Base:
                    msg = session.CreateMessage();
                    break;
                case Literals.Bytes:
                    IBytesMessage byteMessage = session.CreateBytesMessage();
                    byteMessage.WriteUTF(tempMessage.ToString());
                    msg = byteMessage;
                    break;
                case Literals.Map:
                    IMapMessage mapMessage = session.CreateMapMessage();
                    mapMessage.SetString("aStringName", tempMessage.ToString());
                    msg = mapMessage;
                    break;
                case Literals.Object:
                    IObjectMessage objectMessage = session.CreateObjectMessage();
                    byte[] objBytes = Encoding.UTF8.GetBytes(tempMessage.ToString());
                    objectMessage.SetObject(objBytes);
                    msg = objectMessage;
                    break;
                case Literals.Stream:
                    IStreamMessage streamMessage = session.CreateStreamMessage();
                    streamMessage.WriteString(tempMessage.ToString());
                    msg = streamMessage;
                    break;
                case Literals.Text:
                    msg = session.CreateTextMessage(tempMessage.ToString());
                    break;
                default:
                    break;                
            }

            // Set JMS properties
            msg.SetStringProperty("MyStringProperty", "My Year Of Birth");
            msg.SetIntProperty("MyIntProperty", 2005);

            return msg;
        }

        private void DisplayMessage(IMessage msg)
        {
            string separator = new String('-', 15);

            // The "of N" form is used only when a finite count was given. messagesSent already
            // includes this message, so the first line reads "Message 1 of 3 sent".
            if (messagesInTotal == Literals.Infinite)
            {
                Console.WriteLine("\n{0} Message {1} sent {2}", separator, messagesSent, separator);
            }
            else
            {
                Console.WriteLine("\n{0} Message {1} of {2} sent {3}",
                    separator, messagesSent, messagesInTotal, separator);
            }
            Console.WriteLine(msg);
        }

        private static void DisplayHelp()
        {
            Console.WriteLine();
            Console.WriteLine("Usage: Produces messages to a topic/queue");
            Console.WriteLine();
            // The usage line takes a response file on standard input, such as the .rsp file XMSApp
            // writes from a run's answers.
            Console.WriteLine("  SampleProducerCS [ < response_file ]");
            Console.WriteLine();
        }
    }
}
