/*
 * Serializes transacted work so that at most one TransactionContext at a time is the manager's
 * current context, and tracks each context's own lifecycle and pending commit or rollback. A
 * context is admitted with Entry, records work with WorkEnlisted, may claim the manager through
 * PromoteScopeToManager, and ends with Commit, Rollback or Complete, which drive the connection
 * manager and then call Cancel to free the context for the next Entry. The manager's two
 * auto-reset events decide who may become current and allow one cancel of a blocked promotion at a
 * time, while each context's own event admits one Entry at a time. Where both locks are held, the
 * context lock is taken first and the manager lock second, never the reverse.
 */
using System.Threading;

namespace IBM.XMS.WCF
{
  public class LocalTransactionManager
  {
    /// <summary>
    /// Guards currentContext_ and cancelContext_ against concurrent promotion, cancel and release.
    /// </summary>
    private object thisLock_ = new object();

    /// <summary>
    /// A null binding leaves the manager disabled and its events never created; every promotion
    /// method checks enabled_ before touching them and returns false, and CreateContext returns
    /// null.
    /// </summary>
    public LocalTransactionManager(AdditionalBindingParameters binding)
    {
      if (trace_.EntryEnabled) { trace_.Entry("<init>LocalTransactionManager(AdditionalBindingParameters)", new object[] { binding }); }

      if (binding == null)
      {
        enabled_ = false;
      }
      else
      {
        // Both events start signaled, so the first SetAsCurrent and the first CancelSetAsCurrent
        // pass their waits at once.
        managerContextFreeEvent_ = new AutoResetEvent(true);
        CancelCallFreeEvent_ = new AutoResetEvent(true);
        bindingParameters_ = binding;
        enabled_ = bindingParameters_.Transacted;
      }

      if (trace_.EntryEnabled) { trace_.Exit("<init>LocalTransactionManager(AdditionalBindingParameters)"); }
    }

    public bool IsEnabled
    {
      get { return enabled_; }
    }

    /// <summary>
    /// The context that won SetAsCurrent and has not yet been released, or null when none has; read
    /// here without taking thisLock_.
    /// </summary>
    public TransactionContext CurrentContext
    {
      get { return currentContext_; }
    }

    /// <summary>
    /// Returns null when transactions are disabled, so callers must handle a null context;
    /// otherwise the new context starts Free and its constructor has already opened the connection
    /// manager.
    /// </summary>
    internal TransactionContext CreateContext(IConnectionManager xmsConnectionManager)
    {
      if (trace_.EntryEnabled) { trace_.Entry("CreateContext(IConnectionManager)", new object[] { xmsConnectionManager }); }
      TransactionContext tranContext = null;
      if (enabled_)
      {
        tranContext = new TransactionContext(this, xmsConnectionManager);
      }
      if (trace_.EntryEnabled) { trace_.Exit("CreateContext(IConnectionManager)", tranContext); }
      return tranContext;
    }

    /// <summary>
    /// Acts on whichever context is current at the moment of the read; with that context's
    /// auto-complete on, its Rollback also completes the work and frees it.
    /// </summary>
    public void RollbackCurrentContext()
    {
      if (trace_.EntryEnabled) { trace_.Entry("RollbackCurrentContext()"); }
      TransactionContext tranContext = currentContext_;
      if (tranContext != null)
      {
        tranContext.Rollback();
      }
      if (trace_.EntryEnabled) { trace_.Exit("RollbackCurrentContext()"); }
    }

    /// <summary>
    /// Blocks until this context becomes current, returning true, or until CancelSetAsCurrent names
    /// it, returning false. Each pass consumes one signal of managerContextFreeEvent_ and, while
    /// another context is current, loops back to wait for ReleaseCurrent or a cancel to signal
    /// again. PromoteScopeToManager calls this without holding the context's lock, so a concurrent
    /// ReleaseScopeFromManager can take that lock and cancel the wait.
    /// </summary>
    private bool SetAsCurrent(TransactionContext context)
    {
      if (trace_.EntryEnabled) { trace_.Entry("SetAsCurrent(TransactionContext)", new object[] { context }); }
      bool succeed = false;
      bool more = false;
      if (enabled_)
      {
        do
        {
          more = false;

          managerContextFreeEvent_.WaitOne();
          lock (thisLock_)
          {
            // A cancel aimed at this context: consume it, reopen the cancel gate for the next
            // CancelSetAsCurrent, and pass the manager signal on when no context is current, since
            // this waiter used it up.
            if (cancelContext_ != null && context == cancelContext_)
            {
              cancelContext_ = null;
              CancelCallFreeEvent_.Set();
              if (currentContext_ == null)
              {
                managerContextFreeEvent_.Set();
              }
              if (trace_.EntryEnabled) { trace_.Exit("SetAsCurrent(TransactionContext)", false, 1); }
              return false;
            }

            if (currentContext_ != null)
            {
              more = true;
            }
            else
            {
              currentContext_ = context;
            }

            // A cancel for some other waiter is pending; re-signal so that waiter can wake and see
            // it, yielding when still waiting so it gets the chance first. Without this the signal
            // consumed here would leave the cancelled waiter blocked until the current context is
            // released.
            if (cancelContext_ != null)
            {
              managerContextFreeEvent_.Set();
              if (more)
              {
                Thread.Sleep(0);
              }
            }
          }
        }
        while (more);
        // Reached only once this context was stored as current; the event was signaled again only
        // if a cancel was pending, so other waiters otherwise stay blocked until ReleaseCurrent.
        succeed = true;
      }
      if (trace_.EntryEnabled) { trace_.Exit("SetAsCurrent(TransactionContext)", succeed, 2); }
      return succeed;
    }

    /// <summary>
    /// Withdraws a context from a blocked or already finished promotion. CancelCallFreeEvent_
    /// allows one pending cancel at a time: it stays unsignaled from when a cancel is recorded
    /// until the cancelled SetAsCurrent consumes it.
    /// </summary>
    private bool CancelSetAsCurrent(TransactionContext context)
    {
      if (trace_.EntryEnabled) { trace_.Entry("CancelSetAsCurrent(TransactionContext)", new object[] { context }); }
      bool succeed = false;
      if (enabled_)
      {
        CancelCallFreeEvent_.WaitOne();
        lock (thisLock_)
        {
          // The wait already succeeded, so this is an ordinary release and the cancel gate reopens
          // at once.
          if (context == currentContext_)
          {
            succeed = ReleaseCurrent(context);
            CancelCallFreeEvent_.Set();
          }
          else
          {
            // Record the target and wake a waiter; the woken SetAsCurrent either matches it and
            // returns false or re-signals until the right one does. True is returned before that
            // waiter has actually left.
            cancelContext_ = context;
            managerContextFreeEvent_.Set();
            succeed = true;
          }
        }
      }
      if (trace_.EntryEnabled) { trace_.Exit("CancelSetAsCurrent(TransactionContext)", succeed); }
      return succeed;
    }

    /// <summary>
    /// Only the current context can release; any other caller gets false and nothing changes.
    /// Releasing signals the auto-reset event, letting one blocked SetAsCurrent proceed.
    /// </summary>
    private bool ReleaseCurrent(TransactionContext context)
    {
      if (trace_.EntryEnabled) { trace_.Entry("ReleaseCurrent(TransactionContext)", new object[] { context }); }
      bool succeed = false;
      if (enabled_)
      {
        lock (thisLock_)
        {
          if (context == currentContext_)
          {
            currentContext_ = null;
            managerContextFreeEvent_.Set();
            succeed = true;
          }
          else if (trace_.DebugEnabled)
          {
            trace_.Debug("WARNING: Specified context does not have exclusive use of the manager", context,
                     currentContext_);
          }
        }
      }
      if (trace_.EntryEnabled) { trace_.Exit("ReleaseCurrent(TransactionContext)", succeed); }
      return succeed;
    }

    private static readonly TraceHelper trace_ =
                          new TraceHelper(typeof(LocalTransactionManager));

    private AutoResetEvent CancelCallFreeEvent_;

    private AutoResetEvent managerContextFreeEvent_;

    private AdditionalBindingParameters bindingParameters_;

    private bool enabled_;

    private TransactionContext currentContext_;
    /// <summary>
    /// Context whose blocked SetAsCurrent should give up; at most one at a time, cleared by that
    /// SetAsCurrent when it sees the match.
    /// </summary>
    private TransactionContext cancelContext_;

    /// <summary>
    /// One unit of transacted work bound to a connection manager. ContextState tracks admission and
    /// promotion, TransactionState tracks what Complete will do. Typical cycle: Entry makes it
    /// Active, WorkEnlisted marks work, Commit sets WaitingCommit and, with auto-complete, Complete
    /// commits on the connection manager and Cancel returns the context to Free and signals the
    /// next Entry.
    /// </summary>
    public class TransactionContext
    {
      /// <summary>
      /// Guards the state fields; Monitor locks are reentrant, so Complete, Cancel and Close can
      /// call one another while it is held.
      /// </summary>
      private object thisLock_ = new object();

      public TransactionContext(LocalTransactionManager manager,
                         IConnectionManager xmsConnectionManager)
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("<init>TransactionContext(LocalTransactionManager,IConnectionManager)", new object[] { manager, xmsConnectionManager }); }
        if (manager == null || xmsConnectionManager == null)
        {
          FFDCHelper.WriteFFST("LocalTransactionManager.TransactionContext.constructor", "WCF012001",
                             this, new object[] { manager, xmsConnectionManager });
        }


        // Starts signaled so the first Entry passes; being auto-reset, it then admits one Entry
        // per Cancel.
        contextFree_ = new AutoResetEvent(true);
        contextFreeEventActive_ = true;

        xmsConnectionManager_ = xmsConnectionManager;
        // Opened here and closed at most once, by Close, guarded by xmsConnectionManagerActive_.
        xmsConnectionManager_.Open();
        xmsConnectionManagerActive_ = true;

        manager_ = manager;

        // A context built against a disabled manager is Disabled, and IsOpen then makes every
        // operation refuse it.
        contextState_ = (manager.IsEnabled) ? ContextState.Free : ContextState.Disabled;
        tranState_ = TransactionState.None;

        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("<init>TransactionContext(LocalTransactionManager,IConnectionManager)"); }
      }

      public bool IsEnabled
      {
        get { return (contextState_ != ContextState.Disabled); }
      }

      /// <summary>
      /// With allowEnlistedWorkToComplete and work still pending, the close is deferred: the flag
      /// blocks new Entry and WorkEnlisted calls, and the pending Complete's Cancel performs the
      /// real close. Otherwise an open context releases the manager, becomes Closed, and closes its
      /// event and connection manager, each once. True is returned on every path.
      /// </summary>
      public bool Close(bool allowEnlistedWorkToComplete)
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("Close(bool)", new object[] { allowEnlistedWorkToComplete }); }
        bool succeed = true;

        lock (thisLock_)
        {
          if (allowEnlistedWorkToComplete &&
              (
                tranState_ == TransactionState.WorkEnlisted ||
                tranState_ == TransactionState.WaitingCommit ||
                tranState_ == TransactionState.WaitingRollback
              )
           )
          {
            closeWhenPendingWorkComplete_ = true;
            if (contextFreeEventActive_)
            {
              contextFreeEventActive_ = false;
              // Disposing the event makes later Entry waits throw, which Entry turns into false.
              contextFree_.Close();
            }
          }
          else if (contextState_ != ContextState.Closed &&
                   contextState_ != ContextState.Disabled)
          {
            ReleaseScopeFromManager();
            closeWhenPendingWorkComplete_ = false;

            tranState_ = TransactionState.None;
            contextState_ = ContextState.Closed;

            if (contextFreeEventActive_)
            {
              contextFreeEventActive_ = false;
              contextFree_.Close();
            }

            if (xmsConnectionManagerActive_)
            {
              xmsConnectionManagerActive_ = false;
              xmsConnectionManager_.Close(true);
            }
          }
        }

        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("Close(bool)", succeed); }
        return succeed;
      }

      /// <summary>
      /// Admits one caller at a time: waits for contextFree_, then claims the context only if it is
      /// still Free and no close is pending. Each admission resets the transaction state and turns
      /// auto-complete back on.
      /// </summary>
      public bool Entry()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("Entry()"); }
        bool succeed = false;

        if (IsOpen() && !closeWhenPendingWorkComplete_)
        {
          try
          {
            // WaitOne on an event already disposed by Close throws ObjectDisposedException; the
            // empty catch below turns that into a false result.
            contextFree_.WaitOne();

            lock (thisLock_)
            {
              // Checked again under the lock, since a Close or deferred close can happen while the
              // caller was blocked.
              if (contextState_ == ContextState.Free &&
                  !closeWhenPendingWorkComplete_)
              {
                contextState_ = ContextState.Active;
                tranState_ = TransactionState.None;

                autoComplete_ = true;

                succeed = true;
              }
            }
          }
          catch
          {
          }
        }

        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("Entry()", succeed); }
        return succeed;
      }

      /// <summary>
      /// Ends the current unit of work without committing or rolling back: releases any manager
      /// claim, returns to Free, and either admits the next Entry or, when Close deferred itself,
      /// finishes that close now.
      /// </summary>
      public void Cancel()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("Cancel()"); }
        lock (thisLock_)
        {
          if (IsOpen())
          {
            ReleaseScopeFromManager();

            contextState_ = ContextState.Free;
            tranState_ = TransactionState.None;

            if (closeWhenPendingWorkComplete_)
            {
              closeWhenPendingWorkComplete_ = false;
              // State is Free at this point, so Close(false) takes its full-close branch.
              Close(false);
            }
            else
            {
              contextFree_.Set();
            }
          }
        }
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("Cancel()"); }
      }

      /// <summary>
      /// State moves to WaitingPromotion under the lock, but SetAsCurrent runs outside it so
      /// ReleaseScopeFromManager, Cancel or Close can intervene while it blocks. Afterwards only an
      /// unchanged WaitingPromotion is resolved, to Promoted on success or back to Active on
      /// failure.
      /// </summary>
      public bool PromoteScopeToManager()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("PromoteScopeToManager()"); }
        bool succeed = false;
        bool makePromotion = false;

        lock (thisLock_)
        {
          if (IsOpen() && contextState_ == ContextState.Active)
          {
            contextState_ = ContextState.WaitingPromotion;
            makePromotion = true;
          }
        }

        if (makePromotion)
        {
          succeed = manager_.SetAsCurrent(this);

          lock (thisLock_)
          {
            if (contextState_ == ContextState.WaitingPromotion)
            {
              contextState_ = (succeed) ? ContextState.Promoted : ContextState.Active;
            }
            else
            {
              // The promotion was withdrawn meanwhile; if SetAsCurrent had already succeeded,
              // CancelSetAsCurrent released the manager again, so false matches the state.
              succeed = false;
            }
          }
        }

        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("PromoteScopeToManager()", succeed); }
        return succeed;
      }

      /// <summary>
      /// Promoted contexts release the manager and WaitingPromotion contexts cancel their blocked
      /// SetAsCurrent; either success puts the context back to Active. From Free or Active nothing
      /// is held and false is returned.
      /// </summary>
      public bool ReleaseScopeFromManager()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("ReleaseScopeFromManager()"); }
        bool released = false;

        lock (thisLock_)
        {
          if (IsOpen())
          {
            if (contextState_ == ContextState.Promoted)
            {
              released = manager_.ReleaseCurrent(this);
            }
            else if (contextState_ == ContextState.WaitingPromotion)
            {
              released = manager_.CancelSetAsCurrent(this);
            }

            if (released)
            {
              contextState_ = ContextState.Active;
            }
          }
        }

        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("ReleaseScopeFromManager()", released); }
        return released;
      }

      /// <summary>
      /// Accepted only from None or WorkEnlisted, so no new work once a commit or rollback has been
      /// requested or a close has been deferred.
      /// </summary>
      public bool WorkEnlisted()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("WorkEnlisted()"); }
        bool succeed = false;
        lock (thisLock_)
        {
          if (IsOpen() && !closeWhenPendingWorkComplete_)
          {
            if ((tranState_ == TransactionState.None) ||
                (tranState_ == TransactionState.WorkEnlisted)
               )
            {
              tranState_ = TransactionState.WorkEnlisted;
              succeed = true;
            }
          }
        }
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("WorkEnlisted()", succeed); }
        return succeed;
      }

      /// <summary>
      /// Marks enlisted work for commit; with no enlisted work the state stays None. With
      /// auto-complete on, Complete runs at once and its result replaces succeed, so a Commit with
      /// nothing enlisted still returns true and frees the context.
      /// </summary>
      public bool Commit()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("Commit()"); }
        bool succeed = false;
        lock (thisLock_)
        {
          if (IsOpen())
          {
            if (IsWorkEnlisted())
            {
              tranState_ = TransactionState.WaitingCommit;
              succeed = true;
            }
            if (autoComplete_)
            {
              succeed = Complete();
            }
          }
        }
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("Commit()", succeed); }
        return succeed;
      }

      /// <summary>
      /// Same shape as Commit, marking enlisted work for rollback instead.
      /// </summary>
      public bool Rollback()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("Rollback()"); }
        bool succeed = false;
        lock (thisLock_)
        {
          if (IsOpen())
          {
            if (IsWorkEnlisted())
            {
              tranState_ = TransactionState.WaitingRollback;
              succeed = true;
            }
            if (autoComplete_)
            {
              succeed = Complete();
            }
          }
        }
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("Rollback()", succeed); }
        return succeed;
      }

      /// <summary>
      /// Acts on the pending decision: WaitingCommit commits on the connection manager, while
      /// WaitingRollback, or WorkEnlisted with no decision made, rolls back; None does neither.
      /// Cancel then frees the context or finishes a deferred close. Returns true when the context
      /// was open, false when Disabled or Closed.
      /// </summary>
      public bool Complete()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("Complete()"); }
        bool succeed = false;
        lock (thisLock_)
        {
          if (IsOpen())
          {
            if (tranState_ == TransactionState.WaitingCommit)
            {
              xmsConnectionManager_.Commit();
            }
            else if ((tranState_ == TransactionState.WaitingRollback) ||
                     (tranState_ == TransactionState.WorkEnlisted))
            {
              try
              {
                // An IllegalStateException from the rollback is ignored so that Cancel still runs.
                xmsConnectionManager_.Rollback();
              }
              catch (IllegalStateException)
              {
              }
            }

            Cancel();

            succeed = true;
          }
        }
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("Complete()", succeed); }
        return succeed;
      }

      /// <summary>
      /// Ignored once Closed or Disabled; each Entry sets it back to true.
      /// </summary>
      public void SetAutoComplete(bool value)
      {
        lock (thisLock_)
        {
          if (IsOpen())
          {
            autoComplete_ = value;
          }
        }
      }

      /// <summary>
      /// Free, Active, WaitingPromotion and Promoted all count as open.
      /// </summary>
      private bool IsOpen()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("IsOpen()"); }
        bool open = (contextState_ != ContextState.Disabled) &&
                    (contextState_ != ContextState.Closed);
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("IsOpen()", open); }
        return open;
      }

      /// <summary>
      /// True for any state in which work has been recorded, including after a commit or rollback
      /// was requested.
      /// </summary>
      private bool IsWorkEnlisted()
      {
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Entry("IsWorkEnlisted()"); }
        bool enlisted = tranState_ == TransactionState.WorkEnlisted ||
                    tranState_ == TransactionState.WaitingCommit ||
                    tranState_ == TransactionState.WaitingRollback;
        if (LocalTransactionManager.trace_.EntryEnabled) { LocalTransactionManager.trace_.Exit("IsWorkEnlisted()", enlisted); }
        return enlisted;
      }

      private enum ContextState
      {
        Disabled,
        Free,
        Active,
        WaitingPromotion,
        Promoted,
        Closed
      }

      private enum TransactionState
      {
        None,
        WorkEnlisted,
        WaitingCommit,
        WaitingRollback
      }

      /// <summary>
      /// Set by Close(true) while work is pending; blocks Entry and WorkEnlisted and makes the next
      /// Cancel close the context.
      /// </summary>
      private bool closeWhenPendingWorkComplete_;

      private bool autoComplete_ = true;

      /// <summary>
      /// This flag and contextFreeEventActive_ each make sure their resource is closed only once.
      /// </summary>
      private bool xmsConnectionManagerActive_;

      private ContextState contextState_;

      private TransactionState tranState_;

      private IConnectionManager xmsConnectionManager_;

      private AutoResetEvent contextFree_;
      private bool contextFreeEventActive_;

      private LocalTransactionManager manager_;
    }
  }
}
