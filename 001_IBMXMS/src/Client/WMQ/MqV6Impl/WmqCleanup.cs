using IBM.WMQ;
using IBM.XMS;

using System;
using System.Collections;
using System.Security;
using System.Text;
using System.Threading;
using IBM.XMS.Client;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Factories;


/*
 * <p> This class is responsible for cleaning up resources that have no explicit
 * owner, and are expected to have a limited lifetime.  </p>

 * <p> The classic example here being the management of non-durable subscriber
 * queues. When a non-durable subscriber is closed, the underlying queues still
 * have no references inside WebSphere MQ. The normal solution is to have an
 * expiry on the queue, which typically gets processed when the qmgr restarts.
 * However, given the special nature of the SYSTEM.JMS.ND.* queues, NETCX
 * handles the expiry checking as part of its normal activity. This means that
 * in an application server environment, there is the possibility that queues
 * will be growing without bound.  </p>

 * <p> To solve this problem, the XMSC_ND_CLEANUP_INTERVAL property can be set.
 * This is a property that is read by the factory object, and will start a
 * separate thread - the cleanup thread - for every connection that is created.
 * This thread then periodically awakes and performs a cleanup that is focused
 * on the specific queue manager.  </p>

 * <p> To protect against cleanup activity when the connection is still in use,
 * the cleanup module mainly restricts itself to removing the pubsub broker
 * response messages from SYSTEM.JMS.REPORT.QUEUE, and removing dynamic response
 * queues that the broker has completely finished with. Whilst a reconnect will
 * result in the queues being recreated in bulk, this shows a way in which the
 * cleanup could be expanded to cover more scenarios in the future.  </p>

 * <p> For now, this code assumes that when it runs, that ALL connections to the
 * queue manager are inactive, and does nasty things like emptying the SYSTEM.JMS
 * .REPORT.QUEUE, and deleting the SYSTEM.JMS.ND queues. It is hoped that future
 * versions of this code will restrict their activity to the broker queues and
 * dynamic response queues only.  </p>
 */
namespace IBM.XMS.Client.WMQ.MqV6Impl
{
  internal sealed class WmqCleanup : IThreadRunnable
  {
    /// <summary>
    /// Minimum age, in 100 ns ticks, that a report queue message must reach before it is acted on:
    /// 600,000,000 ticks = 60 seconds.
    /// </summary>
    private const long assumeOld = 600000000L;
    private const int CAT_SUCC_DEREG = 1;
    private const int CAT_SUCC_STOP = 2;
    private const int CAT_SUCCESS = 3;
    private const int CAT_UNSUCCESS = 4;
    private const int CAT_PCF_RESPONSE = 5;
    private const int CAT_UNSUCCESS_DEREG = 6;
    private const int CAT_UNRECOGNISED = 99;
    /// <summary>
    /// Results from ProcessMessage: DONE removes the report message, while TRY_LATER and FAILED
    /// leave it on the queue.
    /// </summary>
    private const int RESP_DONE = 0;
    private const int RESP_TRY_LATER = 1;
    private const int RESP_FAILED = 2;
    private const String dummyMessageText = "MQ XMS Cleanup Temporary Message";
    private const String reportQueueName = "SYSTEM.JMS.REPORT.QUEUE";

    private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqCleanup),
                    "WMQClient",
                    "amqmxmsstd.NLS.CWSMQMessages");

    private static String[] defaultNDQueues = {"SYSTEM.JMS.ND.SUBSCRIBER.QUEUE",
                                     "SYSTEM.JMS.ND.CC.SUBSCRIBER.QUEUE"};

    /// <summary>
    /// 24 bytes is the length of an MQ message id and correlation id. This buffer is assigned to
    /// both before each get.
    /// </summary>
    private static byte[] blankMessageId = new byte[24];

    private WmqConnectionFactory connectionFactory_;

    private bool endCleanup_ = false;

    ///<summary>
    ///Accessor descriptor for QueueManagerName
    ///</summary>
    ///<exclude/>
    String qmgrName_;
    internal String QueueManagerName {
      get {return qmgrName_;}
      set {qmgrName_ = value;}
    }

    private ExceptionListener exceptionListener_;
    private Object runLock_ = new Object();
    private bool isRunning_ = false;

    private String userID_ = ""; // user id to use when connecting to qmgr
    private String password_ = ""; // password for connecting to qmgr
    /// <summary>
    /// Default interval in 100 ns ticks: 600 * 1000 * 1000 * 10 = 6,000,000,000 ticks = 600
    /// seconds, which is ten minutes.
    /// </summary>
    private long cleanupInterval_ = 600L * 1000L * 1000L * 10L;
    private bool isCCDTSet = false;

    internal WmqCleanup(WmqV6Connection connection)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(WmqV6Connection)");

      connectionFactory_ = connection.ConnectionFactory;

      try
      {
        String resolvedQMgrName = "";

        String chosenQMgrName =
          connection.GetStringProperty(
            "XMSC_WMQ_QUEUE_MANAGER");
        isCCDTSet = connection.connectedUsingCcdt;

        // A blank queue manager name means the connection went to the default queue manager. Its
        // real name is asked for, so that later reconnects reach the same queue manager.
        if ((chosenQMgrName == null) ||
            (chosenQMgrName.Trim().Equals("")))
        {
          // No queue manager name was supplied, so work out in which queue
          // manager this connection was established
          MQQueueManager qmgr = null;
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ctor(WmqV6Connection) : QueueManager has null or empty name. Need to resolve it");
          }
          try
          {
            // Attempt to connect to the queue manager (using defaults)
            qmgr = new MQQueueManager("", connection.MqProperties);
          }
          catch (MQException e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ctor(WmqV6Connection) : Error creating queue manager");
              Tr.Exception(tc, e);
            }
          }

          int[] selectors = {MQC.MQCA_Q_MGR_NAME };
          int[] intAttrs = new Int32[1];
          byte[] charAttrs = new byte[48] ;

          qmgr.Inquire(selectors,	intAttrs, charAttrs) ;

          // The queue manager name comes back as a fixed 48-byte field padded with blanks, so it
          // is trimmed.
          resolvedQMgrName =  System.Text.Encoding.UTF8.GetString(charAttrs).Trim();

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ctor(WmqV6Connection) : Got resolved QueueManager name = '" +
                         resolvedQMgrName + "'");
          }

          if (resolvedQMgrName == null)
          {
            resolvedQMgrName = "";
          }
          else
          {
            resolvedQMgrName = resolvedQMgrName.Trim();
          }

          if (!resolvedQMgrName.Equals(qmgr.Name))
          {
            this.QueueManagerName = resolvedQMgrName;
          }

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ctor(WmqV6Connection) : Close the queue manager and connection");
          }

          // Attempt to close queue manager
          try
          {
            qmgr.Disconnect();
          }
          catch (MQException e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ctor(WmqV6Connection) : Error closing queue manager");
              Tr.Exception(tc, e);
            }
          }

        }
        else
        {
          this.QueueManagerName = chosenQMgrName;
        }

      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(WmqV6Connection)");
      }
    }

    internal WmqCleanup(WmqV6Connection connection, String resolvedQMgrName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(WmqV6Connection, resolvedQMgrName)");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ctor(WmqV6Connection, resolvedQMgrName) : " +
                 "resolvedQMgrName = " + resolvedQMgrName);
      }

      connectionFactory_ = connection.ConnectionFactory;

      try
      {
        String chosenQMgrName =
          connection.GetStringProperty(
            "XMSC_WMQ_QUEUE_MANAGER");
        isCCDTSet = connection.connectedUsingCcdt;

        // Unlike the other constructor, this one does not trim, so a name made only of blanks is
        // kept as the chosen name.
        if ((chosenQMgrName == null) || (chosenQMgrName.Equals("")))
        {
          this.QueueManagerName = resolvedQMgrName;
        }
        else
        {
          this.QueueManagerName = chosenQMgrName;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor(WmqV6Connection, resolvedQMgrName) : " +
                       "QueueManagerName = " + QueueManagerName);
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(WmqV6Connection, resolvedQMgrName)");
      }
    }

    /// <summary>
    /// Tell the cleanup thread how often to execute the cleanup routine
    /// </summary>
    /// <param name="interval">The interval (in ticks) between cleanups</param>
    internal void SetCleanupInterval(long interval)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetCleanupInterval()");

      try
      {
        // A negative interval is rejected. Zero is accepted, and it makes the running thread exit
        // after its current pass.
        if (interval < 0L)
        {
          throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                   "INVALID_VALUE_CWSMQ0003",
                                   new Object[] {"WmqCleanup Interval", interval},
                                   null,
                                   this,
                                   tc, null);
        }

        lock (runLock_)
        {
          cleanupInterval_ = interval;
          // The pulse wakes the sleeping thread so that a new interval takes effect without
          // waiting out the old one.
          if (isRunning_)
          {
            Monitor.PulseAll(runLock_);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetCleanupInterval() : new interval = " + interval.ToString());
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetCleanupInterval()");
      }
    }

    internal long GetCleanupInterval()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetCleanupInterval()");

      long interval;
      lock (runLock_)
      {
        interval = cleanupInterval_;
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "GetCleanupInterval() : return value = " + interval.ToString());
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "GetCleanupInterval()");

      return interval;
    }

    ///<summary>
    ///Accessor descriptor for Password
    ///</summary>
    ///<exclude/>
    internal String Password {
      get {return password_;}
      set {password_ = value;}
    }

    ///<summary>
    ///Accessor descriptor for UserID
    ///</summary>
    ///<exclude/>
    internal String UserID {
      get {return userID_;}
      set {userID_ = value;}
    }

    /*
     * <p> This method should only ever be called as the run() method for the
     * thread created for a connection. It will keep attempting the cleanup
     * until stop() is called. This will either wake up the thread, or interrupt
     * an ongoing cleanup, in which case the cleanup can restart later. </p>
     */
    public void Run()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Run()");

      MQQueueManager qmgr = null;

      long interval;
      bool exit;

      try
      {
        lock (runLock_)
        {
          // endCleanup_ is reset on entry, so a Stop issued before this Run started has no effect
          // on it.
          isRunning_ = true;
          interval = cleanupInterval_;
          endCleanup_ = false;
          exit = false;
        }

        while (!exit)
        {
          DateTime fakedBaseTime = DateTime.Now;
          long fakedEpoch = fakedBaseTime.Ticks;

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Run() : Cleanup started at " +
                     fakedBaseTime);
          }
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Run() : Cleanup started at " +
                     fakedEpoch + " (.NET System.DateTime.Now.Ticks)");
          }

          try
          {
            qmgr = Connect();
            // Any failure in a pass is reported to the listener and then swallowed, so the thread
            // sleeps and tries again instead of ending.
            PerformCleanup(qmgr);
          }
          catch (Exception e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Run() : Attempting to inform ExceptionListener about exception : "+e);
            }
            ExceptionListener el = ExceptionListener;
            if (el != null)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Run() : ExceptionListener has been registered. Delivering exception.");
              }
              el(e);
            }
            else if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Run() : No ExceptionListener registered.");
            }
            // and eat the exception so the we can sleep, then try again
          }
          finally
          {
            // Attempt to close queue manager
            if (qmgr != null)
            {
              try
              {
                // The connection is closed after every pass, so no queue manager connection is
                // held while the thread sleeps.
                qmgr.Disconnect();
                qmgr = null;
              }
              catch (MQException e)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Run() : Ignoring exception from qmgr.disconnect()");
                  Tr.Exception(tc, e);
                }
              }
            }

            bool sleepOver = false;
            lock (runLock_)
            {
              while (!sleepOver)
              {
                // GetCleanupInterval takes runLock_ again while this thread already holds it. That
                // is allowed because Monitor locks can be re-entered by the thread that holds
                // them.
                interval = GetCleanupInterval();

                // An interval of zero, or a call to Stop, ends the loop after the current pass. A
                // pass that is already running is never cut short here.
                if (endCleanup_ || (interval == 0))
                {
                  sleepOver = true;
                  exit = true;
                }
                else
                {
                  // Ticks run at 10,000 per millisecond, so dividing by 10000 gives milliseconds.
                  // The deadline is measured from the start of this pass, not from its end. For
                  // example, with the default interval of 6,000,000,000 ticks and a pass that took
                  // 2 seconds, the wait is 600,000 - 2,000 = 598,000 ms.
                  long sleepTime = ((fakedEpoch + interval) -
                                    DateTime.Now.Ticks)
                                   /
                                   10000L;

                  if (sleepTime > 0)
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "Run() : Sleeping for " +
                               sleepTime + " milliseconds");
                    }
                    try
                    {
                      // The wait returns early when SetCleanupInterval or Stop pulses the lock.
                      // The loop then rereads the interval and works out the remaining time again.
                      Monitor.Wait(runLock_, (int)sleepTime);
                    }
                    catch (System.Threading.SynchronizationLockException e)
                    {
                      if (tc.DebugEnabled)
                      {
                        Tr.Debug(tc, "Run() : Sleep resulted in exception.");
                        Tr.Exception(tc, e);
                      }
                    }
                    catch (Exception e)
                    {
                      if (tc.DebugEnabled)
                      {
                        Tr.Exception(tc, e);
                      }
                      // Exception raised but ignored
                    }
                  }
                  else
                  {
                    // A deadline that has already passed starts the next pass at once.
                    sleepOver = true;
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Run() : Attempting to inform ExceptionListener about exception : "+e);
        }
        ExceptionListener el = ExceptionListener;
        if (el != null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Run() : ExceptionListener has been registered. Delivering exception.");
          }
          el(e);
        }
        else if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Run() : No ExceptionListener registered.");
        }
      }
      finally
      {
        try
        {
          if (qmgr != null)
          {
            qmgr.Disconnect();
          }
          qmgr = null;
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "Run() : Disconnected");
          }

        }
        catch (MQException e)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Run() : Ignoring exception from qmgr.disconnect()");
            Tr.Exception(tc, e);
          }
        }

        // isRunning_ is cleared and waiters are pulsed last, so Stop returns only after the final
        // disconnect.
        lock (runLock_)
        {
          isRunning_ = false;
          Monitor.PulseAll(runLock_); // wake up anyone in stop
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "Run()");
      }
    }

    /*
     * <p> This method stops the cleanup thread, not returning until the thread
     * has terminated.  </p>
     */
    internal void Stop()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

      lock (runLock_)
      {
        // The request to end is signalled only once, and only while the thread is running. A Stop
        // call before Run starts does not stop a later Run.
        if (isRunning_ && !endCleanup_)
        {
          endCleanup_ = true;
          Monitor.PulseAll(runLock_); // wake the other thread so that
          // it exits within the lock
        }

        // This waits under the lock until Run clears isRunning_, so Stop does not return while a
        // pass is still running.
        while (isRunning_)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Stop() : Cleanup still running: wait");
          }
          try
          {
            Monitor.Wait(runLock_);
          }
          catch (Exception)
          {
            // ignore
          }
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
    }

    ///<summary>
    ///Accessor descriptor for ExceptionListener
    ///</summary>
    ///<exclude/>
    internal ExceptionListener ExceptionListener {
      get {return exceptionListener_;}
      set {exceptionListener_ = value;}
    }

    //--------------------------------------------------------------------------
    //------------- BEGINNING OF "GUTS OF CLEANUP CODE" SECTION ----------------
    //--------------------------------------------------------------------------

    /// <summary>
    /// <p> This method connects to WebSphere MQ, and should be run from
    /// the cleanup thread. </p>
    /// </summary>
    /// <returns></returns>
    private MQQueueManager Connect()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Connect()");

      try
      {
        // Environment not needed- just need host and port.
        // We should have a local copy of this, since we
        // do not want the user messing this values after
        // the connection has been made.

        WmqEnvironment env = new WmqEnvironment(connectionFactory_);

        // Each pass builds a fresh connection from the factory settings, using the CCDT setting
        // recorded when the connection was made.
        MQQueueManager qmgr =
          new MQQueueManager(QueueManagerName, env.GetMqProperties(isCCDTSet));

        return qmgr;
      }
      catch (MQException mqe)
      {
        Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                 "EXCEPTION_RECEIVED_CWSMQ0006",
                                                 new Object[]{mqe,
                                                              "WmqCleanup.Connect"},
                                                 mqe,
                                                 this,
                                                 tc, null);
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Connect() : MQException occured. Tracing and throwing.");
          Tr.Exception(tc, exp);
        }
        throw exp;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Connect()");
      }
    }

    /// <summary>
    /// <p> This method performs the cleanup using an already connected qmgr </p>
    ///
    /// </summary>
    /// <param name="qmgr">already connected queue manager</param>
    private void PerformCleanup(MQQueueManager qmgr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "PerformCleanup()");

      MQQueue queue = null;
      long fakedBaseTimestamp = 0;
      String fakedBaseTimeText = null;

      try
      {
        // FIRST: Setup the timing mechanism, based on the system clock on the
        // qmgr system.

        int mqOO = MQC.MQOO_OUTPUT | MQC.MQOO_BROWSE | MQC.MQOO_FAIL_IF_QUIESCING;
        // We also need input access below
        mqOO |= MQC.MQOO_INPUT_SHARED;

        try
        {
          // Failing to open the report queue ends the whole pass, including the non-durable queue
          // cleanup that follows.
          queue = qmgr.AccessQueue(reportQueueName, mqOO);
        }
        catch (MQException mqe)
        {
          Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                   "EXCEPTION_RECEIVED_CWSMQ0006",
                                                   new Object[]{mqe,
                                                                "WmqCleanup.PerformCleanup (#1)"},
                                                   mqe,
                                                   this,
                                                   tc, null);

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PerformCleanup() : Create and Throwing Exception");
            Tr.Exception(tc, exp);
          }
          throw exp;
        }

        // Now we have a reference to the report queue, we work out what time
        // it currently is, by putting a test message, checking its timestamp,
        // and then removing it straight away. Note that an alternative strategy
        // would be to ask whatever queue was the first object which didn't have
        // a temporary destination but wasn't a command queue.

        try
        {
          // The put timestamp of this throwaway message is the queue manager's own clock. Message
          // ages are then measured against that clock, so clock skew between this host and the
          // queue manager does not affect the age test.
          MQMessage timeTestMsg = new MQMessage();
          timeTestMsg.WriteChars(dummyMessageText);
          timeTestMsg.CharacterSet = 1208;
          timeTestMsg.Persistence = MQC.MQPER_NOT_PERSISTENT;

          MQPutMessageOptions pmo = new MQPutMessageOptions();
          // Syncpoint is required here so that the Backout below can withdraw the test message.
          // Without it, the message would stay on the report queue.
          pmo.Options = MQC.MQPMO_SYNCPOINT | MQC.MQPMO_FAIL_IF_QUIESCING;

          queue.Put(timeTestMsg, pmo);
          fakedBaseTimestamp = timeTestMsg.PutDateTime.Ticks;
          fakedBaseTimeText = timeTestMsg.PutDateTime.ToString();
          // The put was made under syncpoint, so backing out removes the test message again. Its
          // PutDateTime stays readable on the local object after the backout.
          qmgr.Backout();
        }
        catch (MQException mqe)
        {
          Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                   "EXCEPTION_RECEIVED_CWSMQ0006",
                                                   new Object[]{mqe,
                                                                "WmqCleanup.PerformCleanup (#2)"},
                                                   mqe,
                                                   this,
                                                   tc, null);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PerformCleanup() : Create and Throwing Exception");
            Tr.Exception(tc, exp);
          }
          throw exp;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PerformCleanup() : Current MQ clock is " + fakedBaseTimeText);
        }
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PerformCleanup() : Current MQ clock is " + fakedBaseTimestamp + " (.NET System.DateTime.Now.Ticks)");
        }

        // NEXT: Look (destructively) through the report queue's contents.

        bool finished = false;
        MQMessage msg = new MQMessage();
        MQGetMessageOptions gmo = new MQGetMessageOptions();
        bool again = true;
        while (!finished)
        {
          int category = 0;
          gmo.Options = MQC.MQGMO_LOCK |
                        MQC.MQGMO_FAIL_IF_QUIESCING;
          // BROWSE_FIRST is used only on the first pass through the loop. MQGMO_LOCK keeps the
          // browsed message from other getters until it is removed under the cursor or the browse
          // moves on.
          if (again)
          {
            gmo.Options |= MQC.MQGMO_BROWSE_FIRST;
          }
          else
          {
            gmo.Options |= MQC.MQGMO_BROWSE_NEXT;
          }
          gmo.MatchOptions = 0;

          try
          {
            if (tc.DebugEnabled && (gmo != null))
            {
              Tr.Debug(tc, "PerformCleanup() : Issuing a Get with gmo options = " + gmo.Options);
            }
            // MatchOptions is set to zero so the browse walks every message, whatever ids are left
            // in msg from the previous get.
            queue.Get(msg, gmo);
          }
          catch (MQException mqe)
          {
            // If our failure was a no-more-messages, that's fine.
            if (mqe.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
            {
              finished = true;
            }
            else
            {
              Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "EXCEPTION_RECEIVED_CWSMQ0006",
                                                       new Object[]{mqe,
                                                                    "WmqCleanup.PerformCleanup (#3)"},
                                                       mqe,
                                                       this,
                                                       tc, null);
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "PerformCleanup() : Create and Throwing Exception");
                Tr.Exception(tc, exp);
              }
              throw exp;
            }
          }

          if (!finished)
          {
            // We have found a valid pubsub response message. First, determine
            // its category.

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PerformCleanup() : Found message on report queue");
            }

            long age = 0;

            try
            {
              age = fakedBaseTimestamp - msg.PutDateTime.Ticks;
            }
            catch (MQException mqe)
            {
              Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "EXCEPTION_RECEIVED_CWSMQ0006",
                                                       new Object[]{mqe,
                                                                    "WmqCleanup.PerformCleanup (#4)"},
                                                       mqe,
                                                       this,
                                                       tc, null);

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "PerformCleanup() : Unexpected error. Create and Throwing Exception");
                Tr.Exception(tc, exp);
              }
              throw exp;
            }

	    WmqBrokerMsg mqbm = null;
            try
            {
              // A message that cannot be parsed leaves mqbm null. The classification block below
              // is then skipped, and the category stays CAT_UNRECOGNISED.
              mqbm = WmqBrokerMsg.FromMessage(msg);
            }
            catch(Exception exp)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "PerformCleanup() : Message is not a broker message");
                Tr.Exception(tc, exp);
              }
              category = CAT_UNRECOGNISED;
              // and take no other action...
            }

            try
            {
              if (mqbm != null)
              {
                String cmd 		= mqbm.Get("MQPSCommand");
                String compCode 	= mqbm.Get("MQPSCompCode");
                String reason 		= mqbm.Get("MQPSReason");
                String reasonText	= mqbm.Get("MQPSReasonText");

                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "PerformCleanup() : Message has command '" + cmd + "'");
                  Tr.Debug(tc, "PerformCleanup() : Message has completion code '" + compCode + "'");
                  Tr.Debug(tc, "PerformCleanup() : Message has reason code '" + reason + "'");
                  Tr.Debug(tc, "PerformCleanup() : Message has reason text '" + reasonText + "'");
                }

                // A "not registered" reason text is handled like a deregistration reply, whatever
                // command the message carries.
                if ("DeregSub".Equals(cmd)
                     ||
                    "MQRCCF_NOT_REGISTERED".Equals(reasonText))
                {
                  // A completion code of "0" counts as success. A missing or any other code marks
                  // the deregistration as unsuccessful.
                  if (compCode != null && compCode.Equals("0"))
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "PerformCleanup() : Message is response to dereg sub w. full data");
                    }
                    category = CAT_SUCC_DEREG;
                  }
                  else
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "PerformCleanup() : Message is response to unsuccessful dereg sub");
                    }
                    category = CAT_UNSUCCESS_DEREG;
                  }
                }
                else if ("RegSub".Equals(cmd))
                {
                  if (compCode != null && compCode.Equals("0"))
                  {
                    // A successful registration counts as finished with, and so eligible for
                    // cleanup, only when PubOnReqOnly was requested. Other successful
                    // registrations are treated as unrecognised.
                    if (mqbm.IsOptionSet("MQPSRegOpts", "PubOnReqOnly"))
                    {
                      if (tc.DebugEnabled)
                      {
                        Tr.Debug(tc, "PerformCleanup() : Message is response to reg sub w. poro");
                      }
                      category = CAT_SUCC_STOP;
                    }
                    else
                    {
                      if (tc.DebugEnabled)
                      {
                        Tr.Debug(tc, "PerformCleanup() : Message appears to be response to reg sub");
                      }
                      category = CAT_UNRECOGNISED;
                    }
                  }
                  else
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "PerformCleanup() : Message is response to unsuccessful reg sub");
                    }
                    category = CAT_UNSUCCESS;
                  }
                }
                else if (cmd == null)
                {
                  // no command, but still a message... likely to be from a "real" reg sub
                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "PerformCleanup() : Message has no command field");
                  }
                  // A message with no command field is classified by its completion code alone,
                  // and is unrecognised when that code is also missing.
                  if (compCode == null)
                  {
                    category = CAT_UNRECOGNISED;
                  }
                  else if (compCode.Equals("0"))
                  {
                    category = CAT_SUCCESS;
                  }
                  else
                  {
                    category = CAT_UNSUCCESS;
                  }
                }
                else
                {
                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "PerformCleanup() : Message has unrecognised command field");
                  }
                  category = CAT_UNRECOGNISED;
                }
              }
            }
            catch(Exception exp)
            {
              Exception nex = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "BROKERMSG_BIG_PROBLEM_CWSMQ0130",
                                                       new Object[] {},
                                                       exp,
                                                       null,
                                                       tc, "XMS_WMQ_500");
              if (tc.DebugEnabled)
              {
                Tr.Exception(tc, nex);
              }
              throw nex;
            }

            try
            {
              // A message the broker parser could not classify is treated as a PCF response when
              // it has admin format and is a reply.
              if (category == CAT_UNRECOGNISED &&
                  msg.Format.Equals(MQC.MQFMT_ADMIN) &&
                  msg.MessageType == MQC.MQMT_REPLY)
              {
                category = CAT_PCF_RESPONSE;
              }
            }
            catch (MQException mqe)
            {
              Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "EXCEPTION_RECEIVED_CWSMQ0006",
                                                       new Object[]{mqe,
                                                                    "WmqCleanup.PerformCleanup (#5)"},
                                                       mqe,
                                                       this,
                                                       tc, null);
              if (tc.DebugEnabled)
              {
                Tr.Exception(tc, exp);
              }
              throw exp;
            }

            // Age is counted in 100 ns ticks, so assumeOld of 600,000,000 ticks is 60 seconds. A
            // reply put 45 seconds before the test message has an age of 450,000,000 ticks and is
            // left for a later pass.
            bool isOldEnough = age >= assumeOld;

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PerformCleanup() : Message is of category " + category);
              if(isOldEnough)
              {
                Tr.Debug(tc, "PerformCleanup() : Message is sufficiently old");
              }
              else
              {
                Tr.Debug(tc, "PerformCleanup() : Message is not sufficiently old");
              }
            }

            // Now, if this is a success/stop message, or a SYSTEM.ADMIN
            // response to a scrambled subrequest, that is sufficiently old, we
            // should perform processing to remove its corresponding sub queue

            bool shouldProcessMessage = false;
            if (isOldEnough)
            {
              // Only successful replies that are old enough, and admin replies, lead to any
              // cleanup. Unsuccessful and unrecognised replies are left on the queue.
              if (    (category == CAT_SUCC_DEREG)
                   || (category == CAT_SUCC_STOP)
                   || (category == CAT_SUCCESS)
                   || (category == CAT_PCF_RESPONSE)
                 )
              {
                shouldProcessMessage = true;
              }
              else
              {
                shouldProcessMessage = false;
              }
            }
            else
            {
              shouldProcessMessage = false;
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PerformCleanup() : Process message? " + shouldProcessMessage);
            }

            bool removeMessage = false;
            int result = RESP_TRY_LATER;
            if (shouldProcessMessage)
            {
              result = ProcessMessage(qmgr, msg, mqbm, category);
            }

            // Should we load off the message? If the response was
            // successful,  or the command was a successful deregistration
            // then yes!

            if (result == RESP_DONE)
            {
              removeMessage = true;
            }
            else if (category ==  CAT_UNSUCCESS_DEREG)
            {
              removeMessage = true;
            }
            else
            {
              removeMessage = false;
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PerformCleanup() : Process message result = " + result);
            }

            if (removeMessage)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "PerformCleanup() : Removing message");
              }

              // Although expiry will handle them in the standard case, it
              // won't happen when netcx is being used.

              try
              {
                // MSG_UNDER_CURSOR removes exactly the message just browsed and locked. The buffer
                // of 1 byte together with ACCEPT_TRUNCATED_MSG discards the message without
                // reading its body.
                gmo.Options =   MQC.MQGMO_ACCEPT_TRUNCATED_MSG
                                | MQC.MQGMO_FAIL_IF_QUIESCING
                                | MQC.MQGMO_MSG_UNDER_CURSOR;

                if (tc.DebugEnabled && (gmo != null))
                {
                  Tr.Debug(tc, "PerformCleanup() : Removing message with gmo.Options = " + gmo.Options);
                }
                // The third argument is the buffer length. With 1 byte, any message with a body
                // comes back truncated.
                queue.Get(msg, gmo, 1);
              }
              catch (MQException mqe)
              {
                // A 1-byte buffer always truncates a non-empty message. This reason code therefore
                // means the message was removed, and only other codes are failures.
                if (mqe.ReasonCode != MQC.MQRC_TRUNCATED_MSG_ACCEPTED)
                {
                  Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                           "EXCEPTION_RECEIVED_CWSMQ0006",
                                                           new Object[]{mqe,
                                                                        "WmqCleanup.PerformCleanup (#6)"},
                                                           mqe,
                                                           this,
                                                           tc, null);
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, exp);
                  }
                  throw exp;
                }
              }
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "PerformCleanup() : Leaving message on queue");
              }
              // else we should attempt to move forward without removing the
              // message.
            }
            // After the first message, the loop switches to BROWSE_NEXT. A removed message is
            // taken from under the cursor, so the browse continues past it instead of restarting
            // at the top of the queue.
            again = false;
          }
        }

        // Finally: Now that we have removed all the temporary subscriptions on
        // the broker queue, we can remove the dynamic queues

        CleanupNonDur(qmgr);

      }
      catch(Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        try
        {
          if (queue != null)
          {
            queue.Close();
          }
        }
        catch (MQException mqe)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PerformCleanup() : MQException during tidy up - ignoring.");
            Tr.Exception(tc, mqe);
          }
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "PerformCleanup()");
      }
    }

    private void CleanupNonDur(MQQueueManager qmgr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CleanupNonDur()");

      // If listing the matching queues fails, only the two standard SYSTEM.JMS.ND queues are
      // handled.
      String[] queues = WmqV6XMSUtil.listMatchingQueues(qmgr, "SYSTEM.JMS.ND.*");

      if (queues == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CleanupNonDur() : listMatchingQueues failed; only clearing out known SYSTEM.JMS.ND.* queues");
        }
        queues = defaultNDQueues;
      }

      // Each queue is handled on its own, and every error is traced and ignored. One bad queue
      // therefore does not stop the rest from being cleaned.
      for (int i=0; i<queues.Length; i++)
      {
        String qName = queues[i];
        MQQueue queue = null;
        if(tc.DebugEnabled)
        {
          Tr.Debug(tc, "CleanupNonDur() : Dealing with queue " + qName);
        }

        try
        {
          // Exclusive input fails while any other application has the queue open for input. A
          // queue that is in use is therefore skipped through the catch below, and is neither
          // emptied nor deleted.
          queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_EXCLUSIVE | MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING);
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "CleanupNonDur() : Opened queue for input and inquire");
          }

          int defType = queue.DefinitionType;
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "CleanupNonDur() : Definition type is " + defType);
          }

          bool isPrefixed = false;
          bool isUnrecognised = false;

          switch (defType)
          {
            case MQC.MQQDT_PREDEFINED:
            case MQC.MQQDT_TEMPORARY_DYNAMIC:
              isPrefixed = false;
              break;
            case MQC.MQQDT_PERMANENT_DYNAMIC:
              {
                String trimmed = qName.Trim();
                int trimmedLength = trimmed.Length;
                // For a permanent dynamic queue, the name is treated as generated only when its
                // last 16 characters are all ASCII letters or digits. Names shorter than 16
                // characters never qualify and are only emptied.
                int last16position = trimmedLength - 16;

                if (last16position < 0)
                {
                  isPrefixed = false;
                }
                else
                {
                  char[] last16characters = trimmed.Substring(last16position).ToCharArray();

                  // By default we'll assume it's correctly prefixed
                  isPrefixed = true;

                  for (int j=0; j<16 && isPrefixed; j++)
                  {
                    // Make sure these are all numbers or letters A-Z
                    if (  (last16characters[j] < '0' || last16characters[j] > '9')
                          &&
                          (last16characters[j] < 'a' || last16characters[j] > 'z')
                          &&
                          (last16characters[j] < 'A' || last16characters[j] > 'Z')
                       )
                    {
                      isPrefixed = false;
                    }
                  }
                }
                break;
              }
            default:
              if(tc.DebugEnabled)
              {
                Tr.Debug(tc, "CleanupNonDur() : WARNING: Unrecognised definition type. defType = " + defType);
              }
              isUnrecognised = true;
              isPrefixed = false;
              break;
          }

          // Predefined and temporary dynamic queues, and permanent dynamic queues that fail the
          // 16-character test, are kept and emptied. Queues whose definition type is not
          // recognised are left untouched.
          if(!isUnrecognised && !isPrefixed)
          {
            // if this queue is "really" not one of our non-dur queues, then
            // it's up to the user to not call the queue this since it's the
            // same kind of name collision problem as if they tried
            // qmgr.accessQueue() on one of these.

            if(tc.DebugEnabled)
            {
              Tr.Debug(tc, "CleanupNonDur() : Removing messages from queue");
            }
            RemoveMessages(queue);
          }
          else if(!isUnrecognised && isPrefixed)
          {
            if(tc.DebugEnabled)
            {
              Tr.Debug(tc, "CleanupNonDur() : Setting queue.CloseOptions to DELETE_PURGE");
            }
            // Setting DELETE_PURGE here means the Close below deletes the queue along with any
            // messages still on it.
            queue.CloseOptions = MQC.MQCO_DELETE_PURGE;
          }
        }
        catch (MQException mqe)
        {
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "CleanupNonDur() : Ignoring MQException while performing NONDUR cleanup:");
            Tr.Exception(tc, mqe);
          }
        }
        catch (Exception e)
        {
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "CleanupNonDur() : Ignoring exception while performing NONDUR cleanup:");
            Tr.Exception(tc, e);
          }
        }
        // The Close runs even after an error, because it is also the step that carries out a
        // DELETE_PURGE set above.
        try
        {
          if (queue != null)
          {
            queue.Close();
          }
        }
        catch (MQException mqe)
        {
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "CleanupNonDur() : Ignoring MQException on queue.Close");
            Tr.Exception(tc, mqe);
          }
        }
        queue = null;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "CleanupNonDur()");
    }

   /// <summary>
   /// <p> This method processes the actual cleanup work for a particular
   /// message. It may start and stop one or more transaction, and may cause
   /// arbitrary queues, channels and other objects in the queue manager to be
   /// changed. As such, it should NEVER be run inside a transaction context,
   /// and should not be interruped in mid-exection. </p>
   ///
   /// <p> Errors during the cleanup work are traced and reported through the
   /// result code RESP_FAILED or RESP_TRY_LATER. Only an unknown category
   /// causes an exception. The calling function, however, may attempt to take
   /// further action, based upon the cleanup message category.  </p>
   /// </summary>
    private int ProcessMessage(MQQueueManager qmgr, MQMessage msg, WmqBrokerMsg mqbm, int category)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ProcessMessage()");

      // Starts as RESP_FAILED, so any path that does not set a result leaves the report message on
      // the queue.
      int result = RESP_FAILED;

      try
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ProcessMessage() : Category " + category + " message");
        }

        switch (category)
        {
          case CAT_SUCC_DEREG:
          case CAT_SUCC_STOP:
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ProcessMessage() : Cleaning up any orphaned message");
              }

              // CorrelAsId means that subscribers shared one queue and were told apart by
              // correlation id. Only that subscriber's messages are removed, and the queue itself
              // is kept. Without this option, the whole queue named in the reply is deleted.
              if (mqbm.IsOptionSet("MQPSRegOpts", "CorrelAsId"))
              {
                try
                {
                  String qmgrName = mqbm.Get("MQPSQMgrName"); // this parameter may vary by broker version, ignore if not set
                  String qName    = mqbm.Get("MQPSQName");
                  String correlId = mqbm.Get("MQPSCorrelId");

                  // The broker may report the CorrelId incorrectly.
                  // If we can successfully convert CorrelationId from MQPSBM into 24 Bytes then we can 
                  // happily continue. Else we will use the correlationId from the report queue msg itself. 
                  byte[] correlIds;
                  try
                  {
                    // A value that converts to anything other than 24 bytes is replaced by the
                    // correlation id of the report message itself.
                    correlIds = HexToBin.Convert(correlId, 0);
                    // We can cope with either a full correlId or an un-padded one 
                    if (correlIds.Length != 24)
                    {
                      // correlId is broken
                      correlIds = msg.CorrelationId;
                    }
                  }
                  catch
                  {
                    // correlId is broken        
                    correlIds = msg.CorrelationId;
                  }

                  // Work is done only when the reply names this same queue manager and a queue,
                  // and a 24-byte correlation id is available. Otherwise the result is RESP_FAILED
                  // and the message stays on the report queue.
                  if ((qmgrName != null) && (qmgrName ==  qmgr.Name.Trim()) &&
                      (qName != null) &&
                      (correlId != null) &&
                      (correlIds != null) && (correlIds.Length == 24))
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "ProcessMessage() : Removing messages with correlId " + correlId + " from " + qName);
                    }

                    RemoveMessages(qmgr, qName, correlIds);

                    result = RESP_DONE;
                  }
                  else
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "ProcessMessage() : Response message has surprising information - ignoring");
                    }
                    result = RESP_FAILED;
                  }
                }
                catch(Exception e)
                {
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, e);
                  }
                  result = RESP_FAILED;
                }
              }
              else
              {
                try
                {
                  String mqpsQMgrName = mqbm.Get("MQPSQMgrName"); // this parameter may vary by broker version, ignore if not set
                  String durableQueue = mqbm.Get("MQPSQName");

                  // The queue manager names are compared after trimming, because MQ names can
                  // carry blank padding.
                  if (mqpsQMgrName != null &&
                      mqpsQMgrName.Trim() == qmgr.Name.Trim() &&
                      durableQueue != null)
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "ProcessMessage() : Removing dynamic queue " + durableQueue);
                    }
                    RemoveDynamicQueue(qmgr, durableQueue);
                    result = RESP_DONE;
                  }
                  else
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "ProcessMessage() : Reponse message has surprising information - ignoring");
                    }
                    result = RESP_FAILED;
                  }

                }
                catch (TransactionInProgressException txexc)
                {
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, txexc);
                    Tr.Debug(tc, "ProcessMessage() : Will retry this cleanup later");
                  }
                  // RESP_TRY_LATER leaves the report message in place, so the deletion is
                  // attempted again on a later pass.
                  result = RESP_TRY_LATER;
                }
                catch (Exception e)
                {
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, e);
                  }
                  result = RESP_FAILED;
                }
              }

              break;
            }
          case CAT_SUCCESS:
          case CAT_UNSUCCESS:
          case CAT_PCF_RESPONSE:
          case CAT_UNRECOGNISED:
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ProcessMessage() : Nothing to do");
              }
              // Nothing has to be undone for these categories, but RESP_DONE still tells the
              // caller to remove the report message.
              result = RESP_DONE;
              break;
            }
          default:
            // Shouldn't happen, but exit out gently
            {
              Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "MSG_CANNOT_BE_READ_CWSMQ0125",
                                                       new Object[]{},
                                                       null,
                                                       null,
                                                       tc, null);
              if (tc.DebugEnabled)
              {
                Tr.Exception(tc, exp);
              }
              throw exp;
            }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ProcessMessage() : returning " + result);
        }

        return result;
      }
      catch(Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.DebugEnabled) Tr.Exit(tc, "ProcessMessage()");
      }
    }

   /// <summary>
   /// <p> This method removes messages from a queue, based on a queue name and a
   /// correlation ID. This method should be run in non-transactional mode,
   /// unless it is known that there aren't many messages present on the queue.
   /// When removing a single-destination message, it should be possible to do
   /// this in syncpoint, since the overall sizing is likely to be (a) similar
   /// in size to the error queue, and (b) flowed once.  </p>
   /// </summary>
   /// <param name="qmgr"></param>
   /// <param name="qName"></param>
   /// <param name="correlId"></param>
    internal static void RemoveMessages(MQQueueManager qmgr, String qName, byte[] correlId)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMessages(QM, Name, cid)");

      MQQueue queue = null;
      try
      {
        try
        {
          queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_FAIL_IF_QUIESCING);
        }
        catch (MQException mqe)
        {
          // A queue that does not exist has nothing to remove, so this returns normally instead of
          // failing.
          if (mqe.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
          {
            // the queue doesn't exist, so there's nothing to remove!
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveMessages(QM, Name, cid) : Queue doesn't exist. No messages to remove.");
            }
            return;
          }
          else
          {
            Exception exp = XMSErrUtils.NewException( typeof(IllegalStateException),
                                                      "EXCEPTION_RECEIVED_CWSMQ0006",
                                                      new Object[]{mqe,
                                                                   "WmqCleanup.RemoveMessages (#1)"},
                                                      mqe,
                                                      null,
                                                      tc, null);
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveMessages(QM, Name, cid) : Create and Throwing Exception");
              Tr.Exception(tc, exp);
            }
            throw exp;
          }
        }

        RemoveMessages(queue, correlId);

      }
      catch(Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        try
        {
          if (queue != null)
          {
            queue.Close();
          }
        }
        catch (MQException mqe)
        {
          if (tc.DebugEnabled)
          {
            Tr.Exception(tc, mqe);
            Tr.Debug(tc, "RemoveMessages(QM, Name, cid) : Ignoring MQException from queue.close()");
          }
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMessages(QM, Name, cid)");
      }
    }

    /// <summary>
    /// The queue must be open for input. Matching messages are removed until none remain, and any
    /// error other than truncation or no-message ends the call with an exception.
    /// </summary>
    internal static void RemoveMessages(MQQueue queue, byte[] correlId)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMessages(QM, cid)");

      try
      {
        MQMessage msg = new MQMessage();

        // With MQMO_MATCH_CORREL_ID, this id selects the messages. The get does not overwrite it
        // with a different value, because only matching messages are returned.
        msg.CorrelationId = correlId;

        MQGetMessageOptions gmo = new MQGetMessageOptions();
        gmo.Options = MQC.MQGMO_NO_SYNCPOINT |
                      MQC.MQGMO_FAIL_IF_QUIESCING |
                      MQC.MQGMO_ACCEPT_TRUNCATED_MSG;
        gmo.MatchOptions = MQC.MQMO_MATCH_CORREL_ID;

        int messagesProcessed = 0;
        bool finished = false;
        while (!finished)
        {
          try
          {
            // Each get removes one message whose correlation id matches, without syncpoint, so a
            // large backlog is not held in a single unit of work. The loop ends only on
            // MQRC_NO_MSG_AVAILABLE.
            queue.Get(msg, gmo, 1);
            messagesProcessed++;
          }
          catch (MQException mqe)
          {
            // Truncated messages are great
            if (mqe.ReasonCode == MQC.MQRC_TRUNCATED_MSG_ACCEPTED)
            {
              messagesProcessed++;
            }
            else if (mqe.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
            {
              // We're done!
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(QM, cid) : Removed " + messagesProcessed +
                         " (all found) messages");
              }
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(QM, cid) : No more messages remaining to " +
                         "be removed. (Got mqrc " + mqe.ReasonCode + ")");
              }
              finished = true;
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(QM, cid) : Removed " + messagesProcessed +
                         " messages");
              }

              Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "EXCEPTION_RECEIVED_CWSMQ0006",
                                                       new Object[]{mqe,
                                                                    "WmqCleanup.RemoveMessages (#2)"},
                                                       mqe,
                                                       null,
                                                       tc, null);
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(QM, cid) : Create and Throwing Exception");
                Tr.Exception(tc, exp);
              }
              throw exp;
            }
          }
        }
      }
      catch(Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMessages(QM, cid)");
      }
    }

    /// <summary>
    /// Empties the queue without syncpoint, ignoring message and correlation ids. It is used for
    /// non-durable queues that are kept rather than deleted.
    /// </summary>
    internal static void RemoveMessages(MQQueue queue)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMessages(MQQueue)");

      try
      {
        MQMessage msg = new MQMessage();

        MQGetMessageOptions gmo = new MQGetMessageOptions();
        gmo.Options = MQC.MQGMO_NO_SYNCPOINT |
                      MQC.MQGMO_FAIL_IF_QUIESCING |
                      MQC.MQGMO_ACCEPT_TRUNCATED_MSG;

        int messagesProcessed = 0;
        bool finished = false;
        while (!finished)
        {
          try
          {
            // need to be able to browse messages with no id specified
            msg.MessageId = blankMessageId;
            msg.CorrelationId = blankMessageId;
            queue.Get(msg, gmo, 1);
            messagesProcessed++;
          }
          catch (MQException mqe)
          {
            // Truncated messages are great
            if (mqe.ReasonCode == MQC.MQRC_TRUNCATED_MSG_ACCEPTED)
            {
              messagesProcessed++;
            }
            else if (mqe.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
            {
              // We're done!
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(MQQueue) : Removed " + messagesProcessed +
                         " (all found) messages");
              }
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(MQQueue) : No more messages remaining to " +
                         "be removed. (Got mqrc " + mqe.ReasonCode + ")");
              }
              finished = true;
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(MQQueue) : Removed " + messagesProcessed +
                         " messages");
              }

              Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                       "EXCEPTION_RECEIVED_CWSMQ0006",
                                                       new Object[]{mqe,
                                                                    "WmqCleanup.RemoveMessages (#3)"},
                                                       mqe,
                                                       null,
                                                       tc, null);
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveMessages(MQQueue) : Create and Throwing Exception");
                Tr.Exception(tc, exp);
              }
              throw exp;
            }
          }
        }
      }
      catch(Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMessages(MQQueue)");
      }
    }

    /// <summary>
    /// <p> This method accesses a qmgr and deletes the dynamic queue
    /// specified, this should only be called when the queue is no longer
    /// required. A queue can no longer be required when the server says it is
    /// no longer required (and is response to a deregsub). </p>
    ///
    /// <p> The method deletes the queue using the DELETE_PURGE close
    /// option, so that it will remove a queue that has messages on it, even if
    /// these messages are marked with an expiry time.  </p>
    ///
    /// </summary>
    internal static void RemoveDynamicQueue(MQQueueManager qmgr, String qName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveDynamicQueue()");

      try
      {
        MQQueue queue = null;

        try
        {
          // An exclusive open is tried first. If the queue is in use, it is reopened shared and
          // still deleted.
          queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_EXCLUSIVE | MQC.MQOO_FAIL_IF_QUIESCING);
        }
        catch (MQException mqe)
        {
          if (mqe.ReasonCode == MQC.MQRC_OBJECT_IN_USE)
          {
            try
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "RemoveDynamicQueue() : Dynamic Queue " + qName + " in use (mqrc 2042), removing anyway.");
              }
              queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_SHARED | MQC.MQOO_FAIL_IF_QUIESCING);
            }
            catch (MQException mqe2)
            {
              // A queue that is already gone counts as removed, and the method returns without
              // error.
              if (mqe2.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME ||
                  mqe2.ReasonCode == MQC.MQRC_Q_DELETED)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "RemoveDynamicQueue() : MQC.MQOO_INPUT_SHARED : Queue doesn't exist.");
                }
                return;
              }
              else
              {
                Exception exp1 =   XMSErrUtils.NewException(typeof(IllegalStateException),
                                                     "EXCEPTION_RECEIVED_CWSMQ0006",
                                                     new Object[]{mqe2,
                                                                  "WmqCleanup.RemoveDynamicQueue (#1)"},
                                                     mqe2,
                                                     null,
                                                     tc, null);
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "RemoveDynamicQueue() : MQC.MQOO_INPUT_SHARED : Create and Throwing Exception");
                  Tr.Exception(tc, exp1);
                }
                throw exp1;
              }
            }
          }
          else if (mqe.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME ||
                   mqe.ReasonCode == MQC.MQRC_Q_DELETED)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveDynamicQueue() : Queue doesn't exist.");
            }
            return;
          }
          else
          {
            Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                     "EXCEPTION_RECEIVED_CWSMQ0006",
                                                     new Object[]{mqe,
                                                                  "WmqCleanup.RemoveDynamicQueue (#2)"},
                                                     mqe,
                                                     null,
                                                     tc, null);
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveDynamicQueue() : Create and Throwing Exception");
              Tr.Exception(tc, exp);
            }
            throw exp;
          }
        }

        // DELETE_PURGE deletes the queue even if messages, including messages that have not yet
        // expired, remain on it.
        queue.CloseOptions = MQC.MQCO_DELETE_PURGE;
        try
        {
          queue.Close();
        }
        catch (MQException mqe)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "RemoveDynamicQueue() : DELETE_PURGE failed");
          }

          // If the delete fails, the handle is still closed without options so that it is not left
          // open. The error is then raised according to its reason code.
          queue.CloseOptions = MQC.MQCO_NONE;
          try
          {
            queue.Close();
          }
          catch (MQException mqe2)
          {
            // Ignore it for now
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveDynamicQueue() : Ignoring following exception on close");
              Tr.Exception(tc, mqe2);
            }
          }

          if (mqe.ReasonCode == MQC.MQRC_OPTION_NOT_VALID_FOR_TYPE)
          {
            XMSErrUtils.NewException(typeof(TransactionInProgressException),
                                     "EXCEPTION_RECEIVED_CWSMQ0006",
                                     new Object[]{mqe,
                                                  "WmqCleanup.RemoveDynamicQueue (#3)"},
                                     mqe,
                                     null,
                                     tc, null);
          }
          else
          {
            Exception exp = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                     "EXCEPTION_RECEIVED_CWSMQ0006",
                                                     new Object[]{mqe,
                                                                  "WmqCleanup.RemoveDynamicQueue (#4)"},
                                                     mqe,
                                                     null,
                                                     tc, null);
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveDynamicQueue() : Create and Throwing Exception");
              Tr.Exception(tc, exp);
            }
            throw exp;
          }
        }
      }
      catch(Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveDynamicQueue()");
      }
    }

  }
}
