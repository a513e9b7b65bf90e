using System;
using System.Collections;

using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Factories;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// Class to hold all the WMQ environment parse logic. All information about the
    /// parsing of WMQ properties from the adaptor properties should reside inside the
    /// tewmqenvironment class.
    /// </summary>
	internal sealed class WmqEnvironment
	{
		/// <summary>
		/// Source of every property read; both constructors reject null, so the null check in
		/// GetMqProperties guards only against later misuse.
		/// </summary>
		private readonly WmqPropertyContext root_;
		private readonly String userName_;
		private readonly String password_;
		private readonly Hashtable mqProperties_
			= new Hashtable(10);

		/// <summary>
		/// Shared trace component; entry, exit and debug output below are all gated on its flags,
		/// so tracing never changes the values that get built.
		/// </summary>
		private static readonly TraceComponent tc
			= Tr.Register(typeof(WmqEnvironment),
					"WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
		
        /// <summary>
        /// Sentinel object compared by reference, so only its identity matters, never its contents.
        /// </summary>
        internal static readonly object XAGROUP = new Object();
     
        /// <summary>
        /// Stored under the group key for every connection built here, since the XA request flag is
        /// always false.
        /// </summary>
        internal static readonly object NON_XAGROUP = new Object();

		/// <summary>
		/// This constructor is used in the connection factories for creating
		/// null connections.
		/// The environment for null connections has no username and no password.
		/// </summary>
		/// <param name="cf"> The connection factory object to be used for parsing information.</param>
		internal WmqEnvironment(WmqConnectionFactory cf)
		{
			// Check input parameters
			if(tc.EntryEnabled) { Tr.Entry(tc, "ctor(cf)"); }
            // A null factory is reported through the product error utilities rather than surfacing
            // later as a bare dereference inside the property reads.
            if(cf == null)
            {
                throw XMSErrUtils.NewException(typeof(System.NullReferenceException), "CONNFACT_NULL_OBJECT_CWSMQ0220", null, null, null, tc, null);
            }
			// Set username and password to be null.
			root_ = cf;
            // The factory form never carries credentials, so no user or password key is ever
            // written for it and bindings authentication is never requested.
            userName_ = null;
            password_ = null;

			if(tc.EntryEnabled) { Tr.Exit(tc, "ctor(cf)"); }
		}

		/// <summary>
		/// This constructor is used in the connection factories for creating
		/// connections.
		/// </summary>
		/// <param name="conn">
		/// The connection object to be used for parsing information.</param>
		/// <param name="userName">
		/// The username to be used while connecting to MQ.</param>
		/// <param name="password">
		/// The password to be used while connecting to MQ.</param>
		internal WmqEnvironment(WmqV6Connection conn,
			String userName, String password)
		{
			// Check input parameters
			if(tc.EntryEnabled) { Tr.Entry(tc, "ctor(conn, user, pass)"); }
			if(conn == null)
			{
				throw XMSErrUtils.NewException(typeof(System.NullReferenceException), "CONNECTION_NULL_OBJECT_CWSMQ0221", null, null, null, tc, null);
			}

			root_ = conn;
			// Null user or password simply skips the matching key; an empty string is still passed
			// on as set.
			userName_ = userName;
			password_ = password;

			if(tc.EntryEnabled) { Tr.Exit(tc, "ctor(conn, user, pass)"); }
		}

        /**********************************************************************
		* Gather MQCNO input values
		**********************************************************************/
        internal Hashtable GetMqProperties(bool isCCDTSet)
		{
            // Check for entry trace enablement.
            if (tc.EntryEnabled) { Tr.Entry(tc, "GetMqProperties()"); }

            // If root_ is null, we have no source to populate the map from.
            // Therefore, return a null map.
            if (root_ == null)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetMqProperties() : root_ is null. " +
                                 "Returning null.");
                }
                return null;
            }

			/******************************************************************
			* ConnectionMode
			******************************************************************/
			int connectMode = 0;
        	// Connection mode defaults to 0, which is bindings, when the property is absent or
        	// null. Only 0, 1 and 5 are accepted; any other value throws below.
        	ReadIntProperty(XMSC.WMQ_CONNECTION_MODE, ref connectMode);

			/******************************************************************
            * LocalAddress
			******************************************************************/
            String localAddress = null;
            ReadStringProperty(XMSC.WMQ_LOCAL_ADDRESS, ref localAddress);

			/******************************************************************
			* QueueManager
			******************************************************************/
			// Variables to be sent to the MQ XMS library to negotiate the connection.
			int qmgrCCSID = 0;
            String hostName = null;
            int port = 0;
            String channel = null;
            String connName = null;

            // First determine which connection mode we are in
            switch (connectMode)
            {
                // Managed client mode
                case 1:
                    {
                        SetProperty("MQC.TRANSPORT_PROPERTY",
                                    MQC.TRANSPORT_PROPERTY,
                                    "MQSeries Managed Client");

                        bool haveCCSID = ReadIntProperty(XMSC.WMQ_QMGR_CCSID,
                                                         ref qmgrCCSID);
                        if (haveCCSID)
                        {
                            SetProperty("MQC.CCSID_PROPERTY",
                                        MQC.CCSID_PROPERTY, qmgrCCSID);
                        }

                        ReadStringProperty(XMSC.WMQ_CONNECTION_NAME_LIST,
                                           ref connName);
                        // The connection name list wins over host name and port unless it is
                        // missing or exactly "localhost(1414)", which is treated as the unchanged
                        // default. When a CCDT is in use, no host, port or channel is set at all,
                        // so the table supplies them.
                        if (connName != null && connName != "localhost(1414)" && !isCCDTSet)
                        {
                            // Splits "host(port)". For example "mq1(1415)" gives host "mq1" and
                            // port 1415. A leading "(" gives index 0 and drops to the else branch,
                            // so the whole string becomes the host name.
                            int indexOfOpen = connName.IndexOf("(");
                            if (indexOfOpen > 0)
                            {
                                hostName = connName.Substring(0, indexOfOpen);
                                // Only the first ")" is looked for. Without one the length goes
                                // negative and Substring throws; a non-numeric port makes
                                // Convert.ToInt32 throw. Neither is caught here. For a list such
                                // as "a(1),b(2)" only the first entry is used.
                                port = Convert.ToInt32(connName.Substring(indexOfOpen + 1, (connName.IndexOf(")") - indexOfOpen - 1)));
                                SetProperty("MQC.HOST_NAME_PROPERTY", MQC.HOST_NAME_PROPERTY, hostName);
                                SetProperty("MQC.PORT_PROPERTY", MQC.PORT_PROPERTY, port);
                            }
                            else
                            {
                                // With no parentheses the whole value is the host, and the port
                                // comes from the separate port property, if one is set.
                                hostName = connName;
                                SetProperty("MQC.HOST_NAME_PROPERTY", MQC.HOST_NAME_PROPERTY, hostName);
                                bool havePort = ReadIntProperty(XMSC.WMQ_PORT, ref port);
                                if (havePort)
                                {
                                    SetProperty("MQC.PORT_PROPERTY", MQC.PORT_PROPERTY, port);
                                }
                            }
                            // Channel is read only when host and port came from the name list; the
                            // else branch below reads it again for the host-name path.
                            bool haveChannel = ReadStringProperty(XMSC.WMQ_CHANNEL, ref channel);
                            if (haveChannel)
                            {
                                SetProperty("MQC.CHANNEL_PROPERTY", MQC.CHANNEL_PROPERTY, channel);
                            }
                        }
                        else
                        {
                            // Host name, port and channel are read from their own properties only
                            // when no usable name list is present and no CCDT is set.
                            if(!isCCDTSet)
                            {
                                bool haveHostName = ReadStringProperty(XMSC.WMQ_HOST_NAME, ref hostName);
                                if(haveHostName)
                                {
                                    SetProperty("MQC.HOST_NAME_PROPERTY", MQC.HOST_NAME_PROPERTY, hostName);
                                }
                                bool havePort = ReadIntProperty(XMSC.WMQ_PORT, ref port);
                                if(havePort)
                                {
                                    SetProperty("MQC.PORT_PROPERTY", MQC.PORT_PROPERTY, port);
                                }
                                bool haveChannel = ReadStringProperty(XMSC.WMQ_CHANNEL, ref channel);
                                if(haveChannel)
                                {
                                    SetProperty("MQC.CHANNEL_PROPERTY", MQC.CHANNEL_PROPERTY, channel);
                                }
                            }
                        }
                        // Set Local Address in connect options
                        if (localAddress != null && localAddress.Length > 0)
                        {
                            // Key is the literal text "Local Address Property", not an MQC
                            // constant, unlike the host and port keys.
                            SetProperty("MQC.LOCAL_ADDRESS_PROPERTY",
                                        "Local Address Property",
                                        localAddress);
                        }

                        // TLS settings apply only to the client modes; bindings mode never reads
                        // them.
                        SetSSLProperties();
                        
                        // MQXN is the managed client product identifier
                        String productIdentifier = "MQXN" + (XMSClasses.GetVersionInfo());
                        // Product identifier is the four-character prefix followed by the version
                        // text; the unmanaged branch differs only in prefix and transport.
                        SetProperty("productIdentifier", "productIdentifier",
                                    productIdentifier);
                    }
                    break;

                // Unmanaged client mode
                case 5:
                    {
                        SetProperty("MQC.TRANSPORT_PROPERTY",
                                    MQC.TRANSPORT_PROPERTY,
                                    "MQSeries Client");

                        bool haveCCSID = ReadIntProperty(XMSC.WMQ_QMGR_CCSID,
                                                         ref qmgrCCSID);
                        if (haveCCSID)
                        {
                            SetProperty("MQC.CCSID_PROPERTY",
                                        MQC.CCSID_PROPERTY, qmgrCCSID);
                        }

                        ReadStringProperty(XMSC.WMQ_CONNECTION_NAME_LIST,
                                           ref connName);
                        // Same parsing and precedence as in the managed branch, so keep the two in
                        // step when either one changes.
                        if (connName != null && connName != "localhost(1414)" && !isCCDTSet)
                        {
                            int indexOfOpen = connName.IndexOf("(");
                            if (indexOfOpen > 0)
                            {
                                hostName = connName.Substring(0, indexOfOpen);
                                port = Convert.ToInt32(connName.Substring(indexOfOpen + 1, (connName.IndexOf(")") - indexOfOpen - 1)));
                                SetProperty("MQC.HOST_NAME_PROPERTY", MQC.HOST_NAME_PROPERTY, hostName);
                                SetProperty("MQC.PORT_PROPERTY", MQC.PORT_PROPERTY, port);
                            }
                            else
                            {
                                hostName = connName;
                                SetProperty("MQC.HOST_NAME_PROPERTY", MQC.HOST_NAME_PROPERTY, hostName);
                                bool havePort = ReadIntProperty(XMSC.WMQ_PORT, ref port);
                                if (havePort)
                                {
                                    SetProperty("MQC.PORT_PROPERTY", MQC.PORT_PROPERTY, port);
                                }
							}
							bool haveChannel = ReadStringProperty(XMSC.WMQ_CHANNEL, ref channel);
                            if (haveChannel)
                            {
                                SetProperty("MQC.CHANNEL_PROPERTY", MQC.CHANNEL_PROPERTY, channel);
                            }
                        }
                        else
                        {
							if(!isCCDTSet)
							{
								bool haveHostName = ReadStringProperty(XMSC.WMQ_HOST_NAME, ref hostName);
								if(haveHostName)
								{
									SetProperty("MQC.HOST_NAME_PROPERTY", MQC.HOST_NAME_PROPERTY, hostName);
								}
								bool havePort = ReadIntProperty(XMSC.WMQ_PORT, ref port);
								if(havePort)
								{
									SetProperty("MQC.PORT_PROPERTY", MQC.PORT_PROPERTY, port);
								}
								bool haveChannel = ReadStringProperty(XMSC.WMQ_CHANNEL, ref channel);
								if(haveChannel)
								{
									SetProperty("MQC.CHANNEL_PROPERTY", MQC.CHANNEL_PROPERTY, channel);
								}
							}   
                        }
                        // Set Local Address in connect options
                        if (localAddress != null && localAddress.Length > 0)
                        {
                            SetProperty("MQC.LOCAL_ADDRESS_PROPERTY",
                                        "Local Address Property",
                                        localAddress);
                        }

                        SetSSLProperties();


                        // MQXV is the client product identifier
                        String productIdentifier = "MQXV" + (XMSClasses.GetVersionInfo());
                        SetProperty("productIdentifier", "productIdentifier",
                                    productIdentifier);
                    }
                    break;

                // Bindings mode
                case 0:
                    {
                        SetProperty("MQC.TRANSPORT_PROPERTY",
                                    MQC.TRANSPORT_PROPERTY,
                                    "MQSeries Bindings");

                        // User ID must be set to the bindings flag if the username
                        // is non-null
                        if (userName_ != null)
                        {
                            // With a non-null user name, bindings connections are flagged to
                            // authenticate; the user and password keys themselves are added after
                            // the switch.
                            SetProperty("MQC.BINDINGS_AUTHENTICATE",
                                        "Bindings Authentication", true);
                        }
                    }
                    break;

				default:
				{
					// An unknown mode throws before any credential or common key is stored. Keys
					// already set by earlier calls stay in mqProperties_, because the table is a
					// field.
					XMSException ex =
						(XMSException)XMSErrUtils.NewException(typeof(XMSException),
							"INVALID_VALUE_CWSMQ0007",
							new object[]	{ XMSC.WMQ_CONNECTION_MODE,
											  connectMode});

					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "GetMqProperties(): Invalid WMQ " +
							"connection mode. Invalid value = " + connectMode);
						Tr.Exception(tc, ex);
					}
					throw ex;
				}
            }
			
            // User ID hack follows
            if (userName_ != null)
            {
                // Applied in every mode, after the mode-specific keys.
                SetProperty("MQC.USER_ID_PROPERTY", 
                            "userID", userName_);
            }

            if (password_ != null)
            {
                // Masked so the password never appears in debug trace.
                SetProperty("MQC.PASSWORD_PROPERTY", "password",
                            password_, true);
            }

            // These defaults are written on every call and overwrite any earlier value under the
            // same key, so nothing earlier can change them.
            SetProperty("MQC.XA_REQ_PROPERTY", "XAReq", false);
            SetProperty("MQC.GROUP_PROPERTY", "Group", NON_XAGROUP);
            SetProperty("MQC.THREAD_AFFINITY", "Thread affinity", false);
            SetProperty("MQC.SPI_PROPERTY", "SPI", "SPI_ENABLE");
            SetProperty("MQC.USE_QM_CCSID_PROPERTY", "Use QM CCSID", true);
            // Zero is passed on for sharing conversations, whatever the factory holds.
            SetProperty("MQC.SHARING_CONVERSATIONS_PROPERTY", "sharingConversations", 0);
            
            if(tc.DebugEnabled && (mqProperties_ != null))
            {
                Tr.Debug(tc, "GetMqProperties() : return hashtable count = " + mqProperties_.Count);
            }

            // Check for exit trace before returning.
            if (tc.EntryEnabled) { Tr.Exit(tc, "GetMqProperties()"); }
            // This returns the shared field rather than a copy. Calling the method again reuses
            // and overwrites the same table, and keys from earlier calls that are not rewritten
            // stay in it.
            return mqProperties_;
        }

        /**********************************************************************
         * Gather SSL properties
         **********************************************************************/
        void SetSSLProperties()
        {
			// Check entry trace state
            if (tc.EntryEnabled) { Tr.Entry(tc, "SetSSLProperties()"); }

			/*******************************************************************
			 * Local SSL variables
			 ******************************************************************/
            String CRLString = null;
            String localCipherSpec = null;
            String cipherSuite = null;
            String cryptoHardware = null;
            String keyRepository = null;
            String peerName = null;
            int keyResetCount = 0;
            bool fipsRequired = false;
            String certClientCertLabel = null;
            bool certRevocation = false;
            bool gotCRL = false;
            bool gotCipherSpec = false;
            bool gotCipherSuite = false;
            bool gotCryptoHw = false;
            bool gotKeyRepository = false;
            bool gotPeerName = false;
            bool gotKeyResetCount = false;
            bool gotFips = false;

			/*******************************************************************
			* Get all the properties from the source (connection factory)
			******************************************************************/
			gotCRL = ReadStringProperty(XMSC.WMQ_SSL_CERT_STORES, ref CRLString);
            gotCipherSpec = ReadStringProperty(XMSC.WMQ_SSL_CIPHER_SPEC, ref localCipherSpec);
            gotCipherSuite = ReadStringProperty(XMSC.WMQ_SSL_CIPHER_SUITE, ref cipherSuite);
            gotCryptoHw = ReadStringProperty(XMSC.WMQ_SSL_CRYPTO_HW, ref cryptoHardware);
            gotKeyRepository = ReadStringProperty(XMSC.WMQ_SSL_KEY_REPOSITORY, ref keyRepository);
            gotPeerName = ReadStringProperty(XMSC.WMQ_SSL_PEER_NAME, ref peerName);
            gotKeyResetCount = ReadIntProperty(XMSC.WMQ_SSL_KEY_RESETCOUNT, ref keyResetCount);
            gotFips = ReadBooleanProperty(XMSC.WMQ_SSL_FIPS_REQUIRED, ref fipsRequired);
            ReadStringProperty(XMSC.WMQ_SSL_CLIENT_CERT_LABEL, ref certClientCertLabel);
            ReadBooleanProperty(XMSC.WMQ_SSL_CERT_REVOCATION_CHECK, ref certRevocation);

			/*******************************************************************
			* Early return if no SSL values have been set
			******************************************************************/
			if(!(gotCRL|gotCipherSpec|gotCipherSuite|gotCryptoHw|gotKeyRepository|gotPeerName|gotKeyResetCount|gotFips))
			{
				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "SetSSLProperties() : No SSL " +
						"properties set. Early return.");
				}
				if(tc.EntryEnabled) { Tr.Exit(tc, "SetSSLProperties()"); }
				return;
			}

			/*******************************************************************
			* Trim all the key lengths
			******************************************************************/
			TrimPropertyValue("WMQ_SSL_CIPHER_SPEC", ref localCipherSpec, 32);
			TrimPropertyValue("WMQ_SSL_CRYPTO_HW", ref cryptoHardware, 256);
			TrimPropertyValue("WMQ_SSL_KEY_REPOSITORY", ref keyRepository, 256);
			TrimPropertyValue("WMQ_SSL_PEER_NAME", ref peerName, 1024);

			/*******************************************************************
			* Compute CipherSpec from the CipherSuite.
			* If CipherSpec is already set, this means that it was set by
			* using the method setStringProperty() or setObjectProperty()
			* with the CipherSpec name as the key. In this case the
			* CipherSpec overrides.
			******************************************************************/
			bool isSpecSet = false;
			// An explicit cipher spec always wins. The suite is mapped only when no spec was
			// given, and an unmapped suite leaves isSpecSet false, so no spec key is written.
			if(!gotCipherSpec && gotCipherSuite)
			{
				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "SetSSLProperties() : CipherSpec not " +
						"specified. Computing from CipherSuite. Suite = " +
						cipherSuite);
				}
				localCipherSpec = ComputeCipherSpec(cipherSuite, fipsRequired,
						out isSpecSet);
			}

			/*******************************************************************
			* Parse the string of CRLs and create the MQAIR array list to
			* set in the connection options.
			******************************************************************/
			ArrayList MQAIR = null;
			if(gotCRL)
			{
				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "SetSSLProperties() : Computing MQAIR " + 
						"from specified string.");
				}
				// Any malformed store string throws here, before any TLS key has been written.
				MQAIR = ParseCRLFromString(CRLString);
			}

			/*******************************************************************
			* Verify that the key repository and the cipher are set
			* if one of the SSL properties are set. This is
			* deferred until the connect stage, where this issue will manifest
			* as a reason code.
			******************************************************************/
			if(localCipherSpec == null || keyRepository == null)
			{
				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "SetSSLProperties() : Warning : " +
						"CipherSpec or Key repository is null.");
				}
			}
			
			/*******************************************************************
			* Set the various properties
			******************************************************************/
			if(gotKeyRepository)
			{
				// The key repository path is stored under the cert-store key; the store string
				// itself goes into the MQAIR list instead.
				SetProperty("MQC.SSL_CERT_STORE_PROPERTY",
					"SSL CertStores", keyRepository);
			}

			if(gotCipherSpec | isSpecSet)
			{
				SetProperty("MQC.SSL_CIPHER_SPEC_PROPERTY",
					"SSL Cipher Spec", localCipherSpec);
			}

			if(gotCryptoHw)
			{
				SetProperty("MQC.SSL_CRYPTO_HARDWARE_PROPERTY",
					"SSL CryptoHardware", cryptoHardware);
			}

			if(MQAIR != null)
			{
				SetProperty("MQC.MQAIR_ARRAY",
					"mqairArray", MQAIR);
			}

			if(gotPeerName)
			{
				SetProperty("MQC.SSL_PEER_NAME_PROPERTY",
					"SSL Peer Name", peerName);
			}

			if(gotKeyResetCount)
			{
				SetProperty("MQC.KEY_RESET_COUNT",
					"keyResetCount", keyResetCount);
			}

			if(gotFips)
			{
				if(fipsRequired)
				{
					// FIPS is passed on as the string "1" or "0", not as a boolean, and only when
					// the property was set.
					SetProperty("MQC.FIPS_REQUIRED",
						"fipsRequired", Convert.ToString(1));
				}
				else
				{
					SetProperty("MQC.FIPS_REQUIRED",
						"fipsRequired", Convert.ToString(0));
				}
			}

			if(tc.EntryEnabled) { Tr.Exit(tc, "SetSSLProperties()"); }
		}

		/// <summary>
		/// Trim the length of the property key/value pairs.
		/// </summary>
		/// <param name="propName">
		/// The property name. Used only for informational purposes.</param>
		/// <param name="val">The property value that needs to be trimmed.</param>
		/// <param name="maxLength">The max number of characters allowed.</param>
		private void TrimPropertyValue(String propName, ref String val,
			int maxLength)
		{
			// A null value is left as it is, and the limit counts UTF-16 characters.
			if(val != null && val.Length > maxLength)
			{
				val = val.Substring(0, maxLength);
				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "TrimPropertyValue() : " + propName +
					" value trimmed to be = " + val);
				}
			}
		}
		
		/// <summary>
		/// Compute the CipherSpec from the CipherSuite.
		/// </summary>
		/// <param name="suite">The cipher suite read from the adapter properties.</param>
		/// <param name="fips">Whether fips is enabled.</param>
		/// <param name="specComputed">
		/// Flag to indicate whether the cipher could be computed.</param>
		/// <returns>The computed cipher spec.</returns>
		private String ComputeCipherSpec(String suite, bool fips, out bool specComputed)
		{
			// Check entry trace state
			if(tc.EntryEnabled) { Tr.Entry(tc, "ComputeCipherSpec()"); }

			String cipherSpec = null;
			// Starts as true and is cleared only by the default case, so every mapped suite
			// reports success.
			specComputed = true;
			// Trim allows padded input, but matching is case-sensitive and needs the exact suite
			// name. A null suite would throw, but the only caller passes one only after a
			// successful non-empty read.
			switch(suite.Trim())
			{
				case "SSL_RSA_EXPORT1024_WITH_DES_CBC_SHA":
					cipherSpec = "DES_SHA_EXPORT1024";
					break;

				case "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA":
					cipherSpec = "FIPS_WITH_3DES_EDE_CBC_SHA";
					break;

				case "SSL_RSA_FIPS_WITH_DES_CBC_SHA":
					cipherSpec = "FIPS_WITH_DES_CBC_SHA";
					break;

				case "SSL_RSA_WITH_NULL_MD5":
					cipherSpec = "NULL_MD5";
					break;

				case "SSL_RSA_WITH_NULL_SHA":
					cipherSpec = "NULL_SHA";
					break;

				case "SSL_RSA_EXPORT_WITH_RC2_CBC_40_MD5":
					cipherSpec = "RC2_MD5_EXPORT";
					break;

				case "SSL_RSA_EXPORT1024_WITH_RC4_56_SHA":
					cipherSpec = "RC4_56_SHA_EXPORT1024";
					break;

				case "SSL_RSA_EXPORT_WITH_RC4_40_MD5":
					cipherSpec = "RC4_MD5_EXPORT";
					break;

				case "SSL_RSA_WITH_RC4_128_MD5":
					cipherSpec = "RC4_MD5_US";
					break;

				case "SSL_RSA_WITH_RC4_128_SHA":
					cipherSpec = "RC4_SHA_US";
					break;

				case "SSL_RSA_WITH_AES_128_CBC_SHA":
					cipherSpec = "TLS_RSA_WITH_AES_128_CBC_SHA";
					break;

				case "SSL_RSA_WITH_AES_256_CBC_SHA":
					cipherSpec = "TLS_RSA_WITH_AES_256_CBC_SHA";
					break;

				// The DES and 3DES suites map to a different spec depending on the FIPS flag; the
				// other suites ignore it.
				case "SSL_RSA_WITH_DES_CBC_SHA":
					if(fips)
					{
						cipherSpec = "TLS_RSA_WITH_DES_CBC_SHA";
					}
					else
					{
						cipherSpec = "DES_SHA_EXPORT";
					}
					break;

				case "SSL_RSA_WITH_3DES_EDE_CBC_SHA":
					if(fips)
					{
						cipherSpec = "TLS_RSA_WITH_3DES_EDE_CBC_SHA";
					}
					else
					{
						cipherSpec = "TRIPLE_DES_SHA_US";
					}
					break;

				default:
					specComputed = false;
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "ComputeCipherSpec() : CipherSuite " +
							"not understood. Suite = " + suite);
					}
					break;
			}
			if(tc.DebugEnabled)
			{
				Tr.Debug(tc, "ComputeCipherSpec() : Computed " +
					"CipherSpec = " + cipherSpec);
			}
			if(tc.EntryEnabled) { Tr.Exit(tc, "ComputeCipherSpec()"); }
			return cipherSpec;
		}

		/// <summary>
		/// Parse the LDAP CRL string into MQ MQAIR structures.
		/// </summary>
		/// <param name="stores">The certificate store string.</param>
		/// <returns>The parsed list of MQAIR structures.</returns>
		private ArrayList ParseCRLFromString(String stores)
		{
			try
			{
				// Check entry trace state.
				if(tc.EntryEnabled) { Tr.Entry(tc, "ParseCRLFromString()"); }

				/***************************************************************
				* Must have at least one instance of ldap:// somewhere in the
				* input string
				 **************************************************************/
				if(stores.ToLower().IndexOf("ldap://") == -1)
				{
					ThrowInvalidCRL(stores, "Must have ldap:// in the value");
				}

				/***************************************************************
				* Trim the entire string.
				 **************************************************************/
				stores = stores.Trim();

				/***************************************************************
				* Replace double spaces with single spaces
				 **************************************************************/
				while(stores.IndexOf("  ") != -1)
				{
					stores = stores.Replace("  ", " ");
				}
				
				/***************************************************************
				* Replace spaces with "," commas. This is for situations
				* where there are multiple ldap servers to be pinged, and
				* there might be spaces instead of commas between each
				* successive server. All we do is blindly replace all such
				* spaces with commas. 
				 **************************************************************/
				if(stores.IndexOf(" ") != -1)
				{
					stores = stores.Replace(' ', ',');
				}

				/***************************************************************
				* Replace double commas with single commas, one by one
				 **************************************************************/
				while(stores.IndexOf(",,") != -1)
				{
					stores = stores.Replace(",,", ",");
				}

				/***************************************************************
				* Declare some variables to be used in the loop
				 **************************************************************/
				ArrayList records = new ArrayList();

				/***************************************************************
				* Stuff used for MQAIR properties
				***************************************************************/
				MQAuthenticationInformationRecord MQAIR;
				String AuthInfoConnName = null;
				String LDAPUserName = null;
				String LDAPPassword = null;
				String hostName = null;
				String port = null;
				String token = null;
				String user_pass = null;
				String host_port = null;
				String[] hp = null;
				String[] up = null;

				// A leading or trailing comma still leaves an empty token, which makes the
				// Substring below throw.
				String[] tokens=stores.Split(',');

				for(int i=0;i<tokens.Length;i++)
				{
					/***************
					* Reset
					 **************/
					AuthInfoConnName = null;
					LDAPUserName = null;
					LDAPPassword = null;
					hostName = null;
					port = null;
					token = null;
					user_pass = null;
					host_port = null;

					/***************
					* Trim
					 **************/
					token = tokens[i].Trim();

					/***************
					* Tokenize user/pass@host/port
					 **************/
					if(token.IndexOf('@') != -1)
					{
						/*
						* User name, password and host, port pairs exist
						*/
						String[] tempTokens = token.Split('@');

						user_pass = tempTokens[0];
						host_port = tempTokens[1];

						if(tempTokens.Length == 2)
						{
							/*
							* Tokenize user, password
							 */
							hp = null;
							up = null;
							if(user_pass.IndexOf('/') != -1)
							{
								up = user_pass.Split('/');
								if(up.Length == 2)
								{
									LDAPUserName = up[0];
									LDAPPassword = up[1];
								}
								else
								{
									ThrowInvalidCRL(user_pass, 
										"Unexpected number of tokens in " +
										"string. Tokenized using /.");
								}
							}
							else
							{
								LDAPUserName = user_pass;
							}
						}
						else
						{
							ThrowInvalidCRL(token, "Unexpected number of " +
								"tokens in string. Tokenized using @.");
						}
					}
					else
					{
						/*
						* Only ldap://host:port was specified, no username or
						* password was specified. We will let the LDAP server
						* default to its default values.
						*/
						host_port = token;
					}

					/***************
					* Remove the ldap:// string from the host_port value
					 **************/
					host_port = host_port.Substring("ldap://".Length);

					/***************************************************************
					* Break up the host and port, which is stored in host_port
					* right now
					***************************************************************/
					hp = host_port.Split(':');
					// "host" alone leaves the port unset; more than one ":" is rejected.
					if(hp.Length == 1)
					{
						hostName = hp[0];
					}
					else if(hp.Length == 2)
					{
						hostName = hp[0];
						port = hp[1];
					}
					else
					{
						ThrowInvalidCRL(host_port, "Unexpected number of tokens in string. Tokenized using :.");
					}

					/*
					* Construct the MQAIR and add it to the list of mqairs
					 */
					MQAIR = new MQAuthenticationInformationRecord();
					if(hostName != null && hostName != string.Empty)
					{
                        if (port != null)
                        {
                            AuthInfoConnName = hostName + "(" + port + ")";
                        }
                        else
                        {
                            AuthInfoConnName = hostName;
                        }
					}
					else
					{
						if(port != null)
						{
							AuthInfoConnName = "localhost(" + port + ")";
						}
						else
						{
							AuthInfoConnName = "localhost";
						}
					}
					MQAIR.AuthInfoConnName = AuthInfoConnName;

					if(tc.DebugEnabled && MQAIR != null)
					{
						Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + 
							i + ": AuthInfoConnName set to be = " + 
							MQAIR.AuthInfoConnName);
					}

					if(LDAPUserName != null)
					{
						MQAIR.LDAPUserName = LDAPUserName;

						if(tc.DebugEnabled && MQAIR != null)
						{
							Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + 
								i + ": LDAPUserName set to be = " + 
								MQAIR.LDAPUserName);
						}
					}
					else
					{
						if(tc.DebugEnabled)
						{
							Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + 
								i + ": LDAPUserName not required to be set.");
						}
					}

					if(LDAPPassword != null)
					{
						MQAIR.LDAPPassword = LDAPPassword;

						if(tc.DebugEnabled) 
						{
							Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + 
								i + ": LDAPPassword set. Password is non-null.");
						}
					}
					else
					{
						if(tc.DebugEnabled)
						{
							Tr.Debug(tc, "ParseCRLFromString() : LDAP server " +
								i + ": LDAPPassword not required to be set.");
						}
					}
					// One record per server, kept in input order.
					records.Add(MQAIR);
				}// End for
				return records;
			}
			catch(XMSException)
			{
				throw;
			}
			catch(Exception e)
			{
				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "ParseCRLFromString() : Unexpected exception.");
					Tr.Exception(tc, e);
				}
				throw;
			}
			finally
			{
				if(tc.EntryEnabled) { Tr.Exit(tc, "ParseCRLFromString()"); }
			}
		}

		/// <summary>
		/// Exception throwing wrapper.
		/// </summary>
		/// <param name="token">The token that could not be parsed.</param>
		/// <param name="hint">The hint on why the token could not be parsed.</param>
		private void ThrowInvalidCRL(String token, String hint)
		{
			// Reuses the generic invalid-value message, naming the cert-stores property and the
			// offending fragment.
			XMSException ex = (XMSException)
				XMSErrUtils.NewException(typeof(XMSException),
					"INVALID_VALUE_CWSMQ0007",
					new object[] {	XMSC.WMQ_SSL_CERT_STORES,
									token });
			if(tc.DebugEnabled)
			{
				Tr.Debug(tc, "ThrowInvalidCRL(): Invalid value for XMSC.WMQ_SSL_CERT_STORES. Invalid value = " + token);
				if(hint != null)
				{
					Tr.Debug(tc, "ThrowInvalidCRL(): Reason = " + hint);
				}
				Tr.Exception(tc, ex);
			}
			// Never returns normally, but callers still continue after calling it, so the compiler
			// cannot rely on that.
			throw(ex);
		}

        /// <summary>
        /// Set a property in the map that the create session wrapper will
        /// use, note this defaults to not masking the value in the trace
        /// </summary>
        /// <param name="k"> The "product" key to store the value under.</param>
        /// <param name="key"> The XMS key to encode the value under.</param>
        /// <param name="value"> The value to store.</param>
        void SetProperty(String k, Object key, Object value)
        {
            SetProperty(k,key,value,false);
        }

		/// <summary>
		/// Set a property in the map that the create session wrapper will
		/// use.
		/// <p>
		/// Note that the property name and the mask are stored in the hashtable
		/// as keys and values, and the actual value is what is being set.
		/// </p>
		/// </summary>
		/// <param name="k">The "product" key to store the value under.</param>
		/// <param name="key">The XMS key to encode the value under.</param>
		/// <param name="value">The value to store.</param>
		/// <param name="maskValue">
		/// Whether the value should be masked when the trace is enabled.
		/// </param>
		void SetProperty(String k, Object key, Object value, bool maskValue)
		{
			/***************************************************************
			* Trace value of parameters if debug enabled.
			**************************************************************/
			if(tc.DebugEnabled)
			{
				if(maskValue)
				{
					if(value == null)
					{
						Tr.Debug(tc, "SetProperty() : MQC key = " + k +
						", key = " + ((key != null) ? key.ToString() : null) +
						", value = <null>");
					}
					else
					{
						Tr.Debug(tc, "SetProperty() : MQC key = " + k +
						", key = " + ((key != null) ? key.ToString() : null) +
						", value = <non-null>");
					}
				}
				else
				{
					Tr.Debug(tc, "SetProperty() : MQC key = " + k +
						", key = " + ((key != null) ? key.ToString() : null) +
						", value = " + ((value != null) ? value.ToString() : null));
				}
			}

			/***************************************************************
			* Overwrite values, if they exist, since MQ will then pick up
			* the new values.
			**************************************************************/
            if(mqProperties_.ContainsKey(key))
            {
            	if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "SetProperty() : Key already defined. Overwriting existing value with the new one.");
				}
				mqProperties_[key] = value;
				return;
            }

			/***************************************************************
			* Set the value in the hashtable
			**************************************************************/
            mqProperties_[key] = value;
		}

		/// <summary>
		/// Read property as a string. Additionally, it reads the properties
		/// as booleans and converts them to strings.
		/// </summary>
		/// <param name="propName">The XMS property name.</param>
		/// <param name="result">The return result in a ref object.</param>
		/// <returns>Whether the parameter was inititalized.</returns>
        bool ReadStringProperty(String propName, ref String result)
		{
			// Check entry trace state
			if(tc.EntryEnabled) { Tr.Entry(tc, "ReadStringProperty()"); }
			if(tc.DebugEnabled) { Tr.Debug(tc, "ReadStringProperty() : propName = " + propName); }

			bool isSet = false; 	// Return value
			// Absent, null, failing or whitespace-only values all count as unset and give null.
			// Only a failure to convert to text throws.
			if(root_.PropertyExists(propName))
			{
                Object retValue = null;
                try
                {
                    // Returns null if a boolean property is not set
                    retValue = root_.GetObjectProperty(propName);
                }
                catch
				{
					result = null;
					isSet = false;
				}

				if(retValue == null)
				{
					result = null;
					isSet = false;
				}
				else
				{
					try
					{
						String val = Convert.ToString(retValue);
						if(val.Trim() == string.Empty)
						{
							result = null;
							isSet = false;
						}
						else
						{
							result = val;
							isSet = true;
						}
					}
					catch(Exception t)
					{
						XMSException ret =
							(XMSException)XMSErrUtils.NewException(typeof(XMSException),
								"INVALID_VALUE_CWSMQ0007",
								new object[] { propName,
											   retValue });
						ret.LinkedException = t;
						throw ret;
					}
				}
			}
			else
			{
				result = null;
				isSet = false;
			}

			if(tc.EntryEnabled) { Tr.Exit(tc, "ReadStringProperty()"); }
			return isSet;
		}

		/// <summary>
		/// Read property as an integer.
		/// </summary>
		/// <param name="propName">The XMS property name.</param>
		/// <param name="result">The return result in a ref object.</param>
		/// <returns>Whether the parameter was inititalized.</returns>
		bool ReadIntProperty(String propName, ref int result)
		{
			// Check entry trace state
			if(tc.EntryEnabled) { Tr.Entry(tc, "ReadIntProperty()"); }
			if(tc.DebugEnabled) { Tr.Debug(tc, "ReadIntProperty() : propName = " + propName); }

			bool isSet = false; 	// Return value
			// Unlike the string reader, result is left unchanged when the property is unset, so
			// callers keep their default. Non-numeric values throw an invalid-value error with the
			// cause linked.
			if(root_.PropertyExists(propName))
			{
				Object retValue = null;
				try
				{
					// Returns null if a boolean property is not set
					retValue = root_.GetObjectProperty(propName);
				}
				catch
				{
					isSet = false;
				}

				if(retValue == null)
				{
					isSet = false;
				}
				else
				{
					try
					{
						int val = Convert.ToInt32(retValue);
						result = val;
						isSet = true;
					}
					catch(Exception t)
					{
						XMSException ret =
							(XMSException)XMSErrUtils.NewException(typeof(XMSException),
								"INVALID_VALUE_CWSMQ0007",
								new object[] { propName,
											   retValue });
						ret.LinkedException = t;
						throw ret;
					}
				}
			}
			else
			{
				isSet = false;
			}

			if(tc.EntryEnabled) { Tr.Exit(tc, "ReadIntProperty()"); }
			return isSet;
		}

		/// <summary>
		/// Read property as a boolean.
		/// </summary>
		/// <param name="propName">The XMS property name.</param>
		/// <param name="result">The return result in a ref object.</param>
		/// <returns>Whether the parameter was inititalized.</returns>
		bool ReadBooleanProperty(String propName, ref bool result)
		{
			// Check entry trace state
			if(tc.EntryEnabled) { Tr.Entry(tc, "ReadBooleanProperty()"); }
			if(tc.DebugEnabled) { Tr.Debug(tc, "ReadBooleanProperty() : propName = " + propName); }
			
			bool isSet = false; 	// Return value
			// Same contract as the int reader. Convert.ToBoolean accepts "true"/"false" text,
			// case-insensitively, and numbers, where non-zero means true.
			if(root_.PropertyExists(propName))
			{
				Object retValue = null;
				try
				{
					// Returns null if a boolean property is not set
					retValue = root_.GetObjectProperty(propName);
				}
				catch
				{
					isSet = false;
				}

				if(retValue == null)
				{
					isSet = false;
				}
				else
				{
					try
					{
						bool val = Convert.ToBoolean(retValue);
						result = val;
						isSet = true;
					}
					catch(Exception t)
					{
						XMSException ret =
							(XMSException)XMSErrUtils.NewException(typeof(XMSException),
								"INVALID_VALUE_CWSMQ0007",
								new object[] { propName,
											   retValue });
						ret.LinkedException = t;
						throw ret;
					}
				}
			}
			else
			{
				isSet = false;
			}

			if(tc.EntryEnabled) { Tr.Exit(tc, "ReadBooleanProperty()"); }
			return isSet;
		}
	}
}
