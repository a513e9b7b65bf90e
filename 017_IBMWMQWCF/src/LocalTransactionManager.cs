/*
 * Serializes local transactions among contexts that share one binding. The manager holds at most
 * one promoted TransactionContext in its current slot, and each context admits one caller at a
 * time between Entry and Cancel. A context goes from Free to Active on Entry and records enlisted
 * work. It may promote itself through SetAsCurrent, which blocks until the slot is free. Commit or
 * Rollback chooses the outcome, and Complete applies it on the context's connection manager and
 * calls Cancel. A cancel that arrives during a blocked promotion is parked in cancelContext_ until
 * that promotion wakes and consumes it.
 */
using System;
using System.Threading;

namespace IBM.WMQ.WCF
{
	public class LocalTransactionManager
	{

		private static readonly TraceHelper trace_ = new TraceHelper(typeof(LocalTransactionManager));

		protected static string objectId = string.Empty;

		public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/common/LocalTransactionManager.cs";

		/// <summary>
		/// Gate for CancelSetAsCurrent. It starts signaled and each cancel takes it. It is set
		/// again either when the cancel finishes directly or when the cancelled context's
		/// SetAsCurrent consumes cancelContext_, so only one cancellation is pending at a time.
		/// </summary>
		AutoResetEvent CancelCallFreeEvent_;
		/// <summary>
		/// Signaled while the current slot may be claimed. SetAsCurrent waits on it, and a
		/// successful claim leaves it reset. ReleaseCurrent, a parked cancel or a consumed cancel
		/// sets it again.
		/// </summary>
		AutoResetEvent managerContextFreeEvent_;
		AdditionalBindingParameters bindingParameters_;
		bool enabled_;
		/// <summary>
		/// The one context promoted to the manager; null while the slot is free.
		/// </summary>
		TransactionContext currentContext_;
		/// <summary>
		/// A context whose pending promotion was cancelled before it won the slot; that context's
		/// own SetAsCurrent clears it.
		/// </summary>
		TransactionContext cancelContext_;
		object thisLock_ = new object();

		public LocalTransactionManager(AdditionalBindingParameters binding)
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("<init>LocalTransactionManager(AdditionalBindingParameters)", new object[] { binding });

			// Built as type name, '#', and the hash code in eight uppercase hex digits; a hash of
			// 255 gives '...#000000FF'.
			objectId = base.GetType() + "#" + base.GetHashCode().ToString("X8");

			// With no binding the manager stays disabled and no events are created. SetAsCurrent,
			// CancelSetAsCurrent and ReleaseCurrent each test enabled_ before touching them.
			if (binding == null)
			{
				this.enabled_ = false;
			}
			else
			{
				this.managerContextFreeEvent_ = new AutoResetEvent(true);
				this.CancelCallFreeEvent_ = new AutoResetEvent(true);
				this.bindingParameters_ = binding;
				// Even with a binding, transactions are on only when the binding reports
				// Transacted.
				this.enabled_ = this.bindingParameters_.Transacted;
			}

			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("<init>LocalTransactionManager(AdditionalBindingParameters)");


		}

		public bool IsEnabled
		{
			get
			{
				return this.enabled_;
			}
		}

		public TransactionContext CurrentContext
		{
			get { return this.currentContext_; }
		}

		internal TransactionContext CreateContext(IWmqConnectionManager wmqConnectionManager)
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("CreateContext(IWmqConnectionManager)", new object[] { wmqConnectionManager });

			// A disabled manager returns null rather than a context, so every context created here
			// starts in the Free state.
			TransactionContext tc = null;
			if (this.enabled_)
			{
				tc = new TransactionContext(this, wmqConnectionManager);
			}

			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("CreateContext(IWmqConnectionManager)", tc);
			return tc;
		}

		internal TransactionContext CreateContext(IConnectionManager xmsConnectionManager)
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("CreateContext(IConnectionManager)", new object[] { xmsConnectionManager });

			TransactionContext tc = null;
			if (this.enabled_)
			{
				tc = new TransactionContext(this, xmsConnectionManager);
			}

			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("CreateContext(IConnectionManager)", tc);
			return tc;
		}

		public void RollbackCurrentContext()
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("RollbackCurrentContext()");

			// Read once into a local so that a release on another thread between the null test and
			// the call cannot produce a null dereference.
			TransactionContext tc = currentContext_;
			if (tc != null)
			{
				tc.Rollback();
			}
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("RollbackCurrentContext()");
		}

		/// <summary>
		/// Blocks until context owns the current slot and then returns true. Returns false if a
		/// cancel for context was parked meanwhile, and returns false at once when disabled.
		/// </summary>
		bool SetAsCurrent(TransactionContext context)
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("SetAsCurrent(TransactionContext)", new object[] { context });

			bool successOrFailure = false;
			bool goAgainParallelExecution = false;

			if (this.enabled_)
			{
				do
				{
					// Ensure parallel executions is OK
					goAgainParallelExecution = false;
					// This is an auto-reset wait, so one waiter passes per signal and concurrent
					// promoters queue here.
					this.managerContextFreeEvent_.WaitOne();

					lock (thisLock_)
					{
						// Check if the current context has been cancelled
						if (this.cancelContext_ != null && (object)context == (object)this.cancelContext_)
						{
							// Consuming the parked cancel frees the cancel gate for the next
							// canceller. The slot event is re-signaled only if nobody holds the
							// slot, because the wake-up that led here was not a release.
							this.cancelContext_ = null;
							this.CancelCallFreeEvent_.Set();
							if (this.currentContext_ == null) this.managerContextFreeEvent_.Set();
							if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("SetAsCurrent(TransactionContext)", false, 1);
							return false;
						}

						// If the slot is taken, the loop waits again; the event stays reset until
						// ReleaseCurrent sets it.
						if (this.currentContext_ != null)
						{
							goAgainParallelExecution = true;
						}
						else
						{
							this.currentContext_ = context;
						}

						// Another context's cancel is parked, so the signal is passed on to let
						// that context's waiter wake and consume it. A retrying thread yields
						// first so that waiter can run.
						if (this.cancelContext_ != null)
						{
							this.managerContextFreeEvent_.Set();
							if (goAgainParallelExecution) Thread.Sleep(0);
						}

					}

				} while (goAgainParallelExecution);

				successOrFailure = true;

			}

			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("SetAsCurrent(TransactionContext)", successOrFailure, 2);
			return successOrFailure;
		}

		/// <summary>
		/// Withdraws context either from the slot it holds or from a promotion still blocked in
		/// SetAsCurrent.
		/// </summary>
		bool CancelSetAsCurrent(TransactionContext context)
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("CancelSetAsCurrent(TransactionContext)", new object[] { context });
			bool successOrFailure = false;
			if (this.enabled_)
			{
				// Ensure that no other context is attempting a concurrent cancel call
				this.CancelCallFreeEvent_.WaitOne();
				lock (thisLock_)
				{
					// If the context is current, release it from the manager's current state,
					// otherwise store a reference to it for reference in future calls to
					// SetAsCurrent with argument context.

					if ((object)context == (object)this.currentContext_)
					{
						// ReleaseCurrent takes thisLock_ again, and Monitor locks are re-entrant,
						// so this does not block.
						successOrFailure = this.ReleaseCurrent(context);

						// All done here, stop other threads from trying to cancel.
						this.CancelCallFreeEvent_.Set();
					}
					else
					{
						// Parks the cancel and wakes a SetAsCurrent waiter. The cancel gate stays
						// closed until that context's SetAsCurrent clears cancelContext_.
						this.cancelContext_ = context;
						this.managerContextFreeEvent_.Set();
						successOrFailure = true;
					}
				}
			}
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("CancelSetAsCurrent(TransactionContext)", successOrFailure);
			return successOrFailure;
		}

		/// <summary>
		/// Frees the slot only when context holds it; for any other context it returns false and
		/// changes nothing.
		/// </summary>
		bool ReleaseCurrent(TransactionContext context)
		{
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("ReleaseCurrent(TransactionContext)", new object[] { context });

			bool successOrFailure = false;
			if (this.enabled_)
			{
				lock (thisLock_)
				{
					if ((object)context == (object)this.currentContext_)
					{
						this.currentContext_ = null;
						managerContextFreeEvent_.Set();
						successOrFailure = true;
					}
				}
			}
			if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("ReleaseCurrent(TransactionContext)", successOrFailure);
			return successOrFailure;
		}

		public class TransactionContext
		{

			enum ContextState
			{
				Disabled,
				Free,
				Active,
				WaitingPromotion,
				Promoted,
				Closed
			}

			enum TransactionState
			{
				None,
				WorkEnlisted,
				WaitingCommit,
				WaitingRollback
			}

			bool autoComplete_ = true;
			/// <summary>
			/// Set by Close(true) while work is pending. New Entry and WorkEnlisted calls are then
			/// refused, and the actual close happens in Cancel.
			/// </summary>
			bool closeWhenPendingWorkComplete_ = false;
			bool wmqConnectionManagerActive_;
			bool xmsConnectionManagerActive_;
			ContextState contextState_;
			TransactionState tranState_;
			IWmqConnectionManager wmqConnectionManager_;
			IConnectionManager xmsConnectionManager_;
			/// <summary>
			/// Auto-reset and initially signaled. Entry takes it and Cancel sets it, so one caller
			/// works in the context at a time. contextFreeEventActive_ records whether it has been
			/// closed.
			/// </summary>
			AutoResetEvent contextFree_;
			bool contextFreeEventActive_;
			LocalTransactionManager manager_;
			object thisLock_ = new object();

			public TransactionContext(LocalTransactionManager manager, IWmqConnectionManager wmqConnectionManager)
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("<init>TransactionContext(LocalTransactionManager,IWmqConnectionManager)", new object[] { manager, wmqConnectionManager });

				// A null manager or connection manager fails construction before any connection is
				// opened.
				if ((manager == null) || (wmqConnectionManager == null))
				{
					Exception ex = WcfMQExceptionHelper.Create(
										null,
										"NULL_OBJECT_WCFCH0007",
										new object[] { manager, wmqConnectionManager },
										null,
										null,
										"WCF012001",
										"TransactionContext",
										"%C%");
					if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.throwBlock("<init>TransactionContext(LocalTransactionManager,IWmqConnectionManager)", ex);
					throw ex;
				}

				this.contextFree_ = new AutoResetEvent(true);
				this.contextFreeEventActive_ = true;
				this.wmqConnectionManager_ = wmqConnectionManager;
				// The connection is opened here and closed only by Close.
				this.wmqConnectionManager_.Open();
				this.wmqConnectionManagerActive_ = true;
				this.manager_ = manager;

				// A context made while the manager is disabled is Disabled, and every
				// IsOpen-guarded method then does nothing.
				this.contextState_ = this.manager_.IsEnabled ? ContextState.Free : ContextState.Disabled;
				this.tranState_ = TransactionState.None;

				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("<init>TransactionContext(LocalTransactionManager,IWmqConnectionManager)");

			}

			public TransactionContext(LocalTransactionManager manager, IConnectionManager xmsConnectionManager)
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("<init>TransactionContext(LocalTransactionManager,IConnectionManager)", new object[] { manager, xmsConnectionManager });

				// Here a null argument is recorded with FFDCHelper.WriteFFST instead of being
				// thrown.
				if ((manager == null) || (xmsConnectionManager == null))
				{
					FFDCHelper.WriteFFST(
						"LocalTransactionManager.TransactionContext.constructor",
						"WCF012001", this,
						new object[] { manager, xmsConnectionManager });
				}

				this.contextFree_ = new AutoResetEvent(true);
				this.contextFreeEventActive_ = true;
				this.xmsConnectionManager_ = xmsConnectionManager;
				this.xmsConnectionManager_.Open();
				this.xmsConnectionManagerActive_ = true;
				this.manager_ = manager;

				this.contextState_ = this.manager_.IsEnabled ? ContextState.Free : ContextState.Disabled;
				this.tranState_ = TransactionState.None;

				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("<init>TransactionContext(LocalTransactionManager,IConnectionManager)");

			}

			public bool IsEnabled
			{
				get
				{
					return this.contextState_ != ContextState.Disabled;
				}
			}

			/// <summary>
			/// When allowEnlistedWorkToComplete is set and work is pending, this only marks the
			/// context for closing and closes contextFree_ to keep new callers out; Cancel finishes
			/// the close after Complete. Otherwise it closes at once. The result is true in every
			/// case.
			/// </summary>
			public bool Close(bool allowEnlistedWorkToComplete)
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("Close(bool)", new object[] { allowEnlistedWorkToComplete });

				bool successOrFailure = true;

				lock (thisLock_)
				{
					if (allowEnlistedWorkToComplete
						&& (this.tranState_ == TransactionState.WorkEnlisted
							|| this.tranState_ == TransactionState.WaitingCommit
							|| this.tranState_ == TransactionState.WaitingRollback))
					{
						this.closeWhenPendingWorkComplete_ = true;

						if (this.contextFreeEventActive_)
						{
							this.contextFreeEventActive_ = false;
							// A later Entry waiting on the closed handle throws, and Entry's catch
							// turns that into false.
							this.contextFree_.Close();
						}
					}
					else
					{
						if (this.contextState_ != ContextState.Closed
							&& this.contextState_ != ContextState.Disabled)
						{
							// Withdrawing from the manager first keeps a closed context from
							// holding the slot or leaving a queued promotion.
							this.ReleaseScopeFromManager();
							this.closeWhenPendingWorkComplete_ = false;
							this.tranState_ = TransactionState.None;
							this.contextState_ = ContextState.Closed;

							if (this.contextFreeEventActive_)
							{
								this.contextFreeEventActive_ = false;
								this.contextFree_.Close();
							}

							// Only one connection manager is set per context, and the WMQ one is
							// checked first.
							if ((this.wmqConnectionManager_ != null) && this.wmqConnectionManagerActive_)
							{
								this.wmqConnectionManagerActive_ = false;
								this.wmqConnectionManager_.Close(true);
							}
							else
							{
								if ((this.xmsConnectionManager_ != null) && this.xmsConnectionManagerActive_)
								{
									this.xmsConnectionManagerActive_ = false;
									this.xmsConnectionManager_.Close(true);
								}

							}


						}

					}

				}
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("Close(bool)", successOrFailure);
				return successOrFailure;
			}

			public bool Entry()
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("Entry()");

				bool successOrFailure = false;
				// A quick refusal before blocking. The state is tested again under the lock
				// because Close or another caller may act during the wait.
				if (this.IsOpen() &&
					!this.closeWhenPendingWorkComplete_)
				{
					// Forcing execution serially; the manager allows parallel use

					try
					{
						this.contextFree_.WaitOne();

						lock (thisLock_)
						{
							if (this.contextState_ == ContextState.Free && !this.closeWhenPendingWorkComplete_)
							{
								this.contextState_ = ContextState.Active;
								this.tranState_ = TransactionState.None;
								// Each entry starts with auto-complete on and no enlisted work.
								this.autoComplete_ = true;
								successOrFailure = true;
							}
						}

					}
					catch
					{ }
				}

				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("Entry()", successOrFailure);
				return successOrFailure;
			}

			/// <summary>
			/// Ends the current unit of work: releases the manager slot and returns to Free with no
			/// work. It then either finishes a deferred close or lets the next Entry in.
			/// </summary>
			public void Cancel()
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("Cancel()");

				lock (thisLock_)
				{
					if (this.IsOpen())
					{
						this.ReleaseScopeFromManager();
						this.contextState_ = ContextState.Free;
						this.tranState_ = TransactionState.None;

						if (this.closeWhenPendingWorkComplete_)
						{
							this.closeWhenPendingWorkComplete_ = false;
							// Close(false) takes thisLock_ again, which the re-entrant lock
							// allows. contextFree_ is not set here because the context is now
							// Closed.
							this.Close(false);
						}
						else
						{
							this.contextFree_.Set();
						}
					}
				}
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("Cancel()");

			}

			/// <summary>
			/// Only an Active context can promote. The state becomes WaitingPromotion under the
			/// lock, but SetAsCurrent runs outside it because it can block, and
			/// ReleaseScopeFromManager must be able to take the lock meanwhile to cancel the wait.
			/// </summary>
			public bool PromoteScopeToManager()
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("PromoteScopeToManager()");

				bool IssuccessOrFailure = false;
				bool doPromote = false;

				lock (thisLock_)
				{
					if (this.IsOpen() && this.contextState_ == ContextState.Active)
					{
						this.contextState_ = ContextState.WaitingPromotion;
						doPromote = true;
					}
				}

				if (doPromote)
				{
					IssuccessOrFailure = this.manager_.SetAsCurrent(this);
					lock (thisLock_)
					{
						// A cancel or Close during the wait moves the state away from
						// WaitingPromotion. If the context won the slot and was then cancelled,
						// SetAsCurrent returned true but the state is Active, so the promotion
						// still fails.
						if (this.contextState_ == ContextState.WaitingPromotion)
						{
							this.contextState_ = IssuccessOrFailure ? ContextState.Promoted : ContextState.Active;
						}
						else
						{
							IssuccessOrFailure = false;    // Closed, or some other change occurred while waiting for promotion, so fail the promotion
						}
					}
				}

				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("PromoteScopeToManager()", IssuccessOrFailure);
				return IssuccessOrFailure;
			}

			/// <summary>
			/// A Promoted context releases the slot, and a context still waiting for promotion has
			/// its wait cancelled. On success the context drops back to Active; any other state
			/// returns false with nothing done.
			/// </summary>
			public bool ReleaseScopeFromManager()
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("ReleaseScopeFromManager()");

				bool successOrFailure = false;
				lock (thisLock_)
				{
					if (this.IsOpen())
					{
						if (this.contextState_ == ContextState.Promoted)
						{
							successOrFailure = this.manager_.ReleaseCurrent(this);
						}
						else
						if (this.contextState_ == ContextState.WaitingPromotion)
						{
							successOrFailure = this.manager_.CancelSetAsCurrent(this);
						}

						if (successOrFailure)
						{
							this.contextState_ = ContextState.Active;
						}

					}

				}
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("ReleaseScopeFromManager()", successOrFailure);
				return successOrFailure;
			}

			/// <summary>
			/// Accepted only from None or WorkEnlisted, so no more work joins once Commit or
			/// Rollback has chosen an outcome; also refused once a close is pending.
			/// </summary>
			public bool WorkEnlisted()
			{
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Entry("WorkEnlisted()");

				bool successOrFailure = false;
				lock (thisLock_)
				{
					if (this.IsOpen()
						&& !this.closeWhenPendingWorkComplete_
						&& (this.tranState_ == TransactionState.None
							|| this.tranState_ == TransactionState.WorkEnlisted))
					{
						this.tranState_ = TransactionState.WorkEnlisted;
						successOrFailure = true;
					}
				}
				if (LocalTransactionManager.trace_.EntryEnabled) LocalTransactionManager.trace_.Exit("WorkEnlisted()", successOrFailure);
				return successOrFailure;
			}

			/// <summary>
			/// Marks enlisted work for commit. With auto-complete on, the result is Complete's,
			/// which is true for any open context even with no work. With it off, the result is
			/// true only if work was enlisted, and Complete must be called later.
			/// </summary>
			public bool Commit()
			{
				if( trace_.EntryEnabled ) trace_.Entry( "Commit()"  ) ;

					    bool successOrFailure = false ;
						lock( this.thisLock_ )
					    { 
							if( IsOpen() )
							{
								if( IsWorkEnlisted() )
								{
									tranState_ = TransactionState.WaitingCommit ;
									successOrFailure = true ;
								}
	
								if( autoComplete_ )
								{
									successOrFailure = Complete() ;
								}
							}
						}
				if( trace_.EntryEnabled ) trace_.Exit( "Commit()" , successOrFailure ) ;
				return successOrFailure ;
			}

			/// <summary>
			/// Same flow as Commit, but the work is marked for rollback.
			/// </summary>
			public bool Rollback()
		    { 
				if( trace_.EntryEnabled ) trace_.Entry( "Rollback()"  ) ;

						bool successOrFailure = false ;
						lock( this.thisLock_ )
						{
							if( IsOpen() )
							{
								if( IsWorkEnlisted() )
								{
									tranState_ = TransactionState.WaitingRollback ;
									successOrFailure = true ;
								}

								if( autoComplete_ )
								{
									successOrFailure = Complete() ;
								}
							}
						}

				if( trace_.EntryEnabled ) trace_.Exit( "Rollback()" , successOrFailure ) ;
						return successOrFailure ;
			}

			/// <summary>
			/// Applies the pending outcome on the connection manager, then Cancel frees the context
			/// for its next Entry. Work left in WorkEnlisted without Commit or Rollback is rolled
			/// back; with None nothing is sent.
			/// </summary>
			public bool Complete()
			{
				if( trace_.EntryEnabled ) trace_.Entry( "Complete()"  ) ;

				bool successOrFailure = false ;
				lock( this.thisLock_ )
				{
					if( IsOpen() )
					{
						if( tranState_ == TransactionState.WaitingCommit )
						{
							// A transaction must complete either by being committed or rolled back

							// Commit through the WMQ connection manager when present
							if (wmqConnectionManager_ != null)
								wmqConnectionManager_.Commit();

							// otherwise through the XMS connection manager
							else if (xmsConnectionManager_ != null)
								xmsConnectionManager_.Commit();
						}
						else if( tranState_ == TransactionState.WaitingRollback ||
								 tranState_ == TransactionState.WorkEnlisted )
						{
							// If no state change has occurred, then the transaction must roll back
							try
							{
								// Roll back through the WMQ connection manager when present
								if (wmqConnectionManager_ != null)
									wmqConnectionManager_.Rollback();

								// otherwise through the XMS connection manager
								else if (xmsConnectionManager_ != null)
									xmsConnectionManager_.Rollback();
							}
							catch
							{
								// Failure to roll back an MQ operation 
								// should be ignored.
							}

						}
						// Commit errors are not caught, so they leave before this call. Rollback
						// errors are swallowed above, so this call runs after any rollback.
						this.Cancel();
						successOrFailure = true ;
					}
				}

				if( trace_.EntryEnabled ) trace_.Exit( "Complete()" , successOrFailure ) ;
				return successOrFailure ;
			}

			/// <summary>
			/// Holds only until the next Entry, which resets it to true.
			/// </summary>
			public void SetAutoComplete( bool value )
			{
				lock( this.thisLock_)
				{
					if( IsOpen() )
					{
						this.autoComplete_ = value ;
					}
				}
			}

			/// <summary>
			/// Most callers hold thisLock_; Entry reads it before locking and then rechecks the
			/// state under the lock.
			/// </summary>
			bool IsOpen()
			{
				 if( trace_.EntryEnabled ) trace_.Entry( "IsOpen()"  ) ;

				bool successOrFailure = ( ( this.contextState_ != ContextState.Disabled ) && ( this.contextState_ != ContextState.Closed ) ) ;
				if( trace_.EntryEnabled ) trace_.Exit( "IsOpen()" , successOrFailure ) ;
				return successOrFailure ;
			}

			bool IsWorkEnlisted()
			{
				 if( trace_.EntryEnabled ) trace_.Entry( "IsWorkEnlisted()"  ) ;

				bool successOrFailure = ( ( this.tranState_ == TransactionState.WorkEnlisted ) || ( this.tranState_ == TransactionState.WaitingCommit ) || ( this.tranState_ == TransactionState.WaitingRollback ) );
				if( trace_.EntryEnabled ) trace_.Exit( "IsWorkEnlisted()" , successOrFailure );
				return successOrFailure ;
			}

		}

    }
}
