/*
 * Turns a connection-factory string made of name(value) pairs into one or two IBM XMS WebSphere MQ
 * connection factories. The constructor parses the string into a table and takes out the binding
 * and queue manager first. It then takes the client-only settings, which are refused under server
 * binding, and removes the SSL store properties without using their values. Each value passes
 * through a property setter that turns empty input into a default and checks its format. Then the
 * cross-property rules are checked, and CreateWMQConnFact builds the factories, using the
 * MQSERVER, MQCHLLIB and MQCHLTAB environment variables to choose which settings to apply.
 */
using System.Collections;
using System.Text;
using System;
using IBM.XMS;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Claims;
using System.ServiceModel.Channels;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Holds one parsed connection-factory string and the XMS factories built from it; everything
    /// is decided in the constructor and nothing changes afterwards.
    /// </summary>
    class WmqConnFact
    {
        /// <summary>
        /// Shared by every instance; each trace call is guarded by EntryEnabled or DebugEnabled, so
        /// tracing costs nothing when it is off.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqConnFact));

        /// <summary>
        /// Property names recognised in the connection-factory string; they are Hashtable keys, so
        /// a name must match one of these spellings exactly to be picked up.
        /// </summary>
        internal const string JMS_CF_CONNQUEUEMANAGER = "connectQueueManager";
        internal const string JMS_CF_BINDING = "binding";
        internal const string JMS_CF_BINDING_AUTO = "auto";
        internal const string JMS_CF_BINDING_CLIENT = "client";
        internal const string JMS_CF_BINDING_SERVER = "server";
        internal const string JMS_CF_BINDING_XACLIENT = "xaclient";
        internal const string JMS_CF_CLIENTCHANNEL = "clientChannel";
        internal const string JMS_CF_CLIENTCONNECTION = "clientConnection";
        internal const string JMS_CF_SSLKEYREPOSITORY = "sslKeyRepository";
        internal const string JMS_CF_SSLCIPHERSPEC = "sslCipherSpec";
        internal const string JMS_CF_SSLPEERNAME = "sslPeerName";
        internal const string JMS_CF_SSLKEYRESETCOUNT = "sslKeyResetCount";
        internal const string JMS_CF_SSLCRYPTOHARDWARE = "sslCryptoHardware";
        internal const string JMS_CF_SSLFIPSREQUIRED = "sslFipsRequired";
        /// <summary>
        /// The only two values the SslFipsRequired setter accepts, compared case by case.
        /// </summary>
        internal const string JMS_CF_SSLFIPSREQUIRED_YES = "YES";
        internal const string JMS_CF_SSLFIPSREQUIRED_NO = "NO";
        internal const string JMS_CF_SSLLDAPCRLSERVERS = "sslLDAPCRLServers";
        internal const string JMS_CF_SSLCIPHERSUITE = "sslCipherSuite";
        internal const string JMS_CF_SSLTRUSTSTORE = "sslTrustStore";
        internal const string JMS_CF_SSLTRUSTSTOREPASSWORD = "sslTrustStorePassword";
        internal const string JMS_CF_SSLKEYSTORE = "sslKeyStore";
        internal const string JMS_CF_SSLKEYSTOREPASSWORD = "sslKeyStorePassword";
        /// <summary>
        /// Defaults; null means the setting is left unset on the factory.
        /// </summary>
        internal const string JMS_CF_BINDING_DEFAULT = JMS_CF_BINDING_AUTO;
        internal const string JMS_CF_QUEUEMANAGER_DEFAULT = null;
        internal const string JMS_CF_CLIENTCHANNEL_DEFAULT = null;
        internal const string JMS_CF_CLIENTCONNECTIONHOST_DEFAULT = null;
        internal const string JMS_CF_CLIENTCONNECTIONPORT_DEFAULT = null;
        internal const string JMS_CF_SSLKEYREPOSITORY_DEFAULT = null;
        internal const string JMS_CF_SSLCIPHERSPEC_DEFAULT = null;
        internal const string JMS_CF_SSLPEERNAME_DEFAULT = null;
        internal const string JMS_CF_SSLKEYRESETCOUNT_DEFAULT = null;
        internal const string JMS_CF_SSLCRYPTOHARDWARE_DEFAULT = null;
        internal const string JMS_CF_SSLFIPSREQUIRED_DEFAULT = JMS_CF_SSLFIPSREQUIRED_NO;
        internal const string JMS_CF_SSLLDAPCRLSERVERS_DEFAULT = null;
        /// <summary>
        /// Kept verbatim so ToString can give back exactly what was configured.
        /// </summary>
        private string cfString_;
        /// <summary>
        /// Passed into every validation error so the message can name the endpoint that supplied
        /// the bad string.
        /// </summary>
        private string uri_;
        /// <summary>
        /// Starts as auto so an object whose string has no binding property still builds both a
        /// server and a client factory.
        /// </summary>
        private string binding_ = JMS_CF_BINDING_AUTO;
        private string queueManager_;
        private string clientChannel_;
        /// <summary>
        /// Host and port are stored apart; the ClientConnection setter splits "host(port)" into
        /// these two fields, and its getter joins them again.
        /// </summary>
        private string clientConnectionHost_;
        private string clientConnectionPort_;
        private string sslKeyRepository_;
        private string sslCipherSpec_;
        private string sslPeerName_;
        private string sslKeyResetCount_;
        private string sslCryptoHardware_;
        /// <summary>
        /// Never null: the field starts as NO and the setter stores only NO or YES.
        /// </summary>
        private string sslFipsRequired_ = JMS_CF_SSLFIPSREQUIRED_NO;
        private string sslLDAPCRLServers_;
        /// <summary>
        /// Filled once at the end of the constructor; its length and order depend on Binding (see
        /// CreateWMQConnFact).
        /// </summary>
        private IConnectionFactory[] wmqConnectionFactory_;

        /// <summary>
        /// Throws ArgumentException for a malformed string, a bad value, a client-only property
        /// under server binding, or a disallowed combination; when it returns, the factories are
        /// already built.
        /// </summary>
        internal WmqConnFact(string cfString, string uri)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>WmqConnFact(String,String)",
                                                  new object[] { cfString, uri });

            // bindingSet records that the string named a binding itself; clientPropsSet records
            // that any client-only key was present, even with an empty value.
            bool bindingSet = false;
            bool clientPropsSet = false;

            cfString_ = cfString;
            uri_ = uri;
            // Throws on null or malformed input; after this the constructor works only on the
            // table, removing each key it handles.
            Hashtable cfProps = CreatePropsHashtable(cfString);

            // Binding must be taken first, because each later client-only read checks against it;
            // the setter also rejects xaclient and unknown values here.
            if (cfProps.Contains(JMS_CF_BINDING))
            {
                Binding = GetAndRemoveProp(cfProps, JMS_CF_BINDING);
                bindingSet = true;
            }
            // The queue manager is removed before the count is taken, so it does not count as a
            // client property; it is valid for both binding modes.
            if (cfProps.Contains(JMS_CF_CONNQUEUEMANAGER))
            {
                QueueManager = GetAndRemoveProp(cfProps, JMS_CF_CONNQUEUEMANAGER);
            }

            // Snapshot of the table size; any drop across the client-only block below means at
            // least one client-only key was present.
            int props_co = cfProps.Count;

            if (cfProps.Contains(JMS_CF_CLIENTCHANNEL))
            {
                // Throws if the string set binding(server); under auto or client the value goes
                // through the property setter's validation.
                ClientChannel = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_CLIENTCHANNEL, Binding);
            }
            if (cfProps.Contains(JMS_CF_CLIENTCONNECTION))
            {
                ClientConnection = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_CLIENTCONNECTION, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLKEYREPOSITORY))
            {
                SslKeyRepository = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLKEYREPOSITORY, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLCIPHERSPEC))
            {
                SslCipherSpec = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLCIPHERSPEC, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLPEERNAME))
            {
                SslPeerName = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLPEERNAME, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLKEYRESETCOUNT))
            {
                SslKeyResetCount = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLKEYRESETCOUNT, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLCRYPTOHARDWARE))
            {
                SslCryptoHardware = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLCRYPTOHARDWARE, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLFIPSREQUIRED))
            {
                SslFipsRequired = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLFIPSREQUIRED, Binding);
            }
            if (cfProps.Contains(JMS_CF_SSLLDAPCRLSERVERS))
            {
                SslLDAPCRLServers = GetAndRemoveClientOnlyProp(cfProps, JMS_CF_SSLLDAPCRLSERVERS, Binding);
            }

            // For example, "connectQueueManager(QM1)clientChannel(CH1)" leaves 1 entry after the
            // queue manager is removed, then 0 after clientChannel, so the counts differ and
            // clientPropsSet becomes true.
            if (cfProps.Count != props_co)
            {
                clientPropsSet = true;
            }

            // These five SSL store properties are read only to take them out of the table, so they
            // are not traced as unrecognised; their values are thrown away and never reach a
            // factory.
            if (cfProps.Contains(JMS_CF_SSLCIPHERSUITE))
            {
                GetAndRemoveProp(cfProps, JMS_CF_SSLCIPHERSUITE);
            }
            if (cfProps.Contains(JMS_CF_SSLTRUSTSTORE))
            {
                GetAndRemoveProp(cfProps, JMS_CF_SSLTRUSTSTORE);
            }
            if (cfProps.Contains(JMS_CF_SSLTRUSTSTOREPASSWORD))
            {
                GetAndRemoveProp(cfProps, JMS_CF_SSLTRUSTSTOREPASSWORD);
            }
            if (cfProps.Contains(JMS_CF_SSLKEYSTORE))
            {
                GetAndRemoveProp(cfProps, JMS_CF_SSLKEYSTORE);
            }
            if (cfProps.Contains(JMS_CF_SSLKEYSTOREPASSWORD))
            {
                GetAndRemoveProp(cfProps, JMS_CF_SSLKEYSTOREPASSWORD);
            }

            // Leftover names are only written to the debug trace, not rejected, so a misspelt
            // property is silently ignored.
            foreach (DictionaryEntry de in cfProps)
            {
                if (trace_.DebugEnabled) trace_.Debug("Unrecognised connection factory property: ",
                                                      new object[] { de.Key.ToString() });
            }

            // A client setting without an explicit binding forces client mode, so
            // "clientChannel(CH1)" alone yields a single client factory instead of the auto pair.
            if ((!bindingSet) && (clientPropsSet))
            {
                Binding = JMS_CF_BINDING_CLIENT;
            }

            // A connection host is useless without a channel to use it on, so host without channel
            // is refused; a channel without a host is allowed.
            if ((ClientConnection != null) && (ClientChannel == null))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_COMBINATION_WCFCH0109",
                                                     new object[] { uri_, JMS_CF_CLIENTCONNECTION, JMS_CF_CLIENTCHANNEL },
                                                     trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqConnFact(String,String)", e, 1);

                throw e;
            }

            // A cipher spec needs a key repository holding the certificates, so a cipher spec
            // given alone is refused.
            if ((SslCipherSpec != null) && (SslKeyRepository == null))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_COMBINATION_WCFCH0109",
                                                     new object[] { uri_, JMS_CF_SSLCIPHERSPEC, JMS_CF_SSLKEYREPOSITORY },
                                                     trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqConnFact(String,String)", e, 2);

                throw e;
            }

            // Built last, so every value and combination has already passed validation before any
            // XMS factory is created.
            wmqConnectionFactory_ = CreateWMQConnFact();

            if (trace_.EntryEnabled) trace_.Exit("<init>WmqConnFact(String,String)");
        }

        /// <summary>
        /// One element for client or server binding; for auto, element 0 is the bindings-mode
        /// factory and element 1 is the client-mode one.
        /// </summary>
        public IConnectionFactory[] WMQConnectionFactory
        {
            get { return wmqConnectionFactory_; }
        }

        /// <summary>
        /// Empty input is stored as null, so "connectQueueManager()" behaves as if no queue manager
        /// were given.
        /// </summary>
        string QueueManager
        {
            get { return queueManager_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                queueManager_ = value;
            }
        }

        /// <summary>
        /// Empty input becomes auto; auto, client and server are accepted; xaclient and anything
        /// else throw.
        /// </summary>
        string Binding
        {
            get { return binding_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = JMS_CF_BINDING_AUTO;
                }
                else
                {
                    // CompareTo is case-sensitive here, so "Client" or "SERVER" fall into this
                    // branch and are refused as invalid.
                    if ((value.CompareTo(JMS_CF_BINDING_AUTO) != 0) &&
                        (value.CompareTo(JMS_CF_BINDING_CLIENT) != 0) &&
                        (value.CompareTo(JMS_CF_BINDING_SERVER) != 0) &&
                        (value.CompareTo(JMS_CF_BINDING_XACLIENT) != 0))
                    {
                        throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                     new object[] { uri_, JMS_CF_BINDING, value },
                                                     trace_, this);
                    }

                    // xaclient passes the first check but is still refused, with its own message
                    // that names it as the XA binding.
                    if (value.CompareTo(JMS_CF_BINDING_XACLIENT) == 0)
                    {
                        throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_XA_WCFCH0111",
                                                     new object[] { uri_, JMS_CF_BINDING_XACLIENT },
                                                     trace_, this);
                    }
                }

                binding_ = value;
            }
        }

        string ClientChannel
        {
            get { return clientChannel_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                clientChannel_ = value;
            }
        }

        /// <summary>
        /// Reads and writes the "host(port)" form; the getter returns null when there is no host,
        /// the bare host when there is no port, and otherwise for example "myhost(1414)".
        /// </summary>
        string ClientConnection
        {
            get
            {
                if (clientConnectionHost_ == null) return null;

                if (clientConnectionPort_ == null) return clientConnectionHost_;

                return new System.Text.StringBuilder().AppendFormat("{0}({1})", clientConnectionHost_,
                                                                    clientConnectionPort_).ToString();
            }

            // Empty input clears both fields; a value ending in ")" is split at its last "(", and
            // any other value is taken as a host with no port.
            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    clientConnectionHost_ = null;

                    clientConnectionPort_ = null;
                }
                else
                {
                    if (value.EndsWith(")"))
                    {
                        int start = value.LastIndexOf('(');
                        // The length of the text between the last "(" and the final ")": for
                        // "myhost(1414)", start is 6 and length is 12 - 6 - 2 = 4.
                        int length = value.Length - start - 2;

                        // start < 1 catches "(1414)" (no host, start 0) and "host)" (no "(", start
                        // -1); a zero length catches "host()" with an empty port.
                        if ((start < 1) ||
                            (length == 0))
                        {
                            throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, JMS_CF_CLIENTCONNECTION, value },
                                                         trace_, this);
                        }

                        // With start 6 this takes "1414" from position 7 and then the host
                        // "myhost" from position 0; the port is kept as text and is not checked to
                        // be numeric.
                        clientConnectionPort_ = value.Substring(start + 1, length);

                        clientConnectionHost_ = value.Substring(0, start);
                    }
                    else
                    {
                        clientConnectionHost_ = value;

                        clientConnectionPort_ = null;
                    }
                }
            }
        }

        /// <summary>
        /// Read directly by CreateWMQConnFact, which sets host and port as separate factory
        /// properties.
        /// </summary>
        string ClientConnectionHost
        {
            get { return clientConnectionHost_; }
        }

        string ClientConnectionPort
        {
            get { return clientConnectionPort_; }
        }

        string SslKeyRepository
        {
            get { return sslKeyRepository_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                sslKeyRepository_ = value;
            }
        }

        string SslCipherSpec
        {
            get { return sslCipherSpec_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                sslCipherSpec_ = value;
            }
        }

        string SslPeerName
        {
            get { return sslPeerName_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                sslPeerName_ = value;
            }
        }

        /// <summary>
        /// Accepts null, empty (stored as null) or a non-negative Int32 in text form; the original
        /// string is stored, not the parsed number.
        /// </summary>
        string SslKeyResetCount
        {
            get { return sslKeyResetCount_; }

            set
            {
                int n = 0;

                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }
                else
                {
                    // Check that the value is a valid integer.
                    Exception ee = null;

                    try
                    {
                        // Convert.ToInt32 throws on text that is not numeric or is out of Int32
                        // range; the exception is caught only so that one uniform
                        // ArgumentException is raised below.
                        n = Convert.ToInt32(value);
                    }
                    catch (Exception e)
                    {
                        ee = e;
                    }

                    // For example "abc" and "99999999999" fail to parse and "-5" parses but is
                    // negative; all three throw, while "0" is accepted.
                    if ((ee != null) ||
                        (n < 0))
                    {
                        throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                     new object[] { uri_, JMS_CF_SSLKEYRESETCOUNT, value },
                                                     trace_, this);
                    }
                }

                sslKeyResetCount_ = value;
            }
        }

        string SslCryptoHardware
        {
            get { return sslCryptoHardware_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                sslCryptoHardware_ = value;
            }
        }

        /// <summary>
        /// Empty input becomes NO; otherwise only the exact strings YES and NO are accepted, so
        /// "yes" throws.
        /// </summary>
        string SslFipsRequired
        {
            get { return sslFipsRequired_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = JMS_CF_SSLFIPSREQUIRED_NO;
                }
                else
                {
                    if ((value.CompareTo(JMS_CF_SSLFIPSREQUIRED_YES) != 0) &&
                        (value.CompareTo(JMS_CF_SSLFIPSREQUIRED_NO) != 0))
                    {
                        throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                     new object[] { uri_, JMS_CF_SSLFIPSREQUIRED, value },
                                                     trace_, this);
                    }
                }

                sslFipsRequired_ = value;
            }
        }

        string SslLDAPCRLServers
        {
            get { return sslLDAPCRLServers_; }

            set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = null;
                }

                sslLDAPCRLServers_ = value;
            }
        }

        #region Overrides

        /// <summary>
        /// Returns the raw configuration string, not the parsed values, so whatever was passed in,
        /// passwords included, is returned.
        /// </summary>
        override public string ToString()
        {
            if (trace_.EntryEnabled) trace_.Entry("ToString()");

            String retValue = (cfString_ == null) ? ("<null>") : (cfString_);

            if (trace_.EntryEnabled) trace_.Exit("ToString()", retValue);

            return retValue;
        }

        #endregion // Overrides

        #region Private methods

        /// <summary>
        /// Parses "name(value)name(value)..." into a table; a value may hold balanced brackets, so
        /// "clientConnection(host(1414))" gives the value "host(1414)". "()" gives an empty table,
        /// and null, empty or malformed input throws.
        /// </summary>
        private Hashtable CreatePropsHashtable(string cfString)
        {
            if (trace_.EntryEnabled) trace_.Entry("CreatePropsHashtable(String)",
                                                  new object[] { cfString });

            Hashtable propsTable = new Hashtable();

            if (cfString == null)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                     new object[] { uri_, "connectionFactory", cfString },
                                                     trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", e, 1);

                throw e;
            }

            // The exact string "()" is the one accepted way to give no properties; an empty string
            // falls through and fails the next check.
            if (cfString.CompareTo("()") != 0)
            {
                if (!cfString.EndsWith(")"))
                {
                    Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, "connectionFactory", cfString },
                                                         trace_, this);

                    if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", e, 2);

                    throw e;
                }

                int st = 0;
                int end = 0;

                // Each pass consumes one name(value) pair and leaves st just past its closing
                // bracket, so the loop ends exactly at the string's end.
                while (st < cfString.Length)
                {
                    // The name runs from st up to the next "("; text with no "(" left, such as a
                    // trailing "x" before the end, cannot be a pair and throws.
                    end = cfString.IndexOf('(', st);

                    if (end == -1)
                    {
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                             new object[] { uri_, "connectionFactory", cfString },
                                                             trace_, this);

                        if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", e, 3);

                        throw e;
                    }

                    // Stored as written, without trimming, so surrounding spaces become part of
                    // the key and it will not match a recognised name.
                    string propName = cfString.Substring(st, end - st);

                    // The opening bracket just found counts as level 1; the loop below ends when
                    // the matching ")" brings the level back to 0.
                    int braceLevel = 1;

                    st = end + 1;

                    while (braceLevel > 0)
                    {
                        // Moves past the bracket found last time, so the same bracket is not found
                        // again.
                        end++;

                        // Catches unbalanced input: for "a((b)" the search gets level 2, then 1 at
                        // the final ")", then steps past the end and throws.
                        if (end >= cfString.Length)
                        {
                            Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                                 new object[] { uri_, "connectionFactory", cfString },
                                                                 trace_, this);

                            if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", e, 4);

                            throw e;
                        }

                        // Searches only for brackets; any other character is skipped as part of
                        // the value.
                        end = cfString.IndexOfAny(new char[] { '(', ')' }, end);

                        if (end == -1)
                        {
                            Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                                 new object[] { uri_, "connectionFactory", cfString },
                                                                 trace_, this);

                            if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", e, 5);

                            throw e;
                        }

                        if (cfString[end] == '(')
                        {
                            braceLevel++;
                        }
                        else
                        {
                            braceLevel--;
                        }
                    }

                    // Takes the text between the opening bracket and its matching ")", excluding
                    // both; "binding()" gives an empty value, which the setters treat as unset.
                    string propValue = cfString.Substring(st, end - st);

                    // A pair with an empty or blank name such as "(x)" is refused.
                    if (propName.Trim().Length == 0)
                    {
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                             new object[] { uri_, "connectionFactory", cfString },
                                                             trace_, this);

                        if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", e, 6);

                        throw e;
                    }

                    // Hashtable.Add throws ArgumentException on a repeated key, so naming the same
                    // property twice fails here, outside the uniform error message above.
                    propsTable.Add(propName, propValue);

                    st = end + 1;
                }

            }

            if (trace_.EntryEnabled) trace_.Exit("CreatePropsHashtable(String)", propsTable);

            return propsTable;
        }

        /// <summary>
        /// Creates one XMS connection factory per binding mode, placing the server factory at
        /// serverIndex and the client factory at clientIndex; an index left at -1 means that mode
        /// is not built.
        /// </summary>
        private IConnectionFactory[] CreateWMQConnFact()
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateWMQConnFact()");


            int clientIndex = -1;
            int serverIndex = -1;
            IConnectionFactory[] connectionFactory = null;
            XMSFactoryFactory xff = XMSFactoryFactory.GetInstance(IBM.XMS.XMSC.CT_WMQ);

            if (String.Compare(Binding, JMS_CF_BINDING_CLIENT) == 0)
            {
                connectionFactory = new IConnectionFactory[1];
                clientIndex = 0;
            }

            else if (String.Compare(Binding, JMS_CF_BINDING_SERVER) == 0)
            {
                connectionFactory = new IConnectionFactory[1];
                serverIndex =  0;
            }
            else
            {
                // Auto (the only other value the Binding setter allows) builds both factories,
                // server at 0 and client at 1.
                connectionFactory = new IConnectionFactory[2];
                serverIndex = 0;
                clientIndex = 1;
            }

            if (clientIndex != -1)
            {
                IConnectionFactory cf = xff.CreateConnectionFactory();
                cf.SetIntProperty(IBM.XMS.XMSC.WMQ_CONNECTION_MODE, IBM.XMS.XMSC.WMQ_CM_CLIENT);

                // When MQSERVER is non-empty, none of this object's queue manager, channel, host
                // or SSL settings are applied to the client factory.
                string mqServer = System.Environment.GetEnvironmentVariable("MQSERVER");
                bool mqServerSpecified = ((mqServer != null) && (mqServer.Length > 0));

                if (trace_.DebugEnabled)
                {
                    if (mqServerSpecified)
                    {
                        trace_.Debug("MQSERVER specified: ", new object[] { mqServer });
                    }
                    else
                    {
                        trace_.Debug("MQSERVER not specified", null);
                    }
                }

                bool mqCCDTSpecified = false;
                if (!mqServerSpecified)
                {
                    string mqChlLib = System.Environment.GetEnvironmentVariable("MQCHLLIB");
                    string mqChlTab = System.Environment.GetEnvironmentVariable("MQCHLTAB");

                    // A channel definition table counts only when both MQCHLLIB and MQCHLTAB are
                    // non-empty; it is checked only when MQSERVER is absent.
                    mqCCDTSpecified = ((mqChlLib != null) && (mqChlTab != null) &&
                                       (mqChlLib.Length > 0) && (mqChlTab.Length > 0));

                    if (trace_.DebugEnabled)
                    {
                        if (mqCCDTSpecified)
                        {
                            trace_.Debug("CCDT specified: ", new object[] { mqChlLib, mqChlTab });
                        }
                        else
                        {
                            trace_.Debug("CCDT not specified", null);
                        }
                    }
                }

                // The queue manager is skipped under MQSERVER but is still applied when a channel
                // table is used.
                if ((!mqServerSpecified) && (QueueManager != null))
                {
                    cf.SetStringProperty(IBM.XMS.XMSC.WMQ_QUEUE_MANAGER, QueueManager);
                }

                // Channel, host, port and all SSL settings apply only when neither MQSERVER nor a
                // channel table is set.
                if ((!mqServerSpecified) && (!mqCCDTSpecified))
                {
                    if (ClientChannel != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_CHANNEL, ClientChannel);
                    }
                    if (ClientConnectionHost != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_HOST_NAME, ClientConnectionHost);
                    }
                    if (ClientConnectionPort != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_PORT, ClientConnectionPort);
                    }
                    if (SslKeyRepository != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_KEY_REPOSITORY, SslKeyRepository);
                    }
                    if (SslCipherSpec != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_CIPHER_SPEC, SslCipherSpec);
                    }
                    if (SslKeyResetCount != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_KEY_RESETCOUNT, SslKeyResetCount);
                    }
                    if (SslCryptoHardware != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_CRYPTO_HW, SslCryptoHardware);
                    }
                    if (SslLDAPCRLServers != null)
                    {
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_CERT_STORES, SslLDAPCRLServers);
                    }
                    // Because the setter never stores null, this branch always runs, so the
                    // factory gets FALSE unless YES was given.
                    if (SslFipsRequired != null)
                    {
                        string b = (SslFipsRequired.CompareTo(JMS_CF_SSLFIPSREQUIRED_YES) == 0) ?
                                   ("TRUE") :
                                   ("FALSE");
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_FIPS_REQUIRED, b);
                    }
                    if (SslPeerName != null)
                    {
                        // Strips every leading and trailing bracket, so a value written as
                        // sslPeerName((CN=x)), which parses to "(CN=x)", is passed on as "CN=x".
                        string peerName = SslPeerName.Trim(new char[] { '(', ')' });
                        cf.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_PEER_NAME, peerName);
                    }
                }

                connectionFactory[clientIndex] = cf;
            }

            if (serverIndex != -1)
            {
                IConnectionFactory cf = xff.CreateConnectionFactory();
                // The server factory gets only bindings mode and, if given, the queue manager; all
                // client and SSL settings are ignored for it.
                cf.SetIntProperty(IBM.XMS.XMSC.WMQ_CONNECTION_MODE, IBM.XMS.XMSC.WMQ_CM_BINDINGS);

                if (QueueManager != null)
                {
                    cf.SetStringProperty(IBM.XMS.XMSC.WMQ_QUEUE_MANAGER, QueueManager);
                }

                connectionFactory[serverIndex] = cf;
            }

            if (trace_.EntryEnabled) trace_.Exit("CreateWMQConnFact()", connectionFactory);

            return connectionFactory;
        }

        /// <summary>
        /// Returns the value (possibly empty) and removes the key before checking the binding, so
        /// under server binding the entry is already gone when the exception is thrown.
        /// </summary>
        private String GetAndRemoveClientOnlyProp(Hashtable propsTable, string propName, string binding)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetAndRemoveClientOnlyProp(Hashtable,String,String)",
                                                  new object[] { propsTable, propName, binding });

            String retValue = (string)propsTable[propName];

            propsTable.Remove(propName);

            // This is the only check that rejects a property because of the binding; an explicit
            // binding(server) plus any client-only key ends up here.
            if (String.Compare(binding, JMS_CF_BINDING_SERVER) == 0)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_BIND_COMBINATION_WCFCH0107",
                                                     new object[] { uri_, JMS_CF_BINDING_SERVER, propName },
                                                     trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("GetAndRemoveClientOnlyProp(Hashtable,String,String)", e);

                throw e;
            }

            // Values of the two store-password properties are masked in the exit trace.
            if (trace_.EntryEnabled) trace_.Exit("GetAndRemoveClientOnlyProp(Hashtable,String,String)",
                                                 IsPasswordProp(propName) ? "********" : retValue);

            return retValue;
        }

        /// <summary>
        /// Passes auto as the binding, so the server check in GetAndRemoveClientOnlyProp never
        /// fires and any property can be taken this way.
        /// </summary>
        private String GetAndRemoveProp(Hashtable propsTable, string propName)
        {
            if (trace_.EntryEnabled) trace_.Entry("GetAndRemoveProp(Hashtable,String)",
                                                  new object[] { propsTable, propName });

            String retValue = GetAndRemoveClientOnlyProp(propsTable, propName, JMS_CF_BINDING_DEFAULT);

            if (trace_.EntryEnabled) trace_.Exit("GetAndRemoveProp(Hashtable,String)",
                                                 IsPasswordProp(propName) ? "********" : retValue);

            return retValue;
        }

        /// <summary>
        /// True only for the trust-store and key-store password names; used only to mask trace
        /// output.
        /// </summary>
        private static bool IsPasswordProp(string propName)
        {
            return (String.Compare(propName, JMS_CF_SSLTRUSTSTOREPASSWORD) == 0) ||
                   (String.Compare(propName, JMS_CF_SSLKEYSTOREPASSWORD) == 0);
        }

        #endregion

    } // WmqConnFact
} // namespace
