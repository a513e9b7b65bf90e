/*
 * Wraps a core connection and a dictionary of pass-through settings as a messaging connection that
 * owns its sessions and temporary destinations. The constructor checks both inputs, records the
 * connection type and maps property names to typed properties. GetObjectProperty and
 * SetObjectProperty use those mappings first and fall back to a private table. Start and Stop call
 * each session from a snapshot and then record the new state. Close and both Dispose overloads run
 * Dispose(bool), which marks the connection Closed and tears everything down. stateLock_ guards
 * the state, the lists, the client-ID flag and the property table.
 */
using System;
using System.Collections;
using System.Threading;

using IBM.XMS;

using IBM.XMS.Util;
using IBM.XMS.Core;

using CT = IBM.XMS.Core.ConnectionType;

namespace IBM.XMS.Impl
{
    internal class Connection : PropertyContext, IConnection, IPropertyContext, IDisposable
    {
        internal const Int32 DEFAULT_DUPS_THRESHOLD = 20; // 20 is the default for AUTO_ACK_INTERVAL

	/// <summary>
	/// Lifecycle values held in state_. Start and Stop act only from Stopped or Started, and on
	/// Closed they throw through CheckClosed. The trace messages print an out-of-range value as a
	/// plain number with format "d", so the numeric values show up in debug output.
	/// </summary>
	public enum ConnectionState
		{
		    Stopped = 0,
		    Started = 1,
		    Closed  = 2
		}

        /// <summary>
        /// The core connection every session is built on. It is never null after construction
        /// because the constructor throws first. It receives the connection listener and is closed
        /// by Dispose(bool).
        /// </summary>
        private ISICoreConnection coreConnection_;

        /// <summary>
        /// Once true, setting ClientID to a non-empty value throws IllegalStateException. Only
        /// FixClientId changes it, and only to true, so the flag is never cleared.
        /// </summary>
        private bool cliendIdFixed_;

        /// <summary>
        /// Resolved once in the constructor from the XMSC_CONNECTION_TYPE entry. It decides which
        /// property mappings are registered and which dictionary keys PortNumber, ServerName and
        /// ConnectionProtocol read.
        /// </summary>
        private ConnectionType connectionType_;

        /// <summary>
        /// The caller's dictionary is stored as the same reference, not copied. A successful
        /// ClientID set therefore writes into the caller's dictionary, and the caller's later
        /// changes are visible here.
        /// </summary>
        private IDictionary passThruProps_;

        /// <summary>
        /// Sessions from CreateSession, held in creation order. Entries are removed by
        /// RemoveSession, and the whole list is cleared when the connection closes. Every access in
        /// this class is made under stateLock_.
        /// </summary>
        private ArrayList sessions_;

        /// <summary>
        /// Temporary destinations registered through AddTemporaryDestination. Each entry has Delete
        /// called when the connection closes, and the list is then cleared.
        /// </summary>
        private ArrayList temporaryDestinations_;

        /// <summary>
        /// Current lifecycle state. It is written only through State and StateUnSynchronized, and
        /// both of them lock stateLock_ and pulse waiters.
        /// </summary>
        private ConnectionState state_;

        /// <summary>
        /// Fallback store for property names that have no registered mapping. It is a Hashtable, so
        /// reading a name that was never set returns null rather than throwing.
        /// </summary>
        private Hashtable userprops_ = new Hashtable();

        /// <summary>
        /// The one monitor for this connection. It guards the state, both lists, the client-ID
        /// flag, the user properties and exception-listener callbacks. Every state write calls
        /// PulseAll on it so threads waiting on StateLock wake and recheck.
        /// </summary>
        private readonly Object stateLock_ = new Object();
        
        /// <summary>
        /// Delegate called by ReportException. While it is null, reported exceptions are only
        /// traced.
        /// </summary>
        private ExceptionListener exceptionHandler_;

        /// <summary>
        /// Created the first time a non-null exception listener is set, and registered with the
        /// core connection. It is never reset to null, so it is created and added once.
        /// Dispose(bool) removes it before closing the core connection.
        /// </summary>
        private ConnectionListener connListener_;

        /// <summary>
        /// Trace component for every Tr call in this class. The EntryEnabled and DebugEnabled
        /// checks keep trace strings from being built when tracing is off.
        /// </summary>
        private static readonly TraceComponent tc =
            Tr.Register(typeof(Connection),
            "XmsExternal",
            "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Looks up and formats localized messages by key, as in the ClientID setter's
        /// CLIENT_ID_UNSUPPORTED_CWSIA0027 error.
        /// </summary>
        private static readonly NLSHelper nls = tc.NLSHelper;

        /// <summary>
        /// Links external property names such as XMSC_CLIENT_ID to properties of this object, so
        /// the generic get and set calls reach the typed properties. The constructor fills it, and
        /// which entries it adds depends on the connection type.
        /// </summary>
        protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

        // -------------------------------------------------------------------------
        // Constructors
        // -------------------------------------------------------------------------
        internal Connection(ISICoreConnection coreConnection, IDictionary passThruProps)
        {
            // Both arguments must be non-null, or ArgumentNullException is thrown after a debug
            // trace and before any field is set. The finally block traces exit even when the
            // constructor throws.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Connection(IDictionary)");

            try
            {
                if (coreConnection == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Connection(): coreConnection == null");

                    throw new ArgumentNullException("coreConnection");
                }

                if (passThruProps == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Connection(): passThruProps == null");

                    throw new ArgumentNullException("passThruProps");
                }

                this.coreConnection_ = coreConnection;

                this.passThruProps_ = passThruProps;

                // A client ID that is already configured is fixed at once, so any later non-empty
                // ClientID set throws. When the entry is null or empty, the ID stays settable
                // until Start, Stop, CreateSession, the exception-listener setter or close fixes
                // it. The entry must be a string or absent, because the cast throws otherwise.
                String clientId = (String)passThruProps_["XMSC_CLIENT_ID"];

                if (clientId != null && clientId != "")
                {
                    FixClientId();
                }

                this.sessions_ = new ArrayList();

                this.temporaryDestinations_ = new ArrayList();

                // A new connection is Stopped, so Start is the only call in this class that starts
                // its sessions.
                this.State = ConnectionState.Stopped;

                 // The entry is unboxed as int, so it must be present and hold a boxed Int32. A
                 // number that matches none of the three handled members becomes Unspecified.
                 this.connectionType_ = GetConnectionType((int)passThruProps_["XMSC_CONNECTION_TYPE"]);

                // register the property accessors

                propAccessors.AddMapping(this, "XMSC_CLIENT_ID", "ClientID", typeof(string));

                // Only WPM connections register MEName, PortNumber, ServerName and
                // ConnectionProtocol with the accessor map. For other types those four names reach
                // the user-property table instead, as any unknown name does.
                if (connectionType_ == ConnectionType.WPM)
                {
                    propAccessors.AddMapping(this, "XMSC_WPM_ME_NAME", "MEName", typeof(string));
                    propAccessors.AddMapping(this, "XMSC_WPM_PORT", "PortNumber", typeof(int));
                    propAccessors.AddMapping(this, "XMSC_WPM_HOST_NAME", "ServerName", typeof(string));
                    propAccessors.AddMapping(this, "XMSC_WPM_CONNECTION_PROTOCOL", "ConnectionProtocol", typeof(int));
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Connection(IDictionary)");
            }
        }


        /// <summary>
        /// Compares the raw integer with the numeric value of WPM, WMQI and WMQ in turn. It assigns
        /// the match to connectionType_ and returns it, so the constructor's own assignment stores
        /// the same value again. An input equal to (int)ConnectionType.WMQ yields WMQ, and an input
        /// matching none of the three yields Unspecified.
        /// </summary>
        private ConnectionType GetConnectionType(Int32 connectionType)
        {
            switch (connectionType)
            {
                case (Int32)ConnectionType.WPM:
                    connectionType_ = ConnectionType.WPM;
                    break;

                case (Int32)ConnectionType.WMQI:
                    connectionType_ = ConnectionType.WMQI;
                    break;

                case (Int32)ConnectionType.WMQ:
                    connectionType_ = ConnectionType.WMQ;
                    break;

                default:
                    connectionType_ = ConnectionType.Unspecified;
                    break;
            }
            return connectionType_;
        }

        /// <summary>
        /// Returns the value of the specified property for this Connection.
        /// </summary>
        /// <param name="name">The property name</param>
        /// <returns>the value of the property</returns>
        public override object GetObjectProperty(String name)
        {
            // Asks the accessor map first, and reads userprops_ under the lock only when
            // ExecuteGet reports no mapping for the name. An unknown name therefore returns null.
            // Unlike SetObjectProperty, this method does not call CheckPropName.
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "GetObjectProperty()");

                if(tc.DebugEnabled)
                    Tr.Debug(tc, "GetObjectProperty(): name = " + name);

                object retVal = null;

                // Mapped names are answered by the properties registered in the constructor, and
                // several of those throw IllegalStateException after close. Unmapped names are
                // read straight from userprops_, which has no closed check.
                if (!propAccessors.ExecuteGet(name, out retVal))
                {
                    lock (stateLock_)
                    {
                        retVal = userprops_[name];
                    }
                }
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetObjectProperty(): value = " + (retVal == null ? null : retVal.ToString()));

                return retVal;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetObjectProperty()");
            }
        }

        /// <summary>
        /// Sets the value of the specified property for this Connection.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The value of the property.</param>
        public override void SetObjectProperty(String name, Object value)
        {
            // CheckPropName runs before anything is stored, so a rejected name changes neither the
            // mapped properties nor userprops_. Mapped names go to their property setters. Other
            // names are stored in userprops_, where a null value is allowed and a repeated name
            // replaces the earlier value.
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "SetObjectProperty()");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetObjectProperty(): name = " + name);

                    Tr.Debug(tc, "SetObjectProperty(): value = " + (value == null ? null : value.ToString()));
                }

                CheckPropName(name, "SetObjectProperty");

                if(!propAccessors.ExecuteSet(name, value))
                {
                    lock (stateLock_)
                    {
                        userprops_[name] = value;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetObjectProperty()");
            }
        }

        /// <summary>
        /// Gets meta-data for this Connection.
        /// </summary>
        public IConnectionMetaData MetaData
        {
            // The metadata comes from the factory instance for this connection's type, not from
            // the core connection. CheckClosed runs first, so reading this after close throws
            // IllegalStateException.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MetaData.get()");
                try
                {
                    CheckClosed();

                    return ((XMSFactoryFactoryImpl)XMSFactoryFactoryImpl.GetInstance(this.ConnType)).MetaData;
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MetaData.get()");
                }
            }
        }

        /// <summary>
        /// Gets the client ID for this connection.
        /// </summary>
        public String ClientID
        {
            // Reads the live dictionary entry, so the getter returns whatever the setter or the
            // caller last stored under XMSC_CLIENT_ID. It throws IllegalStateException once the
            // connection is closed.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ClientID.get()");

                try
                {
                    CheckClosed();

                    lock (stateLock_)
                    {
                        return (String)passThruProps_["XMSC_CLIENT_ID"];
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ClientID.get()");
                }
            }
            // Checks run in this order. A closed connection throws first, then a WMQI connection
            // rejects every value. Null or empty is then ignored without error even when the ID is
            // fixed. A non-empty value is stored only while the ID is unfixed; otherwise
            // IllegalStateException is thrown with key CLIENT_ID_FIXED_CWSIA0023.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ClientID.set()");

                try
                {
                    CheckClosed();

                    if (ConnType == ConnectionType.WMQI)
                    {
                        String NLSKey = "CLIENT_ID_UNSUPPORTED_CWSIA0027";

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ClientID.set(): Client ID property is not valid for this connection.");

                        throw new XMSException(nls.FormatResString(NLSKey));
                    }
                    // Holding the lock across the flag test and the write stops FixClientId from
                    // running between them, so an ID fixed by another thread cannot be
                    // overwritten.
                    lock (stateLock_)
                    {
                        if (value == null || value == "")
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ClientID.set(): Ignoring null or empty clientID - does not affect fixed state.");
                        }
                        else if (!cliendIdFixed_)
                        {
                            // Monitor locks are re-entrant, so taking stateLock_ again on the same
                            // thread does not block.
                            lock (stateLock_)
                            {
                                // The value goes into the shared pass-through dictionary, so the
                                // ClientID getter and the XMSC_CLIENT_ID mapping return it from
                                // now on.
                                passThruProps_["XMSC_CLIENT_ID"] = value;
                            }
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ClientID.set(): New id = " + value);
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ClientID.set(): Attempting to set client id after it has been fixed.");
                            throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                                    "CLIENT_ID_FIXED_CWSIA0023",
                                                    null,
                                                    null,
                                                    this,
                                                    tc,
                                                    null);
                        }
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ClientID.set()");
                }
            }
        }

        /// <summary>
        /// Gets the name of the Messaging Engine which the connection is being
        /// made to.
        /// </summary>
        public String MEName
        {
            // Reads XMSC_WPM_ME_NAME whatever the connection type is, and throws
            // IllegalStateException after close.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MEName.get()");

                try
                {
                    CheckClosed();

                    lock (stateLock_)
                    {
                        return (String)passThruProps_["XMSC_WPM_ME_NAME"];
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MEName.get()");
                }
            }

            // Every call throws NotSupportedException after tracing, so the ME name can change
            // only through the pass-through dictionary.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "MEName.set()");

                try
                {
                    throw new NotSupportedException("MEName.set");
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MEName.set()");
                }
            }
        }


        /// <summary>
        /// Gets the port number for the connection.
        /// </summary>
        public int PortNumber
        {
            // The dictionary key depends on the connection type: XMSC_WPM_PORT for WPM and
            // XMSC_RTT_PORT for WMQI. The stored value is unboxed as Int32, so it must be a boxed
            // int.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "PortNumber.get()");

                try
                {
                    String propName = null;

                    CheckClosed();

                    switch (ConnType)
                    {
                        case ConnectionType.WPM:
                            propName = "XMSC_WPM_PORT";
                            break;

                        case ConnectionType.WMQI:
                            propName = "XMSC_RTT_PORT";
                            break;
                    }

                    lock (stateLock_)
                    {
                        return (Int32)passThruProps_[propName];
                    }

                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "PortNumber.get()");
                }
            }

            // Always throws NotSupportedException, so the port is fixed by the configuration
            // dictionary.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "PortNumber.set()");

                try
                {
                    throw new NotSupportedException("PortNumber.set");
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "PortNumber.set()");
                }
            }
        }

        /// <summary>
        /// Gets the host name for the connection.
        /// </summary>
        public String ServerName
        {
            // Picks XMSC_WPM_HOST_NAME for WPM or XMSC_RTT_HOST_NAME for WMQI, then reads that
            // entry under the lock and casts it to string.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ServerName.get()");

                try
                {
                    String propName = null;
                    CheckClosed();

                    switch (ConnType)
                    {
                        case ConnectionType.WPM:
                            propName = "XMSC_WPM_HOST_NAME";
                            break;

                        case ConnectionType.WMQI:
                            propName = "XMSC_RTT_HOST_NAME";
                            break;
                    }
                    lock (stateLock_)
                    {
                        return (string)passThruProps_[propName];
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ServerName.get()");
                }
            }

            // Always throws NotSupportedException, so the host name cannot be changed through this
            // property.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ServerName.set()");

                try
                {
                    throw new NotSupportedException("ServerName.set");
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ServerName.set()");
                }
            }
        }

        /// <summary>
        /// Gets the connection protocol for the connection.
        /// </summary>
        public int ConnectionProtocol
        {
            // Picks XMSC_WPM_CONNECTION_PROTOCOL for WPM or XMSC_RTT_CONNECTION_PROTOCOL for WMQI.
            // The value must be a boxed int, because it is unboxed as Int32.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ConnectionProtocol.get()");

                try
                {
                    String propName = null;
                    CheckClosed();

                    switch (ConnType)
                    {
                        case ConnectionType.WPM:
                            propName = "XMSC_WPM_CONNECTION_PROTOCOL";
                            break;

                        case ConnectionType.WMQI:
                            propName = "XMSC_RTT_CONNECTION_PROTOCOL";
                            break;
                    }
                    lock (stateLock_)
                    {
                        return (Int32)passThruProps_[propName];
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ConnectionProtocol.get()");
                }
            }

            // Always throws NotSupportedException, so the protocol comes only from the
            // configuration dictionary.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ConnectionProtocol.set()");

                try
                {
                    throw new NotSupportedException("ConnectionProtocol.set");
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ConnectionProtocol.set()");
                }
            }
        }


        /// <summary>
        /// Starts (or restarts a stopped) connection's delivery of incoming
        /// messages.
        /// </summary>
        public void Start()
        {
            // FixClientId runs before the state is examined. Even a Start that later throws for a
            // closed connection therefore leaves the client ID fixed.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Start()");

            try
            {
                FixClientId();

                lock (stateLock_)
                {
                    // Reading the state, starting sessions and recording Started all happen under
                    // stateLock_. Concurrent Stop, CreateSession, RemoveSession and close wait
                    // until this sequence ends.
                    ConnectionState currentState = this.StateUnSynchronized;

                    if (
                        (currentState == ConnectionState.Started) ||
                        (currentState == ConnectionState.Stopped))
                    {
                        // Note: at this point we have a lock on the state object.
                        // We don't need to copy the sessions collection, but since
                        // a session could call us back we will anyway.

                        Session[] sessionCopy = (Session[]) sessions_.ToArray(
                                                                typeof(Session));

                        // Every element of sessions_ must be a Session, because ArrayList.ToArray
                        // with a type throws InvalidCastException for any element it cannot store
                        // in that array. Sessions are started in creation order.
                        Int32 len = 0;

                        if (sessionCopy != null)
                            len = sessionCopy.Length;
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Start(): sessionCopy == null");
                        }

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Start(): About to start " +
                                     len + "sessions.");

                        // Start is called on every session even when the connection is already
                        // Started, so starting twice starts each session twice. With zero sessions
                        // the loop is skipped and only the state changes.
                        for (Int32 i = 0; i < len; i++)
                        {
                            // Can't syncronize on session here because this
                            // leads to deadlock. Start() synchronizes with
                            // the stop, close() and createProducer() methods.

                            sessionCopy[i].Start();
                        }

                        // Update the state if we called back to the SICC
                        // OK, the result is invalid if one of the subsequent starts throws
                        // an exception, but its a pretty well defined error scenario so we
                        // don't bother handling state properly, just throw the exception up
                        // the stack.

                        this.StateUnSynchronized = ConnectionState.Started;
                        return;

                    } else if (currentState == ConnectionState.Closed)
                    {
                        // CheckClosed reads State again, sees Closed and throws
                        // IllegalStateException, so the caller gets an exception rather than a
                        // silent return.
                        CheckClosed();
                        return;
                    } else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Start(): Unknown state =" +
                                     currentState +
                                     " (" + (currentState) + ").");
                        return;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Start()");
            }
        }

        /// <summary>
        /// Gets the exception listener for this Connection.
        /// </summary>
        public ExceptionListener ExceptionListener
        {
            // Returns the stored delegate, which may be null, and throws IllegalStateException
            // after close.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ExceptionListener.get()");

                try
                {
                    CheckClosed();
                    return exceptionHandler_;
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ExceptionListener.get()");
                }
            }

            // Fixes the client ID and stores the handler. On the first non-null handler it creates
            // one ConnectionListener and adds it to the core connection. Later sets, including
            // null, only replace the delegate, and the registered listener stays attached until
            // close.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ExceptionListener.set()");

                try
                {
                    CheckClosed();

                    FixClientId();

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ExceptionListener.set(): handler = " +
                            (value == null ? null : value.ToString()) );

                    this.exceptionHandler_ = value;

                    if ((value != null) && (connListener_ == null))
                    {
                        connListener_ = new ConnectionListener(this);

                        try
                        {
                            coreConnection_.AddConnectionListener(connListener_);
                        }
                        catch (SIConnectionUnavailableException e)
                        {
                            // An unavailable core connection is reported as XMSException with key
                            // EXCEPTION_RECEIVED_CWSIA0022. The original exception and a location
                            // string are passed as message inserts, and the original is also
                            // passed as the cause.
                            throw XMSErrUtils.NewException(typeof(XMSException),
                                                    "EXCEPTION_RECEIVED_CWSIA0022",
                                                    new object[]{e,
                                                                "ConnectionImpl.ExceptionListener.set_():"},
                                                    e,
                                                    this,
                                                    tc,
                                                    null);
                        }
                    }

                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ExceptionListener.set()");
                }
            }
        }

        /// <summary>
        /// Creates a Session for this Connection.
        /// </summary>
        /// <param name="transacted">True if the session is to be transacted, else false.</param>
        /// <param name="acknowledgeMode">The acknowledge mode used by the Session.</param>
        /// <returns>A new Session</returns>
        /// <note>SICC Connection is responsible for establishing the connection
        /// with ME</note>
        public ISession CreateSession(bool transacted, AcknowledgeMode acknowledgeMode)
        {
            // Validates the mode, checks for close, fixes the client ID, builds the session
            // through the overridable InstantiateSession and records it in sessions_ under the
            // lock.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateSession()");

            if (tc.DebugEnabled)
            {
                String msg = String.Format("CreateSession(): Params: transacted = {0}, acknowledgeMode = {1}",
                                transacted, acknowledgeMode);

                Tr.Debug(tc, msg);
            }

            try
            {
                // The mode is validated before the closed check, so a bad mode on a closed
                // connection reports INVALID_VALUE_CWSIA0003 rather than IllegalStateException.
                // For example, (false, SessionTransacted) throws, while (true, any defined mode)
                // passes.
                if (!Enum.IsDefined(typeof(AcknowledgeMode), acknowledgeMode) ||
                    (acknowledgeMode == AcknowledgeMode.SessionTransacted) && !transacted)
                {
                    throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "INVALID_VALUE_CWSIA0003",
                            new object[] {"acknowledgeMode", acknowledgeMode},
                            null, this);
                }

                CheckClosed();

                FixClientId();

                // A transacted session always receives SessionTransacted, whatever mode was passed
                // in.
                if (transacted)
                {
                    acknowledgeMode = AcknowledgeMode.SessionTransacted;
                }

                // The session is built outside the lock and added only after construction returns,
                // so a constructor that throws leaves sessions_ unchanged. Subclasses can override
                // InstantiateSession to supply a Session subtype.
                Session retVal = InstantiateSession(transacted, acknowledgeMode,
                    coreConnection_);

                lock (stateLock_)
                {
                    sessions_.Add(retVal);
                }

                return retVal;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateSession()");
            }
        }
     

        /// <summary>
        /// Closes this Connection.
        /// </summary>
        public void Close()
        {
            // Takes the same path as Dispose(). A second call finds the state already Closed, so
            // nothing is torn down twice.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close()");

            try
            { 
                Dispose ( true );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Close()");
            }
        }

        /// <summary>
        /// Stops this Connection.
        /// </summary>
        public void Stop()
        {
            // Mirrors Start. It fixes the client ID, then, under the lock, stops each session from
            // a snapshot and records Stopped. Stopping an already Stopped connection calls Stop on
            // every session again.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Stop()");

            try
            {
                FixClientId();
                lock (stateLock_)
                {
                    ConnectionState currentState = this.StateUnSynchronized;
                    if (
                        (currentState == ConnectionState.Started) ||
                        (currentState == ConnectionState.Stopped))
                    {
                        // Note: at this point we have a lock on the state object.

                        Session[] sessionCopy = (Session[])sessions_.ToArray(typeof(Session));

                        // The snapshot lets a session call back into RemoveSession on the same
                        // thread without disturbing this loop.
                        Int32 len = 0;

                        if (sessionCopy != null)
                            len = sessionCopy.Length;
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Stop(): sessionCopy == null");
                        }

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Stop(): About to stop " + len +
                                     "sessions.");
                        }

                        for (Int32 i = 0; i < len; i++)
                        {
                            // Can't syncronize on session here because this
                            // leads to deadlock. Stop() synchronizes with the
                            // start, close() and createProducer() methods.

                            sessionCopy[i].Stop();
                        }

                        // OK, the result is invalid if one of the subsequent stops throws
                        // an exception, but its a pretty well defined error scenario so we
                        // don't bother handling state properly, just throw the exception up
                        // the stack.

                        this.StateUnSynchronized = ConnectionState.Stopped;
                        return;
                    } else if (currentState == ConnectionState.Closed)
                    {
                        // CheckClosed throws IllegalStateException because the state read under
                        // the lock is Closed.
                        CheckClosed();
                        return;
                    } else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Stop(): Unknown state =" +
                                     currentState +
                                     " (" + currentState + ").");
                            return;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Stop()");
            }
        }


        // -------------------------------------------------------------------------
        // Other class methods (includes Session SPI methods)
        // -------------------------------------------------------------------------

		public void Dispose()
		{
			// Runs the same teardown as Close, so Dispose and Close can be mixed and repeated in
			// any order.
			Dispose( true );
		}

        /// <summary>
        /// Invokes the exception listener for this Connection.
        /// </summary>
        /// <param name="exception">The reason for the exception.</param>
        public void ReportException(XMSException exception)
        {
            // The delegate is copied to a local before the null test, so a concurrent set to null
            // cannot be seen between the check and the call. The handler runs while stateLock_ is
            // held, so Start, Stop, CreateSession and close wait until it returns. Any exception
            // it throws is traced and swallowed.
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ReportException()");

                ExceptionListener listener = exceptionHandler_;
                if (listener != null)
                {
                    lock (stateLock_)
                    {
                        try
                        {
                            listener(exception);
                        }
                        catch (Exception e)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "ReportException(): Exception Handler threw exception : " + e.ToString());
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ReportException(): No exception handler has been set for this connection.");
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ReportException()");
            }
        }

        /// <summary>
        /// Overridable factory that builds a Session bound to this connection and its core
        /// connection. The finally block traces the result, which is still null if the Session
        /// constructor threw.
        /// </summary>
        protected virtual Session InstantiateSession(bool transacted, AcknowledgeMode acknowledgeMode, ISICoreConnection coreConnection)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InstantiateSession()");

            Session retVal = null;

            try
            {
                if (tc.DebugEnabled)
                {
                    String myParams =
                        String.Format("Params: transacted = {0}\nacknowledgeMode = {1}\ncoreConnection = {2}",
                            transacted, acknowledgeMode, coreConnection);

                    Tr.Debug(tc, "InstantiateSession(): " + myParams);
                }

                retVal = new Session(transacted,
                                acknowledgeMode,
                                coreConnection,
                                this);

                return retVal;
            }
            finally
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "InstantiateSession(): Return Session : " + retVal);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "InstantiateSession()");
            }
        }

        /// <summary>
        /// ArrayList.Remove compares by Equals and removes only the first match. A session that is
        /// not in the list leaves it unchanged.
        /// </summary>
        internal void RemoveSession(Session session)
        {
            lock (stateLock_)
            {
                sessions_.Remove(session);
            }
        }

        // Properties



        /// <summary>
        /// Gets a count of sessions currently on the connection regardless of
        /// what method they came into the connection or if they are transacted.
        /// </summary>
        public Int32 SessionCount
        {
            // The count is read under the lock, so it reflects a consistent moment relative to
            // CreateSession, RemoveSession and close.
            get
            {
                lock (stateLock_)
                {
                    return (Int32)sessions_.Count;
                }
            }
        }

        /// <summary>
        /// Gets the underlying core connection.
        /// </summary>
        protected ISICoreConnection CoreConnection
        {
            get
            {
                return coreConnection_;
            }
        }

        /// <summary>
        /// Returns the same ArrayList that this class changes under stateLock_, not a snapshot.
        /// </summary>
        public IList SessionList
        {
            get
            {
                return sessions_;
            }
        }

        /// <summary>
        /// Exposes the monitor that guards the state and the lists. Every state change calls
        /// PulseAll on it.
        /// </summary>
        public Object StateLock
        {
            get
            {
                return stateLock_;
            }
        }

        /// <summary>
        /// In this class it is used only inside lock (stateLock_) blocks. The getter reads state_
        /// without locking, while the setter locks again (re-entrant) and pulses.
        /// </summary>
        private ConnectionState StateUnSynchronized
        {
            get
            {
                return (state_);
            }

            set
            {
                // Values outside the enum are dropped with only a debug trace. For example,
                // (ConnectionState)5 fails IsDefined, leaves state_ unchanged and is traced as 5.
                if (Enum.IsDefined(typeof(ConnectionState), value))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "StateUnsynchronized.set(): New state = " +
                                 value);

                    lock (stateLock_)
                    {
                        state_ = value;
                        Monitor.PulseAll(stateLock_);
                    }
                } else if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "StateUnsynchronized.set(): Invalid new " +
                             "state = " + value.ToString("d"));
                }
            }
        }

        /// <summary>
        /// Gets or Sets the state of the connection.
        /// </summary>
        internal ConnectionState State
        {
            // Locked read, used by IsClosed and so by every CheckClosed call.
            get
            {
                lock (stateLock_)
                {
                    return (state_);
                }
            }

            // Same validation and pulse as StateUnSynchronized, plus entry and exit tracing. The
            // constructor uses it to set the initial Stopped state.
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "State.set()");

                try
                {
                    if (Enum.IsDefined(typeof(ConnectionState), value))
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "State.set(): New state = " + value);

                        lock (stateLock_)
                        {
                            state_ = value;
                            Monitor.PulseAll(stateLock_);
                        }
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "State.set(): Invalid new state = " + value.ToString("d"));
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "State.set()");
                }
            }
        }

        /// <summary>
        /// Helper method which checks whether this connection is closed and
        /// throws an IllegalStateException if it is.
        /// </summary>
        protected void CheckClosed()
        {
            // The IllegalStateException message is the runtime type's full name, so a subclass
            // instance reports the subclass name.
            if (IsClosed)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CheckClosed(): Connection is closed.");

                throw new IllegalStateException(this.GetType().FullName);
            }
        }


        /// <summary>
        /// Establishes whether a connection is closed by checking the state.
        /// </summary>
        protected bool IsClosed
        {
            get
            {
                // Goes through the locked State getter, so the check waits while another thread
                // holds stateLock_.
                return (State == ConnectionState.Closed);
            }
        }


        /// <summary>
        /// Returns the connection type of the connection.
        /// </summary>
        internal ConnectionType ConnType
        {
            // The value resolved in the constructor. No member in this class changes it
            // afterwards.
            get
            {
                return connectionType_;
            }
        }


        /// <summary>
        /// Fixes the clientID of the connection, and causes any attempt to
        /// set it again to throw IllegalStateException.
        /// </summary>
        protected void FixClientId()
        {
            // Safe to repeat, because it only ever sets true. Taking the lock orders the change
            // against the check in the ClientID setter.
            lock (stateLock_)
            {
                cliendIdFixed_ = true;
            }
        }

        /// <summary>
        /// Internal method which returns the pass through properties.
        /// </summary>
        protected internal IDictionary PassThruProps
        {
            // The same dictionary object that was passed to the constructor, including any client
            // ID written since.
            get
            {
                return passThruProps_;
            }
        }

        // XMS referenced methods

        internal void AddTemporaryDestination(ITemporaryDestinationInternal tempDest)
        {
            // Records a destination so that Dispose(bool) deletes it. ArrayList accepts
            // duplicates, so a destination added twice has Delete called twice at close.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddTemporaryDestination()");

            lock (stateLock_)
            {
                temporaryDestinations_.Add(tempDest);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddTemporaryDestination()");
        }

        /// <summary>
        /// Work is done only when disposing is true and the state is not yet Closed, so repeated
        /// Close or Dispose calls do nothing. Teardown order is: mark Closed, fix the client ID,
        /// close sessions, delete temporary destinations, remove the listener, then close the core
        /// connection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose(bool)");

            try
            {
                // The framework gives no guarantees that Finalizers will be called.
                // Therefore XMS code should not rely on it, and for all classes,
                // all resources should (ideally) be released by explicit calls to Dispose().

                if (disposing)
                {
                    lock (stateLock_)
                    {
                        if (this.StateUnSynchronized != ConnectionState.Closed)
                        {
                            // Closed is recorded first, so CheckClosed in other members fails from
                            // this point. A nested Close from a session callback on this thread
                            // sees Closed and returns.
                            this.StateUnSynchronized = ConnectionState.Closed;

                            FixClientId();

                            // Closing from a snapshot lets sessions call RemoveSession while they
                            // close. The list is then cleared, so any entries left over are
                            // dropped.
                            Session[] sessionCopy = (Session[])sessions_.ToArray(typeof(Session));

                            Int32 len = 0;

                            if (sessionCopy != null)
                                len = sessionCopy.Length;
                            else
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "Dispose(): sessionCopy == null");
                            }

                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Dispose(): About to close " + len +
                                     "sessions.");
                            }

                            for (Int32 i = 0; i < len; i++)
                            {
                                // Can't syncronize on session here because this
                                // leads to deadlock. Close() synchronizes with
                                // the stop, close and createProducer() methods.

                                sessionCopy[i].Close();
                            }

                            sessions_.Clear();

                            // Close down all active temporary destinations.

                            ITemporaryDestinationInternal[] temporaryDestinationsCopy =
                                (ITemporaryDestinationInternal[])temporaryDestinations_.ToArray(typeof(ITemporaryDestinationInternal));

                            Int32 tdestLen = 0;

                            if (temporaryDestinationsCopy != null)
                                tdestLen = temporaryDestinationsCopy.Length;
                            else
                            {
                                tdestLen = 0;
                            }

                            // Temporary destinations are deleted only after every session has been
                            // closed, in the order they were added.
                            for (Int32 i = 0; i < tdestLen; i++)
                            {
                                temporaryDestinationsCopy[i].Delete();
                            }

                            temporaryDestinations_.Clear();

                            // The listener is removed before the core connection is closed. Its
                            // removal failure is reported with the same key as a registration
                            // failure.
                            if (coreConnection_ != null)
                            {
                                if (connListener_ != null)
                                {
                                    try
                                    {
                                        coreConnection_.RemoveConnectionListener(connListener_);
                                    }
                                    catch (SIConnectionUnavailableException e)
                                    {
                                        throw XMSErrUtils.NewException(typeof(XMSException),
                                                                "EXCEPTION_RECEIVED_CWSIA0022",
                                                                null,
                                                                e,
                                                                this);
                                    }
                                }
                                try
                                {
                                    coreConnection_.Close();
                                }
                                catch (SIErrorException e)
                                {
                                    // Both core-close failures become XMSException with key
                                    // EXCEPTION_RECEIVED_CWSIA0022 and carry the original
                                    // exception. The SIErrorException case also passes the tag
                                    // XMS_IMPL_62.
                                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                            "EXCEPTION_RECEIVED_CWSIA0022",
                                                            new Object[] { e, "Connection.Close()" },
                                                            e,
                                                            this,
                                                            tc,
                                                            "XMS_IMPL_62");
                                }
                                catch (SIException e)
                                {
                                    throw XMSErrUtils.NewException(typeof(XMSException),
                                                            "EXCEPTION_RECEIVED_CWSIA0022",
                                                            new Object[] { e, "Connection.Close()" },
                                                            e,
                                                            this,
                                                            tc,
                                                            null);
                                }
                            }
                        }
                        else
                        {
                            // Reached on a second Close or Dispose, when the state is already
                            // Closed, and nothing is torn down again.
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Dispose(bool): Called from Finalizer.");
                        }
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Dispose(bool)");
            }
		}
    }
}
