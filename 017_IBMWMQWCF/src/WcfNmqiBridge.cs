/*
 * Bridges a WCF messaging layer to the nmqi MQI implementation: it turns a hashtable of connection
 * properties into connect options, connects to a queue manager, opens queues, puts and gets
 * messages, inquires, commits or backs out, closes handles and disconnects. Connect calls
 * GetConnectOptions, which fills the instance connOptions with SSL settings, a channel definition,
 * security parameters and connect flags, and allocates CoTaskMem buffers whose addresses it keeps
 * in fields; Connect hands the options to MQCONNX and then frees those buffers. Connect must
 * succeed before any other operation, because they all use the hConn and mqi it stores.
 * AccessQueue records each opened handle in hobjList, MQClose removes it, and MQDisconnect closes
 * whatever is left, backs out and disconnects. The environment, parentHconn, hconnCounter and
 * getHconn are static, so every bridge instance in the process shares them.
 */
using System;
using System.Collections;
using IBM.WMQ.Nmqi;
using System.Runtime.InteropServices;
using System.Configuration;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Represents an internal bridge for WMQ WCF binding to communicate with nmqi dotnet implementation
    /// </summary>
    internal class WcfNmqiBridge
    {
        /// <summary>
        /// Shared by all instances; every Debug call in the file is guarded by DebugEnabled and
        /// every Entry, Exit and throwBlock call by EntryEnabled, so message strings are only built
        /// when tracing is on.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WcfNmqiBridge));

        /// <summary>
        /// Unmanaged CoTaskMem buffers filled in GetConnectOptions and pointed to from native
        /// structures; IntPtr.Zero means nothing was allocated, which is the value Connect's
        /// finally block tests before calling FreeCoTaskMem.
        /// </summary>
        private IntPtr userIdBuffer = IntPtr.Zero;
        private IntPtr passwordBuffer = IntPtr.Zero;
        private IntPtr mqcspBuffer = IntPtr.Zero;
        private IntPtr mqairBuffer = IntPtr.Zero;
        private IntPtr mqcdBuffer = IntPtr.Zero;
        private IntPtr sslConfigPtr = IntPtr.Zero;
        private IntPtr keyRepoPwdBuffer = IntPtr.Zero;
        private IntPtr initKeyBuffer = IntPtr.Zero;
        private IntPtr peerNameBuffer = IntPtr.Zero;

        /// <summary>
        /// Connect passes both of these by ref to GetConnectOptions, whose parameters have the same
        /// names, so inside that method connOptions and nmqiConnOpts refer to the parameters, which
        /// here alias these fields.
        /// </summary>
        private MQConnectOptions connOptions = new MQConnectOptions();
        private NmqiConnectOptions nmqiConnOpts = new NmqiConnectOptions();

        /// <summary>
        /// Maps each opened Hobj to the PropertyControl value SpiOpen returned; Hashtable.Add
        /// throws ArgumentException if an equal key is already present.
        /// </summary>
        Hashtable QueueAttributes = new Hashtable();

        /// <summary>
        /// Created once by the static constructor and used to build every Phconn, Phobj and
        /// notify-details object and to pick the MQI, so all instances work against one
        /// environment.
        /// </summary>
        private static NmqiEnvironment nmqienv = null;
        /// <summary>
        /// Chosen in GetConnectOptions from the transport property; every later call casts or uses
        /// it, so it stays null until Connect has run.
        /// </summary>
        private NmqiMQ mqi;
        /// <summary>
        /// Replaced on each Connect; MQDisconnect passes it to MQDISC and, for the parent case,
        /// reassigns its HConn.
        /// </summary>
        private Phconn pHconn;
        private Hconn hConn;
        /// <summary>
        /// Static; GetMessage overwrites it with this instance's hConn before each MQGET, so it
        /// holds the handle of the most recent get across all instances.
        /// </summary>
        private static Hconn getHconn = null;
        /// <summary>
        /// Incremented with Interlocked after each successful Connect and decremented after each
        /// completed MQDisconnect; MQDisconnect only disconnects parentHconn once this drops below
        /// zero.
        /// </summary>
        private static int hconnCounter = 0;
        /// <summary>
        /// Created lazily by the first SSL-related property found, and kept across calls because
        /// the null checks reuse an existing instance.
        /// </summary>
        private MQSSLConfigOptions sslConfig = null;
        /// <summary>
        /// Built only when useCCDT is false; otherwise it keeps its earlier value, which is null on
        /// a fresh instance.
        /// </summary>
        private MQChannelDefinition mqcd = null;
        private MQConnectionSecurityParameters mqcsp = null;
        /// <summary>
        /// Static; set to the first handle any instance obtains from a successful MQCONNX and never
        /// cleared in the shown code. Non-managed spiNotify calls go through it.
        /// </summary>
        private static Hconn parentHconn = null;
        
        static WcfNmqiBridge()
        {
            // No property handler is supplied to the environment.
            nmqienv = new NmqiEnvironment((NmqiPropertyHandler)null);
        }
        /// <summary>
        /// Hobj values opened by AccessQueue and not yet closed; MQDisconnect drains it by closing
        /// each entry.
        /// </summary>
        private ArrayList hobjList = new ArrayList();

        /// <summary>
        /// Reads each known key from connectionProperties, applies defaults for transport, channel,
        /// host, port and sharing conversations, and fills connOptions. Managed connections receive
        /// .NET objects (sslConfig, mqcd, mqcsp), while native connections receive structures
        /// copied into CoTaskMem through pointer fields. The allocated addresses are stored in the
        /// buffer fields so Connect can free them once MQCONNX returns. It also selects mqi from
        /// the transport string, so Connect depends on it running first.
        /// </summary>
        public void GetConnectOptions(string qmgrName, Hashtable connectionProperties, ref MQConnectOptions connOptions, ref NmqiConnectOptions nmqiConnOpts, bool useCCDT)
        {
            string userid = null;
            string password = null;
            string channel = null;
            string connectionName = null;
            string initialKey = null;
            string keyRepository = null;
            string keyRepoPassword = null;
            string transport = null;
            string sslCipherSpec = null;
            string sslpeername = null;
            string securityExit = null;
            string securityExitUserData = null;
            string sendExit = null;
            string sendExitUserData = null;
            string receiveExit = null;
            string receiveExitUserData = null;

            ArrayList mqaira = new ArrayList();
            ArrayList encryptionPolicySuiteB = null;
            // Default used only when the sharingConversations key is absent; see the ContainsKey
            // check below.
            int sharingConversations = 10;
            int fipsRequired = 0;
            int keyResetCount = 0;
            int certificateValPolicy = 0;
            int connectOptions = 0;

            // create a byte ary with a single value, for initial setup in the peerName struct - the actully peername is set in the mqcd
            // (this is so the name is not truncated to the size of the array)
            byte[] peername = new byte[1];

            // Fixed connect-options structure version, set before any other field.
            connOptions.Version = 8;

            // Compared by exact string equality further down, so a value that differs in case or
            // spacing from the three recognised strings is treated like the managed client by the
            // MQI selection.
            transport = GetStringProperty(connectionProperties, "transport");
            
            //if nothing in config, set to managed
            if(transport == null)
            {
                transport = "MQSeries Managed Client";
            }

            // The Fips required mode is for the managed client only - so set on the MQSSLConfigOptions
            
            fipsRequired = GetIntProperty(connectionProperties, "fipsRequired");
            // GetIntProperty yields 0 for a missing key, so an absent or zero value leaves
            // sslConfig untouched.
            if (fipsRequired != 0)
            {
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig fips required to " + fipsRequired);
                sslConfig.FipsRequired = fipsRequired;
            }

            // encryptionPolicySuiteB is a list of objects for Suite B encryption
            encryptionPolicySuiteB = (ArrayList)GetObjectProperty(connectionProperties, "encryptionPolicySuiteB");
            // The stored value must be an ArrayList or null; any other type makes this cast throw
            // InvalidCastException.
            if(encryptionPolicySuiteB != null)
            {
                // The encryption suite B is for the managed client only - so set on the MQSSLConfigOptions
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig EncryptionPolicySuiteB to " + encryptionPolicySuiteB);
                sslConfig.EncryptionPolicySuiteB = encryptionPolicySuiteB;
            }

            // certificateValPolicy is for the managed client only - so set on the MQSSLConfigOptions
            certificateValPolicy = GetIntProperty(connectionProperties, "certificateValPolicy");
            // As with FIPS, zero or absent means the policy is not copied onto sslConfig.
            if (certificateValPolicy != 0)
            {
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig CertificateValPolicy to " + certificateValPolicy);
                sslConfig.CertificateValPolicy = certificateValPolicy;
            }

            // For native connections, the keyRepository needs to be put on the MQSCO structure, should be set on the MQSSLConfigOptions
            keyRepository = GetStringProperty(connectionProperties, "SSL CertStores");
            // Also gates the key-reset count below; without a key repository that count is never
            // applied.
            if (keyRepository != null)
            {
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig KeyRepository to " + keyRepository);
                sslConfig.KeyRepository = keyRepository;
            }

            // This is not supported on the managed client
            
            if (transport != "MQSeries Managed Client")
            {
                // Only read for non-managed transports; the password is copied as ANSI into
                // CoTaskMem and its length is taken from the managed string's Length.
                keyRepoPassword = GetStringProperty(connectionProperties, "KeyRepoPassword");
                if (keyRepoPassword != null)
                {
                    if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                    if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig KeyRepository Password to ********");
                    keyRepoPwdBuffer = Marshal.StringToCoTaskMemAnsi(keyRepoPassword);
                    sslConfig.KeyRepoPasswordPtr = keyRepoPwdBuffer;
                    sslConfig.KeyRepoPasswordLength = keyRepoPassword.Length;
                }
            }

            //set the SSL CipherSpec
            sslCipherSpec = GetStringProperty(connectionProperties, "SSL Cipher Spec");

            // Read unconditionally, but only used when keyRepository was set; a missing key gives
            // a reset count of 0.
            keyResetCount = GetIntProperty(connectionProperties, "keyResetCount");

            // Only set if the KeyRepository is also set
            if (keyRepository != null)
            {
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig KeyResetCount to " + keyResetCount);
                sslConfig.KeyResetCount = keyResetCount;
            }

            //set the SSL PeerName
            sslpeername = GetStringProperty(connectionProperties, "SSL Peer Name");
            // PeerName struct is the ascii value (bytes) of the peer name
            if (sslpeername != null) peername = System.Text.Encoding.ASCII.GetBytes(sslpeername);

            //set the CertificateLabel
            if (connectionProperties.ContainsKey("CertificateLabel"))
            {
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                // The label is stored as UTF-16 bytes (Encoding.Unicode), unlike the peer name,
                // which is ASCII.
                sslConfig.CerfificateLabel = System.Text.Encoding.Unicode.GetBytes(Convert.ToString(connectionProperties["CertificateLabel"]));
                if (trace_.DebugEnabled) trace_.Debug("Setting sslconfig CerfificateLabel to " + sslConfig.CerfificateLabel);
            }

            // Even though the flag goes on nmqiConnOpts, the key's presence still creates
            // sslConfig, so on a native transport an MQSCO is marshalled below even when this is
            // the only SSL-related property.
            if(connectionProperties.ContainsKey("SslCertRevocationCheck"))
            {
                if (sslConfig == null) sslConfig = new MQSSLConfigOptions();
                nmqiConnOpts.SSLCertRevocationCheck = Convert.ToBoolean(connectionProperties["SslCertRevocationCheck"]);
                if (trace_.DebugEnabled) trace_.Debug("Setting SSLCertRevocationCheck to " + nmqiConnOpts.SSLCertRevocationCheck);
            }

            // Build the MQAIR is a MQAIR is specified
            if (connectionProperties.ContainsKey("mqairArray"))
            {
                // Replaces the default empty list; a stored null sets mqaira to null and skips the
                // allocation below.
                mqaira = (ArrayList)connectionProperties["mqairArray"];
            }

            // With the default empty list this still runs, requesting a zero-length allocation and
            // writing no records.
            if (mqaira != null)
            {
                // Add an array of MQAIRs into unmanaged memory
                mqairBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(MQBase.MQAIR)) * mqaira.Count);

                for (int i = 0; i < mqaira.Count; i++)
                {
                    // Record i is written at offset i × sizeof(MQAIR); each element must be an
                    // MQAuthenticationInformationRecord or the cast throws. fDeleteOld is false
                    // because the block was just allocated.
                    Marshal.StructureToPtr(((MQAuthenticationInformationRecord)mqaira[i]).StructMQAIR, IntPtr.Add(mqairBuffer, Marshal.SizeOf(typeof(MQBase.MQAIR)) * i), false);
                }
            }

            // IsTransportClient
            if(transport == "MQSeries Managed Client")
            {
                // The managed client takes the options object directly, which may be null when no
                // SSL property was given.
                if (trace_.DebugEnabled) trace_.Debug("Setting ssl config options on the connect options");
                connOptions.SslConfigOptions = sslConfig;
            }
            else if (sslConfig != null)
            {
                // Native transports need the MQSCO as raw memory; its address is copied to
                // sslConfigPtr so Connect can free it.
                int sslocSize = Marshal.SizeOf<MQBase.MQSCO>(sslConfig.StructMQSCO);
                connOptions.SSLConfigPtr = Marshal.AllocCoTaskMem(sslocSize);
                Marshal.StructureToPtr(sslConfig.StructMQSCO, connOptions.SSLConfigPtr, true);
                sslConfigPtr = connOptions.SSLConfigPtr;
                if (trace_.DebugEnabled) trace_.Debug("Setting ssl config options value on the connect options");                              
            }
            
            // MQCONNX options
            connectOptions = GetIntProperty(connectionProperties, "connectOptions");

            // ConnectionName property may be hostname(port) - if not, use seperate host and port properties
            connectionName = GetStringProperty(connectionProperties, "connectionName");
            // Example: no connectionName, hostname "mqhost" and port 1420 give "mqhost(1420)";
            // with neither hostname nor port the result is "localhost(1414)". A supplied
            // connectionName is used verbatim, and hostname and port are then ignored.
            if (connectionName == null)
            {
                connectionName = GetStringProperty(connectionProperties, "hostname");
                if (connectionName == null) connectionName = "localhost";
                if (connectionName != null)
                {
                    // A missing or zero port falls back to 1414.
                    int port = GetIntProperty(connectionProperties, "port");
                    if (port == 0) port = 1414;
                    if (port != 0) connectionName = connectionName + "(" + Convert.ToString(port) + ")";
                }
            }

            // Create the MQCD based on properties in the hashtable if not specified on a CCDT

            channel = GetStringProperty(connectionProperties, "channel");
            if (channel == null)
            {
                // Default channel used when none is configured; it only reaches the connection
                // through mqcd, which is built only without a CCDT.
                channel = "SYSTEM.DEF.SVRCONN";
            }

            securityExit = GetStringProperty(connectionProperties, "securityExit");
            securityExitUserData = GetStringProperty(connectionProperties, "securityExitUserData");
            sendExit = GetStringProperty(connectionProperties, "sendExit");
            sendExitUserData = GetStringProperty(connectionProperties, "sendExitUserData");
            receiveExit = GetStringProperty(connectionProperties, "receiveExit");
            receiveExitUserData = GetStringProperty(connectionProperties, "receiveExitUserData");
            // Checked with ContainsKey because GetIntProperty cannot tell a missing key from an
            // explicit 0; an explicit 0 is kept, while absence keeps 10.
            if (connectionProperties.ContainsKey("sharingConversations"))
            {
                sharingConversations = GetIntProperty(connectionProperties, "sharingConversations");
            }

            userid = GetStringProperty(connectionProperties, "userID");
            password = GetStringProperty(connectionProperties, "password");
            initialKey = GetStringProperty(connectionProperties, "initialKey");

            // If none of bits 32, 128 or 64 is set, bit 64 is added. For example, 0 becomes 64, 1
            // becomes 65 and 32 stays 32. Afterwards connectOptions is never 0, so the later
            // Options assignment always happens.
            if (((connectOptions & 32) == 0) && ((connectOptions & 128) == 0) && ((connectOptions & 64) == 0))
            {
                connectOptions = connectOptions | 64;
            }

            // "MQSeries Client" selects MQI 1 and "MQSeries Bindings" selects MQI 0; every other
            // value, including the default managed string, selects MQI 2.
            if (transport == "MQSeries Client")
            {
                mqi = nmqienv.GetMQI(1);
            }
            else if (transport == "MQSeries Bindings")
            {
                mqi = nmqienv.GetMQI(0);
            }
            else
            {
                mqi = nmqienv.GetMQI(2);
            }

            // With a CCDT no channel definition is built here, so none of the channel, host, exit
            // or cipher properties read above reach the connection.
            if (!(useCCDT))
            {
                mqcd = new MQChannelDefinition();

                // Fixed maximum message length; it is not configurable through
                // connectionProperties.
                mqcd.MaxMessageLength = 104857600;
                if (channel != null)
                {
                    mqcd.ChannelName = channel;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd ChannelName to " + channel);
                }
                if (connectionName != null)
                {
                    mqcd.ConnectionName = connectionName;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd ConnectionName to " + connectionName);
                }
                if (securityExit!= null)
                {
                    mqcd.SecurityExit = securityExit;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd SecurityExit to " + securityExit);
                }
                if (securityExitUserData != null)
                {
                    mqcd.SecurityUserData = securityExitUserData;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd SecurityUserData to " + securityExitUserData);
                }
                if (sendExit != null)
                {
                    mqcd.SendExit = sendExit;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd SendExit to " + sendExit);
                }
                if (sendExitUserData != null)
                {
                    // The single user-data string is wrapped in a one-element array; send and
                    // receive exits take arrays of user data.
                    mqcd.SendUserDatas = (new String[] { sendExitUserData });
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd SendUserDatas to " + sendExitUserData);
                }
                mqcd.SharingConversations = sharingConversations;
                if (trace_.DebugEnabled) trace_.Debug("Setting mqcd sharingconversations to " + sharingConversations);
                // Version is set after SharingConversations and before the receive exit and cipher
                // fields; all of these are then copied when mqcd is marshalled or attached below.
                mqcd.Version = 12;
                if (trace_.DebugEnabled) trace_.Debug("Setting mqcd Version to " + 12);
                if (receiveExit != null)
                {
                    mqcd.ReceiveExit = receiveExit;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd ReceiveExit to " + receiveExit);
                }
                if (receiveExitUserData != null)
                {
                    mqcd.ReceiveUserDatas = (new String[] { receiveExitUserData });
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd ReceiveUserDatas to " + receiveExitUserData);
                }
                if (sslCipherSpec != null)
                {
                    mqcd.SSLCipherSpec = sslCipherSpec;
                    if (trace_.DebugEnabled) trace_.Debug("Setting mqcd SSLCipherSpec to " + sslCipherSpec);
                }
                
            }

            // MQCSP
            if ((userid != null) || (password != null) || initialKey != null)
            {
                // Built when any of userid, password or initialKey is present; with none of them,
                // no security parameters are attached at all.
                mqcsp = new MQConnectionSecurityParameters();
                if ((userid != null) || (password != null))
                {
                    // Set only when a user ID or password is present, so an initial key alone
                    // leaves the authentication type at its default.
                    mqcsp.AuthenticationType = 1;
                    // Obfuscate the password
                    string obfPassword = "********";
                    // Both client transports carry the credentials as strings on the MQCSP object
                    // attached to connOptions. The else branch (bindings) copies them into ANSI
                    // CoTaskMem and records pointer and length instead.
                    if (transport == "MQSeries Managed Client" || transport == "MQSeries Client")
                    {
                        if (trace_.DebugEnabled) trace_.Debug("Setting Userid & password on the connect options");
                        if (trace_.DebugEnabled) trace_.Debug("UserId: " + userid);
                        if (trace_.DebugEnabled) trace_.Debug("Password: " + obfPassword);
                        mqcsp.UserId = userid;
                        mqcsp.Password = password;
                        connOptions.SecurityParms = mqcsp;
                    }
                    else
                    {
                        if (trace_.DebugEnabled) trace_.Debug("Setting Userid and password on the connect options");
                        if (trace_.DebugEnabled) trace_.Debug("UserId: " + userid);
                        if (trace_.DebugEnabled) trace_.Debug("Password: " + obfPassword);
                        // Each of user ID and password is optional here; a null one leaves its
                        // pointer and length unset.
                        if (userid != null)
                        {
                            userIdBuffer = Marshal.StringToCoTaskMemAnsi(userid);
                            mqcsp.CSPUserIdPtr = userIdBuffer;
                            mqcsp.CSPUserIdLength = userid.Length;
                        }
                        if (password != null)
                        {
                            passwordBuffer = Marshal.StringToCoTaskMemAnsi(password);
                            mqcsp.CSPPasswordPtr = passwordBuffer;
                            mqcsp.CSPPasswordLength = password.Length;
                        }
                    }
                }
                if (initialKey != null)
                {
                    // For the two client transports the key is only traced and then dropped.
                    if (transport == "MQSeries Managed Client" || transport == "MQSeries Client")
                    {
                        trace_.Debug("MQCSP initialKey is not applicable for managed mode");
                    }
                    else
                    {
                        // Like the key-repository password, the key is copied as ANSI into
                        // CoTaskMem and its length is taken from the string.
                        initKeyBuffer = Marshal.StringToCoTaskMemAnsi(initialKey);
                        mqcsp.InitialKeyPtr = initKeyBuffer;
                        mqcsp.InitialKeyLength = initialKey.Length;
                        trace_.Debug("MQCSP initialKey set to ********");
                    }
                }

                // Only bindings connections get the MQCSP as a marshalled structure; the client
                // paths already attached the object above.
                if (transport != "MQSeries Managed Client" && transport != "MQSeries Client" )
                {
                    mqcspBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf<MQBase.MQCSP>(mqcsp.StructMQCSP));
                    Marshal.StructureToPtr(mqcsp.StructMQCSP, mqcspBuffer, false);
                    connOptions.SecurityParmsPtr = mqcspBuffer;
                }
            }

            // MQCNO -  Must be set for a CCDT and non CCDT scenarios
            if (connectOptions != 0)
            {
                // Applied whether or not a CCDT is used.
                connOptions.Options = connectOptions;
                if (trace_.DebugEnabled) trace_.Debug("Connect options: " + connectOptions);
            }
            
            // set the SSLPeerName on the MQCD
            if (sslpeername != null && mqcd != null)
            {
                // Needs a non-null mqcd, so with a CCDT on a fresh instance the peer name is not
                // applied. This branch runs for every transport, including the managed client,
                // which then gets both ClientConnPtr and ClientConn.
                mqcd.SSLPeerName = sslpeername;
                if (trace_.DebugEnabled) trace_.Debug("Setting sslpeername  on mqcd: " + sslpeername);

                unsafe
                {
                    // The peer name is copied into CoTaskMem so that its address stays valid until
                    // Connect frees it after MQCONNX.
                    fixed (byte* pPeerName = peername)
                    {
                        // The buffer holds the ASCII bytes of sslpeername; Encoding.ASCII turns
                        // non-ASCII characters into '?'.
                        peerNameBuffer = Marshal.AllocCoTaskMem(peername.Length);
                        Marshal.Copy(peername, 0, peerNameBuffer, peername.Length);
                        mqcd.SSLPeerNamePtr = peerNameBuffer;

                        // Marshal mqcd manually, if passed as an object then the peer name gets truncated
                        mqcdBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf<MQBase.MQCD>(mqcd.StructMQCD));
                        // The MQCD is marshalled after SSLPeerNamePtr is set, so the native
                        // structure carries the peer-name buffer address.
                        Marshal.StructureToPtr(mqcd.StructMQCD, mqcdBuffer, false);
                        connOptions.ClientConnPtr = mqcdBuffer;
                        connOptions.ClientConn = mqcd;
                    }
                }
            }
            else if (transport == "MQSeries Managed Client" )
            {
                // Managed client without a peer name: the object is attached as is, which is null
                // when a CCDT is used on a fresh instance.
                connOptions.ClientConn = mqcd;
                if(trace_.DebugEnabled)trace_.Debug("Setting mqcd on the connect options");
            }
            else if (mqcd != null)
            {
                if (trace_.DebugEnabled) trace_.Debug("Setting mqcd on the connect options");
                // Bindings and unmanaged client without a peer name: the MQCD is copied to
                // CoTaskMem and only the pointer is set.
                mqcdBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf<MQBase.MQCD>(mqcd.StructMQCD));
                Marshal.StructureToPtr(mqcd.StructMQCD, mqcdBuffer, false);
                connOptions.ClientConnPtr = mqcdBuffer;
            }
        }

        /// <summary>
        /// Creates a fresh Phconn, builds options through GetConnectOptions, calls MQCONNX and
        /// returns the handle it filled in. Any nonzero completion code, including a warning,
        /// throws MQException. The first successful handle becomes parentHconn for the process, and
        /// each success increments hconnCounter. The finally block frees the buffers either way, so
        /// cleanup also runs when GetConnectOptions or MQCONNX throws. queueManagerName is passed
        /// to MQCONNX; passing useCCDT as true skips building a channel definition.
        /// </summary>
        public Hconn Connect(string queueManagerName, Hashtable connectionProperties, bool useCCDT)
        {
            if (trace_.EntryEnabled) trace_.Entry("Connect(String,Hashtable,bool)", new Object[] { queueManagerName, connectionProperties, useCCDT });
            try
            {
                // new phconn object
                pHconn = new Phconn(nmqienv);

                //GetConnectOptions returns the MQCNO and sets the mqcd if needed.
                GetConnectOptions(queueManagerName, connectionProperties, ref connOptions, ref nmqiConnOpts, useCCDT);

                int compcode = 0;
                int reascode = 0;

                // call MQCONNX
                mqi.MQCONNX(queueManagerName, connOptions, pHconn, out compcode, out reascode);

                if (compcode != 0)
                {
                    MQException ex = new MQException(compcode, reascode);
                    if (trace_.EntryEnabled) trace_.throwBlock("Connect(String,Hashtable,bool)", ex);
                    throw ex;
                }

                // hConn is what AccessQueue, PutMessage, GetMessage and the other calls use, so
                // they must not be called before this point.
                hConn = pHconn.HConn;
                
                if (parentHconn == null)
                {
                    parentHconn = hConn;
                }
                // Interlocked because the counter is static and shared by instances that may
                // connect on different threads.
                System.Threading.Interlocked.Increment(ref hconnCounter);
                
                if (trace_.EntryEnabled) trace_.Exit("Connect(String,Hashtable,bool)", hConn);
                return hConn;
            }
            finally
            {
                // Free up the unmanaged buffers
                if (mqcdBuffer != System.IntPtr.Zero)
                {
                    // Each buffer field is freed only if GetConnectOptions allocated it; the
                    // fields are tested against IntPtr.Zero, which is their starting value.
                    Marshal.FreeCoTaskMem(mqcdBuffer);
                }
                if (mqcspBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(mqcspBuffer);
                }
                if (userIdBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(userIdBuffer);
                }
                if (passwordBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(passwordBuffer);
                }
                if (mqairBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(mqairBuffer);
                }
                if (sslConfigPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(sslConfigPtr);
                }
                if (peerNameBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(peerNameBuffer);
                }
            }
        }
        
        /// <summary>
        /// Builds a version 4 object descriptor from the arguments and opens it through SpiOpen on
        /// the stored connection. The destination name is only used when objectType is 1, and the
        /// selector is trimmed before use. If compcode is anything but 2, the returned property
        /// control is recorded in QueueAttributes. Example: compcode 1 records the entry and then
        /// throws, so the handle stays out of hobjList. On compcode 0 the handle is tracked for
        /// MQDisconnect and returned.
        /// </summary>
        public Hobj AccessQueue(string destinationName, int objectType, int queueType, int openOptions, string msgSelector, string altUserId)
        {
            if (trace_.EntryEnabled) trace_.Entry("AccessQueue(string,int,int,int,string,string)", new Object[] {destinationName, objectType, queueType, openOptions, msgSelector, altUserId});

            int compcode = 0;
            int reascode = 0;

            Phobj pHobj = new Phobj(nmqienv);
            MQObjectDescriptor mqod = new MQObjectDescriptor();
            mqod.Version = 4;
            mqod.ObjectType = objectType;

            // Set only when supplied; a null alternate user ID leaves the descriptor's default.
            if(altUserId != null)
            {
               mqod.AlternateUserId =  altUserId;
            }

            if (objectType == 1)
            {
               mqod.ObjectName = destinationName;
            }
            if (msgSelector != null)
            {
                mqod.SelectionString.VSString = msgSelector.Trim();
            }
            
            SpiOpenOptions sspiopenoptions = new SpiOpenOptions();
            sspiopenoptions.Options = openOptions;

            ((NmqiSP)mqi).SpiOpen(hConn, ref mqod, ref sspiopenoptions, pHobj, ref compcode, ref reascode);

            // Runs before the completion-code check, so the property control is recorded for both
            // success and warnings.
            if (compcode != 2)
            {
                int propCtrl = sspiopenoptions.PropertyControl;
                QueueAttributes.Add(pHobj.HOBJ, propCtrl);
            }
            
            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if(trace_.EntryEnabled)trace_.throwBlock("AccessQueue(string,int,int,int,string,string)", ex);
                throw ex;
            }

            hobjList.Add(pHobj.HOBJ);

            if (trace_.EntryEnabled) trace_.Exit("AccessQueue(string,int,int,int,string,string)", pHobj.HOBJ);
            return pHobj.HOBJ;
        }

        /// <summary>
        /// Same open sequence, but with a descriptor built by the caller, which may be modified by
        /// SpiOpen through the ref. A null descriptor throws MQException(2, 2044) before any MQI
        /// call. After a zero completion code, a missing handle or a handle of -1 is also rejected
        /// with an exception carrying those codes.
        /// </summary>
        public Hobj AccessQueue(ref MQObjectDescriptor mqod, int openOptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("AccessQueue(ref MQObjectDescriptor,int)", new Object[] {mqod, openOptions});

            int compcode = 0;
            int reascode = 0;

            Phobj pHobj = new Phobj(nmqienv);
            if ( mqod == null)
            {
                MQException ex = new MQException(2, 2044);
                if (trace_.EntryEnabled) trace_.throwBlock("AccessQueue(ref MQObjectDescriptor,int)", ex, 1);
                throw ex;
            }

            SpiOpenOptions sspiopenoptions = new SpiOpenOptions();
            sspiopenoptions.Options = openOptions;

            ((NmqiSP)mqi).SpiOpen(hConn, ref mqod, ref sspiopenoptions, pHobj, ref compcode, ref reascode);

            if (compcode != 2)
            {
                int PropCtrl = sspiopenoptions.PropertyControl;
                QueueAttributes.Add(pHobj.HOBJ, PropCtrl);
            }

            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("AccessQueue(ref MQObjectDescriptor,int)", ex, 2);
                throw ex;
            }
            // pHobj was created above and cannot be null here; the real tests are on HOBJ and its
            // -1 handle.
            if (pHobj == null || pHobj.HOBJ == null || pHobj.HOBJ.Handle == -1)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("AccessQueue(ref MQObjectDescriptor,int)", ex, 3);
                throw ex;
            }
            hobjList.Add(pHobj.HOBJ);
            if (trace_.EntryEnabled) trace_.Exit("AccessQueue(ref MQObjectDescriptor,int)", pHobj.HOBJ);
            return pHobj.HOBJ;
        }

             /// <summary>
             /// Puts msg on the given object handle over the stored connection; any nonzero
             /// completion code, warnings included, becomes an MQException.
             /// </summary>
             public void PutMessage(Hobj handle, MQMessage msg, MQPutMessageOptions pmo)
        {
            if (trace_.EntryEnabled) trace_.Entry("PutMessage(Hobj,MQMessage,MQPutMessageOptions)", new Object[] {handle, msg, pmo});


            NmqiSP spi = (NmqiSP)mqi;
            int compcode = 0;
            int reascode = 0;
            spi.MQPUT(hConn, handle, msg, pmo, out compcode, out reascode);
            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("PutMessage(Hobj,MQMessage,MQPutMessageOptions)", ex);
                throw ex;
            }

            if (trace_.EntryEnabled) trace_.Exit("PutMessage(Hobj,MQMessage,MQPutMessageOptions)");
        }

        /// <summary>
        /// Gets a message into the caller's MQMessage through the ref parameter; like PutMessage,
        /// any nonzero completion code throws.
        /// </summary>
        public void GetMessage(Hobj objectHandle, MQGetMessageOptions gmo, ref MQMessage message)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetMessage(Hobj,MQGetMessageOptions,ref MQMessage)", new Object[] {objectHandle, gmo, message});


            NmqiSP spi = (NmqiSP)mqi;
            int compcode = 0;
            int reascode = 0;
            // Records this instance's connection in the static field before the get, so it is
            // updated even if MQGET then fails.
            getHconn = hConn;
            spi.MQGET(hConn, objectHandle, gmo, ref message, out compcode, out reascode);

            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("GetMessage(Hobj,MQGetMessageOptions,ref MQMessage)", ex);
                throw ex;
            }

            if (trace_.EntryEnabled) trace_.Exit("GetMessage(Hobj,MQGetMessageOptions,ref MQMessage)");
        }

        /// <summary>
        /// Array lengths are passed as the counts, so null arrays throw NullReferenceException
        /// before the call. The completion and reason codes are not examined, so no exception comes
        /// from here; callers only see what MQINQ wrote into intAttrs and charAttrs.
        /// </summary>
        public void Inquire(Hobj objectandle, int[] selectors, int[] intAttrs, Byte[] charAttrs)
        {
            if (trace_.EntryEnabled) trace_.Entry("Inquire(Hobj,int [ ],int [ ],byte [ ])", new Object[] {objectandle, selectors, intAttrs, charAttrs});

            int compcode = 0;
            int reascode = 0;
            mqi.MQINQ(hConn, objectandle, selectors.Length, selectors, intAttrs.Length, intAttrs, charAttrs.Length, charAttrs, out compcode, out reascode);

            if (trace_.EntryEnabled) trace_.Exit("Inquire(Hobj,int [ ],int [ ],byte [ ])");
        }

        /// <summary>
        /// Commits the unit of work on hConn; a nonzero completion code throws.
        /// </summary>
        public void Commit()
        {
            if (trace_.EntryEnabled) trace_.Entry("Commit()");

            int compcode = 0;
            int reascode = 0;
            mqi.MQCMIT(hConn, ref compcode, ref reascode);

            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("Commit()", ex);
                throw ex;
            }

            if (trace_.EntryEnabled) trace_.Exit("Commit()");
        }

        /// <summary>
        /// Backs out the unit of work on hConn. MQDisconnect also calls it after closing the
        /// queues, so a failure there stops the disconnect.
        /// </summary>
        public void MQBack()
        {
            if (trace_.EntryEnabled) trace_.Entry("MQBack()");

            int compcode = 0;
            int reascode = 0;
            mqi.MQBACK(hConn, ref compcode, ref reascode);

            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("MQBack()", ex);
                throw ex;
            }

            if (trace_.EntryEnabled) trace_.Exit("MQBack()");
        }

        /// <summary>
        /// Wraps the handle in a new Phobj for MQCLOSE. The handle leaves hobjList before the call,
        /// so it is no longer tracked even if the close then throws.
        /// </summary>
        public void MQClose(Hobj queueHandle, int closeOptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("MQClose(Hobj,int)", new Object[] {queueHandle, closeOptions});

            int compcode = 0;
            int reascode = 0;

            Phobj pHobj = new Phobj(nmqienv);
            pHobj.HOBJ = queueHandle;
            
            hobjList.Remove(queueHandle);

            mqi.MQCLOSE(hConn, pHobj, closeOptions, out compcode, out reascode);

            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("MQClose(Hobj,int)", ex);
                throw ex;
            }
            // Only the local Phobj is marked with -1; the caller's Hobj and QueueAttributes entry
            // are left as they were.
            pHobj.HOBJ = new HobjAdapter(-1);

            if (trace_.EntryEnabled) trace_.Exit("MQClose(Hobj,int)");
        }

        /// <summary>
        /// Tears down in a fixed order: deregister the connection event through spiNotify, close
        /// every tracked queue, back out, MQDISC, then update the shared counter. A managed hConn
        /// is notified and disconnected directly. Any other hConn is notified through parentHconn
        /// and disconnected only if it is not the parent itself. The parent is disconnected once
        /// the counter drops below zero.
        /// </summary>
        public void MQDisconnect()
        {
            if (trace_.EntryEnabled) trace_.Entry("MQDisconnect()");

            int compcode = 0;
            int reascode = 0;

            byte[] connid = hConn.ConnectionId;
            LpiNotifyDetails notifyDetails = nmqienv.NewLpiND();
            notifyDetails.ConnectionId = connid;
            notifyDetails.Version = 1;
            // The reason value given to the notify call; the same value is accepted as a result
            // below.
            notifyDetails.Reason = 2107;

            int type = 1;

            /* deregister the CONN event */
            NmqiSP spi = (NmqiSP)mqi;

            if (hConn is ManagedHconn)
            {
                spi.spiNotify(hConn, ref type, notifyDetails, out compcode, out reascode);
            }
            else
            {
                spi.spiNotify(parentHconn, ref type, notifyDetails, out compcode, out reascode);
            }
            // A reason of 0 or 2107 lets teardown continue; any other reason throws before any
            // queue is closed.
            if (reascode != 0 && reascode != 2107)
            {
                throw new MQException(compcode, reascode);
            }

            // MQClose already removes the handle, so the extra Remove finds nothing. Taking
            // element 0 each time ends the loop once the list is empty. If any MQClose throws, the
            // loop stops with the remaining handles still listed.
            while (hobjList.Count > 0)
            {
                Hobj queueHandle = (Hobj)hobjList[0];
                MQClose(queueHandle, 0);
                hobjList.Remove(queueHandle);
            }

            MQBack();

            if (hConn is ManagedHconn)
            {
                mqi.MQDISC(pHconn, out compcode, out reascode);
            }
            else
            {
                // The parent connection is kept open here because other non-managed instances
                // notify through it; it is only disconnected by the counter check below.
                if (pHconn.HConn != parentHconn)
                {
                    mqi.MQDISC(pHconn, out compcode, out reascode);
                }
            }
            if (compcode != 0)
            {
                MQException ex = new MQException(compcode, reascode);
                if (trace_.EntryEnabled) trace_.throwBlock("MQDisconnect()", ex);
                throw ex;
            }

            System.Threading.Interlocked.Decrement(ref hconnCounter);


            // Example: one Connect raises the counter to 1 and one MQDisconnect lowers it to 0, so
            // the parent stays connected. It is only disconnected when the counter drops below
            // zero, and never when the parent is a ManagedHconn.
            if (hconnCounter < 0 && !((parentHconn is ManagedHconn)))
            {
                // The instance's Phconn is pointed at the parent so that MQDISC acts on it.
                pHconn.HConn = parentHconn;

                mqi.MQDISC(pHconn, out compcode, out reascode);
                if (compcode != 0)
                {
                    MQException ex = new MQException(compcode, reascode);
                    if (trace_.EntryEnabled) trace_.throwBlock("MQDisconnect()", ex);
                    throw ex;
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("MQDisconnect()");
        }


        /// <summary>
        /// Gets the value of the specified property, if the specified property is not present in hashtable, returns null
        /// </summary>
        /// The hashtable that contains connectionproperties
        /// The property whose value is required
        /// 
        private string GetStringProperty(Hashtable connectionProperties, String prop)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetStringProperty(Hashtable,String)", new Object[] {connectionProperties, prop});

            // The present-key test uses ContainsKey, so a key stored with a null value still
            // returns a non-null string (Convert.ToString gives an empty string for null), and
            // callers treat it as set.
            if (connectionProperties.ContainsKey(prop))
            {
               string value = Convert.ToString(connectionProperties[prop]);
                if (trace_.EntryEnabled) trace_.Exit("GetStringProperty(Hashtable,String)", value, 1);
                return value;
            }
            else
            {
                if (trace_.EntryEnabled) trace_.Exit("GetStringProperty(Hashtable,String)", null, 2);
                return null;
            }
        }

        /// <summary>
        /// Gets the value of the specified property, if the specified property is not present in hashtable, returns 0
        /// </summary>
        /// The hashtable that contains connectionproperties
        /// The property whose value is required
        /// 
        private int GetIntProperty(Hashtable connectionProperties, String prop)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetIntProperty(Hashtable,string)", new Object[] { connectionProperties, prop });

            // A missing key and an explicit 0 both return 0. Convert.ToInt32 turns a stored null
            // into 0 and throws FormatException for a non-numeric string.
            if (connectionProperties.ContainsKey(prop))
            {
                int val = Convert.ToInt32(connectionProperties[prop]);
                if (trace_.EntryEnabled) trace_.Exit("GetIntProperty(Hashtable,string)", val,1);
                return val;
            }
            else
            {
                if (trace_.EntryEnabled) trace_.Exit("GetIntProperty(Hashtable,string)", 0,2);
                return 0;
            }
        }


        /// <summary>
        /// Gets the value of the specified property.
        /// Will return null object if the specified property is not present in the dictionary
        /// </summary>
        /// The hashtable that contains connectionproperties
        /// The property whose value is required
        private Object GetObjectProperty(Hashtable connectionProperties, String prop)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetObjectProperty(Hashtable,string)", new Object[] { connectionProperties, prop});

            // Returns the stored object without conversion; the caller does any cast, as
            // GetConnectOptions does with ArrayList.
            if (connectionProperties.ContainsKey(prop))
            {
                if (trace_.EntryEnabled) trace_.Exit("GetObjectProperty(Hashtable,string)", connectionProperties[prop],1);
                return connectionProperties[prop];
            }
            else
            {
                if (trace_.EntryEnabled) trace_.Exit("GetObjectProperty(Hashtable,string)", null,2);
                return null;
            }
        }

        /// <summary>
        /// Returns false for a missing key; Convert.ToBoolean accepts "true" or "false" in any
        /// case, maps a stored null to false and throws FormatException for other strings.
        /// </summary>
        private Boolean GetBoolProperty(Hashtable connectionProperties, String prop)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetBoolProperty(Hashtable,string)", new Object[] { connectionProperties, prop});

            if (connectionProperties.ContainsKey(prop))
            {
                Boolean val = Convert.ToBoolean(connectionProperties[prop]);
                if (trace_.EntryEnabled) trace_.Exit("GetBoolProperty(Hashtable,string)", val,1);
                return val;
            }
            else
            {
                if (trace_.EntryEnabled) trace_.Exit("GetBoolProperty(Hashtable,string)", false,2);
                return false;
            }
        }
    }
}
