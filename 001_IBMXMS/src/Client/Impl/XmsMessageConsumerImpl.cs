using System;
using System.Threading;
using System.Runtime.CompilerServices;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
    /// <summary>An XmsMessageConsumerImpl provides IBM.XMS.Client-specific
    /// implementation of an XMS IMessageConsumer.
    /// </summary>
    public class XmsMessageConsumerImpl : XmsPropertyContextImpl, IMessageConsumer {
       // Trace
       private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageConsumerImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

       protected internal Object active_ = new Object();

       private IDestination destination_ = null;
       private string selector_ = null;
       private bool noLocal_ = false;


       protected ProviderMessageConsumer providerConsumer_ = null;
       private MessageListener messageListener_ = null;

       internal XmsSessionImpl session_;

       protected internal Boolean closed_ = false;

       #region private

       private bool receiveInProgress = false;

       internal State state_ = null;

       internal int sessionAckMode_;

       internal Object sessionSyncLock_;

       internal bool messageListenerSet = false;

       private String consumerId = null;

       //-----------------------------------------------------------------------
       // This class should be considered 'friend' to XmsSession.
       //
       // This constructor is so package private.
       // Only XmsSession should be allowed to construct us.

       internal XmsMessageConsumerImpl(XmsSessionImpl session,
              IDestination dest,
              String selector,
              bool noLocal) : base(session.Properties, true) {


         if (tc.EntryEnabled) Tr.Entry(tc, "XmsMessageConsumerImpl(session,dest,selector,noLocal)");

       // Clients cannot call this constructor, they should call
       // one of the create consumer methods on Session.
         state_ = new State(State.STARTED);

         // Members assignments

         destination_ = dest;
         selector_ = selector;
         noLocal_ = noLocal;
         session_ = session;

         // Set properties

         try {

            sessionSyncLock_ = session.SessionSyncLock;

            sessionAckMode_ = (int)session.AcknowledgeMode;
            SetIntProperty("deliveryMode", 2);
            SetBooleanProperty("XMSC_NOLOCAL", noLocal);

            //Per instance variable which is required for sending the consumer ID as correlation ID
            consumerId = Time.CurrentTimeMillis().ToString() + GetHashCode().ToString();

            // providerConsumer_ is still null here. Start then does nothing, while Stop only sets
            // the state to STOPPED.
            if (session.State == State.STARTED)
            {
                Start();
            }
            else
            {
                Stop();
            }
         }

            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsMessageConsumerImpl(session,dest,selector,noLocal)");
            }
         }

       #endregion

       //-----------------------------------------------------------------------
       /// <summary>Get the message listener.</summary>
       public virtual MessageListener MessageListener {
         get {
            state_.CheckNotClosed("XMSCC0032");
            return messageListener_;
         }

         set {
            if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.set_()");

            try
            {
            state_.CheckNotClosed("XMSCC0032");


            // closed_ is set by EmergencyClose. A listener on an emergency-closed consumer runs
            // Close and then the closed check again, and no listener is set.
            if (closed_)
              {
                Close();
                state_.CheckNotClosed("XMSCC0032");
                return;
              }


               if (null == value)
               {
                  // The listener is cleared on the provider consumer first, so the provider does
                  // not deliver to the old wrapper after messageListener_ is cleared.
                  providerConsumer_.MessageListener = null;

                  messageListener_ = null;

                  // There is now no MessageListener so this message consumer
                  // needs to belong to both the SyncConsumers and AsyncConsumers
                  // lists.

                  lock (sessionSyncLock_)
                  {
                     session_.RegisterSyncConsumer(this);
                  }
               }
                  else
               {
                  // The wrapper is attached and the consumer moves to the async list together
                  // under the session sync lock. This keeps session bookkeeping in step with the
                  // provider listener.
                  lock (sessionSyncLock_)
                  {
                  ProviderMessageListener providerListener = new XmsProviderMessageListener(this,value);

                  // The properties 'ProviderConsumer.MessageListener' and 'MessageListener'
                  // can be separate because:
                  // 1. The wrapper is hidden from the outside and so cannot be obtained
                  //    using 'ProviderConsumer.MessageListener'
                  // 2. The 'set_MessageListener' method only accepts a MessageListener
                  //    and only an XMS.Client MessageConsumer can have a MessageListener.
                  // 3. The 'get_MessageListener' property getter returns the contents of
                  //    'messageListener_' and lets .NET worry about the description of
                  //    return type.

                  providerConsumer_.MessageListener = providerListener;

                  // Once this is set, CheckSynchronousUsage rejects any Receive call on this
                  // consumer.
                  messageListener_ = value;

                  // There is now a MessageListener so this message consumer
                  // can be removed from the list of SyncConsumers.

                  session_.RegisterAsyncConsumer(this);
                  }
               }

                return;
            }

                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc,
                                                "MessageListener.set_()");
                }
        }
       }

       //-----------------------------------------------------------------------
       /// <summary>Get the message Selector.</summary>
       public virtual string MessageSelector
       {
        get {
            state_.CheckNotClosed("XMSCC0032");

            return selector_;
        }
       }

      /// <summary>Get/Set the ProviderConsumer associated with this XMS MessageConsumer.</summary>
      public virtual ProviderMessageConsumer ProviderConsumer {
         get { return providerConsumer_; }

         set { providerConsumer_ = value; }
      }

      /// <summary>Get the noLocal Property.</summary>
      public virtual bool NoLocal
      {
        get {
            state_.CheckNotClosed("XMSCC0032");

            return noLocal_;
        }
      }
  /// <summary>Get/Set whether a message listener has been set
  /// on the session</summary>
  //-----------------------------------------------------------------------
  public bool MessageListenerSet
  {
      get { return messageListenerSet; }

      set { messageListenerSet = value; }
  }

  //-----------------------------------------------------------------------
  /// <summary>Close the Message Consumer.</summary>
  public void Close() {

         if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

         bool asyncStopped = false;

         try {

          // Prevent the message listener thread from closing an asynchronous consumer.
          // If the calling thread is the message listener thread, an exception is thrown.
          if ((Thread.CurrentThread == session_.messageListenerThread_) && (messageListenerSet))
              {
                    throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                           "XMSCC3033", new Object[] { Thread.CurrentThread.ManagedThreadId,
                           session_.messageListenerThread_.ManagedThreadId });
              }

        // Call StopUnconditional so that the method can be called from
        // Connection without worrying about ConnectionConsumer creation,
        // because StopUnconditional has no programmatic connection-behaviour.

            StopUnconditional();

            // If we are closing an Async Consumer we need to stop
            // the session first. (to prevent an Async message going into the MQ cache incase read ahead rules dictate)

            if (session_.IsAsync)
            {
                Int32 readAheadValue = 0;
                Int32 readAheadClosePolicy = 0;
                try
                {
                    readAheadValue = destination_.GetIntProperty("readAheadAllowed");
                    readAheadClosePolicy = destination_.GetIntProperty("readAheadClosePolicy");


                    if(tc.DebugEnabled) Tr.Debug(tc, "ReadAhead value = " + (readAheadValue).ToString());
                    if(tc.DebugEnabled) Tr.Debug(tc, "ReadAhead Close policy = " + (readAheadClosePolicy).ToString());
                }
                catch (Exception e)
                {
                        if(tc.DebugEnabled) Tr.Exception(tc, e);
                        // Providers at version 6 or below may not define the read-ahead
                        // properties. The values then stay at 0, and the check below still stops
                        // the session. Any later provider rethrows.
                        if (session_.GetProviderVersion() <= 6)
                        {
                                // No "Readahead allowed" property to query on version 6 providers: ignore the exception and do not stop session on Close()
                                if(tc.DebugEnabled) Tr.Debug(tc, "Provider version is 6");
                                if(tc.DebugEnabled) Tr.Debug(tc, "Ignoring the exception as this due to some properties being invalid incase of v6 leg");
                        }
                        else
                        {
                                if(tc.DebugEnabled) Tr.Debug(tc, "Provider version is 6");
                                if(tc.DebugEnabled) Tr.Debug(tc, "Not ignoring the exception as this happened in v7 leg");
                                throw;
                        }

                }


                    // The session is only left running when read-ahead is 1 and the close policy
                    // is 2. Every other combination stops the session for the close, and
                    // asyncStopped records this so the finally block restarts it.
                    if ((readAheadValue != 1) ||
                        (readAheadClosePolicy != 2))
                      {
                          session_.Stop();
                      asyncStopped=true;
                      }
            }

            // Thread 2 (the "main" thread) can be waiting below while thread
            // 1 (the async consumer thread) is blocked waiting for thread 2 to exit the XMS callback.
            // Acquiring the delivery lock here lets the callback complete first.
            try
            {
                // Taking the lock and then dropping it at once does not guard anything. It only
                // waits until any callback in progress has left the delivery section.
                session_.AsyncDeliveryLock.Acquire();
            }
            finally
            {
               // Release the delivery mutex into XMS.
               session_.AsyncDeliveryLock.Release();
            }

         try
         {
            lock (sessionSyncLock_)
            {

               // The 'State' class implements its own locking, but we need to
               // extend the scope of our lock slightly, so allow re-entrance.

               lock (state_)
               {
                  // If state_.Close() returns true, the consumer is treated as already closed and
                  // the rest of the teardown is skipped. That keeps DecrementUseCount from running
                  // twice.
                  if (state_.Close())
                     return;

                  ((XmsDestinationImpl)destination_).DecrementUseCount();

                  // Wait for receive in progress to finish.

                  // This loop waits until any receive like operation we issued is completed. However, it also puts a timeout on
                  // this operation. This is to guard against running indefinitly in a bad app environment. For example if an application had
                  // called close on a consumer from the delivery callback thread we would block. This timeout safety net allows the
                  // consumer to eventually be closed, but to stop the threads running forever we count out how many times we've looped
                  // and reissue the stop.

                  int safetyLoopCount = 4;

                  while (receiveInProgress)
                  {
                      Thread.Sleep(500);
                      if (receiveInProgress)
                      {
                          // Protect against deadlock in an application environment
                          if (safetyLoopCount > 0)
                          {
                              safetyLoopCount -= 1;
                          }
                          else
                          {
                              // The callback thread may hold a lock preventing proper cleanup,
                              // so reissue the StopUnconditional method to break the receive.
                              if (tc.DebugEnabled) Tr.Debug(tc, "Re-issuing StopunConditional, to break the MQGET...");
                              StopUnconditional();
                              if (state_.Closed)
                              {
                                  break;
                              }
                          }
                      }
                  }


                  lock (active_)
                  {
                    // The provider listener is only removed when the session has other consumers.
                    // The provider consumer is restarted if the session is still started.
                    if (session_.ConsumerCount > 1 && providerConsumer_ != null)
                    {
                        RemoveProviderConsumer();
                    }

                    // closed_ is only set by EmergencyClose, which has already closed the provider
                    // consumer and set it to null.
                    if (!closed_)
                        providerConsumer_.Close();
                  }
                }

                session_.RemoveConsumer(this);
            }
         }
         //-----------------------------------------------------------------------
         finally
         {
             // Let the session reverse the stop transition
             // if we made one while closing the consumer.
             // Do this in a catch-all finally-block to cover isXXX exceptions too.
             if (session_.State == State.STOPPED && asyncStopped == true)
             {
                 session_.Start();
             }
         }

         }
         finally {

         if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
         }
      }

  //-----------------------------------------------------------------------
  /// <summary>Receive is used to read from a MessageConsumer, blocking
  /// until a message arrives</summary>
  public IMessage Receive()
     {
      if (tc.EntryEnabled) Tr.Entry(tc, "Receive()");

      try
      {
         // Perform a normal receive (blocking).
         CheckSynchronousUsage("Receive");

         state_.CheckNotClosed("XMSCC0032");

         // Block until we advance to receive enabled state.
         while(State.STOPPED == session_.State) {

            try {
                 lock (state_)
                 {
                    // Can stay blocked for upto 500 millisecs
                    System.Threading.Monitor.Wait(state_, 500);
                 }
            } catch (ThreadInterruptedException exception) {
                if (tc.DebugEnabled) Tr.Exception(tc, exception);
            }
        }

         // A session that closes while this thread waits gives null, not an exception.
         if (State.CLOSED == session_.State)
            return null;
         else
            return ReceiveInboundMessage(0L);
        }

      finally
      {

       if (tc.EntryEnabled) Tr.Exit(tc, "Receive()");
       }
    }

  //-----------------------------------------------------------------------
  /// <summary>
  /// Receive is used to read from a MessageConsumer with a specific
  /// timeout passed as input</summary>
  public IMessage Receive(long millis)
  {
    if (tc.EntryEnabled) Tr.Entry(tc, "Receive(millis)");

    try
    {
         // Put a maximum bound on the 'wait until started' behaviour,
         // then perform the normal receive.
        if(0 == millis)
        {
            return Receive();
        }
        else
        {
         CheckSynchronousUsage("Receive");

         state_.CheckNotClosed("XMSCC0032");

         // Negative timeouts are rejected. Zero is handled above and -1 is used inside the class
         // to mean no wait, so neither can come from the caller.
         if(0 > millis)
            throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCC0107", new Object[] { millis});

         if (State.STOPPED == session_.State)
         {
            DateTime preReceive = DateTime.Now;
            // Converts milliseconds to 100-nanosecond ticks: 1 ms is 10,000 ticks, so a millis of
            // 250 gives 2,500,000 ticks.
            long millisecTime = millis * 1000000 / 100;
            TimeSpan millisecNew = new TimeSpan(millisecTime);
            preReceive = preReceive.Add(millisecNew);

            DateTime todayTime = DateTime.Now;

            while (State.STOPPED == session_.State && todayTime < preReceive)
            {
               try
               {
                   lock (state_)
                   {
                        Monitor.Wait(state_, preReceive.Subtract(todayTime));
                    }
               }
               catch (ThreadInterruptedException exception)
               {
                         if(tc.DebugEnabled) Tr.Exception(tc, exception);
               }
               todayTime = DateTime.Now;
            }

            if (State.STARTED == session_.State)
               millis = Math.Max(0, Convert.ToInt64(preReceive.Subtract(todayTime).TotalMilliseconds));
            else
            if (State.STOPPED == session_.State)
               return null;

            // A zero here means the whole budget was used up waiting for the start. It has to be
            // caught, because passing zero to ReceiveInboundMessage would mean waiting without a
            // limit.
            if(0 == millis)
            {
                if(tc.DebugEnabled) Tr.Debug(tc,"receive(long)","timeout has expired, so returning null");
               return null;
            }
         }

         if(State.CLOSED == session_.State)
            return null;
         else
            return ReceiveInboundMessage(millis);
      }

    }

    finally
    {
        if (tc.EntryEnabled) Tr.Exit(tc,
                                    "Receive( millis)");
    }
  }

  //-----------------------------------------------------------------------
  /// <summary>ReceiveNoWait is used to read from an MessageConsumer</summary>
  public IMessage ReceiveNoWait()
  {
    if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveNoWait()");

       CheckSynchronousUsage("ReceiveNoWait");

       state_.CheckNotClosed("XMSCC0032");

       try {

       // Do receive without setting a wait.
       if (State.STARTED == session_.State)
          return ReceiveInboundMessage(-1L);
       else
          return null;
       }

       finally {

       if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveNoWait()");
       }
    }

  #region internal methods
  ///<summary>When an MOM error prevents the MessageConsumer from being closed in a regular way,
  /// the methode <code>EmergencyClose</code> is to be invoked instead, as it unconditionally closes the
  /// object and guarantees that it cannot be re-opened.
  /// </summary>
  ///<remarks>If this attempt fails, the exception is logged and ignored.</remarks>
  internal void EmergencyClose () {

  if (tc.EntryEnabled) Tr.Entry(tc, "EmergencyClose()");

  try
  {
  // Close Provider Consumer.
  if(providerConsumer_ != null)
    providerConsumer_.Close();
  }

  catch (XMSException caughtException)
  {
    if (tc.DebugEnabled) Tr.Exception(tc, caughtException);
  }

  finally
  {
  if (tc.EntryEnabled) Tr.Exit(tc, "EmergencyClose()");
  // These run even if the provider close throws. The consumer then cannot be started, and Close
  // skips its own provider close.
  providerConsumer_ = null;
  closed_  = true;
  }
  }

  //-----------------------------------------------------------------------
  protected internal void Start()
  {
    if (tc.EntryEnabled) Tr.Entry(tc, "Start()");

  try {
     // With no provider consumer the state is not changed, so a consumer built in a started
     // session keeps its initial STARTED state.
     if(providerConsumer_ != null)
       lock (state_)
       {
          if(!closed_)
          {
             state_.SetState(State.STARTED);
             // Wakes one thread blocked in Receive waiting on state_ so it can check the session
             // state again.
             System.Threading.Monitor.Pulse(state_);

             providerConsumer_.Start(false);
          }
         return;
       }
    }

    finally {

    if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
    }
  }

  //-----------------------------------------------------------------------
  protected internal void Stop()
  {
    if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

    try {
       // Consumers that are closed or emergency-closed are left alone, so they are never moved
       // back to STOPPED.
       if((!closed_) && (!state_.Closed))
           lock (state_) {
                 StopUnconditional();
                 return;
           }
       }

        finally {

        if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
        }
    }

  //-----------------------------------------------------------------------
  private void StopUnconditional()
  {
     // Note that the session and message consumer are stopped at the same time
     // in the following cases :
     //  - A message consumer closes.
     //  - A message consumer is registered for asynchronous message delivery.
     //
     // This is why we can invoke this method without worrying about who controls
     // the session, because technically the session is the one initiating the
     // stop of the message consumer.
     //
     // NB. This is only true now that we extended the lock in the
     // XmsSessionImpl.RegisterAsyncConsumer method.

     if (tc.EntryEnabled) Tr.Entry(tc, "StopUnconditional()");

     // A closed state is never overwritten. Close relies on this when it calls this method again
     // from the wait loop.
     if (!state_.Closed)
     {
        state_.SetState(State.STOPPED);

        if(providerConsumer_ != null)
           providerConsumer_.Stop();
     }

     if (tc.EntryEnabled) Tr.Exit(tc, "StopUnconditional()");
   }

    //-----------------------------------------------------------------------
  private void CheckSynchronousUsage(String method)
  {
   // Both checks run: session-level rules first, then this consumer's own listener.
   session_.CheckSynchronousUsage(method);
   if(null != messageListener_)
      throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCC0033", new Object[] {method});
  }

  //-----------------------------------------------------------------------
  private void RemoveProviderConsumer()
     {
          if (tc.EntryEnabled) Tr.Entry(tc, "RemoveProviderConsumer()");
          try
         {
      if(providerConsumer_ != null)
      {
         providerConsumer_.MessageListener = null;

                    if (session_.State == State.STARTED)
            providerConsumer_.Start(false);
      }
      }
      finally
        {
           if (tc.EntryEnabled) Tr.Exit(tc, "RemoveProviderConsumer()");
        }
    }


    //-----------------------------------------------------------------------
    private IMessage ReceiveInboundMessage(long timeout) {
    // This is set before the lock on active_ is taken, so Close sees a receive that is still
    // waiting for that lock as in progress.
    receiveInProgress = true;

        if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveInboundMessage(timeout)");

        bool activeLocked = false;

        try {

            // Block use on exceptional sessions before potential MOM use.
            session_.CheckXaTransactedSession("Receive");

            // active_ is held for the whole provider receive. Close takes the same lock before it
            // closes the provider consumer, so the close cannot run in the middle of a receive.
            Monitor.Enter(active_);
            activeLocked = true;

          ProviderMessage providerMessage = providerConsumer_.Receive(timeout);

           IMessage message = null;

           if (providerMessage != null) {
              message = XmsMessageImpl.InboundXmsInstance(providerMessage, session_, session_.ConnectionTypeName);
           } else {
              message = null;
           }

           if (message != null) {
              // Let our session know a message was consumed.

              bool messageOctetsMatterButHasNot = false;

              session_.NotifyMessageConsumed(messageOctetsMatterButHasNot);
           }


           return message;
        } catch (Exception e) {
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw ;
        }
        finally {

        // This is cleared before the lock is released. Close polls the flag and only then takes
        // active_.
        receiveInProgress = false;

        if (activeLocked)
            Monitor.Exit(active_);

        if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInboundMessage(timeout)");
        }
    }



     //-----------------------------------------------------------------------
     public void Dispose()
     {
         if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
         try
         {
             Close();
         }
         finally
         {
             if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
         }
     }

     /// <summary>
     /// Handle the Poison Message
     /// </summary>
     public void HandlePoisonMessage(IMessage message)
     {
         if (tc.EntryEnabled) Tr.Entry(tc, "HandlePoisonMessage(IMessage)");

         try
         {
             // Any failure except PoisonMessageException is wrapped as a PoisonMessageException
             // with code XMSCC0092, so callers only see that one type. A message that is not an
             // XmsMessageImpl fails the cast and is wrapped the same way.
             providerConsumer_.HandlePoisonMessage(((XmsMessageImpl)message).ProviderMessage);

         }
         catch (PoisonMessageException)
         {
             throw;
         }
         catch (Exception caughtException)
         {
             PoisonMessageException bee = (PoisonMessageException)XMSErrUtils.NewException(typeof(PoisonMessageException), "XMSCC0092", new Object[] { caughtException }, caughtException);
             if (tc.DebugEnabled) Tr.Exception(tc, bee);
             throw bee;
         }
         finally
         {
             if (tc.EntryEnabled) Tr.Exit(tc, "HandlePoisonMessage(IMessage)");
         }
     }

        /// <summary>
        /// It will compare the two objects.
        /// Since per instance variable is added to remove the race condition in receive it become necessary to override the equals
        /// to compare two consumer objects efficiently.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>

        public override bool Equals(Object obj)
        {

            // Consumers are equal only when their consumerId strings match. GetHashCode is not
            // overridden to match.
            XmsMessageConsumerImpl consumerObject = obj as XmsMessageConsumerImpl;

            if (consumerObject != null && consumerId == consumerObject.consumerId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
  #endregion
  }
}
