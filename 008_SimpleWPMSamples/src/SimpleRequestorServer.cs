/*
 * Runs a request/reply server over the XMS WPM transport that answers a fixed number of text
 * requests on a queue. Main first has ParseCommandline fill the bus, queue, endpoint and transport
 * chain fields from the arguments. Only if that succeeds does ProcessRequests use those fields to
 * open a connection, consume requests and reply to each sender's reply-to destination. Argument
 * and XMS errors propagate back to Main, which reports them instead of rethrowing.
 */
using System;
using IBM.XMS;

namespace SimpleWPMSamples
{
	class SimpleRequestorServer
	{
		private string busName = null;
		private string queueDestination = null;
		/// <summary>
		/// Used as-is unless overridden with -e; the transport chain below likewise defaults unless
		/// -t is given.
		/// </summary>
		private string endPoint = "localhost:7276:BootstrapBasicMessaging";
		private string transportChain = "InboundBasicMessaging";
		private const string serviceResponse = "STOCK QOUTE OF MYCOMP: $75";
		private const string serviceRequest = "GET STOCK QOUTE OF MYCOMP";
		/// <summary>
		/// Only requests whose text matches serviceRequest count toward this limit.
		/// </summary>
		private const int MAX_REQUESTS = 10;

		static void Main(string[] args)
		{
			Console.WriteLine("===> START of Simple Requestor Server sample for WPM transport <===\n");
			try
			{
				SimpleRequestorServer msgSrvr = new SimpleRequestorServer();
				if (msgSrvr.ParseCommandline(args))
				{
					msgSrvr.ProcessRequests();
				}
			}
			catch (ArgumentException e)
			{
				Console.WriteLine("Invalid arguments!\n{0}", e);
			}
			catch (XMSException e)
			{
				Console.WriteLine("XMSException caught: {0}", e);
				// The linked exception carries the provider-level failure, so its stack trace is
				// printed separately.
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
			Console.WriteLine("===> END of Simple Requestor Server sample for WPM transport <===\n\n");
		}

		private void ProcessRequests()
		{
			XMSFactoryFactory xff = XMSFactoryFactory.GetInstance(XMSC.CT_WPM);
			IConnectionFactory cf = xff.CreateConnectionFactory();

			cf.SetStringProperty("busName", this.busName);
			cf.SetStringProperty("XMSC_WPM_PROVIDER_ENDPOINTS", endPoint);
			cf.SetStringProperty("XMSC_WPM_TARGET_TRANSPORT_CHAIN", transportChain);

			IConnection connection = cf.CreateConnection();
			Console.WriteLine("Connection created");
			// setting AcknowledgeMode to AutoAcknowledge
			ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
			Console.WriteLine("Session created");
			IDestination destination = session.CreateQueue(queueDestination);
			Console.WriteLine("Destination created ");
			IMessageConsumer consumer = session.CreateConsumer(destination);
			Console.WriteLine("Consumer created");
			// Start is called after the consumer exists so that delivery begins only once Receive
			// can take messages.
			connection.Start();
			Console.WriteLine("Waiting to process requests.");

			int j = 0;
			while (j < MAX_REQUESTS)
			{
				// Receive has no timeout and blocks until a message arrives; a null result is
				// skipped without counting.
				ITextMessage request = (ITextMessage)consumer.Receive();
				Console.WriteLine("Service request received");
				if (request != null)
				{
					if (request.Text == serviceRequest)
					{
						// A producer is created per request because each reply goes to that
						// request's own reply-to destination; it is closed right after the send.
						IMessageProducer producer =
							session.CreateProducer((IDestination)request.JMSReplyTo);
						ITextMessage response = session.CreateTextMessage(serviceResponse);
						producer.Send(response);
						producer.Close();
						// j is incremented only here, so invalid requests do not shorten the run.
						Console.WriteLine("Process rquest #: " + (++j));
					}
					else
					{
						Console.WriteLine("Invalid request received, ignored");
					}
				}
			} // while loop
			// Resources are released innermost first: consumer, destination, session, then
			// connection.
			consumer.Close();
			destination.Dispose();
			session.Dispose();
			connection.Close();
		}

		/// <summary>Method to parse the command line arguments.
		/// 
		/// Returns true if successfull, false on errors.
		/// </summary>
		/// <param name="args">command line arguments.</param>
		private bool ParseCommandline(string[] args)
		{
			// Four arguments is the minimum for the two required flag/value pairs, such as "-b
			// myPMBus -d QA".
			if (args.Length < 4)
			{
				Console.WriteLine("Usage: SimpleRequestorServer "
								  + " -b busName -d queueDestination [-e endPoint -t transportChain]");
				Console.WriteLine("Ex: SimpleRequestorServer " + "-b myPMBus -d QA");
				return (false);
			}

			for (int i = 0; i < args.Length; i++)
			{
				String arg = (String)args.GetValue(i);
				if (arg == "-t")
				{
					// Each flag consumes the following argument as its value by advancing i.
					this.transportChain = (String)args.GetValue(++i);
				}
				else if (arg == "-d")
				{
					String destination = (String)args.GetValue(++i);
					if (destination.StartsWith("queue://"))
					{
						destination = destination.Remove(0, 8);
						this.queueDestination = destination;
					}
					else if (destination.StartsWith("topic://"))
					{
						throw new ArgumentException("Invalid destination");
					}
					else
					{
						this.queueDestination = destination;
					}
				}
				else if (arg == "-b")
				{
					this.busName = (String)args.GetValue(++i);
				}
				else if (arg == "-e")
				{
					this.endPoint = (String)args.GetValue(++i);
				}
				else
				{
					// Any unrecognized token ends parsing with an exception that Main reports as
					// invalid arguments.
					throw new ArgumentException("Invalid argument", arg);
				}
			}
			return (true);
		}
	}
}
