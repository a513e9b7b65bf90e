/*
 * Implements a provider session over an IBM MQ queue manager connection. At construction it looks
 * up the queue manager, queue-sharing-group and dead-letter-queue names, and it creates consumers,
 * producers, browsers and messages. It turns XMS commit, rollback and acknowledge calls into queue
 * manager Commit and Backout. A lock-guarded Stopped/Started/Closed state is pulsed on each
 * accepted change, so receiving threads can block until the session starts or closes. Asynchronous
 * listeners share one lazily created helper whose thread starts with the first consumer; topic use
 * first runs SetUpPubSub, which opens the report queue and builds the get options that the broker
 * request/response counters and GetBrokerResponse rely on.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.WMQ;
// Section 7

namespace IBM.XMS.Client.WMQ.MqV6Impl {

  // Class whose instances represent JMS Session objects.

	internal sealed class WmqV6Session : WmqPropertyContext, ProviderSession {

    private static readonly TraceComponent tc = Tr.Register(typeof(WmqV6Session),
                                                            "WMQClient",
                                                            "amqmxmsstd.NLS.CWSMQMessages"
                                                           );


    //Private variables
    private readonly Hashtable properties_ = new Hashtable();
    /// <summary>
    /// Owning connection; it supplies broker settings, temporary destinations and the fallback
    /// queue manager, and Dispose tells it to drop this session.
    /// </summary>
    private readonly WmqV6Connection conn_ = null;
    /// <summary>
    /// Lifecycle state; read and written only through the State property, which takes stateLock_,
    /// so waiting receivers see each change.
    /// </summary>
    private WmqSessionState state_ = WmqSessionState.Stopped;
    /// <summary>
    /// Guards state_ and is also the monitor that both WaitForSessionToStart methods wait on; the
    /// State setter pulses it.
    /// </summary>
    private readonly object stateLock_ = new object();
    private readonly object sessionSyncLock_ = new object();
    /// <summary>
    /// Besides creation, also held for the reads of asyncHelper_ in CallingFromOnMessage and
    /// IsAsynchronous.
    /// </summary>
    private readonly object asyncHelperLock_ = new object();           // to sync the create of async helper
    private readonly bool transacted_;
    /// <summary>
    /// Effective acknowledge mode: SessionTransacted whenever the session is transacted, otherwise
    /// the configured mode; fixed after construction.
    /// </summary>
    private readonly AcknowledgeMode ackMode_;
    /// <summary>
    /// Queue manager for every commit, backout, inquiry and report-queue open; Dispose disconnects
    /// it unless it is the connection's initial queue manager.
    /// </summary>
    private readonly MQSPIQueueManager queueManager_;
    /// <summary>
    /// Shared helper for all asynchronous consumers; null until the first listener is added, and
    /// reset to null when the last one is removed or the session closes.
    /// </summary>
    private WmqAsynchronous asyncHelper_ = null;
    /// <summary>
    /// Broker response wait in milliseconds (120000, two minutes); brokerTimeout_ starts here and
    /// nothing in this class changes it.
    /// </summary>
    private const int DEFAULT_BROKER_TIMEOUT = 120000;
    private int brokerTimeout_ = DEFAULT_BROKER_TIMEOUT;

    /// <summary>
    /// Broker queue names and version, copied from the connection on the first SetUpPubSub call.
    /// </summary>
    private BrokerConnectionInfo brokerInfo_;

    /// <summary>
    /// Stays null unless the queue manager reports a non-blank dead-letter queue name at
    /// construction or a caller sets it.
    /// </summary>
    private string deadLetterQueue_ = null;

    /// <summary>
    /// Queue manager name as the queue manager reports it, or a fallback taken from the connection;
    /// assigned only in the constructor.
    /// </summary>
    private readonly string resolvedQmName_ = null;

    /// <summary>
    /// Queue-sharing-group name, or null when there is no queue manager or the inquiry fails.
    /// </summary>
    private readonly string resolvedQSGName_ = null;

    // these are for the pub/sub broker relationship
    private MQQueue replyQ_ = null;
    /// <summary>
    /// Get options for reading broker reports from replyQ_. SetUpPubSub builds them, and each
    /// GetBrokerResponse restores them to a blocking wait of brokerTimeout_.
    /// </summary>
    private MQGetMessageOptions brokerReponseGmo_ = null;
    /// <summary>
    /// Correlation id of the outstanding report request, zero-padded to the full MQ correlation id
    /// length.
    /// </summary>
    private byte[] responseCorrelId_ = new byte[MQC.MQ_CORREL_ID_LENGTH];
    /// <summary>
    /// Set when a report is requested in a transacted session; while true, RequestResponse never
    /// asks for another report.
    /// </summary>
    private bool responseOnCommit_ = false;
    /// <summary>
    /// True from a non-transacted report request until GetBrokerResponse collects the report; it
    /// blocks further requests and enables CheckForResponse.
    /// </summary>
    private bool responseRequested_ = false;
    /// <summary>
    /// Number of publishes between report requests, taken from the connection in SetUpPubSub.
    /// </summary>
    private int responseInterval_ = 0;
    /// <summary>
    /// Half of responseInterval_ by integer division, e.g. 25 gives 12; CheckForResponse turns true
    /// once this many publishes follow a request.
    /// </summary>
    private int checkInterval_ = 0;
    /// <summary>
    /// Publishes counted since the last report request; ResponseRequested resets it to zero.
    /// </summary>
    private int publishCount_ = 0;
    /// <summary>
    /// Millisecond time at which the report-requesting message was put; the elapsed-time checks in
    /// CheckForResponse and GetBrokerResponse measure from it.
    /// </summary>
    private long responsePutTime_ = 0;
    private WmqSubscriptionEngine subscriptionEngine_ = null;

    /// <summary>
    /// Milliseconds (59000) after a request beyond which CheckForResponse asks for collection
    /// regardless of the publish count, and a missing report is tolerated.
    /// </summary>
    private const int MIN_CLEANUP_TIME = 59000;
    /// <summary>
    /// Created lazily through the subscription engine by the SessionName getter.
    /// </summary>
    private byte[] sessionName_ = null;

    /// <summary>
    /// Cleared after each successful commit or backout; set elsewhere through CommitRequired.
    /// </summary>
    private bool commitRequired_ = false;
    /// <summary>
    /// Becomes true only after SetUpPubSub finishes without throwing.
    /// </summary>
    private bool pubsubSetup_ = false;

    private bool timeSpace_ = false;
    /// <summary>
    /// Copied from the connection; a value of 1 adds the fail-if-quiescing option both when opening
    /// the report queue and in the broker get options.
    /// </summary>
    private int fiq_ = 0;

    #region Internal Constructors

    /// <summary>
    /// Builds the session from its property context: it resolves the transaction and acknowledge
    /// modes, takes or creates a queue manager, then asks it for its name, queue-sharing group and
    /// dead-letter queue. Each inquiry stands alone, so one failing does not skip the others; the
    /// first two swallow any exception, while the dead-letter inquiry catches only MQException.
    /// </summary>
    internal WmqV6Session(WmqV6Connection conn, MQSPIQueueManager qm, XmsPropertyContext propertyContext) : base(propertyContext) { 

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "ctor()");
			}

      bool transacted = propertyContext.GetBooleanProperty(XMSC.TRANSACTED);
      int acknowledgeMode= propertyContext.GetIntProperty(XMSC.ACKNOWLEDGE_MODE);
			if (tc.DebugEnabled) {
				Tr.Debug(tc, "ctor() : conn = "      + ((conn != null) ? "<non-null>" : "<null>")
				                 + ", qm = "         + ((qm   != null) ? "<non-null>" : "<null>"));
										 
				Tr.Debug(tc, "ctor() : transacted = " + transacted.ToString() 
				                 + ", ackMode = "    + acknowledgeMode.ToString());
			}

			// Assigned before the queue manager is resolved, because CreateQueueManager and the
			// Connection property used by the inquiries both read conn_.
			conn_ = conn;

      // resolve ack modes
			transacted_ = transacted;
			// A transacted session ignores the configured acknowledge mode entirely.
			if (transacted_) {
				ackMode_ = AcknowledgeMode.SessionTransacted;
			} else {
				// Enum.ToObject converts the integer without any range check.
				ackMode_ = (AcknowledgeMode) Enum.ToObject(typeof(AcknowledgeMode), acknowledgeMode);
			}

      // A queue manager passed in is used directly; otherwise the connection creates one. The null
      // checks below cover the case where none is obtained.
      if (qm != null) {
      	queueManager_ = qm;
      } else {
        queueManager_ = conn_.CreateQueueManager();
      }

      fiq_ = conn_.Fiq;

      // resolve the qmgr name
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "ctor() : Resolving QMName");
      }
      if (queueManager_ != null) {
      	try {
      		const int ATTR_COUNT = 1;
      		// One selector in, one character value out; Inquire writes the value into the byte
      		// buffer.
      		int[] getMQAttrs = new int[ATTR_COUNT];
      		getMQAttrs[0] = MQC.MQCA_Q_MGR_NAME;

      		int[] getMQCounts = new int[ATTR_COUNT];
      		// Buffer sized for the queue manager name; MQ returns character attributes
      		// blank-padded, hence the Trim below.
      		byte[] getMQValueBuf = new byte[48];
      		queueManager_.Inquire(getMQAttrs, getMQCounts, getMQValueBuf);

          // Decoded with the encoding for the connection's queue manager CCSID, so the name
          // matches what the queue manager stores.
          resolvedQmName_ = Connection.WmqQmgrCcsidAsEncoding.GetString(getMQValueBuf).Trim();
      	} catch {
        	// Any inquiry failure falls back to the name of the connection's initial queue
        	// manager.
        	resolvedQmName_ = Connection.InitialQueueManager.Name;
      	}
			}
			else if (conn_.QueueManagerName != null) {
				// With no queue manager object, the name comes straight from the connection and
				// may stay null.
				resolvedQmName_ = conn_.QueueManagerName;
			}
			if (tc.DebugEnabled) {
				Tr.Debug(tc, "ctor() : Resolved QMName = " + resolvedQmName_);
			}
			
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "ctor() : Resolving QSGName");
      }
      if (queueManager_ != null) {
      	try {
      		const int ATTR_COUNT = 1;
      		int[] mqAttrs = new int[ATTR_COUNT];
      		mqAttrs[0] = MQC.MQCA_QSG_NAME;

      		int[] mqCounts = new int[ATTR_COUNT];
      		// Buffer sized by the library's queue-sharing-group name length constant.
      		byte[] mqValueBuf = new byte[MQC.MQ_QSG_NAME_LENGTH];
      		queueManager_.Inquire(mqAttrs, mqCounts, mqValueBuf);

          resolvedQSGName_ = Connection.WmqQmgrCcsidAsEncoding.GetString(mqValueBuf).Trim();
          
      	} catch {
      		if (tc.DebugEnabled) {
        	  Tr.Debug(tc, "ctor() : Setting QSGName to null");
        	 }
        	// A failure leaves the group name null rather than failing session creation.
        	resolvedQSGName_ = null;
      	}
			} else {
        resolvedQSGName_ = null;
        if (tc.DebugEnabled) {
          Tr.Debug(tc, "ctor() : No qmgr, setting QSGName to null");
        }
			}
			if (tc.DebugEnabled) {
				Tr.Debug(tc, "ctor() : Resolved QSGName = " + resolvedQSGName_);
			}

      // resolve the DLQ
      if (queueManager_ != null) {
      	try {
      		const int ATTR_COUNT = 1;
      		int[] attrList = new int[ATTR_COUNT];
      		attrList[0] = MQC.MQCA_DEAD_LETTER_Q_NAME;

      		int[] countList = new int[ATTR_COUNT];
      		byte[] valueBuf = new byte[48];
      		queueManager_.Inquire(attrList, countList, valueBuf);

      		// A blank result means no dead-letter queue is defined, so deadLetterQueue_ stays
      		// null.
      		string dlq = Connection.WmqQmgrCcsidAsEncoding.GetString(valueBuf).Trim();
      		if (tc.DebugEnabled) {
      			Tr.Debug(tc, "ctor() : returned from inquire, dlq = '" + dlq + "'");
      		}
      		if (dlq != string.Empty) {
      			deadLetterQueue_ = dlq;
      		}
      	} catch (MQException e) {
      		// nop, can't set the DLQ due to qmgr connectivity issues.
      		if (tc.DebugEnabled) {
      			Tr.Debug(tc, "ctor() : qm.Inquire threw " + e);
      		}
      		// assigned to null anwyay, no need to do anything else
      	}
      }

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "ctor()");
			}
		}

    /// <summary>
    /// Finalizer path: closes the session if it is still open. It passes false so
    /// GC.SuppressFinalize is skipped, and it traces rather than rethrows, so nothing escapes onto
    /// the finalizer thread.
    /// </summary>
    ~WmqV6Session() {
      try {
        Dispose(false); // false means we haven't explicitly closed the session
      } catch (Exception e) {
        if (tc.DebugEnabled) {
          Tr.Exception(tc, e);
        }
      }
    }

    #endregion Internal Constructors

    #region ProviderSession Members

    /// <summary>
    /// Rejects a null or non-WMQ destination with a consumer-create-failed exception. The first
    /// topic consumer of the session triggers SetUpPubSub with cleanup.
    /// </summary>
    public ProviderMessageConsumer CreateConsumer(ProviderDestination dest,
																 string selector,
                                 bool noLocal,
                                 XmsPropertyContext propContext) {
	
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CreateConsumer(Destination, Selector, noLocal,propContext)");
			}

      // Every create method throws IllegalStateException when no queue manager was obtained.
      CheckNonNullQueueManager();

      if ((dest == null) || !(dest is WmqDestination)) {
        ThrowConsumerCreateFailed(dest);
      }

      // Pub/sub is set up lazily, so a session that only uses queues never opens the broker report
      // queue.
      if (dest.IsTopic && !PubSubSetup) {
        SetUpPubSub(true);
      }

      WmqV6MessageConsumer newConsumer = new WmqV6MessageConsumer(dest, this, selector, noLocal, propContext);

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "CreateConsumer(Destination, Selector, noLocal)");
			}

			return newConsumer;
		}

		public ProviderMessageProducer CreateProducer(ProviderDestination dest,
																	  XmsPropertyContext propContext) {
	
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CreateProducer(Destination)");
			}

      CheckNonNullQueueManager();

      // A null destination is accepted here; only a non-WMQ destination is rejected.
      if ((dest != null) && !(dest is WmqDestination)) {
        ThrowProducerCreateFailed(dest);
      }

      WmqV6MessageProducer newProducer = new WmqV6MessageProducer(dest, this,propContext);

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "CreateProducer(Destination)");
			}

			return newProducer;
		}

		public ProviderQueueBrowser CreateBrowser(ProviderDestination queue,
									 			  							string selector,
    								 								 	  XmsPropertyContext propContext) {
	
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CreateBrowser(Destination, Selector)");
			}

      CheckNonNullQueueManager();

      // Browsing needs a queue: a null or non-queue destination throws
      // InvalidDestinationException.
      if ((queue == null) || !(queue.IsQueue)) {
        ThrowDestNameInvalid(queue);
      }

      WmqV6QueueBrowser newQueueBrowser = new WmqV6QueueBrowser(queue, selector, this, xmsPropertyContext);

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "CreateBrowser(Destination, Selector)");
			}

			return newQueueBrowser;
		}

		public ProviderDestination CreateTemporaryDestination(int destType,
																		XmsPropertyContext propertyContext) {
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CreateTemporaryDestination(destType,propertyContext)");
			}

			// The connection owns temporary destinations, so creation is delegated without any
			// session-state check.
			WmqDestination tempDest = conn_.CreateTemporaryDestination(destType,propertyContext);

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "CreateTemporaryDestination(destType,propertyContext)");
			}

			return tempDest;
		}

		public void LoadMessageReference(ProviderMessageReference messageReference) {
			// Not doing or supporting any quiesce management today
		}

		public ProviderMessageReference RecreateMessageReference(byte[] flatMR,
																  ProviderDestination destination) {
			// Not supporting this yet
			return null;
		}

		public string GetDestinationURI(byte[] flatMR) {
			// Not supporting this yet
			return null;
		}

    /// <summary>
    /// Delegates to the subscription engine. When pub/sub has never been set up there is no engine
    /// and the call does nothing; failures are traced and rethrown unchanged.
    /// </summary>
    public void DeleteDurableSubscriber(string subName) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "DeleteDurableSubscriber(" + subName + ")");
			}

    	try {
    		if (subscriptionEngine_ != null) {
    			subscriptionEngine_.DurableUnsubscribe(this, subName);
    		}
    	} 
			catch (Exception e) {
        if (tc.DebugEnabled) {
        	Tr.Exception(tc, e);
      	}

				if (tc.EntryEnabled) {
					Tr.Exit(tc, "DeleteDurableSubscriber(" + subName + ") via exception");
				}
				throw;
    	}

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "DeleteDurableSubscriber(" + subName + ")");
			}
    }

		/// <summary>
		/// Validates the destination and the subscription name before setting up pub/sub, then
		/// builds the consumer with the constructor that also takes the subscription name.
		/// </summary>
		public ProviderMessageConsumer CreateDurableSubscriber(ProviderDestination dest,
                                                             string subscription,
																		 string selector,
                                                 bool noLocal,
                                                 XmsPropertyContext propertyContext) {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal)");
			}

      CheckNonNullQueueManager();

      // Temporary topics are rejected; temporary queues pass this test.
      if ((dest == null)
         || (dest.IsTemporary && dest.IsTopic)) {
        ThrowDestNameInvalid(dest);
      }

      // A null, empty or whitespace-only name fails with InvalidDestinationException.
      if ((subscription == null) || (subscription.Trim() == "")) {
      	if (tc.DebugEnabled) {
        	Tr.Debug(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal) : subscription is null or empty");
      	}
        ThrowSubNameInvalid();
      }

      if (!PubSubSetup) {
        SetUpPubSub(true); // do the cleanup work
      }

      WmqV6MessageConsumer newSubscriber = new WmqV6MessageConsumer(dest, this, subscription, selector, noLocal, true, propertyContext);

			if (tc.EntryEnabled) {
				Tr.Exit(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal)");
			}

			return newSubscriber;
		}

		/// <summary>
		/// Commits only in transacted or client-acknowledge sessions; under auto or dups-ok it
		/// returns without touching the queue manager. fromOnMessage is not consulted.
		/// </summary>
		public void Commit(bool fromOnMessage)
		{
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "Commit()");
			}

      try {
			  // Raise exception when called against transacted or client acknowledge
      	if (!transacted_ && (ackMode_ != AcknowledgeMode.ClientAcknowledge)) {
      	     Tr.Debug(tc, "Non transacted session and not client acknowledge mode. Hence returning..");
				return;
			}
      	CommitTransaction();
      } finally {
  			if (tc.EntryEnabled) {
  				Tr.Exit(tc, "Commit()");
  			}
      }
		}

		/// <summary>
		/// Backs out the queue manager's unit of work without checking the acknowledge mode;
		/// fromOnMessage is not consulted.
		/// </summary>
		public void Rollback(bool fromOnMessage) {
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "Rollback()");
			}

      try {
      	RollbackTransaction();
      } finally {
  			if (tc.EntryEnabled) {
  				Tr.Exit(tc, "Rollback()");
  			}
      }
		}

    #endregion ProviderSession Members

    #region Package-scope Methods

    /**
     * Acknowledges for this session.
     */
    /* package */ internal void _AcknowledgeInternal() {

			if (tc.EntryEnabled) {
				Tr.Entry(tc, "_AcknowledgeInternal");
			}
      // Acknowledging means committing the queue manager's unit of work, so a transacted session
      // gets an IllegalStateException instead.
      if (transacted_) {
        ThrowSessionTransacted();
      }

      // This has to be before checkNotclosed()
      if (!CallingFromOnMessage()
          && IsClosed) {
        // Reached only off a listener thread: a listener acknowledging inside OnMessage gets
        // through even if the session has meanwhile closed.
        ThrowSessionClosed();
      }
      CheckNonNullQueueManager();
			try {
				// The commit covers all work in the current unit of work under this queue manager,
				// not just the message being acknowledged.
				CommitTransaction();
				if (ackMode_ == AcknowledgeMode.ClientAcknowledge)
					CommitRequired = false;
				return;
			} catch (Exception e) { 
				if(tc.DebugEnabled){ Tr.Exception(tc, e);	}
				throw;
			}
			finally {
  			if (tc.EntryEnabled) {
  				Tr.Exit(tc, "_AcknowledgeInternal");
  			}
			}
    }

    /**
     * Called by the connection to determine if
     * the thread executing this method call is
     * currently within an OnMessage.
     * This is important to determine as, if this method
     * returns true,the thread may not run authentication
     * and as a consequence,any method it directly calls
     * that accesses any queue manager connection services 
     * will fail.
    */
    internal bool CallingFromOnMessage() {

    	// False when no async helper exists; otherwise the result is the helper's own
    	// CallingFromOnMessage answer.
    	bool rc = false;
      try {
        if (tc.EntryEnabled) {
          Tr.Entry(tc, "CallingFromOnMessage()");
        }
        // Held so that the check does not overlap with AddAsynchronousListener creating or
        // replacing the helper.
        lock(asyncHelperLock_) {
      	  if ((asyncHelper_ != null) && (asyncHelper_.CallingFromOnMessage())) {
      		  rc = true;
      	  }
        }
        if (tc.DebugEnabled) {
          Tr.Debug(tc, "CallingFromOnMessage() : return value = " + rc.ToString());
        }
      } finally {
        if (tc.EntryEnabled) {
          Tr.Exit(tc, "CallingFromOnMessage()");
        }
      }
	    return rc;
    }

    public void Start() {
    	if (tc.EntryEnabled) {
    	  Tr.Entry(tc, "Start()");
    	}

    	// A closed session cannot be restarted. Otherwise, setting State wakes every thread
    	// blocked in the WaitForSessionToStart methods.
    	if (IsClosed) {
    	  if (tc.EntryEnabled) {
    	  	Tr.Exit(tc, "Start via Exception. Session is Closed.");
    	  }
        ThrowSessionClosed();
    	}

      State = WmqSessionState.Started;

    	if (tc.EntryEnabled) {
    	  Tr.Exit(tc, "Start()");
    	}
    }

    public void Stop()
    {
    	if (tc.EntryEnabled) {
    	  Tr.Entry(tc, "Stop()");
    	}

    	if (IsClosed) {
    	  if (tc.EntryEnabled) {
    	  	Tr.Exit(tc, "Stop via Exception. Session is Closed.");
    	  }
        ThrowSessionClosed();
    	}

      // Stopped makes receivers in the wait methods block again on their next check; the async
      // helper, if any, is then told through ControlAsyncServices.
      State = WmqSessionState.Stopped;

      if (asyncHelper_ != null) {
      	asyncHelper_.ControlAsyncServices();
      }

    	if (tc.EntryEnabled) {
    	  Tr.Exit(tc, "Stop()");
    	}
    }

    /// <summary>
    /// Blocks while the state is Stopped, waking on each State change or every 5 seconds to
    /// recheck. It returns once Started, and throws a session-closed IllegalStateException if the
    /// session closes or the thread is interrupted.
    /// </summary>
    internal void WaitForSessionToStartForEver() {

      if (tc.EntryEnabled) {
        Tr.Entry(tc, "WaitForSessionToStartForEver()");
      }
			if (State != WmqSessionState.Started) {
				// The state is read again on each pass, because Monitor.Wait returns on a timeout
				// or on a pulse for any state change.
				while (State == WmqSessionState.Stopped) {
					lock (stateLock_) {
						try {
							Monitor.Wait(stateLock_, 5000 /* Check every 5 seconds if session has resumed */ );
						} catch (ThreadInterruptedException e) {
						  if (tc.EntryEnabled) {
							  Tr.Exit(tc,"WaitForSessionToStartForEver() via Exception");
							}
							throw TraceSessionClosed(e);
						}
					}
				}
			}
		
			if (State == WmqSessionState.Started) {
				return;
			}

      // Since we are not being asked to check if the time has expired, we can throw an exception at this point
			if (State == WmqSessionState.Closed) {
				if (tc.DebugEnabled) {
					Tr.Debug(tc,"WaitForSessionToStartForEver() : Session is closed, throwing exception.");
				}
			  if (tc.EntryEnabled) {
				  Tr.Exit(tc,"WaitForSessionToStartForEver() via Exception");
				}
				throw TraceSessionClosed(null);
			}

      if(tc.EntryEnabled) {
        Tr.Exit(tc, "WaitForSessionToStartForEver()");
      }
    }

    /// <summary>
    /// Returns the milliseconds left of timeout once the session is Started, returns 0 if it is
    /// still Stopped when time runs out, and throws when Closed. E.g. a timeout of 10000 with a
    /// Start after 3000 ms returns about 7000; a timeout of 0 on a stopped session skips the loop
    /// and returns 0.
    /// </summary>
    internal long WaitForSessionToStart(long timeout) {

      if (tc.EntryEnabled) {
        Tr.Entry(tc, "WaitForSessionToStart(timeout)");
      }

	    long timeLeft = 0;
      long startTime = Time.CurrentTimeMillis();
      long endTime = startTime + timeout;

      long actualTime = startTime;

			if (State != WmqSessionState.Started) {
				while (State == WmqSessionState.Stopped && actualTime < endTime) {
					lock (stateLock_) {
						try {
							// Each wait uses only the remainder, so pulses for unrelated state
							// changes do not stretch the total wait past endTime.
							long newTimeout = endTime - actualTime;
							Monitor.Wait(stateLock_, TimeSpan.FromMilliseconds(newTimeout));
						} catch (ThreadInterruptedException e) {
			  			if (tc.EntryEnabled) {
				  			Tr.Exit(tc,"WaitForSessionToStart(timeout) via Exception");
							}
							throw TraceSessionClosed(e);
						}
					}
					actualTime = Time.CurrentTimeMillis();
				}
			}

			if (State == WmqSessionState.Started) {
        // Math.Max keeps the result from going negative when the last wakeup came after endTime or
        // the timeout passed in was negative.
        timeLeft = Math.Max(0, endTime - actualTime);
        if (tc.DebugEnabled) {
	        Tr.Debug(tc,"WaitForSessionToStart(timeout) : timeLeft = " + timeLeft.ToString());
        }
        if (tc.EntryEnabled) {
				  Tr.Exit(tc,"WaitForSessionToStart(timeout)");
				}
				return timeLeft;
			}

	    // Still Stopped here means the loop ended on the deadline; any other state falls through
	    // to the closed exception.
	    if (State == WmqSessionState.Stopped) {
        if (tc.DebugEnabled) {
          Tr.Debug(tc, "WaitForSessionToStart(timeout) : We ran out of time. Returning zero");
        }
        if (tc.EntryEnabled) {
          Tr.Exit(tc, "WaitForSessionToStart(timeout)");
        }
        return 0;
      }
      else {
        if (tc.DebugEnabled) {
	        Tr.Debug(tc,"WaitForSessionToStart(timeout) : Session is closed, throwing exception.");
	      }
	      if (tc.EntryEnabled) {
		      Tr.Exit(tc,"WaitForSessionToStart(timeout) via Exception");
		    }
	      throw TraceSessionClosed(null);
      }
    }

    // Section 7 if we needed to reinstantiated the asyncHelper, we will need to do all this again on the new asyncHelper
    internal void RemoveAsynchronousListener(WmqV6MessageConsumer c) {
      // Removes the consumer from the shared helper. Once the helper has no consumers left it is
      // stopped, shut down and dropped, so the next AddAsynchronousListener builds a fresh one.
      if (tc.EntryEnabled) {
        Tr.Entry(tc, "RemoveAsynchronousListener()");
      }
			// Section 7 we will remove the listener and if applicable cleanup and destroy the asyncHelper
			if (asyncHelper_ != null) {
				if (tc.DebugEnabled) {
					Tr.Debug(tc,"RemoveAsynchronousListener() : Removing consumer " + c);
				}
				asyncHelper_.RemoveAsyncConsumer(c);
				//Now we need to check to see if we can inactivate the Asyncronous Helper
				if (!asyncHelper_.HasConsumers()) {
					asyncHelper_.State = WmqAsyncState.Stopped;
					asyncHelper_.Shutdown();
					asyncHelper_ = null;
				}
			}
			else {
			  if (tc.DebugEnabled) {
				  Tr.Debug(tc, "RemoveAsynchronousListener() :  asyncHelper_ is null, cannot remove consumer.");
			  }
			}
      if (tc.EntryEnabled) {
        Tr.Exit(tc, "RemoveAsynchronousListener()");
      }
    }

    // Section 7 instead of initializing this in the constructor we will wait until it is needed to create it
    internal void AddAsynchronousListener(WmqV6MessageConsumer c) {
      // Creates the helper on first use under asyncHelperLock_ and registers the consumer. The
      // helper's thread is started only when the helper is not yet Started, so later consumers
      // join the running thread.
      if (tc.EntryEnabled) {
        Tr.Entry(tc, "AddAsynchronousListener()");
      }
			// Section 7 while locked we will check for a non-null asyncHelper_ and instantiate a new asyncHelper if needed
      lock(asyncHelperLock_) {
      	// create a new async Helper if need be
      	if (asyncHelper_ == null) {
      	  if (tc.DebugEnabled) {
						Tr.Debug(tc, "AddAsynchronousListener() : Lazy initializing new async helper");
					}
      		WmqAsynchronous a = new WmqAsynchronous(this);
      		asyncHelper_ = a;
      	}

      	// let the asyncHelper interact with queuing, 
      	// but let the session keep semantics for acknowlegement, recovery, commit, start & stop
      	asyncHelper_.AddAsyncConsumer(c);
      	
      	if (tc.DebugEnabled && asyncHelper_ != null) {
      		Tr.Debug(tc, "AddAsynchronousListener() : asyncHelper_ state = " + asyncHelper_.State.ToString());
      	}
	      // A new helper is not Started, so its first consumer starts the thread. Marking it
	      // Started before Start() and inside the lock stops a later caller from starting the same
	      // thread twice.
	      if (asyncHelper_.State != WmqAsyncState.Started) {
        	asyncHelper_.State = WmqAsyncState.Started; // mark as started since this helper has it's first consumer
	
        	if (tc.DebugEnabled && asyncHelper_ != null) {
        		Tr.Debug(tc, "AddAsynchronousListener() : asyncHelper_.AsyncThread state = " + asyncHelper_.AsyncThread.Instance.ThreadState.ToString());
        	}
					asyncHelper_.AsyncThread.Start(); // start up the thread
				}
			}
			if (tc.EntryEnabled) {
        Tr.Exit(tc, "AddAsynchronousListener()");
      }
    }

    // Section 7 need to start the cleanup process since we know that we will be dealing with topics
    internal void SetUpPubSub(bool startCleanup) {
      // The first call copies broker settings from the connection, opens the report queue, ensures
      // a subscription engine and session name, optionally starts cleanup, and builds the broker
      // get options. If opening the report queue throws, the exception propagates before
      // pubsubSetup_ is set, so a later call retries the full setup.
      if (!pubsubSetup_) {
      	
      	brokerInfo_.ControlQ							= conn_.BrokerControlQueue;
      	brokerInfo_.StreamQ	= conn_.BrokerPublishQueue;
      	brokerInfo_.BrokerPublishQueueName			= conn_.BrokerPublishQueue;
      	brokerInfo_.BrokerPublishQueueManagerName = conn_.BrokerPublishQueueManager;
      	brokerInfo_.QMName							= conn_.BrokerQueueManager;
      	brokerInfo_.BrokerVersion					= conn_.BrokerVersion;
      	brokerInfo_.NonDurableSubscriberQueueName	= conn_.BrokerNonDurableSubscriberQueue;
      	brokerInfo_.DurableSubscriberQueueName		= conn_.BrokerDurableSubscriberQueue;

     		// request a report message if it goes more than N puts without one
    		responseInterval_ = conn_.BrokerPublishAcknowledgeInterval;
    		// Integer half of the acknowledge interval; e.g. an interval of 7 gives a check
    		// interval of 3.
    		checkInterval_ = responseInterval_ / 2;

        // Opened for input with the queue's default sharing plus inquire, since reports are read
        // from it with Get.
        int repAccessQueueOptions = MQC.MQOO_INPUT_AS_Q_DEF + MQC.MQOO_INQUIRE;

        if (fiq_ == 1) {
          repAccessQueueOptions |= MQC.MQOO_FAIL_IF_QUIESCING;
        }

        try {
          // Broker reports for this session are read from the fixed queue SYSTEM.JMS.REPORT.QUEUE,
          // matched by correlation id in GetBrokerResponse.
          replyQ_ = queueManager_.AccessQueue("SYSTEM.JMS.REPORT.QUEUE", repAccessQueueOptions);
					if (subscriptionEngine_ == null) {
						subscriptionEngine_ = new WmqSubscriptionEngine(this);
					}
					if (sessionName_ == null)
						subscriptionEngine_.CreateSessionName (this);
          // Only a true argument starts the engine's cleanup; each call in this class passes true.
          if (startCleanup) {
					  subscriptionEngine_.StartCleanup();
					}
        } catch (MQException e1) {
          ThrowExceptionReceived(new Object[] { e1, "WmqV6Session.SetupPubSub" }, e1, null);
        }

        brokerReponseGmo_ = new MQGetMessageOptions();
        // Gets block by default; GetBrokerResponse may drop the wait flag for one get, and its
        // finally block restores it.
        brokerReponseGmo_.Options = MQC.MQGMO_WAIT;

        // Check if the WmqQueueManager instance is connected to a new version 7 queue manager 
        if (queueManager_.CommandLevel >= MQC.MQCMDL_LEVEL_700) {
		  	  // Queue managers at command level 700 or above also get MQGMO_PROPERTIES_IN_HANDLE
		  	  // added to the report get options.
		  	  brokerReponseGmo_.Options += MQC.MQGMO_PROPERTIES_IN_HANDLE;
  			}
        brokerReponseGmo_.WaitInterval = brokerTimeout_;
        
        if (fiq_ == 1) {
          brokerReponseGmo_.Options |= MQC.MQGMO_FAIL_IF_QUIESCING;
        }
      } else {
        // Repeat calls only redo the engine, session-name and cleanup steps; the broker settings,
        // report queue and get options are left as they are.
        if (subscriptionEngine_ == null) {
          subscriptionEngine_ = new WmqSubscriptionEngine(this);
        }
				if (sessionName_ == null)
					subscriptionEngine_.CreateSessionName (this);
				if (startCleanup) {
				  subscriptionEngine_.StartCleanup();
				}
      }

      pubsubSetup_ = true;
    }

    #region Broker Related Functionality

    /// <summary>
    /// Counts one publish and returns true when the caller should ask the broker for a report. That
    /// requires no report outstanding or pending on commit, and at least responseInterval_
    /// publishes since the last request; e.g. with an interval of 10, the tenth publish after a
    /// collected request returns true.
    /// </summary>
    internal bool RequestResponse() {
      if (tc.EntryEnabled) {
        Tr.Entry(tc, "RequestResponse()");
      }

      try {
        publishCount_ += 1;
        if (tc.DebugEnabled) {
          Tr.Debug(tc, "RequestResponse() : Publish count is " + publishCount_.ToString());
        }

        if (!responseRequested_ && !responseOnCommit_ && (publishCount_ >= responseInterval_)) {
          if(tc.DebugEnabled) {
            Tr.Debug(tc, "RequestResponse() : returning true");
          }
          return true;
        }
        if(tc.DebugEnabled) {
          Tr.Debug(tc, "RequestResponse() : returning false");
        }
        return false;
      } finally {
        if (tc.EntryEnabled) {
          Tr.Exit(tc, "RequestResponse()");
        }
      }
    }


    /// <summary>
    /// Records that a report was requested, with its put time and correlation id. A non-transacted
    /// session sets responseRequested_ for CheckForResponse, while a transacted one sets
    /// responseOnCommit_, which suppresses further requests. Either way the publish count restarts
    /// at zero.
    /// </summary>
    internal void ResponseRequested(long putTime, byte[] correlId) {
      if (tc.EntryEnabled) {
        Tr.Entry(tc, "ResponseRequested()");
      }

      if (!transacted_) {
        responseRequested_ = true;
        responsePutTime_ = putTime;
      } else {
        responseOnCommit_ = true;
      }

      // The id is copied to the start of the fixed buffer and the rest is zero-filled, so a
      // shorter id leaves no stale bytes from an earlier request; an id longer than the buffer
      // makes CopyTo throw.
      correlId.CopyTo(responseCorrelId_, 0);
      for (int i=correlId.Length;i<responseCorrelId_.Length;i++) {
        responseCorrelId_[i] = (byte) 0x00;
      }
      if(tc.DebugEnabled) {
        Tr.Debug(tc, "ResponseRequested() : Setting the response CorrelationID to " + Encoding.UTF8.GetString(responseCorrelId_));
      }
      
      publishCount_ = 0;

      if (tc.EntryEnabled) {
        Tr.Exit(tc, "ResponseRequested()");
      }
    }

    /// <summary>
    /// True only while a non-transacted report is outstanding and either publishCount_ has reached
    /// checkInterval_ or more than MIN_CLEANUP_TIME ms have passed since the put. E.g. with
    /// checkInterval_ 5, the fifth counted publish after the request returns true.
    /// </summary>
    internal bool CheckForResponse {
      get {
        if (tc.EntryEnabled) {
          Tr.Entry(tc, "CheckForResponse()");
        }

        if (tc.DebugEnabled) {
          Tr.Debug(tc, "CheckForResponse() : Publish count = "    + publishCount_.ToString()
                                      + ", checkInterval = "      + checkInterval_.ToString());
        }

        try {
          if (responseRequested_) {
            if (publishCount_ >= checkInterval_) {
              if(tc.DebugEnabled) {
                Tr.Debug(tc, "CheckForResponse() : returning true");
              }
              return true;
            }
            else if (Time.CurrentTimeMillis() - responsePutTime_ > MIN_CLEANUP_TIME) {
              if(tc.DebugEnabled) {
                Tr.Debug(tc, "CheckForResponse() : returning true. MIN_CLEANUP_TIME.");
              }
              return true;
            }
          }
          if(tc.DebugEnabled) {
            Tr.Debug(tc, "CheckForResponse() : returning false");
          }
          return false;
        } finally {
          if (tc.EntryEnabled) {
            Tr.Entry(tc, "CheckForResponse()");
          }
        }
      }
    }

    /// <summary>
    /// Reads one report from replyQ_ into response. An immediate response waits the full
    /// brokerTimeout_, while a deferred one matches the saved correlation id and waits only what is
    /// left of brokerTimeout_ since the put.
    /// </summary>
    internal void GetBrokerResponse(MQMessage response, bool immediateResponse) {
      if (tc.EntryEnabled) {
        Tr.Entry(tc, "GetBrokerResponse()");
      }

      // If we're in request response mode then we will require the report message
      // for immediate control messages (deregister) otherwise it is down
      // to the checkForResponse code to request a report.

      int elapsedTime = 0;
      if (immediateResponse) {
        // For an immediate response the caller passes the message it sent, and that message's id
        // becomes the correlation id the report must carry.
        response.CorrelationId = response.MessageId;
        brokerReponseGmo_.WaitInterval = brokerTimeout_;
      }  else {
        response.CorrelationId = responseCorrelId_;
        // Cleared before the get, so the request counts as collected even if the get then fails.
        responseRequested_ = false;
        // E.g. with brokerTimeout_ at 120000, a put 30000 ms ago gives a wait of 90000 ms, and a
        // put 130000 ms ago drops the wait flag so the get does not block.
        elapsedTime = (int)(Time.CurrentTimeMillis() - responsePutTime_);
        if(tc.DebugEnabled) {
          Tr.Debug(tc, "GetBrokerResponse() : Elapsed time is " + elapsedTime.ToString());
        }

        if (elapsedTime < brokerTimeout_) {
          brokerReponseGmo_.WaitInterval = (int)(brokerTimeout_ - elapsedTime);
        } else {
          brokerReponseGmo_.Options &= ~MQC.MQGMO_WAIT; // don't wait this time, the cleanup will take care of it
          brokerReponseGmo_.WaitInterval = 0;
        }
      }
      // Matching is on correlation id alone; MQMI_NONE stops the get from also filtering by
      // message id.
      response.MessageId = MQC.MQMI_NONE;
      try {
        replyQ_.Get(response, brokerReponseGmo_);
      } catch (MQException e) {
        if (!immediateResponse) {
 	        // A missing report more than MIN_CLEANUP_TIME after the put is taken as already
 	        // handled by cleanup and ignored. Any other failure becomes a NO_BROKER_RESPONSE
 	        // XMSException linked to the MQException.
 	        if ((e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
            && elapsedTime > MIN_CLEANUP_TIME) {
            if (tc.DebugEnabled) {
              Tr.Debug(tc, "GetBrokerResponse() : No Report message available - assuming cleanup beat us to it");
            }
          }
          else {
            if (tc.DebugEnabled) {
              Tr.Exception(tc, e);
            }
            XMSException exc = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "NO_BROKER_RESPONSE_CWSMQ0074", new Object[0], e, null, null, "XMS_WMQ_105");
            exc.LinkedException = e;
            if (tc.DebugEnabled) {
              Tr.Exception(tc, exc);
            }
	          if (tc.EntryEnabled) {
		          Tr.Exit(tc, "GetBrokerResponse via Exception");
		        }
            throw exc;
          }
        } else {
          // Immediate responses have no tolerance: any get failure is wrapped and thrown.
          if (tc.DebugEnabled) {
            Tr.Exception(tc, e);
          }
          XMSException exc = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "NO_BROKER_RESPONSE_CWSMQ0074", new Object[0], e, null, null, "XMS_WMQ_106");
          exc.LinkedException = e;
          if (tc.DebugEnabled) {
            Tr.Exception(tc, exc);
          }
	        if (tc.EntryEnabled) {
		        Tr.Exit(tc, "GetBrokerResponse via Exception");
		      }
          throw exc;
        }
      } finally {
        // Restores a blocking get with the full timeout whatever the outcome, because the deferred
        // path may have removed the wait flag or shortened the interval.
        brokerReponseGmo_.Options |= MQC.MQGMO_WAIT;
        brokerReponseGmo_.WaitInterval = brokerTimeout_;
      }

      // At this stage we have a message
 
      if (tc.EntryEnabled) {
        Tr.Exit(tc, "GetBrokerResponse()");
      }
    }
    #endregion

		#endregion Package-scope Methods

    #region Properties

    internal WmqV6Connection Connection {
      get {
        return conn_;
      }
    }

    /// <summary>
    /// Returns this session's acknowledge mode.
    /// </summary>
    public AcknowledgeMode AcknowledgeMode
    {
      // Throws once the session is closed; before that it returns the mode fixed at construction.
      get {
        AcknowledgeMode ackMode;
    		try {
    			if (tc.EntryEnabled) {
    				Tr.Entry(tc, "AcknowledgeMode.set()");
    			}

    			if (tc.DebugEnabled) {
    				Tr.Debug(tc, "AcknowledgeMode.get(): ackMode_ = " + ackMode_.ToString());
    			}
    			CheckNotClosed();
    			ackMode = ackMode_;
    		} finally {
    			if (tc.EntryEnabled) {
    				Tr.Exit(tc, "AcknowledgeMode.set()");
    			}
    		}
        return ackMode;
      }
      set
      {
    		try {
    			if (tc.EntryEnabled) {
    				Tr.Entry(tc, "AcknowledgeMode.set()");
    			}

    			if (tc.DebugEnabled) {
    				Tr.Debug(tc, "AcknowledgeMode.set() value = " + value.ToString());
    			}
          // Read-only: setting the mode always throws NotSupportedException.
          throw XMSErrUtils.NewException(typeof(NotSupportedException),
                                          "SESSION_PROP_READONLY_CWSMQ0070",
                                          new Object[] { "AcknowledgeMode" },
                                          null, this, tc, null);
    		} finally {
    			if (tc.EntryEnabled) {
    				Tr.Exit(tc, "AcknowledgeMode.set()");
    			}
    		}
      }
    }

    /// <summary>
    /// Returns true if this session is closed.
    /// </summary>
    internal bool IsClosed
    {
      get {
        return (State == WmqSessionState.Closed);
      }
    }
    internal byte[] SessionName {

      get {
      	
    		// Created on first read through the subscription engine, which exists only after
    		// SetUpPubSub; later reads return the cached array.
    		if (sessionName_ != null) {
    			return sessionName_;
    		} else {
      		if (tc.DebugEnabled) {
      			Tr.Debug(tc, "SessionName.Get() : Creating a session Name");
      		}
    			sessionName_ = subscriptionEngine_.CreateSessionName(this);
    			return sessionName_;
    		}
      }
      set {
    		sessionName_ = value;
      }
    }

    /// <summary>
    /// Returns true if this session is transacted.
    /// </summary>
    public bool Transacted
    {
      get
      {
        // Like AcknowledgeMode, the getter throws once the session is closed and the setter always
        // throws.
        CheckNotClosed();
        return transacted_;
      }
      set {
        throw XMSErrUtils.NewException(typeof(NotSupportedException), 
                                        "SESSION_PROP_READONLY_CWSMQ0070", 
                                        new Object[] { "Transacted" }, 
                                        null, this, tc, null);
      }
    }

    internal MQSPIQueueManager QueueManager {
      get {
        return queueManager_;
      }
    }
    internal bool PubSubSetup {
      get {
        return (pubsubSetup_);
      }
    }
    internal bool CommitRequired {
      get {
        return (commitRequired_);
      }
      set {
        commitRequired_ = value;
      }
    }

    internal int Fiq {
      get {
        return fiq_;
      }
    }

    internal string ResolvedQmName {
      get {
        return resolvedQmName_;
      }
    }

    // So that the message producer can use it for adding the DLQ header.
    internal string DeadLetterQueue {
      get {
        return deadLetterQueue_;
      }
      set {
        deadLetterQueue_ = value;
      }
    }


		// So that the message consumer can use it for non-blocking receive
		internal int BrokerTimeout {
			get {
				return brokerTimeout_;
			}
		}

    // internal methods for pub/sub broker integration
    internal MQQueue ReplyQ {
      get {
        return replyQ_;
      }
      set {
        replyQ_ = value;
      }
    }
     
		internal int ResponseInterval {
			get {
				return responseInterval_;
			}
		}

    internal WmqSubscriptionEngine SubscriptionEngine {
      get {
        return subscriptionEngine_;
      }
    }

		internal BrokerConnectionInfo BrokerInfo {
			get {
				return brokerInfo_;
			}
		}

    #endregion Properties

    #region CreateMessage methods

    /// <summary>
    /// Creates a text message.
    /// </summary>
    /// <returns>The text message as a WmqMessage.</returns>
    /// <exception cref="XMSException">
    /// Corresponds to any XMS exception.
    /// </exception>
    public WmqMessage CreateTextMessage() {

  		if (tc.EntryEnabled) {
  			Tr.Entry(tc, "CreateTextMessage()");
  		}
      // Each create method checks only that the session is open and returns a new, empty message
      // of the matching type; the queue manager is not contacted.
      CheckNotClosed();
  		if (tc.EntryEnabled) {
  			Tr.Exit(tc, "CreateTextMessage()");
  		}
      return new WmqTextMessage();
    }

    /// <summary>
    /// Creates a bytes message.
    /// </summary>
    /// <returns>The bytes message as a WmqMessage.</returns>
    /// <exception cref="XMSException">
    /// Corresponds to any XMS exception.
    /// </exception>
    public WmqMessage CreateBytesMessage() {
    
  		if (tc.EntryEnabled) {
  			Tr.Entry(tc, "CreateBytesMessage()");
  		}
  		CheckNotClosed();
  		if (tc.EntryEnabled) {
  			Tr.Exit(tc, "CreateBytesMessage()");
  		}
      return new WmqBytesMessage();
    }

    /// <summary>
    /// Creates an object message.
    /// </summary>
    /// <returns>The object message as a WmqMessage.</returns>
    /// <exception cref="XMSException">
    /// Corresponds to any XMS exception.
    /// </exception>
    public WmqMessage CreateObjectMessage() {
  		if (tc.EntryEnabled) {
  			Tr.Entry(tc, "CreateObjectMessage()");
  		}
  		CheckNotClosed();
  		if (tc.EntryEnabled) {
  			Tr.Exit(tc, "CreateObjectMessage()");
  		}
      return new WmqObjectMessage();
    }

    /// <summary>
    /// Creates a plain old message.
    /// </summary>
    /// <returns>The plain message as a WmqMessage.</returns>
    /// <exception cref="XMSException">
    /// Corresponds to any XMS exception.
    /// </exception>
    public WmqMessage CreateMessage() {
  		if (tc.EntryEnabled) {
  			Tr.Entry(tc, "CreateMessage()");
  		}
  		CheckNotClosed();
  		if (tc.EntryEnabled) {
  			Tr.Exit(tc, "CreateMessage()");
  		}
      // WmqNullMessage is the message type returned for a plain CreateMessage.
      return new WmqNullMessage();
    }

    /// <summary>
    /// Creates a map message.
    /// </summary>
    /// <returns>The map message as a WmqMessage.</returns>
    /// <exception cref="XMSException">
    /// Corresponds to any XMS exception.
    /// </exception>
    public WmqMessage CreateMapMessage() {
  		if (tc.EntryEnabled) {
  			Tr.Entry(tc, "CreateMapMessage()");
  		}
  		CheckNotClosed();
  		if (tc.EntryEnabled) {
  			Tr.Exit(tc, "CreateMapMessage()");
  		}
      return new WmqMapMessage();
    }

    /// <summary>
    /// Creates a stream message.
    /// </summary>
    /// <returns>The stream message as a WmqMessage.</returns>
    /// <exception cref="XMSException">
    /// Corresponds to any XMS exception.
    /// </exception>
    public WmqMessage CreateStreamMessage() {
  		if (tc.EntryEnabled) {
  			Tr.Entry(tc, "CreateStreamMessage()");
  		}
  		CheckNotClosed();
  		if (tc.EntryEnabled) {
  			Tr.Exit(tc, "CreateStreamMessage()");
  		}
      return new WmqStreamMessage();
    }
    #endregion CreateMessage methods

    #region Close
    /// <summary>
    /// Closes this session. This method can be safely called concurrently by 
    /// multiple threads.
    /// </summary>
    /// <exception cref="XMSException">
    /// Standard exception.
    /// </exception>
    public void Close()
    {
    	if (tc.EntryEnabled) {
    		Tr.Entry(tc, "Close");
    	}
      // Close and Dispose both end in Dispose(true), so a second call finds the state Closed and
      // skips the close work.
      Dispose();
    	if (tc.EntryEnabled) {
    		Tr.Exit(tc, "Close");
    	}
    }
    #endregion Close

    #region Dispose
    /// <summary>
    /// Closes this session. This method can be safely called concurrently by 
    /// multiple threads.
    /// </summary>
    /// <exception cref="XMSException">
    /// Standard exception.
    /// </exception>
    public void Dispose()
    {
      Dispose(true); // true means we have explicitly closed the session
    }
    #endregion Dispose

    #region internal Dispose(bool)
    /// <summary>
    /// Runs the close sequence only while the state is not Closed. It first tidies pub/sub:
    /// stopping asynchronous delivery, collecting any outstanding report, and closing the report
    /// queue and subscription engine. Then it marks the session Closed, shuts the async helper,
    /// ends the unit of work by mode, disconnects its queue manager if needed, and removes itself
    /// from the connection.
    /// </summary>
    private void Dispose(bool disposing) {

    	if (tc.EntryEnabled) {
    		Tr.Entry(tc, "Dispose(bool)");
    	}

      try {
        if (State != WmqSessionState.Closed) {
          if (PubSubSetup) {
          	if (tc.DebugEnabled) {
              Tr.Debug(tc, "Dispose(bool): PubSubSetup : Closing Pub/Sub items.");
            }

            // if for whatever reason we are still async, call the stop to clear backed out active consumers off and leave them uncommitted
            // the async helper will never stop on it's own, the only thing that will cause automatic termination of the async helper
            // is when all of it's consumers are removed.
            if ((State == WmqSessionState.Started) && IsAsynchronous) {
              try {
                // Errors from Stop are only traced, so the rest of the close still runs.
                Stop();
              } catch (Exception e) {
      	        if (tc.DebugEnabled) {
                  Tr.Debug(tc, "Dispose(bool): PubSubSetup : Explicit stop threw an exception.");
      	          Tr.Exception(tc, e);
      	        }
      	      }
            }

            if (replyQ_ != null ) {
              if (responseRequested_) {
                try {
                  MQMessage m = new MQMessage();
                  // Collects an outstanding deferred report, waiting at most the rest of
                  // brokerTimeout_ since the put; errors are traced and ignored.
                  GetBrokerResponse(m, false); // don't wait for response
                } catch (Exception e) {
                  if (tc.DebugEnabled) {
                    Tr.Debug(tc, "Dispose(bool): PubSubSetup : GetBrokerResponse threw an exception.");
                    Tr.Exception(tc, e);
                  }
                }
              }
              try {
                // The IsOpen check avoids closing an already closed queue; replyQ_ is nulled only
                // when closing succeeds.
                if (replyQ_.IsOpen) {
                  replyQ_.Close();
                }
                replyQ_ = null;
              } catch (Exception e) {
                if (tc.DebugEnabled) {
                  Tr.Debug(tc, "Dispose(bool): PubSubSetup : replyQ_.Close() threw an exception.");
                  Tr.Exception(tc, e);
                }
              }
            }
            if (subscriptionEngine_ != null) {
            	subscriptionEngine_.Close();
            }
          }
       
          // Setting Closed pulses stateLock_, so threads blocked in the wait methods wake and
          // throw session-closed.
          State = WmqSessionState.Closed;
          
	        // Shut down here even with consumers still registered, unlike in
	        // RemoveAsynchronousListener.
	        if (asyncHelper_ != null) {
		        asyncHelper_.Shutdown();
		        asyncHelper_ = null;
	        }
        
          // XMS - JMS:
          // Since only one receive() can be called at a time per consumer
          // we dont have to worry about blocking receives here
          // getting to the queM to call commit/rollback, consumers will get through 
          // directly, with out having to wait
          if (this.queueManager_ != null) {
            // Transacted and client-acknowledge sessions back out uncommitted work, dups-ok
            // commits what is still pending, and auto-acknowledge has nothing left to do.
            if (transacted_) {
              RollbackTransaction();
            } else {
              switch (ackMode_) {
                case AcknowledgeMode.AutoAcknowledge:
                  // Already committed - do nothing
                  break;
      						case AcknowledgeMode.DupsOkAcknowledge:
      							CommitTransaction();
                 break;
      						case AcknowledgeMode.ClientAcknowledge:
                 // The acknowledge method - will commit its work
                 // Just rollback here
                 RollbackTransaction();
                 break;
                default:
                  break;
              }
            }

            // Reference equality with the connection's initial queue manager decides the
            // disconnect; that queue manager is left connected.
            if (queueManager_ == Connection.InitialQueueManager) {
              if (tc.DebugEnabled) {
                Tr.Debug(tc, "Dispose(bool) : No need to disconnect from InitialQueueManager");
              }
            }
            else {
              if (tc.DebugEnabled) {
                Tr.Debug(tc, "Dispose(bool) : Disconnecting from QueueManager");
              }
              queueManager_.Disconnect();
            }
          }
          if (tc.DebugEnabled) {
            Tr.Debug(tc, "Dispose(bool): Removing session from connection's list.");
          }
          conn_.RemoveSession(this);
        }
      } finally {
        // Only an explicit Close or Dispose suppresses finalization; the finalizer passes false.
        if (disposing) {
      	  GC.SuppressFinalize(this);
      	}
    	  if (tc.EntryEnabled) {
    		  Tr.Exit(tc, "Dispose(bool)");
    	  }
      }
    }
    #endregion internal Dispose(bool)

    #region Transaction Control
    /// <summary>
    /// Commits the queue manager's unit of work and clears commitRequired_. An MQ warning with
    /// reason MQRC_BACKED_OUT means the work was backed out instead and becomes
    /// TransactionRolledBackException. Other MQ errors become a commit-failed XMSException, and any
    /// other exception a wrapped XMSException.
    /// </summary>
    internal void CommitTransaction()
    {
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "CommitTransaction()");
			}

      CheckNonNullQueueManager();

      try {
        queueManager_.Commit();
        commitRequired_ = false;
      }
			catch (MQException mqex)
			{
				if (mqex.CompCode == MQC.MQCC_WARNING
						&& mqex.ReasonCode == MQC.MQRC_BACKED_OUT) {
						ThrowTransactionRolledBackException(mqex);	
				}
				else {
						ThrowQMCommitFailedException(mqex);
				}
			}
			catch (Exception e) {
				ThrowExceptionReceived(new Object[] { e, "WmqV6Session.CommitTransaction" },
				              				 e,
        				               "XMS_WMQ_110");
			}
			finally {
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "CommitTransaction()");
				}
			}
    }

    /// <summary>
    /// Backs out the unit of work and clears commitRequired_; MQ errors become a rollback-failed
    /// XMSException and other exceptions a wrapped XMSException.
    /// </summary>
    internal void RollbackTransaction()
    {
			if (tc.EntryEnabled) {
				Tr.Entry(tc, "RollbackTransaction()");
			}


      CheckNonNullQueueManager();

      try {
        queueManager_.Backout();
        commitRequired_ = false;
      } catch (MQException mqex) {
				ThrowRollbackFailedException(mqex);
      } catch (Exception e) {
        ThrowExceptionReceived(new Object[] { e, "WmqV6Session.RollbackTransaction" },
									         e,
									         "XMS_WMQ_115");
      } finally {
				if (tc.EntryEnabled) {
					Tr.Exit(tc, "RollbackTransaction()");
				}
      }
    }
    #endregion Transaction Control

    #region State methods
    internal WmqSessionState State
    {
      get {
        lock (stateLock_) {
          return state_;
        }
      }
      set {
        lock (stateLock_) {
          // Values outside WmqSessionState are ignored without error; each accepted value pulses
          // every waiter on stateLock_.
          if (Enum.IsDefined(typeof(WmqSessionState), value)) {
            state_ = value;
            Monitor.PulseAll(stateLock_);
          }
        }
      }
    }

    /// <summary>
    /// Guards the message factories and the read-only property getters.
    /// </summary>
    internal void CheckNotClosed()
    {
      if (IsClosed) {
        if (tc.DebugEnabled) {
          Tr.Debug(tc, "CheckNotClosed() : Session is closed. Throwing exception.");
        }
        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                        "SESSION_CLOSED_CWSMQ0060",
                                         null, null, this, tc, null);
      }
    }

    private void CheckNonNullQueueManager()
    {
      if (queueManager_ == null) {
        if (tc.DebugEnabled) {
          Tr.Debug(tc, "CheckNotClosed() : queueManager_ is null. Throwing exception and generating FFDC report.");
        }
        throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                        "NULL_QMGR_CWSMQ0073", 
                                        null, null, this, tc, 
                                        "XMS_WMQ_100");
      }
    }

    /// <summary>
    /// True only when a helper exists, still has consumers and the session is Started; Dispose uses
    /// it to decide whether Stop is needed. State takes stateLock_ while asyncHelperLock_ is held,
    /// so code taking both locks keeps that order.
    /// </summary>
    internal bool IsAsynchronous
    {
      get {
        lock (asyncHelperLock_) {
          return (asyncHelper_ != null &&
                  asyncHelper_.HasConsumers() &&
                  State == WmqSessionState.Started );
        }
      }
    }
		
		internal bool TimeSpace {
			get { 
				return timeSpace_;
			}
			set {
				timeSpace_ = value;
			}
		}

    #endregion State methods

    #region Private Methods

    /// <summary>
    /// Builds and returns the session-closed IllegalStateException rather than throwing it, so
    /// callers write throw TraceSessionClosed(...) and the compiler sees the path end. The caught
    /// exception, if any, becomes the inner cause.
    /// </summary>
    private Exception TraceSessionClosed(Exception caughtException) {

      if (caughtException != null) {
	      if (tc.DebugEnabled) {
		      Tr.Exception(tc, caughtException);
		    }
      }

      Exception connException = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                         "SESSION_CLOSED_CWSMQ0060",
                                                         null, caughtException, this, tc, null);

      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      return connException;
    }

    /// <summary>
    /// This and the Throw helpers below build an exception through XMSErrUtils, trace it when debug
    /// is on and throw it, so a call to them never returns.
    /// </summary>
    private void ThrowTransactionRolledBackException(Exception caughtException) {
      if (caughtException != null && tc.DebugEnabled) {
        Tr.Exception(tc, caughtException);
      }
      Exception connException = XMSErrUtils.NewException(typeof(TransactionRolledBackException),
                                                         "TRANSACTION_ROLLED_BACK_CWSMQ0065",
                                                         null, caughtException, this, tc, null);

      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowQMCommitFailedException(Exception caughtException) {
      if (caughtException != null && tc.DebugEnabled) {
        Tr.Exception(tc, caughtException);
      }
      Exception connException = XMSErrUtils.NewException(typeof(XMSException),
                                                         "QM_COMMIT_FAILED_CWSMQ0066",
                                                         null, caughtException, this, tc, null);

      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowRollbackFailedException(Exception caughtException) {
      if (caughtException != null && tc.DebugEnabled) {
        Tr.Exception(tc, caughtException);
      }
      Exception connException = XMSErrUtils.NewException(typeof(XMSException),
                                                         "ROLLBACK_FAILED_CWSMQ0067",
                                                         null, caughtException, this, tc, null);

      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowSessionClosed()
    {
      throw TraceSessionClosed(null);
    }

    /// <summary>
    /// Wraps an unexpected exception as EXCEPTION_RECEIVED with the given parameters and probe id;
    /// unlike the other helpers it passes no session or trace component to the factory.
    /// </summary>
    private void ThrowExceptionReceived(Object[] messageParams, Exception caughtException, String probeId)
          {
      if (caughtException != null && tc.DebugEnabled) {
        Tr.Exception(tc, caughtException);
      }
      Exception connException = XMSErrUtils.NewException(typeof(XMSException),
                                                         "EXCEPTION_RECEIVED_CWSMQ0006", messageParams, 
                                                                caughtException, null, null, probeId);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowSessionNotTransacted() {
      Exception connException = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                         "SESSION_NOT_TRANSACTED_CWSMQ0063",
                                                         null, null, this, tc, null);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowSessionTransacted() {
      Exception connException = XMSErrUtils.NewException(typeof(IllegalStateException),
                                                        "SESSION_TRANSACTED_CWSMQ0062",
                                                        null, null, this, tc, null);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    /// <summary>
    /// A null destination is reported under the name &lt;null&gt;, here and in the two
    /// create-failed helpers.
    /// </summary>
    private void ThrowDestNameInvalid(ProviderDestination dest) {
      string destinationName = (dest == null ? "<null>" : dest.Name);
      Exception connException = XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                                              "DEST_NAME_INVALID_CWSMQ0180",
                                                              new Object[] { destinationName }, 
                                                              null, null, tc, null);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowSubNameInvalid() {
      Exception connException = XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                                              "SUBSCRIPTION_NAME_INVALID_CWSMQ0072",
                                                              new Object[] { }, 
                                                              null, null, tc, null);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowProducerCreateFailed(ProviderDestination dest) {
      string destinationName = (dest == null ? "<null>" : dest.Name);
      Exception connException = XMSErrUtils.NewException(typeof(XMSException),
                                                              "MP_CREATE_FAILED_CWSMQ0085",
                                                              new Object[] { destinationName }, 
                                                              null, null, tc, null);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }

    private void ThrowConsumerCreateFailed(ProviderDestination dest) {
      string destinationName = (dest == null ? "<null>" : dest.Name);
      Exception connException = XMSErrUtils.NewException(typeof(XMSException),
                                                              "MC_CREATE_FAILED_CWSMQ0108",
                                                              new Object[] { destinationName }, 
                                                              null, null, tc, null);
      
      if (tc.DebugEnabled && connException != null) {
        Tr.Exception(tc, connException);
      }
      throw connException;
    }


    #endregion Private Methods

 	} // WmqV6Session class

} // namespace IBM.XMS.Client.WMQ.MqV6Impl
