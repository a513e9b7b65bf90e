/*
 * Builds XMS connection factories, either from a parsed URI object or from a connection factory
 * string of concatenated name(value) pairs. The string constructor parses the string into a
 * hashtable. It then moves each known property through a validating setter, discards a set of
 * unsupported SSL keys, logs any names left over, and checks two property combinations. Binding
 * must be set before the client-only properties are read, because GetAndRemoveClientOnlyProp
 * rejects them once binding is server. CreateWMQConnFact then returns one client factory, one
 * bindings factory, or both for auto, and leaves out the explicit client settings when MQSERVER or
 * a channel table is given in the environment.
 */
using System;
using System.Collections;
using System.Text;
using IBM.XMS;

namespace IBM.WMQ.WCF
{

    class WmqConnFact
    {
        /// <summary>
        /// One tracer is shared by all instances. Entry, exit and throw records are written only
        /// when EntryEnabled is on, and debug records only when DebugEnabled is on.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqConnFact));

        /// <summary>
        /// Property names as they must appear in the connection factory string. The hashtable
        /// lookup is case-sensitive, so "Binding(client)" would not match and would only be logged
        /// as unrecognised.
        /// </summary>
        internal const string JMS_CF_CONNQUEUEMANAGER = "connectQueueManager";
        internal const string JMS_CF_BINDING          = "binding";
        internal const string JMS_CF_CLIENTCHANNEL    = "clientChannel";
        internal const string JMS_CF_CLIENTCONNECTION = "clientConnection";

        /// <summary>
        /// SSL property names, all read through GetAndRemoveClientOnlyProp, so giving any of them
        /// with binding(server) raises an error.
        /// </summary>
        internal const string JMS_CF_SSLKEYREPOSITORY       = "sslKeyRepository";
        internal const string JMS_CF_SSLCIPHERSPEC          = "sslCipherSpec";
        internal const string JMS_CF_SSLPEERNAME            = "sslPeerName";
        internal const string JMS_CF_SSLKEYRESETCOUNT       = "sslKeyResetCount";
        internal const string JMS_CF_SSLCRYPTOHARDWARE      = "sslCryptoHardware";
        internal const string JMS_CF_SSLFIPSREQUIRED        = "sslFipsRequired";
        internal const string JMS_CF_SSLLDAPCRLSERVERS      = "sslLDAPCRLServers";
        internal const string JMS_CF_SSLCERTREVOCATIONCHECK = "sslCertRevocationCheck";
        internal const string JMS_CF_SSLCLIENTCERTLABEL     = "sslClientCertLabel";

        // Not supported - remove for .NET compatibility
        internal const string JMS_CF_SSLCIPHERSUITE       = "sslCipherSuite";
        internal const string JMS_CF_SSLTRUSTSTORE        = "sslTrustStore";
        internal const string JMS_CF_SSLTRUSTSTOREPASSWORD = "sslTrustStorePassword";
        internal const string JMS_CF_SSLKEYSTORE          = "sslKeyStore";
        internal const string JMS_CF_SSLKEYSTOREPASSWORD  = "sslKeyStorePassword";


        /// <summary>
        /// Accepted binding values. The Binding setter compares them with CompareTo, so they must
        /// match exactly, lower case included.
        /// </summary>
        internal const string JMS_CF_BINDING_AUTO     = "auto";
        internal const string JMS_CF_BINDING_CLIENT   = "client";
        internal const string JMS_CF_BINDING_SERVER   = "server";
        // .NET does not support distributed transactions so this option is rejected
        internal const string JMS_CF_BINDING_XACLIENT = "xaclient";

        /// <summary>
        /// The only accepted sslFipsRequired values, upper case only. CreateWMQConnFact maps YES to
        /// "TRUE" and anything else to "FALSE".
        /// </summary>
        internal const string JMS_CF_SSLFIPSREQUIRED_YES = "YES";
        internal const string JMS_CF_SSLFIPSREQUIRED_NO  = "NO";

        /// <summary>
        /// Used by the Binding setter when it is given null or an empty string.
        /// </summary>
        internal const string JMS_CF_BINDING_DEFAULT = JMS_CF_BINDING_AUTO;

        // Specific connection factory propteries defaults are included for completeness but are null
        internal const string JMS_CF_QUEUEMANAGER_DEFAULT        = null;
        internal const string JMS_CF_CLIENTCHANNEL_DEFAULT         = null;
        internal const string JMS_CF_CLIENTCONNECTIONHOST_DEFAULT  = null;
        internal const string JMS_CF_CLIENTCONNECTIONPORT_DEFAULT  = null;

        internal const string JMS_CF_SSLKEYREPOSITORY_DEFAULT       = null;
        internal const string JMS_CF_SSLCIPHERSPEC_DEFAULT          = null;
        internal const string JMS_CF_SSLPEERNAME_DEFAULT            = null;
        internal const string JMS_CF_SSLKEYRESETCOUNT_DEFAULT       = null;
        internal const string JMS_CF_SSLCRYPTOHARDWARE_DEFAULT      = null;
        /// <summary>
        /// Because the FIPS setter maps empty input to this value, the stored FIPS value is never
        /// null.
        /// </summary>
        internal const string JMS_CF_SSLFIPSREQUIRED_DEFAULT        = JMS_CF_SSLFIPSREQUIRED_NO;
        internal const string JMS_CF_SSLLDAPCRLSERVERS_DEFAULT      = null;
        /// <summary>
        /// Initial value of the revocation-check flag. It is kept whenever the string gives no
        /// value or gives one other than true or false.
        /// </summary>
        internal const bool   JMS_CF_SSLCERTREVOCATIONCHECK_DEFAULT = false;
        internal const string JMS_CF_SSLCLIENTCERTLABEL_DEFAULT     = null;

        // This class contains information about the connection factory - bindings and name/value pairs.
        // MQ specific information is stored in instance variables of the same name.
        // Setter methods validate their input.

        // String used to create this object
        private string     cfString_;
        /// <summary>
        /// Used only as an argument to exceptions, to identify the source. The WmqUri constructor
        /// never sets it, so errors raised on that path carry null here.
        /// </summary>
        private string     uri_;

        /// <summary>
        /// Null means no queue manager was given. The setter turns an empty string into null, and
        /// CreateWMQConnFact tests for null.
        /// </summary>
        private String queueManager_;

        // Binding: auto, client, server
        private string     binding_        = JMS_CF_BINDING_AUTO;

        // Client Channel Connections
        private String clientChannel_;
        /// <summary>
        /// Host and port are kept apart; the ClientConnection property joins and splits them in the
        /// "host(port)" form.
        /// </summary>
        private String clientConnectionHost_;
        private String clientConnectionPort_;

        // Transport security specific items
        private String sslKeyRepository_;
        private String sslCipherSpec_;
        private String sslPeerName_;
        private String sslKeyResetCount_;
        private String sslCryptoHardware_;
        /// <summary>
        /// Starts as NO, and the setter maps empty input back to NO. It is never null, so the
        /// client factory always gets a FIPS setting.
        /// </summary>
        private String sslFipsRequired_ = JMS_CF_SSLFIPSREQUIRED_NO;
        private String sslLDAPCRLServers_;
        /// <summary>
        /// Held as a non-nullable Boolean, so the SslCertRevocationCheck getter always returns
        /// "True" or "False" and the client factory always gets this setting.
        /// </summary>
        private Boolean sslCertRevocationCheck = JMS_CF_SSLCERTREVOCATIONCHECK_DEFAULT;
        /// <summary>
        /// Stays null unless a non-empty label is given, because the setter ignores null and empty
        /// values.
        /// </summary>
        private String sslClientCertLabel = JMS_CF_SSLCLIENTCERTLABEL_DEFAULT;

        // Creation of the connection factory could result in more than one MQ XMS connection factory instance
        private IConnectionFactory[] wmqConnectionFactory_ = null;

        // Create a WMQ specific connection factory from the parsed URI
        internal WmqConnFact(WmqUri wmqUri)
        {
            // Maps the URI connection mode to a binding: ManagedClient gives client, Managed gives
            // server and Client gives auto. Any other mode leaves the field's initial value, auto.
            if (wmqUri.ConnectionMode == WmqUri.ConnectionMode_.ManagedClient)
            {
                Binding = JMS_CF_BINDING_CLIENT;
            }
            else if(wmqUri.ConnectionMode == WmqUri.ConnectionMode_.Managed)
            {
                Binding = JMS_CF_BINDING_SERVER;
            }
            else if(wmqUri.ConnectionMode == WmqUri.ConnectionMode_.Client)
            {
                Binding = JMS_CF_BINDING_AUTO;
            }
            // An empty or missing queue manager leaves the field null, so no queue manager name is
            // set on the factories.
            if (!String.IsNullOrEmpty(wmqUri.QueueManager))
            {
                QueueManager = wmqUri.QueueManager;
            }
            if (!String.IsNullOrEmpty(wmqUri.ChannelName))
            {
                ClientChannel = wmqUri.ChannelName;
            }
            else
            {
                // Falls back to a fixed channel name when the URI names none, so on this path
                // ClientChannel is never null.
                ClientChannel = "SYSTEM.DEF.SVRCONN";
            }
            if (!String.IsNullOrEmpty(wmqUri.ConnectionName))
            {
                // Passed through the ClientConnection setter, which splits a trailing "(port)"
                // from the host.
                ClientConnection = wmqUri.ConnectionName;
            }
            // The factories are built at once. Unlike the string constructor, this path does no
            // combination checks.
            wmqConnectionFactory_ = CreateWMQConnFact();
        }

        // Create a WMQ specific connection factory by scanning the connectionFactory string
        internal WmqConnFact(String cfString, String uri)
        {
            // Entry trace records both arguments before anything can throw.
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>WmqConnFact(String,String)", new object[] { cfString, uri });
            }
            // Preset some variables that are needed to determine the processing done later on. 

            bool   bindingSpecified = false;
            bool   sslprops = false;

            // Kept so that ToString can return exactly the text this object was built from.
            cfString_       = cfString;
            uri_            = uri;

            // Process contents of connection factory string
            Hashtable props = CreatePropsHashtable(cfString);

            // Binding is taken first so that every later GetAndRemoveClientOnlyProp call sees it.
            // For example, "binding(server)clientChannel(CH1)" throws at the channel step. If
            // binding is absent, the field stays at auto for those checks.
            if (props.Contains(JMS_CF_BINDING))
            {
                Binding = GetAndRemoveProp(props, JMS_CF_BINDING);
                bindingSpecified = true;
            }

            // The queue manager is taken before the count snapshot. It is allowed with any
            // binding, so it does not count as a client-only property.
            if (props.Contains(JMS_CF_CONNQUEUEMANAGER))
            {
                QueueManager = GetAndRemoveProp(props, JMS_CF_CONNQUEUEMANAGER);
            }

            // Snapshot of the remaining entries. Every client-only key found below is removed, so
            // a smaller count afterwards means at least one such key was given, channel and
            // connection included.
            int pcount = props.Count;

            if (props.Contains(JMS_CF_CLIENTCHANNEL))
            {
                // Throws if the binding at this point is server. Otherwise the value goes through
                // the ClientChannel setter, which turns an empty value into null.
                ClientChannel = GetAndRemoveClientOnlyProp(props, JMS_CF_CLIENTCHANNEL, Binding);
            }

            if (props.Contains(JMS_CF_CLIENTCONNECTION))
            {
                // The value may be "host" or "host(port)". The setter splits off the port and
                // rejects malformed bracket forms.
                ClientConnection = GetAndRemoveClientOnlyProp(props, JMS_CF_CLIENTCONNECTION, Binding);
            }

            if (props.Contains(JMS_CF_SSLKEYREPOSITORY))
            {
                SslKeyRepository = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLKEYREPOSITORY, Binding);
            }

            if (props.Contains(JMS_CF_SSLCIPHERSPEC))
            {
                SslCipherSpec = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLCIPHERSPEC, Binding);
            }

            if (props.Contains(JMS_CF_SSLPEERNAME))
            {
                SslPeerName = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLPEERNAME, Binding);
            }

            if (props.Contains(JMS_CF_SSLKEYRESETCOUNT))
            {
                // The setter rejects values that are not integers of zero or more.
                SslKeyResetCount = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLKEYRESETCOUNT, Binding);
            }

            if (props.Contains(JMS_CF_SSLCRYPTOHARDWARE))
            {
                SslCryptoHardware = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLCRYPTOHARDWARE, Binding);
            }

            if (props.Contains(JMS_CF_SSLFIPSREQUIRED))
            {
                // The setter accepts only YES, NO or empty, where empty means NO.
                SslFipsRequired = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLFIPSREQUIRED, Binding);
            }

            if (props.Contains(JMS_CF_SSLLDAPCRLSERVERS))
            {
                SslLDAPCRLServers = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLLDAPCRLSERVERS, Binding);
            }

            if (props.Contains(JMS_CF_SSLCERTREVOCATIONCHECK))
            {
                // The setter quietly ignores anything but true or false in any case, so a value
                // such as "yes" leaves the default false.
                SslCertRevocationCheck = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLCERTREVOCATIONCHECK, Binding);
            }

            if (props.Contains(JMS_CF_SSLCLIENTCERTLABEL))
            {
                SslClientCertLabel = GetAndRemoveClientOnlyProp(props, JMS_CF_SSLCLIENTCERTLABEL, Binding);
            }

            // Here sslprops means any client-only property was present, not only the SSL ones.
            if (props.Count != pcount)
            {
                sslprops = true;
            }

            // The following from Java are not currently supported between .NET and MQ, so prevent
            // them from causing errors when creating connection factory
            if (props.Contains(JMS_CF_SSLCIPHERSUITE))
            {
                // The values are thrown away. Removing the keys only keeps them out of the
                // unrecognised-property log below. They go through GetAndRemoveProp, so they are
                // accepted even with binding(server).
                GetAndRemoveProp(props, JMS_CF_SSLCIPHERSUITE);
            }

            if (props.Contains(JMS_CF_SSLTRUSTSTORE))
            {
                GetAndRemoveProp(props, JMS_CF_SSLTRUSTSTORE);
            }

            if (props.Contains(JMS_CF_SSLTRUSTSTOREPASSWORD))
            {
                GetAndRemoveProp(props, JMS_CF_SSLTRUSTSTOREPASSWORD);
            }

            if (props.Contains(JMS_CF_SSLKEYSTORE))
            {
                GetAndRemoveProp(props, JMS_CF_SSLKEYSTORE);
            }

            if (props.Contains(JMS_CF_SSLKEYSTOREPASSWORD))
            {
                GetAndRemoveProp(props, JMS_CF_SSLKEYSTOREPASSWORD);
            }

            // Whatever is left was not recognised. It is only logged at debug level and never
            // rejected, so a misspelt name is silently ignored.
            foreach (DictionaryEntry prop in props)
            {
                if (trace_.DebugEnabled)
                {
                    trace_.Debug("Unrecognised connection factory property: ", new object[] { prop.Key.ToString() });
                }
            }

            // We found ssl properties but the binding was not explicitly specified - assume
            // user forgot to add the binding property.
            if (!bindingSpecified & sslprops)
            {
                // Client-only properties with no explicit binding switch auto to client. A string
                // such as "clientChannel(CH1)" therefore yields a single client factory instead of
                // a bindings and client pair.
                Binding = JMS_CF_BINDING_CLIENT;
            }

            // A connection needs a channel. This path has no default channel, so
            // "clientConnection(host(1414))" alone throws here, while adding clientChannel(CH1)
            // passes.
            if (ClientConnection != null && ClientChannel == null)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_COMBINATION_WCFCH0109",
                                                     new object[] { uri_, JMS_CF_CLIENTCONNECTION, JMS_CF_CLIENTCHANNEL },
                                                     trace_, this);
                if (trace_.EntryEnabled)
                {
                    // The last argument to throwBlock numbers the throw site within this method.
                    trace_.throwBlock("<init>WmqConnFact(String,String)", e, 1);
                }
                throw e;
            }

            // A cipher spec is accepted only together with a key repository. A key repository on
            // its own is allowed.
            if (SslCipherSpec != null && SslKeyRepository == null)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_COMBINATION_WCFCH0109",
                                                     new object[] { uri_, JMS_CF_SSLCIPHERSPEC, JMS_CF_SSLKEYREPOSITORY },
                                                     trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>WmqConnFact(String,String)", e, 2);
                }
                throw e;
            }

            // Factories are built only after all properties are set and both combination checks
            // have passed.
            wmqConnectionFactory_ = CreateWMQConnFact();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>WmqConnFact(String,String)");
            }
        }


        // Get property methods
        public IConnectionFactory[] WMQConnectionFactory
        {
            // The array holds one factory for client or server binding. For auto it holds two: the
            // bindings factory at index 0 and the client factory at index 1.
            get
            {
                return wmqConnectionFactory_;
            }
        }

        // Get/Set properties for this connection factory
        private String QueueManager
        {
            get
            {
                return queueManager_;
            }
            set
            {
                // An empty name is stored as null, so later code only has to test for null.
                if (value == null || value.Length == 0)
                {
                    value = null;
                }
                queueManager_ = value;
            }
        }

        private string Binding
        {
            get
            {
                return binding_;
            }
            set
            {
                // Null or empty selects the default, auto, instead of failing.
                if (value == null || value.Length == 0)
                {
                    value = JMS_CF_BINDING_DEFAULT;
                }
                else
                {
                    // Values outside the four known bindings are rejected. xaclient passes this
                    // test only so that the next check can reject it with its own message.
                    if (value.CompareTo(JMS_CF_BINDING_AUTO) != 0 &&
                        value.CompareTo(JMS_CF_BINDING_CLIENT) != 0 &&
                        value.CompareTo(JMS_CF_BINDING_SERVER) != 0 &&
                        value.CompareTo(JMS_CF_BINDING_XACLIENT) != 0)
                    {
                        throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                     new object[] { uri_, JMS_CF_BINDING, value },
                                                     trace_, this);
                    }
                    // Don't allow .NET to specify xaclient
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

        private string ClientChannel
        {
            get
            {
                return clientChannel_;
            }
            set
            {
                // An empty channel is stored as null. On the string path this lets the
                // connection-without-channel check catch it.
                if (value == null || value.Length == 0)
                {
                    value = null;
                }
                clientChannel_ = value;
            }
        }


        // Get/Set for the client connection name, overloaded to cope with host and
        // optional port number
        private  string ClientConnection
        {
            get
            {
                // Rebuilds the combined form: null when there is no host, the bare host when there
                // is no port, and otherwise "host(port)", e.g. "myhost" and "1414" give
                // "myhost(1414)".
                if (clientConnectionHost_ == null)
                {
                    return null;
                }
                else if (clientConnectionPort_ == null)
                {
                    return clientConnectionHost_;
                }
                else
                {
                    return new StringBuilder().AppendFormat("{0}({1})", clientConnectionHost_, clientConnectionPort_).ToString();
                }
            }
            set
            {
                // Null or empty clears both parts, so no stale port survives a reset.
                if (value == null || value.Length == 0)
                {
                    clientConnectionHost_ = null;
                    clientConnectionPort_ = null;
                }
                else
                {
                    // Worked example: for "myhost(1414)" the length is 12 and the last '(' is at
                    // 6, so len = 12-6-2 = 4. The port is Substring(7,4) = "1414" and the host is
                    // Substring(0,6) = "myhost".
                    if (value.EndsWith(")"))
                    {
                        // While not part of the definition, we allow the user to specify
                        // the port with round brackets, so we need to find it and split
                        // the both out

                        int openBracket = value.LastIndexOf('(');
                        int len = value.Length - openBracket - 2;
                        // openBracket -1 (no '(') and 0 (empty host, e.g. "(1414)") both fail the
                        // first test. len == 0 catches an empty port such as "myhost()".
                        if (openBracket < 1 || len == 0)
                        {
                            throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, JMS_CF_CLIENTCONNECTION, value },
                                                         trace_, this);
                        }
                        else
                        {
                            clientConnectionPort_ = value.Substring(openBracket + 1, len);
                            clientConnectionHost_ = value.Substring(0, openBracket);
                        }
                    }
                    else
                    {
                        // Without a trailing ')' the whole value is the host and any earlier port
                        // is cleared.
                        clientConnectionHost_ = value;
                        clientConnectionPort_ = null;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only view used by CreateWMQConnFact to set the host name separately from the port.
        /// </summary>
        private string ClientConnectionHost
        {
            get
            {
                return clientConnectionHost_;
            }
        }


        /// <summary>
        /// Null when no port was given, in which case no port property is set on the client
        /// factory.
        /// </summary>
        private string ClientConnectionPort
        {
            get
            {
                return clientConnectionPort_;
            }
        }

        // sslKeyRepository
        private string SslKeyRepository
        {
            get
            {
                return sslKeyRepository_;
            }
            set
            {
                // Empty is stored as null. The cipher-spec check in the string constructor relies
                // on this null test.
                if (value == null || value.Length == 0)
                {
                    value = null;
                }
                sslKeyRepository_ = value;
            }
        }

        // sslCipherSpec
        private string SslCipherSpec
        {
            get
            {
                return sslCipherSpec_;
            }
            set
            {
                // Empty is stored as null, so the cipher-spec check sees an empty value as absent.
                if (value == null || value.Length == 0)
                {
                    value = null;
                }
                sslCipherSpec_ = value;
            }
        }

        // sslPeerName
        private string SslPeerName
        {
            get
            {
                return sslPeerName_;
            }
            set
            {
                // Empty is stored as null. CreateWMQConnFact trims surrounding brackets from a
                // non-null peer name before use.
                if (value == null || value.Length == 0)
                {
                    value = null;
                }
                sslPeerName_ = value;
            }
        }

        // sslKeyResetCount
        private string SslKeyResetCount
        {
            get
            {
                return sslKeyResetCount_;
            }
            set
            {
                // Empty means unset. Any other value must parse as an Int32 of zero or more.
                if (value == null || value.Length == 0)
                {
                    value = null;
                }
                else
                {
                    int val = 0;
                    Exception e = null;
                    try
                    {
                        // Throws on non-numeric text or on values outside the Int32 range, e.g.
                        // "2147483648". The catch turns that into the same argument error as a
                        // negative value.
                        val = Convert.ToInt32(value);
                    }
                    catch (Exception ex)
                    {
                        e = ex;
                    }
                    // For example "-1" and "abc" are both rejected, while "0" and "40000" pass.
                    // The original string, not the parsed number, is what gets stored.
                    if (e != null | val < 0)
                    {
                        throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                             new object[] { uri_, JMS_CF_SSLKEYRESETCOUNT, value },
                                             trace_, this);
                    }
                }
                // Stored as the original text; CreateWMQConnFact passes it on as a string
                // property.
                sslKeyResetCount_ = value;
            }
        }

        // sslCryptoHardware
        private string SslCryptoHardware
        {
            get
            {
                return sslCryptoHardware_;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    // Empty is stored as null, so no crypto hardware property is set.
                    value = null;
                }
                sslCryptoHardware_ = value;
            }
        }

        // sslFipsRequired
        private string SslFipsRequired
        {
            get
            {
                return sslFipsRequired_;
            }
            set
            {
                // Empty becomes NO. Any other text must be exactly YES or NO, so "yes" is
                // rejected.
                if (value == null || value.Length == 0)
                {
                    value = JMS_CF_SSLFIPSREQUIRED_DEFAULT;
                }
                else if (value.CompareTo(JMS_CF_SSLFIPSREQUIRED_YES) != 0 &
                    value.CompareTo(JMS_CF_SSLFIPSREQUIRED_NO) != 0)
                {
                    throw ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                         new object[] { uri_, JMS_CF_SSLFIPSREQUIRED, value },
                                         trace_, this);
                }
                sslFipsRequired_ = value;
            }
        }

        // sslLDAPCRLServers
        private string SslLDAPCRLServers
        {
            get
            {
                return sslLDAPCRLServers_;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    // Empty is stored as null, so no certificate store property is set.
                    value = null;
                }
                sslLDAPCRLServers_ = value;
            }
        } 
        
        // sslCertRevocationCheck: Checks for null and if either T/F is passed in checks to see that is equal to true/false
        private string SslCertRevocationCheck
        {
            get
            {
                // Always returns "True" or "False", never null.
                return Convert.ToString(sslCertRevocationCheck);
            }
            set
            {
                if (value != null)
                {
                    // The check is case-insensitive, e.g. "TRUE" sets true. A null or unmatched
                    // value leaves the current flag, which starts as false.
                    if(value.ToLower() == "true" || value.ToLower() == "false")
                    {
                        sslCertRevocationCheck = Convert.ToBoolean(value);
                    }
                }
            }
        }

        // sslClientCertLabel: Checks for null and empty value to see if value is allowable
        private string SslClientCertLabel
        {
            get
            {
                return sslClientCertLabel;
            }
            set
            {
                // Null or empty input is ignored instead of clearing the label, so the field keeps
                // its earlier value.
                if (value != null && value.Length > 0)
                {
                    sslClientCertLabel = value;
                }
            }
        }

        // Return the String used to create this object
        public override String ToString()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ToString()");
            }
            // Returns the construction string unchanged, or "<null>". Objects built from a WmqUri
            // never set cfString_, so they always show "<null>".
            String s = (cfString_ == null) ? "<null>" : cfString_;
            if (trace_.EntryEnabled)
            {
                trace_.Exit("ToString()", s);
            }
            return s;
        }

        // Internal methods

        // Create a hashtable of name/value pairs from the connection factory string
        private Hashtable CreatePropsHashtable(String cfString)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CreatePropsHashtable(String)", new object[] { cfString });
            }
            // Keys are property names, values are the text inside the matching brackets, both kept
            // untrimmed.
            Hashtable hash = new Hashtable();
            // A missing string is an error rather than an empty property set.
            if (cfString == null)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                     new object[] { uri_, "connectionFactory", cfString },
                                                     trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("CreatePropsHashtable(String)", e, 1);
                }
                throw e;
            }
            // "()" is the only way to give no properties, and it yields an empty table. Any other
            // string, the empty string included, must end with ')'.
            if (cfString.CompareTo("()") != 0)
            {
                if (!cfString.EndsWith(")"))
                {
                    Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, "connectionFactory", cfString },
                                                         trace_, this);
                    if (trace_.EntryEnabled)
                    {
                        trace_.throwBlock("CreatePropsHashtable(String)", e, 2);
                    }
                    throw e;
                }
                else
                {
                    // openParen marks the start of the current name; closeParen first finds that
                    // name's '(' and then walks to the matching ')'.
                    int openParen = 0;
                    int closeParen = 0;
                    while (openParen < cfString.Length)
                    {
                        // No '(' after the current position means text with no bracketed value,
                        // e.g. "abc)", which is rejected.
                        closeParen = cfString.IndexOf('(', openParen);
                        if (closeParen == -1)
                        {
                            Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                                 new object[] { uri_, "connectionFactory", cfString },
                                                                 trace_, this);
                            if (trace_.EntryEnabled)
                            {
                                trace_.throwBlock("CreatePropsHashtable(String)", e, 3);
                            }
                            throw e;
                        }
                        else
                        {
                            // Names are not trimmed. A space between pairs, as in "binding(client)
                            // connectQueueManager(QM1)", becomes part of the next name, which then
                            // fails to match and is only logged.
                            String prop = cfString.Substring(openParen, closeParen - openParen);
                            // The property value may contain brackets, so loop forwards
                            // counting up when we see '(' and down on ')'. When the
                            // count reaches zero we know we have found the matching close
                            // bracket.
                            int nest = 1;
                            // The value starts just after '('. In the nest walk,
                            // "sslPeerName(CN=(x))" goes 1, then 2 at the inner '(', then 1, then
                            // 0, giving the value "CN=(x)".
                            openParen = closeParen + 1;
                            while (nest > 0)
                            {
                                closeParen++;
                                // Running past the end means the brackets were never balanced.
                                if (closeParen >= cfString.Length)
                                {
                                    Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, "connectionFactory", cfString },
                                                         trace_, this);
                                    if (trace_.EntryEnabled)
                                    {
                                        trace_.throwBlock("CreatePropsHashtable(String)", e, 4);
                                    }
                                    throw e;
                                }
                                // The search starts one past the last bracket found, so each
                                // bracket is counted exactly once.
                                closeParen = cfString.IndexOfAny(new char[] { '(', ')' }, closeParen);
                                if (closeParen == -1)
                                {
                                    Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, "connectionFactory", cfString },
                                                         trace_, this);
                                    if (trace_.EntryEnabled)
                                    {
                                        trace_.throwBlock("CreatePropsHashtable(String)", e, 5);
                                    }
                                    throw e;
                                }
                                else if (cfString[closeParen] == '(')
                                {
                                    nest++;
                                }
                                else
                                {
                                    nest--;
                                }
                            }
                            // The value excludes both outer brackets and may be empty, e.g.
                            // "binding()" gives "", which the setters treat as unset or default.
                            string v = cfString.Substring(openParen, closeParen - openParen);
                            // A blank name, as in "(QM1)" inside a longer string, is rejected.
                            if (prop.Trim().Length == 0)
                            {
                                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110",
                                                         new object[] { uri_, "connectionFactory", cfString },
                                                         trace_, this);
                                if (trace_.EntryEnabled)
                                {
                                    trace_.throwBlock("CreatePropsHashtable(String)", e, 6);
                                }
                                throw e;
                            }
                            else
                            {
                                // Hashtable.Add throws ArgumentException on a duplicate key, so a
                                // property given twice fails here with that exception instead of
                                // the WCFCH0110 message.
                                hash.Add(prop, v);
                            }
                        }
                        // The next name starts right after the matching ')'. Because the string
                        // ends with ')', the last pair moves openParen to the end and the loop
                        // stops.
                        openParen = closeParen + 1;
                    }
                }
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CreatePropsHashtable(String)", hash);
            }
            return hash;
        }
        // Create a WMQ specific connection factory from the parsed connection factory string
        private IConnectionFactory[] CreateWMQConnFact()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CreateWMQConnFact()");
            }

            // An index of -1 means that kind of factory is not built.
            int client_index = -1;
            int server_index = -1;
            IConnectionFactory[] fac;

#pragma warning disable 612
            XMSFactoryFactory     xff = XMSFactoryFactory.GetInstance(IBM.XMS.XMSC.CT_WMQ);
#pragma warning restore 612
            // Binding has already been validated, so anything other than client or server here is
            // auto. Auto builds both kinds of factory, with the bindings one first.
            if (String.Compare(Binding, JMS_CF_BINDING_CLIENT) == 0)
            {
                fac = new IConnectionFactory[1];
                client_index = 0;
            }
            else if (String.Compare(Binding, JMS_CF_BINDING_SERVER) == 0)
            {
                fac = new IConnectionFactory[1];
                server_index = 0;
            }
            else
            {
                fac = new IConnectionFactory[2];
                server_index = 0;
                client_index = 1;
            }

            if (client_index != -1)
            {
                IConnectionFactory cfac = xff.CreateConnectionFactory();

                // The client factory always gets client connection mode, even when no other
                // properties follow.
                cfac.SetIntProperty(IBM.XMS.XMSC.WMQ_CONNECTION_MODE, IBM.XMS.XMSC.WMQ_CM_CLIENT);

                // A non-empty MQSERVER variable causes every explicit client setting below, the
                // queue manager included, to be left off this factory.
                String mqserver = Environment.GetEnvironmentVariable("MQSERVER");
                bool mqserverSpecified = (mqserver != null && mqserver.Length > 0);
                if (trace_.DebugEnabled)
                {
                    if (mqserverSpecified)
                    {
                        trace_.Debug("MQSERVER specified: ", new object[] { mqserver });
                    }
                    else
                    {
                        trace_.Debug("MQSERVER not specified", null);
                    }
                }

                String mqchlLibVar = null;
                String mqchlTabVar = null;
                bool ccdtSpecified = false;

                // The channel table variables are read only when MQSERVER is absent, and both
                // MQCHLLIB and MQCHLTAB must be non-empty to count.
                if (!mqserverSpecified)
                {
                    mqchlLibVar = Environment.GetEnvironmentVariable("MQCHLLIB");
                    mqchlTabVar = Environment.GetEnvironmentVariable("MQCHLTAB");
                    ccdtSpecified =
                        (mqchlLibVar != null && mqchlTabVar != null
                        && mqchlLibVar.Length > 0 && mqchlTabVar.Length > 0);

                    if (trace_.DebugEnabled)
                    {
                        if (ccdtSpecified)
                        {
                            trace_.Debug("CCDT specified: ", new object[] { mqchlLibVar, mqchlTabVar });
                        }
                        else
                        {
                            trace_.Debug("CCDT not specified", null);
                        }
                    }
                }

                // With a channel table the queue manager is still set, but the channel, host, port
                // and SSL settings are not.
                if (!mqserverSpecified && QueueManager != null)
                {
                    cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_QUEUE_MANAGER, QueueManager);
                }
                // Explicit channel, connection and SSL settings apply only when neither MQSERVER
                // nor a channel table is given in the environment.
                if (!mqserverSpecified && !ccdtSpecified)
                {
                    if (ClientChannel != null)
                    {
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_CHANNEL, ClientChannel);
                    }
                    if (ClientConnectionHost != null)
                    {
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_HOST_NAME, ClientConnectionHost);
                    }
                    if (ClientConnectionPort != null)
                    {
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_PORT, ClientConnectionPort);
                    }
                    if (SslKeyRepository != null)
                    {
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_KEY_REPOSITORY, SslKeyRepository);
                    }
                    if (SslCipherSpec != null)
                    {
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_CIPHER_SPEC, SslCipherSpec);
                    }
                    if (SslKeyResetCount != null)
                    {
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_KEY_RESETCOUNT, SslKeyResetCount);
                    }
                    if (SslCryptoHardware != null)
                    {
                        cfac.SetStringProperty("XMSC_WMQ_SSL_CRYPTO_HW", SslCryptoHardware);
                    }
                    if (SslLDAPCRLServers != null)
                    {
                        cfac.SetStringProperty("XMSC_WMQ_SSL_CERT_STORES", SslLDAPCRLServers);
                    }
                    // Never null, because the getter formats a Boolean, so this property is always
                    // set, to false by default.
                    if (SslCertRevocationCheck != null)
                    {
                        cfac.SetBooleanProperty("XMSC_WMQ_SSL_CERT_REVOCATION_CHECK", Convert.ToBoolean(SslCertRevocationCheck));
                    }
                    if (SslClientCertLabel != null)
                    {
                        cfac.SetStringProperty("XMSC_WMQ_SSL_CLIENT_CERT_LABEL", SslClientCertLabel);
                    }
                    // Always true, since the field never holds null. YES maps to "TRUE" and NO to
                    // "FALSE".
                    if (SslFipsRequired != null)
                    {
                        string val = (SslFipsRequired.CompareTo(JMS_CF_SSLFIPSREQUIRED_YES) == 0) ? "TRUE" : "FALSE";
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_FIPS_REQUIRED, val);
                    }
                    if (SslPeerName != null)
                    {
                        // Strips every leading and trailing bracket, e.g. "(CN=x)" becomes "CN=x",
                        // so a value written with an extra pair of brackets in the string still
                        // works.
                        String sslpn = SslPeerName.Trim(new char[] { '(', ')' });
                        cfac.SetStringProperty(IBM.XMS.XMSC.WMQ_SSL_PEER_NAME, sslpn);
                    }
                }
                fac[client_index] = cfac;
            }
            if (server_index != -1)
            {
                IConnectionFactory sfac = xff.CreateConnectionFactory();
                // The bindings factory gets only the mode and an optional queue manager. Client
                // and SSL settings are never applied to it.
                sfac.SetIntProperty(IBM.XMS.XMSC.WMQ_CONNECTION_MODE, IBM.XMS.XMSC.WMQ_CM_BINDINGS);
                if (QueueManager != null)
                {
                    sfac.SetStringProperty(IBM.XMS.XMSC.WMQ_QUEUE_MANAGER, QueueManager);
                }
                fac[server_index] = sfac;
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CreateWMQConnFact()", fac);
            }
            return fac;
        }

        /// <summary>
        /// Returns the value for propName and removes the key, then throws if binding is exactly
        /// server. The key is removed before the throw. A missing key yields null.
        /// </summary>
        private string GetAndRemoveClientOnlyProp(Hashtable propsTable, String propName, String binding)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("GetAndRemoveClientOnlyProp(Hashtable,String,String)", new object[] { propsTable, propName, binding });
            }
            // The Hashtable indexer returns null for a missing key, so callers test Contains first
            // only to decide whether to assign.
            String val = (String)propsTable[propName];
            propsTable.Remove(propName);
            if (String.Compare(binding, JMS_CF_BINDING_SERVER) == 0)
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_BIND_COMBINATION_WCFCH0107",
                                                     new object[] { uri_, JMS_CF_BINDING_SERVER, propName },
                                                     trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("GetAndRemoveClientOnlyProp(Hashtable,String,String)", e);
                }
                throw e;
            }
            if (trace_.EntryEnabled)
            {
                trace_.Exit("GetAndRemoveClientOnlyProp(Hashtable,String,String)", val);
            }
            return val;
        }

        private string GetAndRemoveProp(Hashtable propsTable, String propName)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("GetAndRemoveProp(Hashtable,String)", new object[] { propsTable, propName });
            }
            // Passing auto means the server-binding check never fires, making this the plain
            // get-and-remove used for properties allowed with any binding.
            String val = GetAndRemoveClientOnlyProp(propsTable, propName, JMS_CF_BINDING_AUTO);
            if (trace_.EntryEnabled)
            {
                trace_.Exit("GetAndRemoveProp(Hashtable,String)", val);
            }
            return val;
        }
    }
}
