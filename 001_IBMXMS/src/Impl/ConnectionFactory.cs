/*
 * Holds the settings for opening a messaging connection of one connection type and turns them into
 * a live connection. Settings live in one synchronized hashtable keyed by property name, and the
 * typed properties validate values before writing into it. GetObjectProperty and SetObjectProperty
 * first offer a key to an accessor map built in the constructor and use the raw table only when
 * the map reports it did not handle the key. CreateConnection starts from per-type defaults and
 * overlays each stored entry. It then picks a core factory from the stored connection type,
 * converts the merged table and opens a core connection, turning core and socket exceptions into
 * XMS exceptions. The connection type given to the constructor decides which keys are mapped,
 * which defaults apply and which properties throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Resources;
using System.Runtime.CompilerServices;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using XMSException = IBM.XMS.XMSException;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Every typed property below reads and writes the shared properties_ table. A value set
    /// through a typed property, or stored raw by SetObjectProperty under the same key, ends up in
    /// the one entry that CreateConnection later merges over the defaults.
    /// </summary>
    internal class ConnectionFactory : PropertyContext, IConnectionFactory, IPropertyContext
    {
        /// <summary>
        /// Trace component registered once for the class. Every Entry, Exit and Debug call below is
        /// guarded by its EntryEnabled or DebugEnabled flag, so trace strings, including the value
        /// text, are only built while tracing is on.
        /// </summary>
        private static readonly TraceComponent tc =
            Tr.Register(typeof (ConnectionFactory),
            "XmsExternal",
            "amqmxmsstd.NLS.CWSIAXMSMessages");
        /// <summary>
        /// Starting capacity of the property table only; the Hashtable grows past it as more keys
        /// are stored, so it puts no limit on the number of settings.
        /// </summary>
        private const int INITIAL_CAPACITY = 20;
        /// <summary>
        /// Connection type chosen at construction. It selects the accessor mappings, the defaults
        /// merged in CreateConnection and the key that each type-dependent property reads or
        /// writes.
        /// </summary>
        private ConnectionType connectionType_;
        
        /// <summary>
        /// All settings keyed by property name. Entries may hold null, and reading a key that was
        /// never stored also gives null, so every getter here sees the two cases alike. The
        /// Synchronized wrapper serializes single reads and writes.
        /// </summary>
        private Hashtable properties_ = Hashtable.Synchronized(new Hashtable(INITIAL_CAPACITY));

        /// <summary>
        /// Pairs property keys with the names and types of this class's public properties. It is
        /// filled in the constructor and consulted by GetObjectProperty and SetObjectProperty
        /// before the raw table. Because it is protected, a subclass can register further mappings.
        /// </summary>
        protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

        /// <summary>Complex XMS classes such as connections should use a factory to control instantiation so that all
        /// context is setup in a consistent manner before being made active.  so use a package-protected constructor
        /// which prevents the application from creating instances of this class and makes testing easier for us.
        /// </summary>
        internal ConnectionFactory(ConnectionType connType)
        {
            try
            {
                // Entry and exit tracing both sit inside try/finally, so the exit record is still
                // written when one of the mapping calls throws.
                if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionFactoryImpl");
                this.connectionType_ = connType;
                
                // Only WPM and WMQI get a stored connection type; any other type leaves the key
                // unset. The numbers written here sit under the key that CreateConnection passes
                // to GetIntProperty to choose the core factory, and SetObjectProperty refuses to
                // overwrite them.
                if (connType == ConnectionType.WPM)
                {
                    this.properties_[XMSC.CONNECTION_TYPE] = 3;
                }
                else if (connType == ConnectionType.WMQI)
                {
                    this.properties_[XMSC.CONNECTION_TYPE] = 2;
                }
                
                // These three identity mappings are registered whatever the connection type; each
                // ties a key to the name and type of one public property of this class.
                propAccessors.AddMapping(
                    this,
                    XMSC.CLIENT_ID,
                    "ClientID",
                    typeof (string));
                propAccessors.AddMapping(
                    this,
                    XMSC.USERID,
                    "UserName",
                    typeof (string));
                propAccessors.AddMapping(
                    this,
                    XMSC.PASSWORD,
                    "Password",
                    typeof (string));

                // Only a WPM factory registers these keys. Properties that also check the type
                // themselves, such as MulticastInterface, throw NotSupportedException on other
                // factories.
                if (connType == ConnectionType.WPM)
                {
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_READ_AHEAD,
                        "ReadAhead",
                        typeof (int));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_TEMP_Q_PREFIX,
                        "TempQueueNamePrefix",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_TEMP_TOPIC_PREFIX,
                        "TempTopicNamePrefix",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_DUR_SUB_HOME,
                        "WpmDurableSubscriptionHome",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_NON_PERSISTENT_MAP,
                        "NonPersistentMapping",
                        typeof (int));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_PERSISTENT_MAP,
                        "PersistentMapping",
                        typeof (int));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_TARGET_GROUP,
                        "Target",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_TARGET_TYPE,
                        "TargetType",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_TARGET_SIGNIFICANCE,
                        "TargetSignificance",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_TARGET_TRANSPORT_CHAIN,
                        "TargetTransportChain",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_PROVIDER_ENDPOINTS,
                        "ProviderEndpoints",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_CONNECTION_PROXIMITY,
                        "ConnectionProximity",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_BUS_NAME,
                        "BusName",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_MULTICAST,
                        "Multicast",
                        typeof (int));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_MULTICAST_INTERFACE,
                        "MulticastInterface",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_SSL_CIPHER_SUITE,
                        "SslCipherSpec",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_SSL_KEY_REPOSITORY,
                        "SslKeyRepository",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_SSL_KEYRING_PW,
                        "SslKeyringPw",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_SSL_KEYRING_STASH_FILE,
                        "SslKeyringStashFile",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_SSL_KEYRING_LABEL,
                        "SslKeyringLabel",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_SSL_FIPS_REQUIRED,
                        "SslFipsRequired",
                        typeof (bool));
                }
                else if (connType == ConnectionType.WMQI)
                {
                    // WMQI mappings use literal key strings rather than XMSC constants. The same
                    // literals appear in the properties and in GetConnectionDefaultPropValues, so
                    // a renamed key must be changed in all three places or the mapping, the setter
                    // and the default will no longer meet.
                    propAccessors.AddMapping(
                        this,
                        "XMSC_RTT_CONNECTION_PROTOCOL",
                        "ConnectionProtocol",
                        typeof (int));
                    propAccessors.AddMapping(
                        this,
                        "XMSC_RTT_HOST_NAME",
                        "ServerName",
                        typeof (string));
                    propAccessors.AddMapping(
                        this,
                        "XMSC_RTT_PORT",
                        "PortNumber",
                        typeof (int));
                    propAccessors.AddMapping(
                        this,
                        "XMSC_RTT_LOCAL_ADDRESS",
                        "LocalAddress",
                        typeof (string));
                    // WMQI maps Multicast to the same XMSC.WPM_MULTICAST key as WPM. The setter
                    // accepts a different set of values for each type.
                    propAccessors.AddMapping(
                        this,
                        XMSC.WPM_MULTICAST,
                        "Multicast",
                        typeof (int));
                    // The ping interval is mapped only for WMQI, matching the ClientPingInterval
                    // accessors, which throw NotSupportedException on any other type.
                    propAccessors.AddMapping(
                        this,
                        "XMSC_RTT_BROKER_PING_INTERVAL",
                        "ClientPingInterval",
                        typeof (int));
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionFactoryImpl");
            }
        }

        /// <summary>
        /// Names whose values are kept out of trace output; GetObjectProperty and SetObjectProperty
        /// print four asterisks for them instead. C# string == compares by value, so exactly these
        /// two keys are masked and no others.
        /// </summary>
        private static bool IsSecretProperty(String name)
        {
            return name == XMSC.PASSWORD || name == XMSC.WPM_SSL_KEYRING_PW;
        }

        /// <summary>
        /// See <see cref="IPropertyContext.GetObjectProperty"/>.
        /// </summary>
        public override Object GetObjectProperty(String name)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty()");
                if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): name = " + name);
                // CheckPropName runs before either lookup, so a name it rejects never reaches the
                // accessor map or the table.
                CheckPropName(name, "GetObjectProperty");
                Object val = null;
                // The accessor map gets the first chance. When it reports false, the raw table
                // entry is returned, which is null for a key never stored. Example: on a WMQ
                // factory the connection type key is neither registered in the map nor stored by
                // the constructor, so this returns null.
                bool rc = propAccessors.ExecuteGet(name, out val);
                if (rc == false)
                {
                    val = this.properties_[name];
                }
                // Secret values are masked. A null value is traced as nothing at all, because
                // concatenating a null string adds no text.
                if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): value = "
                    + (IsSecretProperty(name) ? "****" : (val != null ? val.ToString() : null)));
                return val;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()");
            }
        }
        /// <summary>
        /// See <see cref="PropertyContext.SetObjectProperty"/>.
        /// </summary>
        public override void SetObjectProperty(String name, Object value)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty()");
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "SetObjectProperty(): name = " + name);
                    Tr.Debug(tc, "SetObjectProperty(): value = " 
                        + (IsSecretProperty(name) ? "****" : (value != null ? value.ToString() : null)));
                }
                // The connection type written by the constructor is read-only. This check runs
                // before CheckPropName and before the accessor map, so even a raw store into the
                // table is refused.
                if (name.Equals(XMSC.CONNECTION_TYPE))
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty Via Exception, invalid property ");
                    throw XMSErrUtils.NewException(
                     typeof(XMSException),
                     "EXCEPTION_RECEIVED_CWSIA0241",
                     new Object[] { name + ":ReadOnly", "SetObjectProperty(" + name + ")"});
                }

                CheckPropName(name, "SetObjectProperty");

                // When ExecuteSet returns true the map has dealt with the value and nothing is
                // written here. When it returns false, the value goes into the table as given,
                // with no type or range check, and CreateConnection later copies it into the
                // merged table.
                if (!propAccessors.ExecuteSet(name, value))
                {
                    this.properties_[name] = value;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty()");
            }
        }
        /// <summary>
        /// See <see cref="IConnectionFactory.CreateConnection"/>.
        /// </summary>
        public IConnection CreateConnection()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection()");

                String user = null;
                String pw = null;

                // Stored credentials are passed on only as a pair; if either is missing both stay
                // null. The overload then reloads both from the stored properties anyway. Example:
                // UserName "u" with no Password gives (null, null) here, and the overload turns
                // that back into ("u", null).
                if ((UserName != null) && ( Password != null))
                {
                    user = (String) UserName;
                    pw = (String) Password;
                }

                IConnection retval = CreateConnection(user, pw);
                if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(): Return connection : " + retval);
                return retval;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection()");
            }
        }
        /// <summary>
        /// See <see cref="IConnectionFactory.CreateConnection"/>.</summary>
        public IConnection CreateConnection(String userName, String password)
        {
            // Core factory chosen from the stored connection type; it performs the actual connect.
            ISICoreConnectionFactory factoryObj;
            // Core connection returned by the core factory, later wrapped by
            // InstantiateConnection.
            ISICoreConnection coreConn;
            /* Hashtable containing the Properties given to - SICoreConnectionFactory.createConnection(..) */
            SICoreConnectionProperties factorypropsJMS;

            /* Contains the properties associated with this Connection that are outside the scope of the
              Core Api Properties */
            Hashtable passThruprops = null;
            IConnection retval;
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection(String, String)");
                // The stored credentials replace the arguments only when both arguments are null;
                // a single null argument is passed on as given. Example: ("app", null) connects as
                // "app" with no password even when Password is set on the factory.
                if (userName == null && password == null)
                {
                    userName = (String)UserName;
                    password = (String)Password;
                }

                // The user name is traced in clear, while the password is reduced to <null> or
                // four asterisks.
                if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(String, String): userName = " + userName);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateConnection(String, String): password = " + ((password == null) ? "<null>" : "****"));

                /*BEGIN PMD Changes 211166.7.2a  This call now uses all the internal connection
                 * properties including the ones now set by calling the maps to see all the internal settings
                 */
                Hashtable connFactoryProps = GetConnectionDefaultPropValues(this.connectionType_);
                // Stored entries overwrite the defaults key by key, including entries that hold
                // null. Example: on WPM the default persistent mapping is 35; after
                // PersistentMapping = 25 the merged table holds 25, while an unset target type
                // keeps "BusMember". The stored connection type also enters the table here,
                // because the defaults never contain it.
                foreach (DictionaryEntry customConnFactoryProp in this.properties_)
                    connFactoryProps[customConnFactoryProp.Key] = customConnFactoryProp.Value;
                /* This will look at the hashmap to detemine if it 
                is a WMQI ot WPM request and return the correct factory */

                factoryObj = ConnectionFactoryFactory.GetFactory(GetIntProperty(XMSC.CONNECTION_TYPE));

                // Converting the merged table and opening the core connection share one try block,
                // so a failure in either step goes through the same exception translation below.
                try
                {
                    // PropertyMapper turns the XMS key table into core connection properties; it
                    // sees the merged table, not properties_ itself.
                    factorypropsJMS = PropertyMapper.XmsToSIConnectionFactoryProperties(connFactoryProps);

                    // User name and password travel apart from the property table, so the
                    // credentials resolved above are the ones the core factory receives.
                    coreConn = factoryObj.CreateConnection(userName, password, factorypropsJMS);
                }
                catch (SIAuthenticationException siae)
                {
                    // AUTHENTICATION_FAILED_CWSIA0004={0}
                    // The username or password might be invalid, or a user registry may not be accessible.
                    throw XMSErrUtils.NewException(
                     typeof(SecurityException),
                     "AUTHENTICATION_FAILED_CWSIA0004",
                     new Object[] { userName },
                     siae,
                     this,
                     tc);
                }
                catch (SINotAuthorizedException sna)
                {
                    // AUTHENTICATION_FAILED_CWSIA0004={0}
                    // The username or password might be invalid, or a user registry may not be accessible.
                    throw XMSErrUtils.NewException(
                     typeof(SecurityException),
                     "AUTHENTICATION_FAILED_CWSIA0004",
                     new Object[] { userName },
                     sna,
                     this,
                     tc);
                }
                catch (SIConnectionUnavailableException sicu)
                {
                    // EXCEPTION_RECEIVED_CWSIA0241={0} received when processing {1}.
                    throw XMSErrUtils.NewException(
                     typeof(XMSException),
                     "EXCEPTION_RECEIVED_CWSIA0241",
                     new Object[] { "", "ConnectionFactory.CreateConnection" },
                     sicu,
                     this,
                     tc);
                }
                catch (SIException siex)
                {
                    // Authentication and authorization failures above become a SecurityException
                    // naming the user, and an unavailable connection becomes an XMSException. Any
                    // other core exception is sorted by the code at the start of its message: the
                    // two recognized codes build the same exception, and anything else adds the
                    // XMS_IMPL_61 argument. StartsWith here is case-sensitive and the colon must
                    // match. C# rejects a catch clause for a derived type placed after one for its
                    // base type, so further specific cases belong above this clause.
                    if (siex.Message.StartsWith("CWSIT0003E:"))
                    {
                        // Invalid configuration
                        throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "EXCEPTION_RECEIVED_CWSIA0241",
                            new Object[] { "", "ConnectionFactory.CreateConnection" },
                            siex,
                            this,
                            tc);
                    }
                    else if (siex.Message.StartsWith("CWSIT0006E:"))
                    {
                        // Connection failed
                        throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "EXCEPTION_RECEIVED_CWSIA0241",
                            new Object[] { "", "ConnectionFactory.CreateConnection" },
                            siex,
                            this,
                            tc);
                    }
                    else
                    {
                        // Unknown exception
                        throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "EXCEPTION_RECEIVED_CWSIA0241",
                            new Object[] { "", "ConnectionFactory.CreateConnection" },
                            siex,
                            this,
                            tc,
                            "XMS_IMPL_61");
                    }
                }
                    /*END PMD Changes 211166.5 - Changing how Core Api Exceptions are mapped !*/
                    /* START PMD 216549 Catch sockets exception here to link with XMS */
                catch (System.Net.Sockets.SocketException ex)
                {
                    // Socket failures during connect are wrapped as well. Unlike the core cases,
                    // the socket exception both fills the first message insert and becomes the
                    // inner exception.
                    throw XMSErrUtils.NewException(
                     typeof(XMSException),
                     "EXCEPTION_RECEIVED_CWSIA0241",
                     new Object[] { ex, "ConnectionFactory.CreateConnection" },
                     ex,
                     this,
                     tc);
                }
                /* END PMD 216549 Catch sockets exception here to link with XMS */

                passThruprops = new Hashtable();
                // The pass-through table is a fresh, empty Hashtable at this point; the virtual
                // InstantiateConnection builds the returned wrapper from it and the opened core
                // connection.
                retval = InstantiateConnection(coreConn, passThruprops);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateConnection(String, String): return connection : " + retval);
                }
                return retval;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection(String, String)");
            }
        }

        /// <summary>
        /// Wraps an opened core connection in a Connection object. Being virtual, a subclass can
        /// return its own Connection type, and CreateConnection hands back whatever this method
        /// yields.
        /// </summary>
        protected virtual Connection InstantiateConnection(ISICoreConnection coreConn, IDictionary passThruProps)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateConnection()");
                Connection retVal = new Connection(coreConn, passThruProps);
                if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateConnection(): Return Connection: " + retVal);
                return retVal;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateConnection()");
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.ClientID"/>.
        /// </summary>
        public string ClientID
        {
            get 
            {
                // Returns null both when no client ID was ever set and when it was set to an empty
                // string.
                return (string)this.properties_[XMSC.CLIENT_ID];
            }
            set 
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ClientID.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "Client.set(): clientID value = " + value);

                    // An empty string is stored as null, so "" and null are kept and later merged
                    // the same way.
                    if (value == "") value = null;

                    this.properties_[XMSC.CLIENT_ID] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ClientID.set()");
                }
            }
        }

        /// <summary>
        /// BusName rejects null with an InvalidDestinationException but accepts any other string,
        /// empty ones included. Its getter returns null until a value is stored.
        /// </summary>
        public string BusName
        {
            get
            {
                return (String)this.properties_[XMSC.WPM_BUS_NAME];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "BusName.set()");
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "BusName.set(): value = " + value);
                    if (value == null)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "BusName.set() value == null");
                        throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "INVALID_VALUE_CWSIA0261", new Object[] { "BusName", value }, null, this);
                    }
                    else
                    {
                        this.properties_[XMSC.WPM_BUS_NAME] = value;
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "BusName.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.PortNumber"/>.
        /// </summary>
        public int PortNumber
        {
            get
            {
                String port_key = null;

                // Each connection type keeps its port under its own key: WPM has no port and
                // throws NotSupportedException, while WMQI and WMQ read different literal keys.
                // The value is unboxed from the table, so reading it before any set throws
                // NullReferenceException; the WMQI default of 1506 exists only in the table that
                // CreateConnection builds.
                switch (this.connectionType_)
                {
                    case ConnectionType.WPM:
                        throw new System.NotSupportedException("PortNumber.get: WPM");
                    case ConnectionType.WMQI:
                        port_key = "XMSC_RTT_PORT";
                        break;
                    case ConnectionType.WMQ:
                        port_key = "XMSC_WMQ_PORT";
                        break;
                }

                return (int)this.properties_[port_key];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "PortNumber.set()");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "PortNumber.set(): value = " + value);

                    // The setter uses the same per-type keys as the getter and applies no range
                    // check to the port value.
                    switch (this.connectionType_) 
                    {
                        case ConnectionType.WPM:
                            throw new System.NotSupportedException("PortNumber.set: WPM");
                        case ConnectionType.WMQI:
                            this.properties_["XMSC_RTT_PORT"] = value;
                            break;
                        case ConnectionType.WMQ:
                            this.properties_["XMSC_WMQ_PORT"] = value;
                            break;
                    }

                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "PortNumber.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.ServerName"/>.
        /// </summary>
        public string ServerName
        {
            get
            {
                String host_key = null;

                // Same per-type key choice as PortNumber. On WMQI or WMQ this returns null until a
                // server name is set, because the "localhost" default is only merged in at connect
                // time.
                switch (this.connectionType_)
                {
                    case ConnectionType.WPM:
                        throw new System.NotSupportedException("ServerName.get: WPM");
                    case ConnectionType.WMQI:
                        host_key = "XMSC_RTT_HOST_NAME";
                        break;
                    case ConnectionType.WMQ:
                        host_key = "XMSC_WMQ_HOST_NAME";
                        break;
                }

                return (string)this.properties_[host_key];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ServerName.set()");

                    if (tc.DebugEnabled) Tr.Debug(tc, "ServerName.set(): value = " + value);

                    // Null is refused before any resolution. An empty string is not refused here
                    // and goes on to InternetProtocol.GetIPAddress.
                    if (value == null)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ServerName.set(): Invalid value == null");
                        throw new ArgumentNullException("value");
                    }

                    // The host is checked by resolving it with InternetProtocol.GetIPAddress; the
                    // result is discarded and only a thrown exception matters. The inner catch
                    // wraps any failure as an XMSException carrying the server name. The outer
                    // catch traces that exception and rethrows it with a bare throw, so its stack
                    // trace is kept.
                    try
                    {
                        try
                        {
                            InternetProtocol.GetIPAddress(value);
                        }
                        catch (Exception ex)
                        {
                            throw XMSErrUtils.NewException(
                                     typeof(XMSException),
                                     "INVALID_VALUE_CWSIA0261",
                                     new Object[] { "server name", value },
                                     ex,
                                     this);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ServerName.set(): Caught exception: " + ex.ToString());
                        throw;
                    }

                    // The type check comes after resolution, so on WPM an unresolvable name raises
                    // the XMSException and a resolvable one raises NotSupportedException. In both
                    // cases nothing is stored.
                    switch (this.connectionType_) 
                    {
                        case ConnectionType.WPM:
                            throw new System.NotSupportedException("ServerName.set: WPM");
                        case ConnectionType.WMQI:
                            this.properties_["XMSC_RTT_HOST_NAME"] = value;
                            break;
                        case ConnectionType.WMQ:
                            this.properties_["XMSC_WMQ_HOST_NAME"] = value;
                            break;
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ServerName.set()");
                }
            }
        }
        /// <summary>
        /// See <see cref="IConnectionFactory.UserName"/>.
        /// </summary>
        public string UserName
        {
            get
            {
                // Returns null until set. CreateConnection reads this together with Password as
                // the default credentials.
                return (string)this.properties_[XMSC.USERID];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "UserName.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "UserName.set(): value = " + value);

                    this.properties_[XMSC.USERID] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "UserName.set()");
                }
            }
        }
        /// <summary>
        /// See <see cref="IConnectionFactory.ReadAhead"/>.
        /// </summary>
        public int ReadAhead
        {
            get 
            { 
                // The value is unboxed straight from the table, so this getter throws until
                // ReadAhead has been stored; the -2 default is applied only in the merged table
                // that CreateConnection builds.
                return (int)this.properties_[XMSC.WPM_READ_AHEAD];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ReadAhead.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "ReadAhead.set(): value = " + value);

                    // Only -2, 0 and 1 are accepted. Any other value, for example 2, is refused
                    // with INVALID_VALUE_CWSIA0261, and the stored value is left unchanged.
                    if (value != -2 && value != 1 && value != 0)
                    {
                        throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "INVALID_VALUE_CWSIA0261",
                            new Object[]{"ReadAhead", value},
                            null,
                            this,
                            tc);
                    }
                
                    this.properties_[XMSC.WPM_READ_AHEAD] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReadAhead.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.TempQueueNamePrefix"/>.
        /// </summary>
        public string TempQueueNamePrefix
        {
            get 
            { 
                return (string)this.properties_[XMSC.WPM_TEMP_Q_PREFIX];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "TempQueueNamePrefix.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "TempQueueNamePrefix.set(): value = " + value);
                    
                    // Null and empty both clear the prefix to null. A non-empty prefix may have at
                    // most 12 characters: a 12-character prefix is stored, while a 13-character
                    // one throws DESTINATION_PREFIX_LONG_CWSIA1025 and leaves the old value in
                    // place.
                    if (value != null && value != "")
                    {
                        if (value.Length > 12)
                        {
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),                            
                                "DESTINATION_PREFIX_LONG_CWSIA1025",
                                new Object[] { value },
                                null,
                                this,
                                tc);
                        }
                
                        this.properties_[XMSC.WPM_TEMP_Q_PREFIX] = value;
                        if (tc.DebugEnabled) Tr.Debug(tc, "TempQueueNamePrefix.set_():  Set to " + value);
                    }
                    else
                    {
                        this.properties_[XMSC.WPM_TEMP_Q_PREFIX] = null;
                        if (tc.DebugEnabled) Tr.Debug(tc, "TempQueueNamePrefix.set_():  Set to null.");
                    }
                }            
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TempQueueNamePrefix.set()");
                }
            }
        }
        
        /// <summary>
        /// See <see cref="IConnectionFactory.TempTopicNamePrefix"/>.
        /// </summary>
        public string TempTopicNamePrefix
        {
            get 
            { 
                return (string)this.properties_[XMSC.WPM_TEMP_TOPIC_PREFIX];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "TempTopicNamePrefix.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "TempTopicNamePrefix.set(): value = " + value);
                    
                    // Same rule as TempQueueNamePrefix: null or empty stores null, more than 12
                    // characters is refused, and anything else is stored unchanged.
                    if (value != null && value != "")
                    {
                        if (value.Length > 12)
                        {
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),                            
                                "DESTINATION_PREFIX_LONG_CWSIA1025",
                                new Object[] { value },
                                null,
                                this,
                                tc);
                        }
                
                        this.properties_[XMSC.WPM_TEMP_TOPIC_PREFIX] = value;
                        if (tc.DebugEnabled) Tr.Debug(tc, "TempTopicNamePrefix.set_(): Set to " + value);
                    }
                    else
                    {
                        this.properties_[XMSC.WPM_TEMP_TOPIC_PREFIX] = null;
                        if (tc.DebugEnabled) Tr.Debug(tc, "TempTopicNamePrefix.set_(): Set to null.");
                    }
                }            
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TempTopicNamePref.set_()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.DurableSubscriptionHome"/>.
        /// </summary>
        public string WpmDurableSubscriptionHome
        {
            get 
            { 
                return (string)this.properties_[XMSC.WPM_DUR_SUB_HOME];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "DurableSubscriptionHome.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "DurableSubscriptionHome.set(): value = " + value);

                    // Stored with no check; setting null clears it.
                    this.properties_[XMSC.WPM_DUR_SUB_HOME] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "DurableSubscriptionHome.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.NonPersistentMapping"/>.
        /// </summary>
        public int NonPersistentMapping
        {
            get 
            { 
                return (int)this.properties_[XMSC.WPM_NON_PERSISTENT_MAP];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "NonPersistentMapping.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "NonPersistentMapping.set(): value = " + value);

                    // The accepted values are 0, 5, 15, 25, 35 and 45, and the WPM default merged
                    // in at connect time is 15. Any other value, for example 10, throws before the
                    // table is touched.
                    switch (value)
                    {
                        case 0:
                        case 5:
                        case 15:
                        case 25:
                        case 35:
                        case 45:
                            break;
                        default:
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),
                                "INVALID_VALUE_CWSIA0261",
                                new Object[]{"NonPersistentMapping", value},
                                null,
                                this,
                                tc);
                    }

                    this.properties_[XMSC.WPM_NON_PERSISTENT_MAP] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "NonPersistentMapping.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.PersistentMapping"/>.
        /// </summary>
        public int PersistentMapping
        {
            get 
            { 
                return (int)this.properties_[XMSC.WPM_PERSISTENT_MAP];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "PersistentMapping.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "PersistentMapping.set(): value = " + value);

                    // Same six accepted values as NonPersistentMapping; the WPM default merged in
                    // at connect time is 35.
                    switch (value)
                    {
                        case 0:
                        case 5:
                        case 15:
                        case 25:
                        case 35:
                        case 45:
                            break;
                        default:
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),
                                "INVALID_VALUE_CWSIA0261",
                                new Object[]{"PersistentMapping", value},
                                null,
                                this,
                                tc);
                    }

                    this.properties_[XMSC.WPM_PERSISTENT_MAP] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "PersistentMapping.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.Password"/>.
        /// </summary>
        public string Password
        {
            get 
            { 
                return (string)this.properties_[XMSC.PASSWORD];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "Password.set()");
                    // Unlike the other setters, this trace never shows the value, only whether it
                    // is null.
                    if (tc.DebugEnabled)
                    {
                        if (value == null) Tr.Debug(tc, "Password.set(): value = <null>");
                        else Tr.Debug(tc, "Password.set(): value = <non-null>");
                    }
                    // The password is kept in the table as given. IsSecretProperty keeps it out of
                    // the generic get and set traces.
                    this.properties_[XMSC.PASSWORD] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Password.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.Target"/>.
        /// </summary>
        public string Target
        {
            get
            {
                return (string)this.properties_[XMSC.WPM_TARGET_GROUP];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "Target.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "Target.set(): value = " + value);

                    // Target accepts any string, null included, while the related TargetType and
                    // TargetSignificance setters refuse values outside a fixed list.
                    this.properties_[XMSC.WPM_TARGET_GROUP] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Target.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.TargetType"/>.
        /// </summary>
        public string TargetType 
        {
            get
            {
                return (string)this.properties_[XMSC.WPM_TARGET_TYPE];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "TargetType.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "TargetType.set(): value = " + value);

                    // The string switch compares exactly and case-sensitively, and null matches no
                    // case, so null is refused too. Example: "busmember" throws, while
                    // "BusMember", which is also the WPM default, is stored.
                    switch (value)
                    {
                        case "BusMember":
                        case "Custom":
                        case "ME":
                            break;
                        default:
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),
                                "INVALID_VALUE_CWSIA0261",
                                new Object[]{"TargetType", value},
                                null,
                                this,
                                tc);
                    }
                    this.properties_[XMSC.WPM_TARGET_TYPE] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TargetType.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.TargetSignificance"/>.
        /// </summary>
        public string TargetSignificance
        {
            get
            {
                return (string)this.properties_[XMSC.WPM_TARGET_SIGNIFICANCE];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "TargetSignificance.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "TargetSignificance.set(): value = " + value);

                    // Only the exact strings Preferred and Required pass; null and any other
                    // spelling or casing throw. Preferred is the WPM default.
                    switch (value)
                    {
                        case "Preferred":
                        case "Required":
                            break;
                        default:
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),
                                "INVALID_VALUE_CWSIA0261",
                                new Object[]{"TargetSignificance", value},
                                null,
                                this,
                                tc);
                    }
                    this.properties_[XMSC.WPM_TARGET_SIGNIFICANCE] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TargetSignificance.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.TargetTransportChain"/>.
        /// </summary>
        public string TargetTransportChain
        {
            get
            {
                return (string)this.properties_[XMSC.WPM_TARGET_TRANSPORT_CHAIN];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "TargetTransportChain.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "TargetTransportChain.set(): value = " + value);

                    this.properties_[XMSC.WPM_TARGET_TRANSPORT_CHAIN] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TargetTransportChain.set()");
                }
            }
        }    

        /// <summary>
        /// See <see cref="IConnectionFactory.ProviderEndpoints"/>.
        /// </summary>
        public string ProviderEndpoints
        {
            get
            {
                return (string)this.properties_[XMSC.WPM_PROVIDER_ENDPOINTS];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ProviderEndpoints.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "ProviderEndpoints.set(): value = " + value);
                    // The stored value is what WpmEndpoints.Canonicalize returns, so the getter
                    // can give back text different from what was set. Exceptions from Canonicalize
                    // propagate unchanged, with the exit trace still written by the finally block.
                    this.properties_[XMSC.WPM_PROVIDER_ENDPOINTS] = WpmEndpoints.Canonicalize(value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ProviderEndpoints.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.ConnectionProximity"/>.
        /// </summary>
        public string ConnectionProximity
        {
            get
            {
                return (string)this.properties_[XMSC.WPM_CONNECTION_PROXIMITY];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionProximity.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionProximity.set(): value = " + value);

                    // Four exact values are accepted, with Bus as the WPM default; null and any
                    // other string throw INVALID_VALUE_CWSIA0261.
                    switch (value)
                    {
                        case "Bus":
                        case "Cluster":
                        case "Host":
                        case "Server":
                            break;
                        default:
                            throw XMSErrUtils.NewException(
                                typeof(XMSException),
                                "INVALID_VALUE_CWSIA0261",
                                new Object[]{"ConnectionProximity", value},
                                null,
                                this,
                                tc);
                    }
                    this.properties_[XMSC.WPM_CONNECTION_PROXIMITY] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionProximity.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.LocalAddress"/>.
        /// </summary>
        public string LocalAddress
        {
            get
            {
                // Only a WMQI factory has a local address, and other types throw
                // NotSupportedException on both get and set. The getter returns null when nothing
                // was stored, since no default exists for this key.
                if (this.connectionType_ != ConnectionType.WMQI) throw new System.NotSupportedException("LocalAddress.get");
                return (string)this.properties_["XMSC_RTT_LOCAL_ADDRESS"];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "LocalAddress.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "LocalAddress.set(): value = " + value);

                    if (this.connectionType_ != ConnectionType.WMQI) throw new System.NotSupportedException("LocalAddress.set");
                    this.properties_["XMSC_RTT_LOCAL_ADDRESS"] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "LocalAddress.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.ClientPingInterval"/>.
        /// </summary>
        public int ClientPingInterval
        {
            get
            {
                // WMQI only. The value is unboxed, so reading it before it is set throws, and
                // GetConnectionDefaultPropValues supplies no default ping interval.
                if (this.connectionType_ != ConnectionType.WMQI) throw new System.NotSupportedException("ClientPingInterval.get");
                return (int)this.properties_["XMSC_RTT_BROKER_PING_INTERVAL"];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ClientPingInterval.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "ClientPingInterval.set(): value = " + value);

                    if (this.connectionType_ != ConnectionType.WMQI) throw new System.NotSupportedException("ClientPingInterval.set");
                    // Any integer is stored; there is no range check on the interval.
                    this.properties_["XMSC_RTT_BROKER_PING_INTERVAL"] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ClientPingInterval.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.ConnectionProtocol"/>.
        /// </summary>
        public int ConnectionProtocol
        {
            get
            {
                if (this.connectionType_ != ConnectionType.WMQI) throw new System.NotSupportedException("ConnectionProtocol.get");
                // The value is unboxed from the table, so this throws until it is set, even though
                // 1 is merged in as the WMQI default at connect time.
                return (int)this.properties_["XMSC_RTT_CONNECTION_PROTOCOL"];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionProtocol.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionProtocol.set(): value = " + value);

                    if (this.connectionType_ != ConnectionType.WMQI) throw new System.NotSupportedException("ConnectionProtocol.set");
                    // Only 1 is accepted, the same value the WMQI defaults supply.
                    if (value != 1)
                    {
                        throw XMSErrUtils.NewException(
                            typeof(XMSException),
                            "INVALID_VALUE_CWSIA0261",
                            new Object[]{"ConnectionProtocol", value},
                            null,
                            this,
                            tc);
                    }
                    this.properties_["XMSC_RTT_CONNECTION_PROTOCOL"] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionProtocol.set()");
                }
            }
        }

        /// <summary>
        /// See <see cref="IConnectionFactory.Multicast"/>.
        /// </summary>
        public int Multicast
        {
            get
            {
                String port_key = null;

                // Both WPM and WMQI read the shared WPM multicast key. For any other type the key
                // stays null and the Hashtable indexer throws ArgumentNullException; when the key
                // exists but was never stored, unboxing null throws instead.
                switch (this.connectionType_)
                {
                    case ConnectionType.WPM:
                        port_key = XMSC.WPM_MULTICAST;
                        break;
                    case ConnectionType.WMQI:
                        port_key = XMSC.WPM_MULTICAST;
                        break;
                }

                return (int)this.properties_[port_key];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "Multicast.set()");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Multicast.set(): value = " + value);

                    // Accepted values depend on the type: WPM allows 0, 1 and 2, WMQI allows -1,
                    // 0, 3, 5 and 7, and both default to 0. Example: 3 is stored on WMQI but
                    // refused on WPM. For any other type neither branch runs, and the value is
                    // dropped without an error.
                    if (this.connectionType_ == ConnectionType.WPM)
                    {
                        switch (value)
                        {
                            case 0:
                            case 1:
                            case 2:
                                this.properties_[XMSC.WPM_MULTICAST] = value;
                                break;
                            default:
                                throw XMSErrUtils.NewException(
                                    typeof(XMSException),
                                    "INVALID_VALUE_CWSIA0261",
                                    new Object[]{"Multicast", value},
                                    null,
                                    this,
                                    tc);
                        }
                    }
                    else if (this.connectionType_ == ConnectionType.WMQI)
                    {
                        switch (value)
                        {
                            case -1:
                            case 0:
                            case 3:
                            case 5:
                            case 7:
                                this.properties_[XMSC.WPM_MULTICAST] = value;
                                break;
                            default:
                                throw XMSErrUtils.NewException(
                                    typeof(XMSException),
                                    "INVALID_VALUE_CWSIA0261",
                                    new Object[]{"Multicast", value},
                                    null,
                                    this,
                                    tc);
                        }
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Multicast.set()");
                }
            }
        }

        /// <summary>
        /// WPM only: both accessors throw NotSupportedException for other types, and the setter
        /// stores any string without a check.
        /// </summary>
        public string MulticastInterface
        {
            get
            {
                if (this.connectionType_ != ConnectionType.WPM) throw new System.NotSupportedException("MulticastInterface.get");
                return (string)this.properties_[XMSC.WPM_MULTICAST_INTERFACE];
            }

            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "MulticastInterface.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "MulticastInterface.set(): value = " + value);

                    if (this.connectionType_ != ConnectionType.WPM) throw new System.NotSupportedException("MulticastInterface.set");
                    this.properties_[XMSC.WPM_MULTICAST_INTERFACE] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MulticastInterface.set()");
                }
            }
        }

        /// <summary>
        /// Setting the type here updates only the field. The accessor mappings and the stored
        /// connection type written by the constructor stay as they were, while the type-dependent
        /// properties and the defaults chosen in CreateConnection follow the new value.
        /// </summary>
        internal ConnectionType ConnectionType
        {
            get 
            {
                return this.connectionType_;
            }
            set
            {
                this.connectionType_ = value;
            }
        }

        /// <summary>
        /// Stored as given with no check. Apart from the keyring label, it is the only SSL string
        /// setting here that accepts a non-null value.
        /// </summary>
        public string SslCipherSpec
        {
            get
            {
                return (string)properties_[XMSC.WPM_SSL_CIPHER_SUITE];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "SslCipherSpec.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "SslCipherSpec.set(): value = " + value);
                    properties_[XMSC.WPM_SSL_CIPHER_SUITE] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SslCipherSpec.set()");
                }
            }
        }

        public string SslKeyRepository
        {
            get 
            {
                return (string)properties_[XMSC.WPM_SSL_KEY_REPOSITORY];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "SslKeyRepository.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "SslKeyRepository.set(): value = " + value);
                    // Only null is accepted. Any non-null value, even an empty string, throws
                    // NotSupportedException, so the stored value can only ever be null.
                    if (value != null)
                        throw new System.NotSupportedException("XMSC.WPM_SSL_KEY_REPOSITORY");
                    properties_[XMSC.WPM_SSL_KEY_REPOSITORY] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SslKeyRepository.set()");
                }
            }
        }
        
        public string SslKeyringPw
        {
            get
            {
                return (string)properties_[XMSC.WPM_SSL_KEYRING_PW];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "SslKeyringPw.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "SslKeyringPw.set(): value = " + ((value == null) ? "<null>" : "<non-null>"));
                    // Same null-only rule as SslKeyRepository. The trace shows only whether a
                    // value was supplied, and IsSecretProperty masks this key in the generic
                    // traces.
                    if (value != null)
                        throw new System.NotSupportedException("XMSC.WPM_SSL_KEYRING_PW");
                    properties_[XMSC.WPM_SSL_KEYRING_PW] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SslKeyringPw.set()");
                }
            }
        }

        public string SslKeyringStashFile
        {
            get
            {
                return (string)properties_[XMSC.WPM_SSL_KEYRING_STASH_FILE];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "SslKeyringStashFile.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "SslKeyringStashFile.set(): value = " + value);
                    // Null-only as well: a path of any kind throws NotSupportedException before
                    // anything is stored.
                    if (value != null)
                        throw new System.NotSupportedException("XMSC.WPM_SSL_KEYRING_STASH_FILE");
                    properties_[XMSC.WPM_SSL_KEYRING_STASH_FILE] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SslKeyringStashFile.set()");
                }
            }
        }

        /// <summary>
        /// The keyring label is stored as given, without the null-only restriction applied to the
        /// other keyring settings.
        /// </summary>
        public string SslKeyringLabel
        {
            get
            {
                return (string)properties_[XMSC.WPM_SSL_KEYRING_LABEL];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "SslKeyringLabel.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "SslKeyringLabel.set(): value = " + value);
                    properties_[XMSC.WPM_SSL_KEYRING_LABEL] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SslKeyringLabel.set()");
                }
            }
        }

        public bool SslFipsRequired
        {

            get
            {
                // The value is unboxed as Boolean, so this getter throws until a value is stored;
                // no default exists for this key.
                return (Boolean)properties_[XMSC.WPM_SSL_FIPS_REQUIRED];
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "SslFipsRequired.set()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "SslFipsRequired.set(): value = " + value);
                    // Only false can be stored; true throws NotSupportedException.
                    if (value)
                        throw new System.NotSupportedException("XMSC.WPM_SSL_FIPS_REQUIRED");
                    properties_[XMSC.WPM_SSL_FIPS_REQUIRED] = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "SslFipsRequired.set()");
                }
            }
        }
        /// <summary>
        /// Method returns the Default Property Values for a connection factory of type "ConnectionType"
        /// This can be used by the CreateConnection method to get defaults for a particular connection type
        /// </summary>
        private Hashtable GetConnectionDefaultPropValues(ConnectionType connType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetConnectionDefaultPropValues()");

            // A fresh table is built on each call, so CreateConnection can overwrite entries in it
            // without changing properties_ or an earlier result.
            Hashtable retval = new System.Collections.Hashtable();
            // WPM gets eleven defaults. The two prefix entries are stored as keys holding null,
            // and stored prefixes replace them during the merge.
            if (connType == ConnectionType.WPM)
            {
                retval[XMSC.WPM_PROVIDER_ENDPOINTS] = WpmEndpoints.DefaultEndpointAsString;
                retval[XMSC.WPM_NON_PERSISTENT_MAP] = 15;
                retval[XMSC.WPM_PERSISTENT_MAP] = 35;
                retval[XMSC.WPM_READ_AHEAD] = -2;
                retval[XMSC.WPM_TEMP_Q_PREFIX] = null;
                retval[XMSC.WPM_TEMP_TOPIC_PREFIX] = null;
                retval[XMSC.WPM_MULTICAST] = 0;
                retval[XMSC.WPM_TARGET_TRANSPORT_CHAIN] = "InboundBasicMessaging";
                retval[XMSC.WPM_CONNECTION_PROXIMITY] = "Bus";
                retval[XMSC.WPM_TARGET_TYPE] = "BusMember";
                retval[XMSC.WPM_TARGET_SIGNIFICANCE] = "Preferred";
            }
            else if (connType == ConnectionType.WMQI)
            {
                // WMQI gets four defaults. The host and port keys are the same literals that
                // ServerName and PortNumber use, so a stored server name replaces "localhost" in
                // the merge. Any other connection type, WMQ included, gets an empty table and
                // depends entirely on stored properties.
                retval["XMSC_RTT_HOST_NAME"] = "localhost";
                retval["XMSC_RTT_PORT"] = 1506;
                retval["XMSC_RTT_CONNECTION_PROTOCOL"] = 1;
                retval[XMSC.WPM_MULTICAST] = 0;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetConnectionDefaultPropValues()");
            return retval;
        }
    }
}
