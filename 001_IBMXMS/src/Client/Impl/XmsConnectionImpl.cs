/*
 * Implements an XMS connection that wraps a provider connection and keeps the client-side state
 * around it: the started, stopped or closed state, the registered sessions, the temporary
 * destinations and the client ID. The constructor reads the connection type from the factory
 * properties and caches the provider's message and XMS factories. The provider connection itself
 * is assigned later through ProviderConnection. CreateSession builds an XmsSessionImpl, attaches a
 * provider session and registers it, while Start, Stop and Close fan out over the registered
 * sessions under a lock on state_. Several operations call FixClientID first, and after that the
 * client ID can no longer be set.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Connection properties live in the XmsPropertyContextImpl base, and the XMSC_* keys read here
    /// come from the connection factory's properties handed to the base constructor.
    /// </summary>
    internal class XmsConnectionImpl : XmsPropertyContextImpl, IConnection
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsConnectionImpl),
                   "XmsClientImpl",
                   "amqmxmsstd.NLS.CWSMQMessages");
        #region variables
        private ProviderFactoryFactory providerFactory_;
        private ProviderMessageFactory providerMessageFactory_;
        private ProviderXmsFactory providerXmsFactory_;
        private ProviderConnection providerConnection_;

        private IConnectionMetaData metaData_;

        private XmsProviderExceptionListener exceptionListenerProxy_;

        /// <summary>
        /// Set by FixClientID and never cleared. Once it is true, the ClientID setter throws
        /// XMSCC3031.
        /// </summary>
        private bool clientIDFixed_;

        /// <summary>
        /// Sessions owned by this connection. The list is guarded by the lock on state_ and shrinks
        /// through RemoveSession.
        /// </summary>
        protected internal ArrayList sessions_;

        private ArrayList browsers_;

        /// <summary>
        /// Guarded by its own SyncRoot rather than by state_, so adding or removing a temporary
        /// destination does not contend with Start, Stop or session creation.
        /// </summary>
        private ArrayList temporaryDestinations_;

        protected internal static int DEFAULT_DUPS_THRESHOLD = 20;

        /// <summary>
        /// Doubles as the lock object for sessions_, clientIDFixed_ and state transitions. It
        /// starts STOPPED and ends CLOSED.
        /// </summary>
        protected internal State state_;

        internal string connectionTypeName_;

        /// <summary>
        /// Handed out through DeleteTempDestnLock for callers outside this class; no method here
        /// locks it.
        /// </summary>
        private readonly Object deleteTempDstnLock_ = new Object();
        #endregion variables

        /// <summary>
        /// Reads XMSC_ASYNC_EXCEPTIONS to configure the exception proxy and
        /// XMSC_CONNECTION_TYPE_NAME to choose the client factory whose provider factory supplies
        /// the message and XMS factories. Because state_ starts as STOPPED, sessions created before
        /// Start are not started.
        /// </summary>
        public XmsConnectionImpl(XmsConnectionFactoryImpl connectionFactory) :
                            base(connectionFactory.Properties, true)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsConnectionImpl_ctor()");
            try
            {
                state_ = new State(State.STOPPED);
                sessions_ = new ArrayList();
                browsers_ = new ArrayList();
             
                exceptionListenerProxy_ = new XmsProviderExceptionListener(GetIntProperty("XMSC_ASYNC_EXCEPTIONS"));

                temporaryDestinations_ = new ArrayList();

                connectionTypeName_ = GetStringProperty("XMSC_CONNECTION_TYPE_NAME");
                // The cast requires GetClientFactory to return an XmsFactoryFactoryImpl for this
                // type name; any other type raises InvalidCastException and construction fails.
                providerFactory_ = ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl
                                .GetClientFactory(connectionTypeName_)).ProviderFactoryFactory;

                providerMessageFactory_ = providerFactory_.MessageFactory;
                providerXmsFactory_ = providerFactory_.XmsFactory;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionImpl_ctor()");
            }
        }

        // Destructor in case user forgot to call Close()
        ~XmsConnectionImpl()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsConnectionImpl_dctor()");
            try
            {
                // Passing false keeps GC.SuppressFinalize from being called on the finalizer
                // thread.
                Dispose(false);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionImpl_dctor()");
            }
        }


        internal override bool IsMessageProperty
        {
            get { return true; }
        }

        #region IConnection implementation
        //---------------------------------------------------------------
        // JMS functions

        public virtual string ClientID
        {
            get
            {
                string cid = null;
                // Throws XMSCC0008 on a closed connection. The read then happens under the state_
                // lock, so it is ordered with FixClientID.
                state_.CheckNotClosed("XMSCC0008");
                lock (state_)
                {
                    cid = GetStringProperty("XMSC_CLIENT_ID");
                }
                return cid;
            }

            set
            {
                // The checks run in a fixed order, with the fixed-ID check first. So once any
                // fixing call has run, even a blank value gets IllegalStateException rather than
                // InvalidClientIDException.
                if (clientIDFixed_)
                {
                    IllegalStateException ex = (IllegalStateException)
                                        ExceptionHelper.Create(typeof(IllegalStateException),
                                                    "XMSCC3031",
                                                    new Object[] {
                                                        value
                                                },
                                                    tc.NLSHelper
                                                );

                    if (tc.DebugEnabled) Tr.Exception(tc, ex);

                    throw ex;
                }
                // Rejects null, empty and whitespace-only values. For example, "  " trims to
                // length 0 and throws XMSCC0002.
                if (value == null || value.Length == 0 || value.Trim().Length == 0)
                {
                    InvalidClientIDException ex = (InvalidClientIDException)
                                    ExceptionHelper.Create(typeof(InvalidClientIDException),
                                                    "XMSCC0002",
                                                    new Object[] {
                                                    value
                                        },
                                        tc.NLSHelper
                                    );

                    if (tc.DebugEnabled) Tr.Exception(tc, ex);

                    throw ex;
                }
                // A client ID can be assigned only once. If XMSC_CLIENT_ID already holds a
                // non-null value, a second assignment throws XMSCC3032, even when the new value is
                // the same.
                if (PropertyExists("XMSC_CLIENT_ID"))
                {
                    if (GetStringProperty("XMSC_CLIENT_ID") != null)
                    {
                        IllegalStateException ex = (IllegalStateException)
                                        ExceptionHelper.Create(typeof(IllegalStateException),
                                                    "XMSCC3032",
                                                    new Object[] {
                                                        value
                                                 },
                                                    tc.NLSHelper
                                                    );

                        if (tc.DebugEnabled) Tr.Exception(tc, ex);

                        throw ex;
                    }
                }

                SetStringProperty("XMSC_CLIENT_ID", value);
            }

        }

        public virtual ExceptionListener ExceptionListener
        {
            get
            {
                state_.CheckNotClosed("XMSCC0008");
                return exceptionListenerProxy_.ExceptionListener;
            }
            set
            {
                state_.CheckNotClosed("XMSCC0008");
                // Assigning a listener fixes the client ID even when the listener does not change.
                FixClientID();
                if (exceptionListenerProxy_.ExceptionListener != value)
                {
                    exceptionListenerProxy_.ExceptionListener = value;
                    // The provider receives the proxy, not the user's listener, so exceptions
                    // reach the user through exceptionListenerProxy_. Assigning null also
                    // unregisters the proxy. providerConnection_ must already be assigned at this
                    // point.
                    if (value == null)
                        providerConnection_.ExceptionListener = null;
                    else
                        providerConnection_.ExceptionListener = exceptionListenerProxy_;
                }
            }
        }

        public virtual IConnectionMetaData MetaData
        {
            get
            {
                state_.CheckNotClosed("XMSCC0008");
                // Built lazily from the provider factory on the first read and reused afterwards;
                // the check is not locked.
                if (metaData_ == null)
                {
                    metaData_ = new XmsConnectionMetaDataImpl(providerFactory_);
                }
                return metaData_;
            }
        }

        internal virtual ProviderConnection ProviderConnection
        {
            get
            {
                return providerConnection_;
            }
            set
            {
                providerConnection_ = value;
            }
        }


        internal virtual ProviderFactoryFactory ProviderFactory
        {
            get
            {
                return providerFactory_;
            }
            set
            {
                providerFactory_ = value;
            }
        }


        internal virtual ProviderMessageFactory MessageFactory
        {
            get
            {
                return providerMessageFactory_;
            }
        }


        internal virtual ProviderXmsFactory XmsFactory
        {            
            get
            {
               return providerXmsFactory_;
            }
        }

        protected internal virtual State State
        {
            // The lock only orders the read. Callers get the same State object that guards this
            // connection.
            get { lock (state_) { return state_; } }
        }

        internal virtual string ConnectionTypeName
        {
            get
            {
                return connectionTypeName_;
            }
        }

        public object DeleteTempDestnLock
        {
            get { return deleteTempDstnLock_; }
        }

        #endregion IConnection implementation

        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            try
            {
                Dispose(true);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
            }
        }

        void IDisposable.Dispose()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
            try
            {
                Dispose(true);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
            }
        }

        /// <summary>
        /// Shared by Close, IDisposable.Dispose and the finalizer. When state_.Close() returns
        /// true, the teardown is skipped. Otherwise the client ID is fixed, then the listener is
        /// cleared and its thread killed before any session is closed. Any exception raised here is
        /// traced and swallowed rather than rethrown.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");
            try
            {
                if (state_.Close())
                    return;
                FixClientID();
                exceptionListenerProxy_.ExceptionListener = null;
                exceptionListenerProxy_.KillExceptionThread();

                lock (state_)
                {
                    // Clone the list, since close effectively removes the session from the list
                    ArrayList temp = (ArrayList)sessions_.Clone();

                    // Close all sessions
                    IEnumerator it = temp.GetEnumerator();
                    // Sessions are closed while state_ is held, so Start, Stop and CreateSession
                    // wait until every session in the snapshot has been closed.
                    while (it.MoveNext())
                    {
                        ((XmsSessionImpl)it.Current).Close();
                    }
                    temp.Clear();
                    temp = null;
                }

                // Closed last, after the sessions, and skipped when no provider connection was
                // ever assigned.
                if (providerConnection_ != null)
                    providerConnection_.Close();
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
                // Only explicit disposal suppresses finalization; the finalizer passes false.
                if (disposing)
                    GC.SuppressFinalize(this);
            }
        } //Dispose(bool)


        /// <summary>
        /// Validates ackMode, fixes the client ID, builds the session, attaches a provider session
        /// and registers the session. For example, transacted=false combined with SessionTransacted
        /// throws INVALID_VALUE_CWSIA0003. An integer cast to AcknowledgeMode that names no member
        /// is rejected the same way.
        /// </summary>
        public virtual ISession CreateSession(bool transacted, AcknowledgeMode ackMode)
        {
            XmsSessionImpl session = null;
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateSession(boo,AcknowledgeMode)");
            try
            {
                state_.CheckNotClosed("XMSCC0008");
                if (!Enum.IsDefined(typeof(AcknowledgeMode), ackMode) ||
                    (ackMode == AcknowledgeMode.SessionTransacted && !transacted))
                {
                    throw XMSErrUtils.NewException(
                        typeof(XMSException),
                        "INVALID_VALUE_CWSIA0003",
                        new Object[] { "acknowledgeMode", ackMode },
                        null,
                        this
                    );
                } //if (! Enum.IsDefined...

                FixClientID();

                // A transacted session always uses SessionTransacted. For example, transacted=true
                // with any other mode stores SessionTransacted and sets XMSC_TRANSACTED to true.
                if (transacted)
                    ackMode = AcknowledgeMode.SessionTransacted;

                //
                // 1. Create session object
                //
                session = InstantiateSession(transacted, ackMode);
                session.SetIntProperty("XMSC_ACKNOWLEDGE_MODE", (int)ackMode);
                session.SetBooleanProperty("XMSC_TRANSACTED", ackMode == AcknowledgeMode.SessionTransacted);

                //
                // 2. Create Provider Session
                //
                ProviderSession providerSession = providerConnection_.CreateSession(session, ackMode);
                session.ProviderSession = providerSession;

                //
                // 3. Start session if necessary
                //
                lock (state_)
                {
                    // Starting and registering happen under one lock. A concurrent Start therefore
                    // either finds the session in sessions_ or the session was already started
                    // here, so none is left stopped.
                    if (state_.Equals(State.STARTED))
                    {
                        session.Start();
                    }

                    //
                    // 4. Add to session list
                    //
                    sessions_.Add(session);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateSession(boo,AcknowledgeMode)");
            }
            return session;
        }


        public virtual void Start()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
            try
            {
                // The provider connection is started before the closed check and outside the lock.
                providerConnection_.Start();
                FixClientID();
                lock (state_)
                {
                    state_.CheckNotClosed("XMSCC0008");
                    // Sessions are started, and the state moves to STARTED, only from STOPPED, so
                    // a second Start leaves the sessions alone.
                    if (state_.Equals(State.STOPPED))
                    {
                        for (int i = 0; i < sessions_.Count; i++)
                            ((XmsSessionImpl)sessions_[i]).Start();

                        state_.SetState(State.STARTED);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
            }
        }


        public virtual void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
            try
            {
                FixClientID();
                lock (state_)
                {
                    state_.CheckNotClosed("XMSCC0008");
                    // Stops every session and records STOPPED. The provider connection is then
                    // stopped while state_ is still held, and a closed connection has already
                    // thrown XMSCC0008.
                    if (state_.Equals(State.STARTED) || state_.Equals(State.STOPPED))
                    {
                        for (int i = 0; i < sessions_.Count; i++)
                            ((XmsSessionImpl)sessions_[i]).Stop();

                        state_.SetState(State.STOPPED);
                    }
                    providerConnection_.Stop();

                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
            }
        }


        public virtual void ReportException(XMSException e, bool connectionBroken)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReportException(XMSException,bool)");
            try
            {
                // Forwards the error to the listener proxy together with the flag saying whether
                // the connection is broken.
                exceptionListenerProxy_.OnException(e, connectionBroken);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReportException(XMSException,bool)");
            }
        }



        //---------------------------------------------------------------

        protected internal virtual XmsSessionImpl InstantiateSession(bool transacted, AcknowledgeMode acknowledgeMode)
        {
            // Overridable factory step used by CreateSession. The new session keeps a reference to
            // this connection.
            XmsSessionImpl session = null;
            if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateSession(bool,AcknowledgeMode)");
            try
            {
                session = new XmsSessionImpl(transacted, acknowledgeMode, this);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateSession(bool,AcknowledgeMode)");
            }
            return session;
        }


        protected internal virtual void RemoveSession(XmsSessionImpl session)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveSession(XmsSessionImpl)");
            try
            {
                // ArrayList.Remove ignores a session that is not in the list, so a second removal
                // does nothing.
                lock (state_)
                {
                    sessions_.Remove(session);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveSession(XmsSessionImpl)");
            }
        }

        protected internal virtual void FixClientID()
        {
            if (tc.EntryEnabled) { Tr.Entry(tc, "FixClientID()"); }
            // The flag is never reset, so the first fixing call locks the client ID permanently.
            lock (state_)
            {
                clientIDFixed_ = true;
            }
            if (tc.EntryEnabled) { Tr.Exit(tc, "FixClientID()"); }
        }


        protected internal virtual void AddTemporaryDestination(IDestination tempDest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AddTemporaryDestination(IDestination)");
            try
            {
                // Registering a temporary destination also fixes the client ID, while removing one
                // does not.
                FixClientID();
                lock (temporaryDestinations_.SyncRoot)
                {
                    temporaryDestinations_.Add(tempDest);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AddTemporaryDestination(IDestination)");
            }
        }


        protected internal virtual void RemoveTemporaryDestination(IDestination tempDest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveTemporaryDestination(IDestination)");
            try
            {
                lock (temporaryDestinations_.SyncRoot)
                {
                    temporaryDestinations_.Remove(tempDest);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveTemporaryDestination(IDestination)");
            }
        }


        public override bool ValidateProperty(string name, object value)
        {
            bool isValid = false;
            if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");
            try
            {
                // Rejects every property change on a closed connection with XMSCC0008. Before
                // ProviderConnection is assigned every name and value is accepted; afterwards the
                // provider decides.
                state_.CheckNotClosed("XMSCC0008");
                if (providerConnection_ != null)
                {
                    isValid = providerConnection_.ValidateProperty(name, value);
                }
                else
                {
                    isValid = true;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
            }
            return isValid;
        }
    } // class
}
