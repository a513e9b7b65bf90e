/*
 * Implements a messaging session bound to one XmsConnectionImpl. It creates messages,
 * destinations, producers, consumers and queue browsers, and records each producer, consumer and
 * browser in one of four synchronized lists so that Start, Stop and Dispose can reach them. Most
 * real work is passed to the ProviderSession assigned after construction. Commit and rollback go
 * through CommitTransaction and RollbackTransaction, which also reset a count of receipts not yet
 * committed; the Notify methods raise that count and commit it by acknowledge mode. Public
 * operations are serialised on sessionSyncLock_, and CheckSynchronousUsage rejects calls from
 * other threads while asynchronous delivery is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading;
using System.Transactions;
using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// The session's property store is built from the connection's Properties in the base
	/// constructor, so GetIntProperty and GetStringProperty below read values inherited from the
	/// connection unless the session overrides them.
	/// </summary>
	internal class XmsSessionImpl : XmsPropertyContextImpl, ISession, IPropertyContext, System.IDisposable
	{
		/// <summary>
		/// Every method tests EntryEnabled, DebugEnabled or DumpEnabled before tracing, so tracing
		/// costs nothing beyond the flag check when it is switched off.
		/// </summary>
		private static readonly TraceComponent tc =
									Tr.Register(typeof(XmsSessionImpl),
			                 "XmsClientImpl",
			                 "amqmxmsstd.NLS.CWSMQMessages");

            #region Private Properties
		 /// <summary>
		 /// Fixed in the constructor; the Transacted setter always throws, so this never changes
		 /// for the life of the session.
		 /// </summary>
		 private bool                 transacted_; 
		/// <summary>
		/// Set to true only by CheckXaTransactedSession when an ambient System.Transactions
		/// transaction exists, and never set back to false in this class; once true it blocks
		/// Recover, and it blocks Commit and Rollback unless IsUnmanaged.
		/// </summary>
		private bool                 xaTransacted_;
	    /// <summary>
	    /// Holds SessionTransacted whenever transacted_ is true, whatever mode the caller passed,
	    /// so Dispose and the Notify methods can branch on this field alone.
	    /// </summary>
	    private AcknowledgeMode      acknowledgeMode_;
		/// <summary>
		/// Assigned through the ProviderSession property after construction; Start, Stop, Dispose,
		/// the Create methods, commit and rollback all dereference it, so it must be set before any
		/// of them is called.
		/// </summary>
		private ProviderSession      providerSession_;
	    private XmsConnectionImpl    connection_;
		private MessageListener      messageListener_;
		private ProviderFactoryFactory providerFactory_;
		private string               connectionTypeName_;

		/// <summary>
		/// Raised by NotifyMessagePreConsume and cleared by CommitTransaction, RollbackTransaction,
		/// NotifyMessagePostConsume and GetAndResetCommitCount.
		/// </summary>
		private int                  uncommittedReceiveCount_;
		/// <summary>
		/// Receipt count at which a DupsOkAcknowledge session commits in NotifyMessagePostConsume;
		/// it starts at the connection's default and is not changed in this class.
		/// </summary>
		private int                  dupsCommitThreshold_;

        /// <summary>
        /// Besides holding the state value, this object is the lock target used by Start,
        /// CreateConsumer and the temporary destination factories.
        /// </summary>
        private volatile State       state_;    

		/// <summary>
		/// All four lists are ArrayList.Synchronized wrappers: single Add, Remove or Count calls
		/// are atomic, but enumerating them needs a lock on SyncRoot or a ToArray snapshot, which
		/// is what Stop and Dispose use.
		/// </summary>
		private ArrayList            producers_;
	    private ArrayList            syncConsumers_;
	    private ArrayList            asyncConsumers_;
	    private ArrayList            browsers_;

		/// <summary>
		/// Compared by reference with the calling thread in FromOnMessage; it is not assigned in
		/// this class.
		/// </summary>
		internal Thread messageListenerThread_;

		/* Object locks. These are used by the threads that perform
		 * consumer specific tasks. Eg: Several consumer threads executing
		 * Consumer.ReceiveWithWait() on a single session object will
		 * share a common session lock in this object and there by ensure
		 * the consumers are working in a synchronized way without any
		 * source of leakage of states of other sessions.
		 */
        private readonly Lock        asyncDeliveryLock_   = new Lock();

		/// <summary>
		/// Exposed only through AsyncCloseLock; nothing in this class acquires it.
		/// </summary>
		private readonly Lock        asyncCloseLock_      = new Lock();

		/// <summary>
		/// Serialises the public operations of the session; it is taken before consumerListsLock_,
		/// state_ or a list SyncRoot wherever they are nested.
		/// </summary>
		private readonly object      sessionSyncLock_     = new object();

		/// <summary>
		/// Guards moving a consumer between syncConsumers_ and asyncConsumers_, so a consumer is
		/// never seen in both lists by Stop or RemoveConsumer.
		/// </summary>
		private readonly object      consumerListsLock_   = new object();

		/*
		 * FXT2013
		 * Session properties
		 */
		/*
		 * Hashtable containing the session specific properties
		 * e.g XMSC.WMQ.CAP.EXPIRY=ON
		 */
		private readonly Hashtable   sessionProps_        = new Hashtable();

		/*
		 * Local instance variable to store Partner XASession
		 */
		protected internal XmsSessionImpl partnerXASession_;

		/// <summary>
		/// Copied once from the connection in the constructor and returned unchanged by the
		/// MessageFactory property.
		/// </summary>
		internal ProviderMessageFactory messageFactory;

		/*
		 * f834234 - Define a constant to identify dispatch thread
		 * name
		 */
		private const String MQ_DISPATCH_THREAD_NAME = "DispatchThread";        

		#endregion Private Properties
		
		/************************************************************************/
		/*                                                                      */
		/* Constructor                                                          */
		/*                                                                      */
		/************************************************************************/
		protected internal XmsSessionImpl(bool transacted,
		                               AcknowledgeMode acknowledgeMode,
		                               XmsConnectionImpl connection)
		: base(connection.Properties, false)
		{
			if(XmsSessionImpl.tc.EntryEnabled)

				Tr.Entry(XmsSessionImpl.tc,
					"XmsSessionImpl_ctor(transacted,acknowledgeMode,connection)");

			if(XmsSessionImpl.tc.DebugEnabled)

				Tr.Debug(XmsSessionImpl.tc, "XmsSessionImpl_ctor, transacted = " +
				                                     transacted.ToString() +
				                                     ", acknowledgemode = " +
				                                     acknowledgeMode.ToString());

			// state_ starts at 2, the same value Stop(true) writes; IsAsync needs 1, which only
			// Start sets, so no asynchronous checks apply until the session is started.
			try
			{
				state_ = new State(2);
				transacted_ = transacted;
				xaTransacted_ = false;

				// A transacted session ignores the acknowledgeMode argument; for example, (true,
				// AutoAcknowledge) is stored as SessionTransacted.
				if (transacted_)
					acknowledgeMode_ = AcknowledgeMode.SessionTransacted;
				else 
					acknowledgeMode_ = acknowledgeMode;

				connection_ = connection;
				providerFactory_ = connection.ProviderFactory;
				connectionTypeName_ = connection.ConnectionTypeName;

				// The threshold comes from the connection class constant; nothing in this class
				// changes it afterwards.
				dupsCommitThreshold_ =
					XmsConnectionImpl.DEFAULT_DUPS_THRESHOLD;
				producers_           = ArrayList.Synchronized(new ArrayList());
				syncConsumers_       = ArrayList.Synchronized(new ArrayList());
				asyncConsumers_      = ArrayList.Synchronized(new ArrayList());
				browsers_            = ArrayList.Synchronized(new ArrayList());
				messageFactory       = connection_.MessageFactory;

				/* FXT2013
				 * Set the session level properties as asked
				 */ 
				SetIntProperty("XMSC_ACKNOWLEDGE_MODE", 
							   (Int32)acknowledgeMode_);
				// These two properties publish the effective values, so a transacted session
				// reports SessionTransacted as its acknowledge mode even if another mode was
				// requested.
				SetBooleanProperty("XMSC_TRANSACTED", 
							       transacted_);     
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)

					Tr.Exit(XmsSessionImpl.tc,
						"XmsSessionImpl_ctor(transacted,acknowledgeMode,connection)");
			}
		}

        #region Housekeeping Methods

        /// <summary>
        /// True only when the calling thread is the recorded listener thread; the value is passed
        /// to the provider's Commit and Rollback so it can tell calls made from inside message
        /// delivery.
        /// </summary>
        public virtual Boolean FromOnMessage
        { 
            get 
            { 
                // The null test comes first so that a session with no recorded listener thread
                // returns false rather than comparing with null.
                return !Object.ReferenceEquals(messageListenerThread_,null) &&
                        Object.ReferenceEquals(messageListenerThread_,Thread.CurrentThread);
            } 
        }		

        public virtual Lock AsyncCloseLock
        { 
            get { return asyncCloseLock_; } 
        }

		
		/************************************************************************/
		/*                                                                      */
		/* Methods from the ISession interface                                  */
		/*                                                                      */
		/************************************************************************/		
	        
	    public AcknowledgeMode AcknowledgeMode
		{
			get 
			{

				// The thread check comes before the closed check, so a call from a foreign thread
				// during async delivery fails with the async-in-progress error even if the session
				// is already closed.
				CheckSynchronousUsage("AcknowledgeMode.get()");
	            CheckNotClosed();

				if(XmsSessionImpl.tc.DebugEnabled)

					Tr.Debug(XmsSessionImpl.tc, "AcknowledgeMode.get(), acknowledge mode ",
					                                     acknowledgeMode_);
	            return acknowledgeMode_;
			}
		}

		/// <summary>
		/// The setter stores the listener under sessionSyncLock_ after the closed check; the getter
		/// reads it without the lock.
		/// </summary>
		public MessageListener MessageListener
		{
			set 
			{
				CheckSynchronousUsage("MessageListener.set()");
				
				lock (sessionSyncLock_)
				{
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Debug(XmsSessionImpl.tc, "MessageListener.set(), obtained session lock");

					CheckNotClosed();
					messageListener_ = value;
				}
			}
			get 
			{
				CheckSynchronousUsage("MessageListener.get()");
				CheckNotClosed();
				return messageListener_;
			}
		}

	    /// <summary>
	    /// Read-only in practice: any attempt to set it throws NotSupportedException with the
	    /// read-only message, naming the property.
	    /// </summary>
	    public bool Transacted
		{
			set 
			{
			    throw XMSErrUtils.NewException(
									typeof(System.NotSupportedException),
								    "SESSION_PROP_READONLY_CWSMQ0070",
							        new object[] {"Transacted"},
							        null, this, tc, null);

			}
			get 
			{
				CheckSynchronousUsage("Transacted");
				CheckNotClosed();

				if(XmsSessionImpl.tc.DebugEnabled)
					Tr.Debug(XmsSessionImpl.tc, "Transacted.get(), transacted = ",
					                                     transacted_);

				return transacted_;
			}
		}

		/// <summary>
		/// A plain field accessor with no closed or thread checks; Dispose and the other methods
		/// rely on it having been set.
		/// </summary>
		public ProviderSession ProviderSession
		{
			set {
				providerSession_ = value;
			}
			get 
			{
				return providerSession_;
			}
		}

		protected internal string ConnectionTypeName
		{
			get {
				return connectionTypeName_;
			}
		}

		/// <summary>
		/// Returns the raw integer held by state_; 1 is written by Start and 2 by the constructor
		/// and Stop(true).
		/// </summary>
		protected internal int State 
		{
		    get { return state_.GetState(); }
		}

		protected internal Lock AsyncDeliveryLock 
		{
		   get { return asyncDeliveryLock_; }
		}
		
		/// <summary>
		/// Returns the owning connection cast to IConnection; CreateBrowser and CreateConsumer
		/// compare temporary destinations' Connection with this same object.
		/// </summary>
		protected internal  IConnection Connection 
		{
			get {
				return (IConnection)connection_;
			}
		}

		protected internal ProviderXmsFactory XmsFactory 
		{
		   get { return connection_.XmsFactory; }
		}

		protected internal ProviderMessageFactory MessageFactory 
		{
		    get {
                return messageFactory;
		    }
		}

		/// <summary>
		/// A single Count read on the synchronized list, so it is a snapshot that may change as
		/// soon as it returns.
		/// </summary>
		public int ProducerCount 
		{
		    get {
				if(XmsSessionImpl.tc.DebugEnabled)
					Tr.Debug(XmsSessionImpl.tc, "ProducerCount.get(), producer count = ",
					                                     producers_.Count);

		        return producers_.Count;
		    }
		}

		/// <summary>
		/// Adds the two consumer list counts, each read separately; browsers are not counted.
		/// </summary>
		public int ConsumerCount 
		{
			get 
			{
				if(XmsSessionImpl.tc.DebugEnabled)
					Tr.Debug(XmsSessionImpl.tc,
					      "ConsumerCount.get(), consumer count = ",
					       syncConsumers_.Count + asyncConsumers_.Count);

			  return syncConsumers_.Count + asyncConsumers_.Count;
			}
		}

		/// <summary>
		/// Reading this property has a side effect: after three NotifyMessagePreConsume(false)
		/// calls it returns 3 and sets the count to 0, so an immediate second read returns 0.
		/// </summary>
		internal int GetAndResetCommitCount 
		{
		    get
		    {
		        int result = uncommittedReceiveCount_;
		        uncommittedReceiveCount_ = 0;

			    if(XmsSessionImpl.tc.DebugEnabled)

				    Tr.Debug(XmsSessionImpl.tc, "GetAndResetCommitCount.get(), " +
				                                     "uncommittedReceiveCount = " +
				                                     result);

			    return result;
		    }
		}

		/// <summary>
		/// Both conditions are needed: with async consumers registered but the session not started
		/// (state 2), synchronous calls are still allowed.
		/// </summary>
		internal bool IsAsync
		{
		   get{ 
		       return asyncConsumers_.Count != 0 && 
                       state_.GetState() == 1;
		      }
		}
		internal object SessionSyncLock 
		{
		    get { return sessionSyncLock_; }
		}

		/// <summary>
		/// True only when the inherited XMSC_WMQ_CONNECTION_MODE property equals 5; Commit and
		/// Rollback use it to let an XA transacted session through.
		/// </summary>
		private  bool IsUnmanaged
		{
		   get 
		    {
 		       return GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 5;
            }
		}

		/// <summary>
		/// Makes XA mode sticky: the first call made inside an ambient transaction sets
		/// xaTransacted_, and any later call with no ambient transaction throws
		/// IllegalStateException naming methodName.
		/// </summary>
		internal void CheckXaTransactedSession(String methodName)
		{	
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CheckXaTransactedSession(methodName)",
					new object[]{methodName});
				
			try
			{
				// check whether a transaction is available to this thread
				// if so set the XA Enabled flag
				if(Transaction.Current != null )
				{
					// Nothing here clears the flag, so it stays set after the transaction ends and
					// also switches Dispose away from rolling back.
					xaTransacted_=true;
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Debug(XmsSessionImpl.tc,
							"CheckXaTransactedSession(), XA transaction enabled = true");
				}

				// Fall over if enabled and no transaction is available
				if( xaTransacted_ && Transaction.Current == null )
				{

					// Reached only when an earlier call saw a transaction and this one does not;
					// the first call of a session outside any transaction returns without error.
					XMSException xe = (XMSException)
						XMSErrUtils.NewException(typeof(IllegalStateException),
							"INVALID_OP_FOR_XATRANS_SESSION_CWSMQ0076",
							new object[] { methodName },
							null, this, tc, null);

					if(XmsSessionImpl.tc.DebugEnabled)
					{
						Tr.Debug(XmsSessionImpl.tc,
							"Failed due to non XA transcted operation tried on a session used for XA transaction ");
						Tr.Exception(XmsSessionImpl.tc, xe);
					}

					throw xe;
				}
			}
			finally{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CheckXaTransactedSession(methodName)",
						new object[]{methodName});
			
			}

		}

		/// <summary>
		/// Close and IDisposable.Dispose both end in Dispose(true); only the IDisposable path also
		/// suppresses finalisation.
		/// </summary>
		public void Close() 
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "Close()");

			Dispose (true);          
			
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Exit(XmsSessionImpl.tc, "Close()");
		}
       
		/// <summary>
		/// With disposing false it does nothing but trace. With true it detaches from the
		/// connection, stops delivery, waits for any running delivery, then under sessionSyncLock_
		/// closes consumers, settles the transaction, closes producers, async consumers, browsers
		/// and the provider session. Each step's XMSException is caught and only the first is kept
		/// and thrown at the end, so one failure does not prevent later cleanup.
		/// </summary>
		public virtual void Dispose (bool disposing)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "Dispose(disposing)", new object[]{disposing});
			
			try
			{				
				if (disposing)
				{
					// The connection stops tracking the session before any close work begins, so
					// it is removed even if a later step throws.
					connection_.RemoveSession(this);

					XMSException ex = null;
				
					try
					{
					   // Stop(false) stops the provider session and every consumer but leaves
					   // state_ unchanged, so the Close call below still sees the session as open.
					   Stop(false);
					}
					catch (XMSException mqe)
					{
						if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Exception(XmsSessionImpl.tc, mqe);

						if (ex == null)
							ex = mqe;
					}

					// Acquire a lock on the asyncDeliveryLock_ so that any ongoing
					// async delivery completes before closing the session.
					// Note that stop() above has already made sure that no more 
					// message delivery is actively started.
               	    try
                    {
				        // Acquiring and at once releasing the delivery lock acts as a barrier: it
				        // returns only after any delivery that holds the lock has finished.
				        AsyncDeliveryLock.Acquire();
                    }
                    finally
                    {
	                    AsyncDeliveryLock.Release();
                    }

					lock (sessionSyncLock_)
					{
						if(XmsSessionImpl.tc.DebugEnabled)
							Tr.Debug(XmsSessionImpl.tc, "Dispose(bool), obtained session sync lock");

						// state_.Close() returns true when the session was already closed, and the
						// method returns here with nothing more to release.
						if (state_.Close())
						{
							// session already closed
							return;
						}
					
						// Sync consumers are closed before the transaction is settled.
						lock(syncConsumers_.SyncRoot)
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Debug(XmsSessionImpl.tc, "Dispose(bool), obtained sync consumers lock");

							// The loop works on a ToArray snapshot so the list can be changed
							// while each consumer closes without disturbing the iteration.
							Object[] sc1 = syncConsumers_.ToArray();
							for (Int32 index=0; index<sc1.Length; index ++)
							{
								try
								{
									((XmsMessageConsumerImpl)sc1[index]).Close();
								}
								catch (XMSException mqe) 
								{
									if(XmsSessionImpl.tc.DebugEnabled)
											Tr.Exception(XmsSessionImpl.tc, mqe);

									if (ex == null) 
										ex = mqe;
								}
							}
							syncConsumers_.Clear();
						}
					
						try 
						{
	                        // A transacted session rolls back its uncommitted work locally; when
	                        // XA mode is set, no rollback is made here.
	                        if (transacted_)
	                        {
							
						        // As per JMS spec, rollback any uncommited work explicitly.
						        // Some providers automatically rollback if closing the
						        // connection, but for portability rollback here.
		                        if (!xaTransacted_) 
							       RollbackTransaction();
	                        }
			                else
		                    {
		                        // Non-transacted modes: AutoAcknowledge has nothing pending,
		                        // ClientAcknowledge rolls back unacknowledged receipts, and
		                        // DupsOkAcknowledge commits the receipts it has been holding
		                        // toward the threshold.
		                        switch (acknowledgeMode_)
			                    {
						            case AcknowledgeMode.AutoAcknowledge :
			                            break;
						            case AcknowledgeMode.SessionTransacted :
						            case AcknowledgeMode.ClientAcknowledge :
		                                RollbackTransaction();
                                        break;
		                            case AcknowledgeMode.DupsOkAcknowledge :
                                        CommitTransaction();
                                        break;
                                }
                            }
						}
						catch(XMSException mqe) 
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Exception(XmsSessionImpl.tc, mqe);

							if (ex == null) 
								ex = mqe;
						}

						// Producers are closed under their own list's SyncRoot, through a
						// snapshot, and the list is cleared afterwards.
						lock(producers_.SyncRoot)
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Debug(XmsSessionImpl.tc, "Dispose(bool), obtained producer lock");

					        Object[] prod1 = producers_.ToArray();
					        for (Int32 index=0; index<prod1.Length; index ++)
					        {
						        try 
						        {
							        ((XmsMessageProducerImpl)prod1[index]).Close();
						        }
						        catch (XMSException mqe) 
						        {
							        if(XmsSessionImpl.tc.DebugEnabled)
									        Tr.Exception(XmsSessionImpl.tc, mqe);

							        if (ex == null) 
								        ex = mqe;	
						        }
					        }
					        producers_.Clear();
						} // end lock(producers_.SyncRoot) 

						// Async consumers are closed after the transaction is settled and after
						// the producers.
						lock(asyncConsumers_.SyncRoot)
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Debug(XmsSessionImpl.tc, "Dispose(bool), obtained async consumer lock");

							Object[] ac1 = asyncConsumers_.ToArray();
							for (Int32 index=0; index<ac1.Length; index ++)
							{
								try 
								{
									((XmsMessageConsumerImpl)ac1[index]).Close();	
								}
								catch (XMSException mqe) 
								{
									if(XmsSessionImpl.tc.DebugEnabled)
											Tr.Exception(XmsSessionImpl.tc, mqe);

									if (ex == null) 
										ex = mqe;	
								}
							}
							asyncConsumers_.Clear();
						}

						// Browsers are the last objects closed before the provider session itself.
						lock(browsers_.SyncRoot)
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Debug(XmsSessionImpl.tc, "Dispose(bool), obtained browser lock");

					        Object[] br1 = browsers_.ToArray();
					        for (Int32 index=0; index<br1.Length; index ++)
					        {
						        try 
						        {
							        ((XmsQueueBrowserImpl)br1[index]).Close();
						        }
						        catch (XMSException mqe) 
						        {
							        if(XmsSessionImpl.tc.DebugEnabled)
									        Tr.Exception(XmsSessionImpl.tc, mqe);

							        if (ex == null) 
								        ex = mqe;
						        }
					        }
					        browsers_.Clear();
						} // end lock (browserss.SyncRoot)

						// The provider session is closed last, after every object created from it
						// has been closed.
						try {
							providerSession_.Close();
						}catch(XMSException mqe) 
						{
							if(XmsSessionImpl.tc.DebugEnabled)
									Tr.Exception(XmsSessionImpl.tc, mqe);

							if (ex == null) 
								ex = mqe;
						}

						// The first exception recorded in any step above is rethrown only now,
						// after all the cleanup has been attempted.
						if (ex != null)
							throw ex;
					}// end lock (sessionSyncLock_)
				}
			}
			finally
			{
				// The exit trace runs on every path, including the early return for an already
				// closed session and a rethrown exception.
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "Dispose(disposing)");			
			}
		}

		// Get the provider's version number from the provider version property ("##.##.##", "Version: ##.##.##")
		// and return as an integer.  (e.g. "07.00.00" will return 7)
		// NB. Before V7 the provider's version property was just "Vn.n"
		internal int GetProviderVersion()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "GetProviderVersion()");
	
			// Read from the inherited property store; a null or empty value leaves the result at
			// 0.
			string s = GetStringProperty("XMSC_WMQ_PROVIDER_VERSION");

			if(XmsSessionImpl.tc.DebugEnabled)
				Tr.Debug(XmsSessionImpl.tc, "GetProviderVersion()", s);

			int v = 0;
			// Any text that cannot be parsed leaves v at 0, because both Convert.ToInt32 calls sit
			// in try blocks that swallow the exception.
			if (s != null && s.Length > 0)
			{
				// A dot at index 0, as in ".5", fails this test and falls to the whole-string
				// parse below, which throws and gives 0.
				if (s.IndexOf('.') > 0)				
				{
					try
					{
						// Only the digits just before the first '.' are parsed, so a label such as
						// "Version: " ahead of them is skipped.
						string head = s.Substring(0,s.IndexOf('.'));
						// Scanning back from the end of head picks the trailing run of digits: for
						// "Version: 07.00.00" head is "Version: 07", start stops at 9 and "07"
						// parses to 7; for "V6.0" head is "V6" and the result is 6; for "V.1" the
						// run is empty, Convert.ToInt32("") throws and v stays 0.
						int start = head.Length;
						while (start > 0 && Char.IsDigit(head[start - 1]))
							start--;
						v = Convert.ToInt32(head.Substring(start));
						if(XmsSessionImpl.tc.DumpEnabled)
							Tr.Debug(XmsSessionImpl.tc, "GetProviderVersion()", v);
					}
					catch (Exception)
					{
					}
				}
				else
				{
			        // A string with no dot is parsed whole, so "7" gives 7 and "V7" throws and
			        // gives 0.
			        try 
			        {
				        v = Convert.ToInt32(s);
						if(XmsSessionImpl.tc.DumpEnabled)
							Tr.Debug(XmsSessionImpl.tc, "GetProviderVersion()", v);
				    }
				    catch (Exception) 
				    {
				    }
				}
			}

			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Exit(XmsSessionImpl.tc, "GetProviderVersion()");

			return v;
		}

		/// <summary>
		/// Validates the queue under sessionSyncLock_, builds the browser, then asks the provider
		/// for its provider browser; the browser is tracked and the destination's use count raised
		/// only if all of that succeeds.
		/// </summary>
		public virtual IQueueBrowser CreateBrowser(IDestination queue, String selector)
		{		
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateBrowser(queue, selector)");

			XmsQueueBrowserImpl browser = null;
			try 
			{
				CheckNotClosed();
			    // ExtractMqDestination takes the destination by ref and may replace it, so every
			    // later check applies to the returned object.
			    SyncDestination.ExtractMqDestination(ref queue, 
					 "CreateBrowser(Destination, Selector)");
				CheckSynchronousUsage("CreateBrowser");

				lock (sessionSyncLock_)
				{
					// Null, a destination of another implementation, or a topic all throw
					// InvalidDestinationException; a null queue is reported as "<null>".
					if ((queue == null)
					|| !(queue is IBM.XMS.Client.Impl.XmsDestinationImpl)
					|| (queue.TypeId == DestinationType.Topic)) 
					{
						ThrowDestNameInvalid(queue);
					}
                            
                    // A temporary queue created by another connection is rejected with the same
                    // invalid-destination error.
                    if ((queue is IBM.XMS.Client.Impl.XmsTemporaryQueueImpl))
                    {
                        if (((IBM.XMS.Client.Impl.XmsTemporaryQueueImpl)queue).Connection
						    != (IConnection)connection_) 
					    {
						    ThrowDestNameInvalid(queue);
					    }
                    }
					

			        // The client browser is built first because the provider call receives it as
			        // an argument.
			        browser = new XmsQueueBrowserImpl(
								this, 
								(XmsDestinationImpl)queue, 
								selector);

					ProviderQueueBrowser providerBrowser = providerSession_.CreateBrowser(
						((XmsDestinationImpl)queue).GetProviderDestination(),
						selector,
						browser);
										
					browser.ProviderBrowser = providerBrowser;
				}

				// Added to browsers_ after sessionSyncLock_ is released; the synchronized list
				// makes the single Add atomic.
				browsers_.Add(browser);
				((XmsDestinationImpl)queue).IncrementUseCount();
			} 
			finally 
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateBrowser(queue, selector)");
			}

			return browser;
		}

        /// <summary>
        /// Checks the calling thread, then delegates with a null selector; the two-argument
        /// overload repeats the check.
        /// </summary>
        public virtual IQueueBrowser CreateBrowser(IDestination queue)
        {		
					
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateBrowser(queue)");

			try{			
				CheckSynchronousUsage("CreateBrowser");
				return CreateBrowser(queue, null);
			}
			finally{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateBrowser(queue)");
			}
		}

		/// <summary>
		/// Every new consumer, durable or not, is recorded in syncConsumers_; RegisterAsyncConsumer
		/// later moves it to asyncConsumers_.
		/// </summary>
		public IMessageConsumer CreateConsumer(
			IDestination dest,
		    String selector, 
		    bool noLocal)
		{
			XmsMessageConsumerImpl consumer;

			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateConsumer(Destination, Selector, noLocal)");
                
			IDestination queue=null;

			try
			{
                SyncDestination.ExtractMqDestination(
					ref dest,
						"CreateConsumer(Destination, Selector, noLocal)");
 				CheckSynchronousUsage("CreateConsumer");

			    queue = dest;

				lock (sessionSyncLock_)
				{
				    CheckNotClosed();

					// A null destination fails this is-test, so a null dest is reported through
					// ThrowConsumerCreateFailed as "<null>".
					if (!((queue is IBM.XMS.Client.Impl.XmsDestinationImpl) ))
					{
						ThrowConsumerCreateFailed(queue);
					}

				    // Temporary queues and temporary topics are only accepted from the same
				    // connection that owns this session.
				    if ((queue is IBM.XMS.Client.Impl.XmsTemporaryQueueImpl))
				    { 
						if( ((IBM.XMS.Client.Impl.XmsTemporaryQueueImpl)queue).Connection != (IConnection)connection_) 
						{
							ThrowConsumerCreateFailed(queue);
						}					
				    }

					if( (queue is IBM.XMS.Client.Impl.XmsTemporaryTopicImpl))
				    { 
						if( ((IBM.XMS.Client.Impl.XmsTemporaryTopicImpl)queue).Connection != (IConnection)connection_) 
						{
							ThrowConsumerCreateFailed(queue);
						}
				    }

					/* We use this lock to fool state transitions */
					lock (state_)
					{
						// This runs inside lock(state_), which Start also takes, so Start cannot
						// walk the consumer lists while this consumer is half built or not yet
						// listed.
						consumer = new XmsMessageConsumerImpl(this, queue, selector, noLocal);
										   
						ProviderMessageConsumer providerConsumer = providerSession_.CreateConsumer(
							((XmsDestinationImpl)queue).GetProviderDestination(),
							selector,
							noLocal,
							consumer);

						consumer.ProviderConsumer = providerConsumer;
						syncConsumers_.Add(consumer);
					}
				}
                ((XmsDestinationImpl)queue).IncrementUseCount();
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateConsumer(Destination, Selector, noLocal)");
			}
			// consumer is assigned on every path that reaches here, since each failed check above
			// throws.
			return consumer;
		}

		/// <summary>
		/// Same as the three-argument overload with noLocal false.
		/// </summary>
		public IMessageConsumer CreateConsumer(IDestination dest, String selector)
		{
		 
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateConsumer(dest,selector)");

			try{
				CheckSynchronousUsage("CreateConsumer");
				return CreateConsumer(dest, selector, false);
			}
			finally{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateConsumer(dest,selector)");
			}
		}

		/// <summary>
		/// Same as the three-argument overload with a null selector and noLocal false.
		/// </summary>
		public IMessageConsumer CreateConsumer(IDestination dest)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateConsumer(dest)");

			try{
                CheckSynchronousUsage("CreateConsumer");
				return CreateConsumer(dest, null, false);
			}
			finally{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateConsumer(dest)");
			}
		}

		/// <summary>
		/// Checks, in order: the destination is this implementation's type, is not temporary, is a
		/// topic, the subscription name is not blank, and the connection has a client ID; the first
		/// failure throws.
		/// </summary>
		public IMessageConsumer CreateDurableSubscriber(
			IDestination topic, 
		    String subscriptionName, 
			String selector, 
			Boolean noLocal)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc,
					"CreateDurableSubscriber(topic,subscriptionName,selector,noLocal)");

			XmsTopicSubscriberImpl subscriber;                                    
			
			try
			{
				SyncDestination.ExtractMqDestination(
					ref topic,
						"CreateDurableSubscriber(Destination, Subscription, Selector, noLocal)");
				CheckSynchronousUsage("CreateDurableSubscriber");

				IDestination dest = topic;
			    
				lock (sessionSyncLock_)
				{
				    CheckNotClosed();

					if(!(dest is IBM.XMS.Client.Impl.XmsDestinationImpl))
					{
						ThrowDestNameInvalid(topic);
					}

                    XmsDestinationImpl jmsDest= (XmsDestinationImpl)dest;
			        
					if (jmsDest.providerDestination_.IsTemporary)
					{
						ThrowDestNameInvalid(dest);
					}

			        if (jmsDest.TypeId != DestinationType.Topic) 
			        {
						ThrowDestNameInvalid((IDestination) jmsDest);
					}



					// The name is trimmed first, so "   " is rejected as well as null and "".
					if(subscriptionName == null || "".Equals(subscriptionName.Trim()))
					{
						if(XmsSessionImpl.tc.DebugEnabled)
							Tr.Debug(XmsSessionImpl.tc,
								"CreateDurableSubscriber(Destination, Subscription, "+
								"Selector, noLocal) : subscription is null or empty");
						
						ThrowSubNameInvalid();
					}
					
					/*
					 * Based on the JMS spec. A durable subscription needs
					 * the session's connection ClientID to be set.
					 */ 
					var clientId = connection_.ClientID;

					// A null client ID is reported as "<NULL>" and an empty one as "EmptyString"
					// by ThrowInvalidClientIdException.
					if (String.IsNullOrEmpty(clientId))
						ThrowInvalidClientIdException(clientId);



					subscriber = new XmsTopicSubscriberImpl(this,
						dest,
						selector,
						noLocal,
						subscriptionName);

					
					// The provider receives the destination's providerDestination_ field directly,
					// whereas CreateConsumer calls GetProviderDestination().
					ProviderMessageConsumer providerConsumer = providerSession_.CreateDurableSubscriber(
						jmsDest.providerDestination_,
						subscriptionName,
						selector,
						noLocal,
						subscriber);

					subscriber.ProviderConsumer = providerConsumer;
					syncConsumers_.Add(subscriber);
				}
                ((XmsDestinationImpl)dest).IncrementUseCount();
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc,
						"CreateDurableSubscriber(topic,subscriptionName,selector,noLocal)");
			}
			// subscriber is assigned on every path that reaches here, since each failed check
			// throws.
			return subscriber;
		}

		/// <summary>
		/// Same as the four-argument overload with a null selector and noLocal false.
		/// </summary>
		public IMessageConsumer CreateDurableSubscriber(
			IDestination topic, 
		    String subscriptionName)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc,
					"CreateDurableSubscriber(topic,subscriptionName)",
					new object[]{"subscriptionName = "+ subscriptionName});
			
			try{
				CheckSynchronousUsage("CreateDurableSubscriber");
				return CreateDurableSubscriber(topic, subscriptionName, null, false);
			}
			finally{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateDurableSubscriber(topic,subscriptionName)");
			}
		}

		/// <summary>
		/// Each message factory follows one pattern: thread check, then sessionSyncLock_ and the
		/// closed check, then a new message built with this session, so no message can be created
		/// once the session is closed.
		/// </summary>
		public IBytesMessage CreateBytesMessage()
		{

			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateBytesMessage()");

			IBytesMessage msg = null;

			try{
			
				CheckSynchronousUsage("CreateBytesMessage");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					msg = new XmsBytesMessageImpl(this);
					return msg;
				}
			}
			finally
			{
	
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateBytesMessage()");
			}
		}
   
		/// <summary>
		/// Same pattern as CreateBytesMessage, producing a map message.
		/// </summary>
		public IMapMessage CreateMapMessage()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateMapMessage()");

			IMapMessage msg = null;

			try
			{
	        
				CheckSynchronousUsage("CreateMapMessage");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					msg = new XmsMapMessageImpl(this);
					return msg;
				}
			}
			finally
			{
				
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateMapMessage()");
			}
		}
 		
		/// <summary>
		/// Same pattern, producing a message with no typed body.
		/// </summary>
		public IMessage CreateMessage()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateMessage()");

			IMessage msg = null; 
			try{
			
				CheckSynchronousUsage("CreateMessage");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					msg = new XmsMessageImpl(this);
					return msg;
				}
			
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateMessage()");
			}
		}
                    
		/// <summary>
		/// Same pattern, producing a stream message.
		/// </summary>
		public IStreamMessage CreateStreamMessage()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateStreamMessage()");

			IStreamMessage msg = null;

			try
			{
	        
				CheckSynchronousUsage("CreateStreamMessage");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					msg = new XmsStreamMessageImpl(this);
					return msg;
				}
			}
			finally
			{
	        
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateStreamMessage()");
			}
		}

		/// <summary>
		/// Same pattern, producing an object message.
		/// </summary>
		public IObjectMessage CreateObjectMessage()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateObjectMessage()");

			IObjectMessage msg = null;

			try
			{
	        
				CheckSynchronousUsage("CreateObjectMessage");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					msg = new XmsObjectMessageImpl(this);
					return msg;
				}
			}
			finally
			{
	        
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateObjectMessage()");
			}
		}

	    /// <summary>
	    /// Same pattern, producing a text message with no text set.
	    /// </summary>
	    public ITextMessage CreateTextMessage()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateTextMessage()");

			ITextMessage msg = null;

			try
			{
	        
				CheckSynchronousUsage("CreateTextMessage");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					msg = new XmsTextMessageImpl(this);
					return msg;
				}
			}
			finally
			{
	        
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateTextMessage()");
			}
		}

		/// <summary>
		/// The message is created first, so a closed session throws from CreateTextMessage() before
		/// the text is assigned.
		/// </summary>
		public ITextMessage CreateTextMessage(System.String text)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateTextMessage(text)");

			ITextMessage msg = CreateTextMessage();

			try{
				CheckSynchronousUsage("CreateTextMessage");
				msg.Text = text;
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateTextMessage(text)");
			}
			return msg;
		}

		/// <summary>
		/// Rebuilds the destination from its name through CreateQueue or CreateTopic and copies the
		/// caller's destination properties onto the copy, so the producer never holds the caller's
		/// own object.
		/// </summary>
		public IMessageProducer CreateProducer(IDestination dest)
		{	
			XmsMessageProducerImpl producer;
            XmsDestinationImpl queue = null;

			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateProducer(dest)");

			try
			{
                SyncDestination.ExtractMqDestination(
					ref dest,
						"CreateProducer(Destination)");
				CheckSynchronousUsage("CreateProducer");

				// Queues and temporary queues go through CreateQueue, topics and temporary topics
				// through CreateTopic; a null or any other destination leaves queue null.
				if(dest is XmsQueue ||
				   dest is XmsTemporaryQueueImpl)
                {
					queue = (XmsDestinationImpl)CreateQueue(dest.Name);
                }
				else if(dest is XmsTopic ||
				   dest is XmsTemporaryTopicImpl)
                {
					queue = (XmsDestinationImpl)CreateTopic(dest.Name);
                }

                if(queue != null)
                {
				   queue.CopyProperties((XmsDestinationImpl)dest);
                }			
			
				lock (sessionSyncLock_)
				{
				    CheckNotClosed();

					if(queue != null && queue == null)
						ThrowProducerCreateFailed(queue);

					// With a null queue the producer and its provider producer are created with no
					// destination.
					producer = new XmsMessageProducerImpl(queue, this);

			        // The provider destination is looked up only when a destination was built
			        // above.
			        ProviderDestination dest1 = queue == null ? null : queue.GetProviderDestination();
					ProviderMessageProducer providerProducer = 
					providerSession_.CreateProducer(
						dest1, producer);

					producer.ProviderProducer = providerProducer;
					producers_.Add(producer);
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateProducer(dest)");
			}
			return producer;
		}

		/// <summary>
		/// Names are checked under sessionSyncLock_; a null or empty name throws
		/// InvalidDestinationException.
		/// </summary>
		public IDestination CreateQueue(String name)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateQueue(name)", new object[]{"name = "+name});

			IDestination dest = null;

			try
			{
				CheckSynchronousUsage("CreateQueue");

				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					if ((name == null) || (name.Length==0))
					{
						InvalidDestinationException e = (InvalidDestinationException)ExceptionHelper.Create(typeof(InvalidDestinationException), "XMSCC0085", new object[1], new NLSHelper("amqmxmsstd.NLS.CWSMQMessages"), null);

						if(XmsSessionImpl.tc.DebugEnabled)
							Tr.Exception(XmsSessionImpl.tc, e);

						throw e;
					}
					// The destination comes from the connection's factory, and
					// SetProviderDestination must run before it is handed out.
					dest = providerFactory_.XmsFactory.CreateQueue(name);
					// Copy the session properties to destination
					((XmsDestinationImpl)dest).SetProviderDestination();
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateQueue(name)");
			}
			return dest;
		}

		/// <summary>
		/// The temporary queue is bound to this connection and provider session and registered with
		/// the connection, which is what lets CreateConsumer and CreateBrowser accept it later.
		/// </summary>
		public IDestination CreateTemporaryQueue()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateTemporaryQueue()");

			try
			{
				CheckSynchronousUsage("CreateTemporaryQueue");
				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					lock (state_)
					{
						// If the connection reference is null, an XMSException is thrown instead
						// of creating the queue.
						if(connection_!= null)
						{
							XmsTemporaryQueueImpl dest =
								new XmsTemporaryQueueImpl(
									(IConnection)connection_,  providerSession_);

			     				connection_.AddTemporaryDestination(dest);

							return(IDestination)dest;
						}
						else
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Debug(XmsSessionImpl.tc,
						              "CreateTemporaryQueue() : Connection is null");

							throw XMSErrUtils.NewException(typeof(IBM.XMS.XMSException),
							                               "CONNECTION_NULL_OBJECT_CWSMQ0071",
							                                null, null, this, tc, null);
						}
					}
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateTemporaryQueue()");
			}
		}
 
		/// <summary>
		/// Mirrors CreateTemporaryQueue for topics, with the same lock order and the same
		/// null-connection error.
		/// </summary>
		public IDestination CreateTemporaryTopic()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateTemporaryTopic()");

			try
			{
				CheckSynchronousUsage("CreateTemporaryTopic");
				lock (sessionSyncLock_)
				{
					CheckNotClosed();
					lock (state_)
					{

						if(connection_ != null)
						{
							IBM.XMS.Client.Impl.XmsTemporaryTopicImpl dest =
								new IBM.XMS.Client.Impl.XmsTemporaryTopicImpl(
									connection_, providerSession_);

			     				connection_.AddTemporaryDestination(dest);

							return(IDestination)dest;
						}
						else
						{
							if(XmsSessionImpl.tc.DebugEnabled)
								Tr.Debug(XmsSessionImpl.tc,
						              "CreateTemporaryTopic() : Connection is null");

							throw XMSErrUtils.NewException(typeof(IBM.XMS.XMSException),
							                               "CONNECTION_NULL_OBJECT_CWSMQ0071",
							                                null, null, this, tc, null);
						}
					}
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateTemporaryTopic()");
			}
		}

		/// <summary>
		/// Unlike CreateQueue, an empty name is reported through the string overload of
		/// ThrowDestNameInvalid as an invalid destination name.
		/// </summary>
		public IDestination CreateTopic(System.String name)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "CreateTopic(name), name = ", name);

			try{
				CheckSynchronousUsage("CreateTopic");
				lock (sessionSyncLock_)
				{
					CheckNotClosed();

					if ((name == null) || (name.Length==0))
					{
						ThrowDestNameInvalid(name);
					}

					IDestination dest = providerFactory_.XmsFactory.CreateTopic(name);
					// Copy the session properties to the destination
					((XmsDestinationImpl)dest).SetProviderDestination();
 
					return dest;
				}
			}
			finally{

				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "CreateTopic(name)");
			}

		}
        #endregion Housekeeping Methods

        #region API Methods

		/// <summary>
		/// Checks the closed state, the calling thread, XA mode and transacted mode in that order,
		/// all under sessionSyncLock_, then commits and resets the receipt count.
		/// </summary>
		public void Commit()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "Commit()");

			try{
				lock (sessionSyncLock_)
				{				

					CheckNotClosed();
					CheckSynchronousUsage("Commit");

					/*
					 * There is no provider support for commit on a managed XA transacted
					 * session, so XMSException is thrown on commit call.
					 */
					if(xaTransacted_ && !this.IsUnmanaged)
					{
	
						XMSException xms = (XMSException)
							XMSErrUtils.NewException(typeof(IllegalStateException),
								"INVALID_OP_FOR_XATRANS_SESSION_CWSMQ0075",
								new object[] {"Commit"},
								null, this, tc, null);
	
						if(XmsSessionImpl.tc.DebugEnabled)
						{
							Tr.Debug(XmsSessionImpl.tc,
								"Commit(), Failed due to Commit invoked on a XA transacted session");
							Tr.Exception(XmsSessionImpl.tc, xms);

						}
						throw xms;
					
					}

			    
					// Ensure that it is explicitly transacted.
					if (!transacted_)
						throw XMSErrUtils.NewException(typeof(IBM.XMS.IllegalStateException),
                              "INVALID_OP_FOR_NONTRANS_SESSION_CWSMQ0069",
                              new object[] {"Commit"},
                              null, this, tc, null);

					CommitTransaction();
				}
			}
			finally{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "Commit()");
			}
		}

		/// <summary>
		/// Allowed only on non-XA, non-transacted sessions; it rolls back only when receipts are
		/// pending, so with a count of 0 nothing reaches the provider.
		/// </summary>
		public void Recover()
        {
		    if(XmsSessionImpl.tc.EntryEnabled)
		        Tr.Entry(XmsSessionImpl.tc, "Recover()");

    		try
           	{
				CheckSynchronousUsage("Recover");

	        	lock (sessionSyncLock_)
	        	{
					CheckNotClosed();

					if(xaTransacted_)
					{
						throw XMSErrUtils.NewException(typeof(IBM.XMS.IllegalStateException),
                              "INVALID_OP_FOR_XATRANS_SESSION_CWSMQ0075",
                              new object[] {"Recover"},
                              null, this, tc, null);
					}


        			// Throw exception if transaction mode
		        	if (transacted_)
						throw XMSErrUtils.NewException(typeof(IBM.XMS.IllegalStateException),
                              "INVALID_OP_FOR_TRANS_SESSION_CWSMQ0068",
                              new object[] {"Recover"},
                              null, this, tc, null);

	        		// The jms spec is a bit vague on this point.  It can be interpreted
			        // either way as to whether recover() stops the session or not.
			        // Not stopping the session makes more sense (and is what currently 
			        // happens) as that would logically mean rollback() stops the session,
			        // which it doesn't.
			        if (uncommittedReceiveCount_ > 0)
				        RollbackTransaction();
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "Recover()");
			}
		}

		/// <summary>
		/// Same guards as Commit, ending in RollbackTransaction, which also clears the receipt
		/// count.
		/// </summary>
		public void Rollback()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "Rollback()");

			try
			{
				CheckSynchronousUsage("Rollback");
				lock (sessionSyncLock_)
				{
					CheckNotClosed();

					/*
					 * If we are a XATransacted session and this is not a unmanaged session
					 * the provider cannot support it at the moment and we send back
					 * the XMSException to the user
					 */
					if(xaTransacted_ && !this.IsUnmanaged)
					{
	
						XMSException xms = (XMSException)
							XMSErrUtils.NewException(typeof(IllegalStateException),
								"INVALID_OP_FOR_XATRANS_SESSION_CWSMQ0075",
								new object[] {"Rollback"},
								null, this, tc, null);
	
						if(XmsSessionImpl.tc.DebugEnabled)
						{
							Tr.Debug(XmsSessionImpl.tc,
								"Rollback(), Failed due to Rollback invoked on a XA transacted session");
							Tr.Exception(XmsSessionImpl.tc, xms);
						}

						throw xms;
					
					}

			    
					// Ensure that it is explicitly transacted.
					if (!transacted_)
						throw XMSErrUtils.NewException(typeof(IBM.XMS.IllegalStateException),
                              "INVALID_OP_FOR_NONTRANS_SESSION_CWSMQ0069",
                              new object[] {"Rollback"},
                              null, this, tc, null);

					RollbackTransaction();
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "Rollback()");
			}
		}

		/// <summary>
		/// Deletes a durable subscription by name after checking the name and client ID; unlike
		/// CreateDurableSubscriber the name is not trimmed, so " " passes this check.
		/// </summary>
		public void Unsubscribe(String subscriptionName)
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "Unsubscribe(subscriptionName), subscriptionName = ",subscriptionName);

			try
			{
				CheckSynchronousUsage("Unsubscribe");
				lock (sessionSyncLock_)
				{
					CheckNotClosed();

					if (subscriptionName == null || "".Equals(subscriptionName)) 
					{
						ThrowSubNameInvalid();
					}
					
					/*
					 * Based on the JMS spec. This method should throw an
					 * InvalidClientIDException if the connection's ClientID
					 * is not set.
					 */ 
					String clientId = connection_.ClientID;
					
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Debug(XmsSessionImpl.tc, "Unsubscribe(String), client id = ",clientId);

					if (clientId == null || "".Equals(clientId))
					{
						ThrowInvalidClientIdException(clientId);
					}

					providerSession_.DeleteDurableSubscriber(subscriptionName);
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "Unsubscribe(subscriptionName)");
			}

		}
        #endregion API Methods

        #region Package (or Friend) Methods
		/* FXT2011
		 * Description : Change the method dispatch from public to internal
		 * as this method should not be exposed to the user.
		 */
		protected internal void Start()
		{
			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Entry(XmsSessionImpl.tc, "Start()");

			// The provider session is started before any consumer, outside the state_ lock.
			try
			{

	          /* FXT2013
	         * Start the provider session
	         */
	          providerSession_.Start();
	
				/* We use this lock to fool state transitions */
				lock (state_)
				{
				   XMSException delayedJmsEx = null;


					// Sync consumers are started from a snapshot; a failure is kept and the loop
					// goes on, so every consumer gets a start attempt.
					object [] sc1 = syncConsumers_.ToArray();

					for (Int32 index = 0; index!=sc1.Length ; index++)
					{
						try
						{
							((XmsMessageConsumerImpl)sc1[index]).Start();
						}
						catch (XMSException mqe)
						{
							if (delayedJmsEx == null)
								delayedJmsEx = mqe;
						}
					}
					// Async consumers are started in the same way after the sync ones, keeping the
					// first failure.
					IEnumerator iter = asyncConsumers_.GetEnumerator();
					while (iter.MoveNext())
					{
						try
						{
							((XmsMessageConsumerImpl)iter.Current).Start();
						}
						catch (XMSException mqe)
						{
							if (delayedJmsEx == null)
								delayedJmsEx = mqe;
						}
					}
					// state_ becomes 1 only if every consumer started; after any failure the first
					// exception is thrown and the state keeps its previous value.
					if (delayedJmsEx != null)
					{
						throw delayedJmsEx;
					}
					else
					{
						state_.SetState(1);
					}
				} // end lock
			} // end try
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "Start()");
			}

		}

		/// <summary>
		/// Used by the connection path; unlike the Stop(false) made in Dispose, it also writes
		/// state 2.
		/// </summary>
		internal void Stop()
		{
			Stop(true);
		}

		/// <summary>
		/// Stops the provider session first, outside the try, so a failure there skips the consumer
		/// stops and the exit trace.
		/// </summary>
		private void Stop(bool changeState)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "Stop(changeState), changeState = ",changeState);

			/* FXT2013
			 * Stop the provider session
			 */
			providerSession_.Stop();

		    try
		    {
                lock (sessionSyncLock_)
                {
		        // With changeState false, as Dispose passes, the state keeps its value so that
		        // state_.Close() can still run.
		        if (changeState)
		        {
                        state_.SetState(2);

		        }

                object [] sc1;
		        XMSException delayedMqEx = null;

				// Lock order here is sessionSyncLock_, then consumerListsLock_, then the list's
				// SyncRoot; RemoveConsumer takes the last two in the same order.
				lock (consumerListsLock_)
				{
					lock (syncConsumers_.SyncRoot)
					{
						// Stop the sync consumers
						IEnumerator sc = syncConsumers_.GetEnumerator();

												while (sc.MoveNext())
												{
													try
													{
															((XmsMessageConsumerImpl)sc.Current).Stop();
														}
													catch (XMSException mqe)
													{
														if(XmsSessionImpl.tc.DebugEnabled)
																Tr.Exception(XmsSessionImpl.tc, mqe);

														if (delayedMqEx == null)
															delayedMqEx = mqe;
												    }
												}
					}  // lock (syncConsumers_.SyncRoot)

					// Get the async consumers. Ok to call the stop out of the synchronize
					// block as it is peculiar to this impl.
					sc1 = asyncConsumers_.ToArray();

				}  // lock (consumerListsLock_)

                // Async consumers are stopped from the snapshot taken above, outside the list
                // locks but still inside sessionSyncLock_.
                for ( Int32 index = 0; index < sc1.Length; index++)
                {
						{
							 try {
								((XmsMessageConsumerImpl)sc1[index]).Stop();
							   }
							 catch (XMSException mqe) 
							   {
								if(XmsSessionImpl.tc.DebugEnabled)
										Tr.Exception(XmsSessionImpl.tc, mqe);

								if (delayedMqEx == null)
									delayedMqEx = mqe;
							   }
						}
				}
				// As in Start, every consumer is tried and only the first exception is rethrown.
				if (delayedMqEx != null)
				{
					throw delayedMqEx;
				}
			}  // lock (sessionSyncLock_)
			
		    }
		    finally
		    {
		       if(XmsSessionImpl.tc.EntryEnabled)
		           Tr.Exit(XmsSessionImpl.tc, "Stop(changeState)");
		    }

		}

		/// <summary>
		/// Removal from the synchronized list is atomic; a producer not in the list is ignored.
		/// </summary>
		internal void RemoveProducer(XmsMessageProducerImpl producer)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "RemoveProducer(XmsMessageProducerImpl)");

			producers_.Remove(producer);

		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Exit(XmsSessionImpl.tc, "RemoveProducer(XmsMessageProducerImpl)");

		}

		/// <summary>
		/// Under DupsOkAcknowledge, pending receipts are committed before the consumer leaves the
		/// lists; the count is not reset here, so the next commit path clears it.
		/// </summary>
		internal void RemoveConsumer( XmsMessageConsumerImpl consumer)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "RemoveConsumer(XmsMessageConsumerImpl)");

			try
			{
				/*
				* FXT2013
				* IF this method is executing on the MQDispatchThread. It means that this
				* method is executed as a result of the auto close process of UnsubscribeDurable
				* or CreateDurableSubscriber.
				* When its true and Session ACK mode is DUPS_OK_ACKNOWLEDGE we cannot allow
				* it to commit until the MessageConsumed() method exists. To enable this condition
				* to be met we commit the current uncommitted message(s) directly here.
				*/
				if(acknowledgeMode_ == AcknowledgeMode.DupsOkAcknowledge &&
					uncommittedReceiveCount_ >0)
				{
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Debug(XmsSessionImpl.tc, "RemoveConsumer(), uncommitted message exists. Invoking to commit them");

							providerSession_.Commit(FromOnMessage);
				}


	            // The consumer is removed from both lists, since it may be in either one depending
	            // on its last registration.
	            lock ( consumerListsLock_ )
	            {
					lock ( syncConsumers_.SyncRoot)
					{
				          syncConsumers_.Remove(consumer);
					}
					lock ( asyncConsumers_.SyncRoot)
					{
							asyncConsumers_.Remove(consumer);
					}
				} // end lock (consumerListsLock_)
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "RemoveConsumer(XmsMessageConsumerImpl)");

			}
		}

		/// <summary>
		/// As RemoveProducer, for browsers.
		/// </summary>
		internal void RemoveBrowser( XmsQueueBrowserImpl browser)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "RemoveBrowser(XmsQueueBrowserImpl)");

			browsers_.Remove(browser);

		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Exit(XmsSessionImpl.tc, "RemoveBrowser(XmsQueueBrowserImpl)");
		}

		/// <summary>
		/// Counts a receipt only when isTransacted is false.
		/// </summary>
		internal void NotifyMessagePreConsume( bool isTransacted)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "NotifyMessagePreConsume(isTransacted), isTransacted = ",isTransacted);

       	    if (!isTransacted)  
       	    { 

               uncommittedReceiveCount_++;
			   
			   if(XmsSessionImpl.tc.DebugEnabled)
					  Tr.Debug(XmsSessionImpl.tc, "NotifyMessagePreConsume(), " +
															  "incremented uncommitted receive count to value = " +
															  uncommittedReceiveCount_);
			}
		

		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Exit(XmsSessionImpl.tc, "NotifyMessagePreConsume(isTransacted)");
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this commits when AutoAcknowledge, or when
		/// DupsOkAcknowledge has reached the threshold; with a threshold of 10, the ninth receipt
		/// is held and the tenth commits all ten and resets the count.
		/// </summary>
		internal void NotifyMessagePostConsume()
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "NotifyMessagePostConsume())");

      	    try{
				if (acknowledgeMode_ == AcknowledgeMode.DupsOkAcknowledge
					&& uncommittedReceiveCount_ >= dupsCommitThreshold_ ||
					acknowledgeMode_ == AcknowledgeMode.AutoAcknowledge)
                {
           		   	providerSession_.Commit(FromOnMessage);
    		   	    uncommittedReceiveCount_ = 0;
						if(XmsSessionImpl.tc.DebugEnabled)
							Tr.Debug(XmsSessionImpl.tc, "NotifyMessagePostConsume(), " +
                                                              "setting uncommitted receive count to value = " +
                                                              uncommittedReceiveCount_);
    		    }		
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					Tr.Exit(XmsSessionImpl.tc, "NotifyMessagePostConsume()");
			}
		}
		
		/// <summary>
		/// Passes isXA as the isTransacted flag, so receipts under XA are not counted, then applies
		/// the acknowledge-mode commit rule.
		/// </summary>
		internal void NotifyMessageConsumed(bool isXA)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "NotifyMessageConsumed(isXA), isXA = ", isXA);
            
			NotifyMessagePreConsume(isXA);
		   	NotifyMessagePostConsume();

			if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Exit(XmsSessionImpl.tc, "NotifyMessageConsumed(isXA)");
		}

		/*
		 * FXT2013
		 * Previously we used method index to dispatch the method call to the new lower level s
		 * stack. From V7 we directly call the target method, commitTransaction() using C#
		 */
		
		internal void CommitTransaction()
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "CommitTransaction()");

			// The count is reset only after the provider commit returns; if Commit throws, the
			// pending count is kept.
			providerSession_.Commit(FromOnMessage); 
		    uncommittedReceiveCount_ = 0;

			if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Exit(XmsSessionImpl.tc, "CommitTransaction()");
		}

		/*
		 * FXT2013
		 * Previously we used method index to dispatch the method call to the new lower level s
		 * stack. From V7 we directly call the target method, rollbackTransaction() using C#
		 */
		internal void RollbackTransaction()
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "RollbackTransaction()");

			// As in CommitTransaction, the count is cleared only after a successful provider
			// rollback.
			providerSession_.Rollback(FromOnMessage);
		    uncommittedReceiveCount_ = 0;

			if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Exit(XmsSessionImpl.tc, "RollbackTransaction()");
		}

		/// <summary>
		/// Moves a consumer to the sync list: it is removed from the async list and added only if
		/// not already present, so repeat calls never duplicate it.
		/// </summary>
		internal void RegisterSyncConsumer(IMessageConsumer consumer)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "RegisterSyncConsumer(consumer)");
		
			try{
				lock ( consumerListsLock_ )
				{
					asyncConsumers_.Remove(consumer);
 
					if(!syncConsumers_.Contains(consumer))
						syncConsumers_.Add(consumer);
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					 Tr.Exit(XmsSessionImpl.tc, "RegisterSyncConsumer(consumer)");
			}
		}

		/// <summary>
		/// The reverse move; once a consumer is in asyncConsumers_ and the session state is 1,
		/// IsAsync becomes true.
		/// </summary>
		internal void RegisterAsyncConsumer(IMessageConsumer consumer)
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
                Tr.Entry(XmsSessionImpl.tc, "RegisterAsyncConsumer(consumer)");
			
			try
			{
				
				lock ( consumerListsLock_ )
				{
					syncConsumers_.Remove(consumer);
 
					if(!asyncConsumers_.Contains(consumer))
						asyncConsumers_.Add(consumer);
				}
			}
			finally
			{
				if(XmsSessionImpl.tc.EntryEnabled)
					 Tr.Exit(XmsSessionImpl.tc, "RegisterAsyncConsumer(consumer)");
			}
		}
        #endregion Package (or Friend) Methods

        #region Standard Methods
				/************************************************************************/
				/*                                                                      */
				/* JDK 1.5 hash tables use equals and hashCode methods to differentiate */
				/* objects.  So we need to define a good hashCode methodology.  Provide */
				/* one based on all the fields in this class. The equals method is now  */
				/* the instance on equals.                                              */
				/*                                                                      */
				/************************************************************************/
                public override Boolean Equals(Object obj) {
					if(XmsSessionImpl.tc.EntryEnabled)
						Tr.Entry(XmsSessionImpl.tc, "Equals(Object)");
					// obj is typed object, so this compares references: a session equals only
					// itself.
					bool b = (this == obj);
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Debug(XmsSessionImpl.tc, "Equals = " + b);

					if(XmsSessionImpl.tc.EntryEnabled)
						Tr.Exit(XmsSessionImpl.tc, "Equals(Object)");
					return b;
				}

        public override Int32 GetHashCode()
        {

            // Sums weighted hash codes of the fields; for example, transacted_ true adds 31 and an
            // uncommitted count of 2 adds 61 * 2 = 122. Since Equals is reference equality, one
            // instance always matches itself.
            Int32 result = 0;

            // Contribute the fields to the hashCode

            if (transacted_)
            {
                result += 31;
            }
            result += 37 * (Int32)acknowledgeMode_;

            if (providerSession_ != null)
            {
                result += 43 * providerSession_.GetHashCode();
            }

            if (connection_ != null)
            {
                result += 47 * connection_.GetHashCode();
            }
            if (messageListener_ != null)
            {
                result += 53 * messageListener_.GetHashCode();
            }
            if (providerFactory_ != null)
            {
                result += 59 * providerFactory_.GetHashCode();
            }
            if (connectionTypeName_ != null)
            {
                result += 61 * connectionTypeName_.GetHashCode();
            }

            result += 61 * uncommittedReceiveCount_;
            result += 67 * dupsCommitThreshold_;

            if (state_ != null)
                result += 71 * state_.GetHashCode();
            if (asyncDeliveryLock_ != null)
                result += 79 * asyncDeliveryLock_.GetHashCode();
            if (sessionSyncLock_ != null)
                result += 89 * sessionSyncLock_.GetHashCode();
            if (producers_ != null)
                result += 97 * producers_.GetHashCode();
            if (syncConsumers_ != null)
                result += 107 * syncConsumers_.GetHashCode();
            if (asyncConsumers_ != null)
                result += 109 * asyncConsumers_.GetHashCode();
            if (consumerListsLock_ != null)
                result += 113 * consumerListsLock_.GetHashCode();
            if (browsers_ != null)
                result += 127 * browsers_.GetHashCode();

            return result;
        }
#endregion Standard Methods
        
        #region Check Methods
         internal void CheckSynchronousUsage(String methodName)
         {
             // A call is refused only while async delivery is active and the calling thread does
             // not hold asyncDeliveryLock_, so code running in the listener under that lock may
             // still use the session.
             if (IsAsync && !asyncDeliveryLock_.CurrentThreadHoldsLock)
             {
			        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                              "ASYNC_IN_PROGRESS_CWSMQ0101",
                              new object[] {methodName},
                              null, this, tc, null);
             }
         }

		  protected internal void CheckNotClosed()
		  {
		      // The message key is passed to state_, which throws if the session is closed.
		      state_.CheckNotClosed("XMSCC0020");
		  }
        #endregion Check Methods
   				/************************************************************************/
				/*                                                                      */
				/* Private Methods                                                      */
				/*                                                                      */
				/************************************************************************/

				private System.Exception TraceSessionClosed(System.Exception caughtException)
				{
					// Builds and traces a session-closed IllegalStateException wrapping the cause
					// and returns it rather than throwing, leaving the throw to the caller.
					if (caughtException != null && XmsSessionImpl.tc.DebugEnabled) {
						Tr.Exception(XmsSessionImpl.tc, caughtException);
					}

					System.Exception jmsise = XMSErrUtils.NewException(typeof(IllegalStateException),
						"SESSION_CLOSED_CWSMQ0060", null, caughtException, this, tc, null);

					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, jmsise);
					return jmsise;
				}

				private void ThrowSessionNotTransacted()
				{

					// Builds the not-transacted IllegalStateException, traces it and throws it.
					System.Exception jmsise = XMSErrUtils.NewException(typeof(IllegalStateException),
						"SESSION_NOT_TRANSACTED_CWSMQ0063", null, null, this, tc, null);

					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, jmsise);

					throw jmsise;
				}

				private void ThrowSessionTransacted()
				{

					// Builds the transacted-session IllegalStateException, traces it and throws
					// it.
					System.Exception jmsise = XMSErrUtils.NewException(typeof(IllegalStateException),
						"SESSION_TRANSACTED_CWSMQ0062", null, null, this, tc, null);

					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, jmsise);

					throw jmsise;
				}

				private void ThrowDestNameInvalid(IDestination dest)
				{
					// A null destination is reported by the text "<null>" rather than its name.
					string destName = ( dest == null ? "<null>" : dest.Name );
					Exception exception = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] {destName}, null, null, tc, null);
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, exception);
					throw exception;
				}

				private void ThrowDestNameInvalid(String destName)
				{
					// The name is passed as given, including null or "".
					Exception exception = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] {destName}, null, null, tc, null);
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, exception);
					throw exception;
				}

				private void ThrowSubNameInvalid()
				{
					// Used by CreateDurableSubscriber and Unsubscribe for a null, empty or blank
					// name.
					Exception exception = XMSErrUtils.NewException(typeof(InvalidDestinationException), "SUBSCRIPTION_NAME_INVALID_CWSMQ0072", new object[] {}, null, null, tc, null);
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, exception);
					throw exception;
				}

				private void ThrowProducerCreateFailed(IDestination dest)
				{
					// Reports "<null>" for a missing destination, as ThrowDestNameInvalid does.
					string destName = ( dest == null ? "<null>" : dest.Name );
					Exception exception = XMSErrUtils.NewException(typeof(XMSException), "MP_CREATE_FAILED_CWSMQ0085", new object[] {destName}, null, null, tc, null);
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, exception);
					throw exception;
				}

				private void ThrowConsumerCreateFailed(IDestination dest)
				{
					// Called for a destination of the wrong type or a temporary destination owned
					// by another connection.
					string destName = ( dest == null ? "<null>" : dest.Name );
					Exception exception = XMSErrUtils.NewException(typeof(XMSException), "MC_CREATE_FAILED_CWSMQ0108", new object[] {destName}, null, null, tc, null);
					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, exception);
					throw exception;
				}

				private void ThrowInvalidClientIdException(Object value)
				{
					// The argument is reduced to "<NULL>" or "EmptyString" and never echoed, since
					// callers pass only a null or empty client ID.
					InvalidClientIDException jmsiciex = (InvalidClientIDException) ExceptionHelper.Create(typeof(InvalidClientIDException),
								"XMSCC0002", new Object[]{
								(value == null) ? "<NULL>" : "EmptyString"},
								tc.NLSHelper, null);

					if(XmsSessionImpl.tc.DebugEnabled)
						Tr.Exception(XmsSessionImpl.tc, jmsiciex);
					throw jmsiciex;
				}

		void System.IDisposable.Dispose()
		{
		    if(XmsSessionImpl.tc.EntryEnabled)
			    Tr.Entry(XmsSessionImpl.tc, "Dispose()");

			// If Dispose(true) throws, GC.SuppressFinalize below is not reached.
			Dispose(true);

			if(XmsSessionImpl.tc.EntryEnabled)
				Tr.Exit(XmsSessionImpl.tc, "Dispose()");

			System.GC.SuppressFinalize(this);
		}		
	}
}
