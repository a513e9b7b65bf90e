/*
 * Subscribes to one topic over the RTT transport and prints each message that arrives during a
 * fixed 30-second window. Main parses the command line into the instance's host, port and topic
 * fields, and only if parsing succeeds builds a connection factory from those fields, opens a
 * connection and session, and attaches a callback listener to a topic consumer. Messages are
 * handled by the callback while the main thread sleeps. After that, the consumer, destination,
 * session and connection are released in that order.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using IBM.XMS;

namespace SimpleRTTSamples
{
  class SimpleAsyncConsumer
  {
    /// <summary>
    /// These are the defaults when -h or -p is absent; ParseCommandline overwrites them before
    /// ReceiveMessagesAsynchronous reads them.
    /// </summary>
    private string hostName = "localhost";
    private int    port     = 1506;

    /// <summary>
    /// Stays null unless -d is given, and the topic is created from whatever value it holds.
    /// </summary>
    private string topicString = null;

    static void Main(string[] args)
    {
      Console.WriteLine("===> START of Simple AsyncConsumer sample for RTT transport <===\n\n");
      try
      {
	SimpleAsyncConsumer sample = new SimpleAsyncConsumer();
	// ParseCommandline returns false only when there are too few arguments, after printing usage,
	// so nothing connects; bad arguments throw ArgumentException instead, which is caught below.
	if (sample.ParseCommandline(args))
	  sample.ReceiveMessagesAsynchronous();
      }
      catch (ArgumentException argEx)
      {
        Console.WriteLine("Invalid arguments!\n{0}", argEx);
      }
      catch (XMSException xmsEx)
      {
        Console.WriteLine("XMSException caught: {0}", xmsEx);
        // LinkedException carries the underlying cause when the provider supplies one.
        if (xmsEx.LinkedException != null)
        {
          Console.WriteLine("Stack Trace:\n {0}", xmsEx.LinkedException.StackTrace);
        }
        Console.WriteLine("Sample execution  FAILED!");
      }
      catch (Exception ex)
      {
        Console.WriteLine("Exception caught: {0}", ex);
        Console.WriteLine("Sample execution  FAILED!");
      }

      Console.WriteLine("===> END of Simple AsyncConsumer sample for RTT transport <===\n\n");
    }

    //----------------------------------------------------------------------
    // Receive messages asynchronously
    //----------------------------------------------------------------------
    private void ReceiveMessagesAsynchronous()
    {
      // Create Connection Factory
      XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(2);
      IConnectionFactory cf = factoryFactory.CreateConnectionFactory();

      // Set the properties
      cf.SetStringProperty("XMSC_RTT_HOST_NAME",       hostName);
      // These properties must be set before CreateConnection, because the connection is built from
      // the factory's settings.
      cf.SetIntProperty(   "XMSC_RTT_PORT",            port  );
      cf.SetIntProperty(   "XMSC_RTT_CONNECTION_PROTOCOL", 1  );
      cf.SetIntProperty(   "multicast",                0);

      // Create connection.
      IConnection connection = cf.CreateConnection();
      Console.WriteLine("Connected created");

      // Create Session
      ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
      Console.WriteLine("Session created");

      // Create destination
      IDestination destination = session.CreateTopic(topicString);
      Console.WriteLine("Destination created :" + destination.Name);

      // Create consumer
      IMessageConsumer consumer = session.CreateConsumer(destination);
      Console.WriteLine("Consumer created");

      // Set message listener
      MessageListener listener = new MessageListener(OnMessageCallback);
      // The listener is attached before the connection starts, so a handler already exists when
      // delivery begins.
      consumer.MessageListener = listener;

      Console.WriteLine("Message listener set");

      // start the connection.
      connection.Start();

      // wait for some messages
      Console.WriteLine("Wait 30 seconds for messages.");
      // Messages arriving during this sleep are handled by the listener callback, not on this
      // thread.
      Thread.Sleep(30 * 1000);

      // The consumer is closed first so deliveries to the callback stop before the session and
      // connection are released.
      consumer.Close();
      ((IDisposable)destination).Dispose();
      ((IDisposable)session).Dispose();
      connection.Close();
    }

    //----------------------------------------------------------------------
    // OnMessageCallback function to print the received message
    //----------------------------------------------------------------------
    static void OnMessageCallback(IMessage message)
    {
      try
      {
	Console.Write(message);
      }
      catch(Exception ex)
      {
	Console.WriteLine("Exception caught in OnMessageCallback: {0}", ex);
	// A failure while printing ends the whole process with exit code 1.
	Environment.Exit(1);
      }
    }

    //----------------------------------------------------------------------
    // Parse command line options
    //----------------------------------------------------------------------
    private bool ParseCommandline(string[] args)
    {
      // The required -d flag and its value make two arguments the minimum.
      if (args.Length < 2)
      {
	Console.WriteLine("Usage: SimpleAsyncConsumer -d destinationURI [-h host -p port]");
	Console.WriteLine("Ex: SimpleAsyncConsumer -d TopicA");
	Console.WriteLine(  "    SimpleAsyncConsumer -d topic://TopicA -h remotehost -p 1900");
	return false;
      }

      // Parse arguments
      for (int i = 0; i < args.Length; i++)
      {
	string arg = (string)args.GetValue(i);

	if (arg == "-d")
	{
	  string destinationName = ((string)args.GetValue(i+1));
	  if (destinationName.StartsWith("topic://"))
	  {
	    destinationName = destinationName.Remove(0, "topic://".Length);
	    topicString = destinationName;
	  }
	  else if (destinationName.StartsWith("queue://"))
	  {
	    throw new ArgumentException("Invalid destination", destinationName);
	  }
	  else
	  {
	    topicString = destinationName;
	  }

	  // Skips the value just consumed so it is not read as a flag.
	  i++;
	}
	else if (arg == "-h")
	{
	  hostName = ((string)args.GetValue(i+1));
	  i++;
	}
	else if (arg == "-p")
	{
	  // Convert.ToInt32 throws FormatException on non-numeric text, which Main's general catch
	  // reports.
	  port = Convert.ToInt32((string)args.GetValue(i+1));
	  i++;
	}
	else
	{
	  // Any token other than -d, -h or -p stops parsing with an ArgumentException.
	  throw new ArgumentException("Invalid argument", arg);
	}
      }

      return true;
    }
  }
}
