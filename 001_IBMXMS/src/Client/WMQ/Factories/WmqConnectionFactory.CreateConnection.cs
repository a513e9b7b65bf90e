using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using System.IO;
using System.Net.Sockets;

using IBM.XMS;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ.Factories
{
	/// <summary>
	/// Class WmqConnectionFactory
	/// Reference implementation for connection factory
	/// </summary>
	public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="props"></param>
		public WmqConnectionFactory(XmsPropertyContext props)
			: base(props, propertyValidators)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqConnectionFactory_ctor()", null);
			InitialiseWMQConnectionFactory();
			if (tc.EntryEnabled) Tr.Exit(tc, "WmqConnectionFactory_ctor()", null);
		}

		/// <summary>
		/// Common intialisation. Delegated to as there are two constructor variants
		/// </summary>
		private void InitialiseWMQConnectionFactory()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "InitialiseWMQConnectionFactory()");
			try
			{
				propertyStore = new WmqPropertyHandler();
			}
			catch (NmqiException e)
			{
				XMSException rrc = (XMSException)XMSErrUtils.NewException(
					typeof(XMSException),
					"XMSCMQ0002",
					new object[] { "NmqiEnvironment.GetInstance(WmqPropertyHandler)" },
					null,
					null);
				// The NMQI reason code is kept in a linked MQException so callers can read
				// CompCode and Reason from the XMSException.
				MQException rrc2 = new MQException(e.CompCode, e.Reason, e);
				rrc.LinkedException = rrc2;
				if (tc.DebugEnabled) Tr.Exception(tc, rrc);
				throw rrc;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "InitialiseWMQConnectionFactory()");
			}
		}

		/// <summary>
		/// Method to override connection details read from the CCDT.  Customers can specify
		/// properties using a file with name:value pairs.  The specified values will be 
		/// used in the connection factory over the details read from the CCDT.
		/// </summary>
		/// <param name="connectionProps"></param>
		private void OverrideConnectionProperties(XmsPropertyContext connectionProps)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "OverrideConnectionProperties()");

			try
			{
				bool overrideConnDetails = false;

				String strOverrideConnDetails = CommonServices.GetPropertyValue(XMS_OVERRIDE_CONN_DETAILS, true);
				if (strOverrideConnDetails != null)
				{
					// Any value other than "true", in any case, leaves the override off.
					overrideConnDetails = strOverrideConnDetails.ToUpper().Equals("TRUE") ? true : false;
					if (tc.EntryEnabled) Tr.Debug(tc, "Overriding connection details flag: " + overrideConnDetails);

					// If the overrideConnectionDetails property is set to true, then check to see if we have a
					// connection details override file.  If so, then load the override file and
					// process the values in there.
					if (overrideConnDetails)
					{
						String overrideFileName = CommonServices.GetPropertyValue(XMS_OVERRIDE_CONN_DETAILS_FILE, true);
						if (overrideFileName != null)
						{
							if (tc.EntryEnabled) Tr.Debug(tc, "Connection details override file '" + overrideFileName + "'");
							LoadConnectionInformationFromOverrideFile(overrideFileName, connectionProps);
						}
						else
						{
							if (tc.EntryEnabled) Tr.Debug(tc, "Connection details override file not provided");
						}
					}
				}
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "OverrideConnectionProperties()");
			}
		}


		/// <summary>
		/// Method to open a file and process name:value properties to use to modify how we 
		/// create the connection.
		/// </summary>
		/// <param name="overrideFileName"></param>
		private void LoadConnectionInformationFromOverrideFile(String overrideFileName, XmsPropertyContext connectionProps)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "LoadConnectionInformationFromOverrideFile()" + overrideFileName);

			try
			{
				String line; // Holds a line read in the file

				StreamReader overrideStream = new StreamReader(overrideFileName);
				// Lines starting with "#" are skipped, as are lines without the key prefix and
				// lines with no "=". Only the first "=" splits, so a value may itself contain "=".
				while ((line = overrideStream.ReadLine()) != null)
				{
					// Skip any comment lines
					if (line.StartsWith("#"))
					{
						continue;
					}

					// Check that the line starts with prefix jmscf
					if (line.StartsWith(XMS_OVERRIDE_KEY_PREFIX))
					{
						// We have found a line to process
						if (tc.EntryEnabled) Tr.Debug(tc, "Overridden property: " + line);
						// Process the individual element
						String[] outer = line.Split(new char[] { '=' }, 2); // Allow only two separate strings to be produced
						if (outer.Length == 2)
						{
							String inp_key = outer[0].Trim();
							String value = outer[1].Trim();
							String key = inp_key.Substring(XMS_OVERRIDE_KEY_PREFIX.Length);
							// We want to check that we are allowing the property to replace in the properties defaults
							if (propertyValidators.Contains(key))
							{
								// Now map the key to the real key we expect
								String realkey = GetCanonicalKey(key);
								// If this produces a valid new key
								if (connectionProps.PropertyExists(realkey))
								{
									// If the key exists then we're just going to overwrite its value and print out a message
									if (tc.EntryEnabled) Tr.Debug(tc, "Overriding property [" + key + "] with value  [" + value + "]");
								}
								// At this point, we just overwrite the property value, adding it in if it didn't exist
								connectionProps.SetObjectProperty(realkey, value);
							}
							else
							{
								// At this point we check that we are allowed to override the property we have read
								if (tc.EntryEnabled) Tr.Debug(tc, "Connection property [" + key + "] not overridable");
							}
						}
					}
				}
				overrideStream.Close();
			}
			catch (Exception e)
			{
				// Errors are traced and swallowed, so a missing or unreadable override file leaves
				// the properties unchanged and the connection still goes ahead; the reader is then
				// not closed.
				if (tc.DebugEnabled) Tr.Exception(tc, e);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "LoadConnectionInformationFromOverrideFile");
			}
		}

		/// <summary>
		/// Creates a provider specific connection
		/// </summary>
		/// <param name="connectionProps">the connection properties to use when
		/// creating the provider specific connection</param>
		/// <returns></returns>
		public ProviderConnection CreateProviderConnection(XmsPropertyContext connectionProps)
		{
			ProviderConnection retValue = null;

			if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderConnection(XmsPropertyContext)");

			bool ccdtSet = false;
			try
			{
				// Override connection details with override properties from a file.
				OverrideConnectionProperties(connectionProps);

				// Determines ProviderVersion from the connectionProps argument
				// provided by the application developer either by
				// 1) Calling createConnection() and passing in the UserId and Password explicity; of
				// 2) Calling createConnection() for Administered objects
				//    (e.g. the uniform and non-uniform resources).
				String providerVersion = connectionProps.GetStringProperty("XMSC_WMQ_PROVIDER_VERSION");

				int connectionMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
				// Any mode other than 1 is rejected here, so the later branches for modes 8, 4 and
				// 2 are only reached if this check changes; they are kept in step with it.
				if (connectionMode != 1)
				{
					// Ensure we reject connections with non-supported connection modes
					throw (XMSException)XMSErrUtils.NewException(
						typeof(XMSException),
						"UNSUPPORTED_FUNC_CWSMQ0008",
						new object[]{"XMSC_WMQ_CONNECTION_MODE",
								connectionProps.GetStringProperty(
									"XMSC_WMQ_CONNECTION_MODE")},
						null,
						null);
				}

				int brokerVersion = connectionProps.GetIntProperty("brokerVersion");
				String brokerQM = connectionProps.GetStringProperty("XMSC_WMQ_BROKER_QMGR");

				if (providerVersion == null)
				{
					providerVersion = "unspecified";
				}

				// Always allow overriding of ProviderVersion via a
				// property (XMSC_WMQ_OVERRIDEPROVIDERVERSION)
				String providerOverride = propertyStore.GetStringProperty("XMSC_WMQ_OVERRIDEPROVIDERVERSION");

				// Get our handle on the NMQI env and check whether a CCDT is in use
				nmqiEnvironment = NmqiFactory.GetInstance(propertyStore);
				// This must run after nmqiEnvironment is assigned, because CheckCCDTStatus reads
				// MQSERVER and MQCHLLIB through nmqiEnvironment.Cfg.
				ccdtSet = CheckCCDTStatus();

				// An override only wins when it passes the XMSC_WMQ_PROVIDER_VERSION validator; an
				// invalid override is traced and ignored, and the connection proceeds with the
				// version already chosen, never failing on it.
				if ((providerOverride != null) &&
					(providerOverride.Length > 0) &&
					(providerOverride.ToLower() != "unspecified"))
				{
					// Validate...
					bool valid = false;
					XMSException reasonMsg = null;
					try
					{
						valid = ValidateProperty("XMSC_WMQ_PROVIDER_VERSION", providerOverride);
					}
					catch (XMSException re)
					{
						reasonMsg = re;
					}

					if (valid)
					{
						providerVersion = providerOverride;
					}
					else
					{
						// Log the invalid provider version.
						XMSException rrc = (XMSException)XMSErrUtils.NewException(
							typeof(XMSException),
							"INVALID_VALUE_CWSMQ0003",
							new object[] { "XMSC_WMQ_PROVIDER_VERSION", providerOverride },
							null,
							null);
						rrc.LinkedException = reasonMsg;
						if (tc.DebugEnabled) Tr.Exception(tc, rrc);
					}
				}

				// Update the Default Provider version to V6 for a pureV6 Broker.
				// This is used to create a pureV6 Connection
				if (providerVersion.Equals("unspecified") &&
					(brokerVersion == 1) &&
					(brokerQM != null) &&
					!brokerQM.Trim().Equals(""))
				{
					providerVersion = "6.0.0.0";

					if (tc.EntryEnabled)
					{
						Tr.Debug(tc, "BrokerVersion = " + brokerVersion + ", BrokerQMgr = " + brokerQM);
						Tr.Debug(tc, "Provider Version is now updated to :" + providerVersion);
					}
				}

				// We need to remap the connection mode combinations that we have seen as sensible to 
				// something that we can actually use for the initial connection      

				bool useBtCModel = false;
				// Mode 8 is bindings-then-client: the first attempt is made in bindings (0) and
				// useBtCModel lets the catch blocks below retry in client mode. The property is
				// rewritten on connectionProps itself, so the caller's context is left at 0 or 1
				// afterwards.
				if (connectionMode == 8)
				{
					// We are allowing an initial connection in bindings before we switch to client, so we will need to allow bindings related exceptions when creating
					// a connection.
					useBtCModel = true;

					if (tc.DebugEnabled) { Tr.Debug(tc, "Use BindingsthenClient connection mode :" + useBtCModel); }
					// We now need to switch the connection mode used for the initial connection
					connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 0);
				}

				if (connectionMode == 4 || connectionMode == 2)
				{
					// Direct IP connections don't need CCDT checks etc.
					if (tc.DebugEnabled) Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext)", "Direct IP connection required");
					connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "7");
					retValue = CreateDirectConnection(connectionProps);
				}
				else if (providerVersion.Equals("unspecified"))
				{
					// Test for state when neither value specified; also under these circumstances
					// we're going to carry out an MQCONN and then an MQOPEN to detect the QMGR
					// level (detect capability) and only then make the connection of the correct
					// level.  This mechanism aims to reduce the number of lod stops when the
					// wrong dll is used with a QMGR

					if (tc.DebugEnabled) Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext)",
							"ProviderVersion is unset or set to 'unspecified' - auto-detecting QM level.");

					retValue = null;
					try
					{
						// create a Model V7 WMQ Connection
						connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "7");
						retValue = CreateV7ProviderConnection(connectionProps);
					}
					catch (XMSException xmse)
					{
						if (tc.DebugEnabled) Tr.Exception(tc, xmse);
						if (!useBtCModel)
						{
							throw;
						}
						else
						{
							int initialConnectionFailReason = 0;
							Exception e = xmse.LinkedException;

							if (e is NmqiException)
							{
								initialConnectionFailReason = ((NmqiException)e).Reason;
							}
							else if (e is MQException)
							{
								initialConnectionFailReason = ((MQException)e).Reason;
							}

							// We are in BIT model, so if we see a manual bindings exception, we simply allow CF to continue in V7 mode with the 
							// settings that it has, but using CLIENT as the mode
							if (initialConnectionFailReason == 2058 || initialConnectionFailReason == 2059 || initialConnectionFailReason == 2538 || initialConnectionFailReason == 2495)
							{
								connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 1);
								retValue = CreateV7ProviderConnection(connectionProps);
							}
							else
							{
								throw;
							}
						}
					}

					// The V7 connection is kept only when the queue manager reports V7 capability
					// and, for a configured broker, CheckBrokerStatus approves it; otherwise it is
					// closed below and a V6 connection is made instead, so a detected V6 level
					// costs two connects.
					if (retValue != null && CheckConnectionV7Capable((WmqConnection)retValue, providerVersion, false) && CheckBrokerStatus((WmqConnection)retValue, brokerVersion))
					{
						// We have a V7 MQCONN against a V7 QMGR - reuse the V7 MQCONN -
						// creating a new connection would be inefficient
						if (tc.DebugEnabled) Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext)",
								"Retaining connection for V7 QM.");
						return retValue;
					}
					// Otherwise close the V7 connection and open a new one...
					if (tc.DebugEnabled) Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext)",
							"Creating V6 QM.");

					if (retValue != null) retValue.Close();
					connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "6");
					retValue = CreateV6ProviderConnection(connectionProps, ccdtSet);
				}
				else
				{
					// Break up version string and extract top integer.
					char[] delim = new char[1];
					delim[0] = (char)'.';
					String[] subString = providerVersion.Split(delim, StringSplitOptions.RemoveEmptyEntries);
					// An empty split is only traced to FFDC; subString[0] below then throws, and
					// that is caught and leaves vrmf at 6.
					if (subString.Length == 0)
					{
						FFDCFilter.WriteFFST(
							"CreateProviderConnection(XmsPropertyContext)",
							"XT001002",
							null,
							new object[] { new Exception("Provider version Validator is broken") });
					}

					// Falls back to V6 when the first component does not parse as an integer, e.g.
					// "abc.1" still creates a base level connection.
					int vrmf = 6;
					try
					{
						vrmf = Convert.ToInt32(subString[0].Trim());
					}
					catch (Exception e)
					{
						if (tc.DebugEnabled) Tr.Exception(tc, e);
						FFDCFilter.WriteFFST("CreateProviderConnection(XmsPropertyContext)",
								"XT001009",
								null,
								new object[] { "First Provider Element = ", subString[0], e });
						// Continue on and continue to create connection for our preferred provider.
					}

					if (vrmf >= 7)
					{
						// For V7 we iterate for V7 and subsequent versions
						// additional version specific tries will be inserted in this
						// if clause before the final else clause
						bool needBtCV7Overwrite = false;
						try
						{
							// create a Model V7 WMQ Connection
							connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "7");
							retValue = CreateV7ProviderConnection(connectionProps);
						}
						catch (XMSException xmse)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, xmse);

							if (!useBtCModel)
							{
								throw;
							}
							else
							{
								Exception xmsException = xmse.LinkedException;
								// We are in BIT model, so if we see a manual bindings exception, we simply allow CF to continue in V7 mode with the 
								// settings that it has, but using CLIENT as the mode
								if (xmsException is MQException)
								{
									int reasonCode = ((MQException)xmsException).Reason;
									if (reasonCode == 2058 || reasonCode == 2059 || reasonCode == 2538 || reasonCode == 2495)
									{
										needBtCV7Overwrite = true;
									}
								}

								if (xmsException is NmqiException)
								{
									int reasonCode = ((NmqiException)xmsException).Reason;
									if (reasonCode == 2058 || reasonCode == 2059 || reasonCode == 2538 || reasonCode == 2495)
									{
										needBtCV7Overwrite = true;
									}
								}


								if (needBtCV7Overwrite)
								{
									connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 1);
									retValue = CreateV7ProviderConnection(connectionProps);
								}
								else
								{
									throw;
								}
							}
						}

						// With an explicit version of 7 or higher, a connection that fails the V7
						// capability check is not closed here; control falls through and retValue
						// is returned at the end.
						if (retValue != null &&
							CheckConnectionV7Capable((WmqConnection)retValue, providerVersion, true))
						{
							if (tc.DebugEnabled) Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext) - ProviderVersion set to request V7 CF; returning new V7 CF");
							return retValue;
						}
					}
					else
					{
						// This is providerVersion < using V6 (base level)
						try
						{
							// create a V6 Base level WMQ Connection
							connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "6");
							retValue = CreateV6ProviderConnection(connectionProps, ccdtSet);
						}
						catch (XMSException xmse)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, xmse);

							if (!useBtCModel)
							{
								throw;
							}
							else
							{
								// We are in BIT model, so if we see a manual bindings exception, we simply allow CF to continue with the 
								// settings that it has, but using CLIENT as the mode
								bool needBtCV6Overwrite = false;

								Exception xmsException = xmse.LinkedException;
								if (xmsException is MQException)
								{
									int reasonCode = ((MQException)xmsException).Reason;
									if (reasonCode == 2058 || reasonCode == 2059 || reasonCode == 2538 || reasonCode == 2495)
									{
										needBtCV6Overwrite = true;
									}
								}

								if (xmsException is NmqiException)
								{
									int reasonCode = ((NmqiException)xmsException).Reason;
									if (reasonCode == 2058 || reasonCode == 2059 || reasonCode == 2538 || reasonCode == 2495)
									{
										needBtCV6Overwrite = true;
									}
								}


								if (needBtCV6Overwrite)
								{
									connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", 1);
									retValue = CreateV6ProviderConnection(connectionProps, ccdtSet);
								}
								else
								{
									throw;
								}
							}
						}
					}
				}    // Otherwise, a connection will need to be created at base level.
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderConnection(XmsPropertyContext)");
			}

			return retValue;
		}

		private bool CheckCCDTStatus()
		{
			// Mode 0 is bindings; a bindings connection is never treated as CCDT-driven by the
			// host/channel/port test below.
			int connectionMode = GetIntProperty("XMSC_WMQ_CONNECTION_MODE");  // A value of 0 indicates Bindings

			if (tc.DebugEnabled) { Tr.Debug(tc, "Checking CCDT Status"); }

			bool ccdtSet = false;
			if (connectionMode != 0)
			{
				String host = GetStringProperty("XMSC_WMQ_HOST_NAME");
				String channel = GetStringProperty("XMSC_WMQ_CHANNEL");
				int port = GetIntProperty("XMSC_WMQ_PORT");

				// Only the exact client defaults (localhost, SYSTEM.DEF.SVRCONN, 1414) mark a CCDT
				// as possibly in use, since with unchanged defaults the channel details must come
				// from elsewhere. Any changed value means explicit client settings are used.
				if (host != "localhost" ||
					channel != "SYSTEM.DEF.SVRCONN" ||
					port != 1414)
				{
					ccdtSet = false;
				}
				else
				{
					ccdtSet = true;
				}
			}

			// If CCDT has been set, then it shall so check its URL.
			String ccdtUrl = GetStringProperty("XMSC_WMQ_CCDTURL");
			// An empty CCDT URL is treated the same as an unset one, so the environment checks
			// below still run.
			if (ccdtUrl != null && ccdtUrl.Length == 0)
			{
				ccdtUrl = null;
			}
			else if (ccdtUrl != null & ccdtSet == true)
			{
				ccdtSet = true;
			}

			// Prevent LOD-STOP on MQCONN if CCDT would not be used
			if ((ccdtUrl == null && connectionMode != 0) & ccdtSet == true)
			{
				ccdtUrl = nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQSERVER);
				if (tc.DebugEnabled) { Tr.Debug(tc, "Environment Variable MQSERVER set to :" + ccdtUrl); }

				if (ccdtUrl == null)
				{
					ccdtUrl = nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQCHLLIB);
					if (tc.DebugEnabled) { Tr.Debug(tc, "Environment Variable MQCHLLIB set to :" + ccdtUrl); }
					if (ccdtUrl == null)
					{
						// Ahhh... nothing specified; return false to prevent a LOD-STOP on client/channels
						ccdtSet = false;
					}
				}
			}

			if (tc.DebugEnabled) { Tr.Debug(tc, "Checking CCDT Status is:" + ccdtSet); }
			return ccdtSet;
		}

		// The process that we are aiming to do here is to check our defaults having created
		// a connection, and figured out what version that we were connecting to. If we need
		// to do anything in particular to set up structures needed for broker checking then
		// we do that here.
		private bool CheckBrokerStatus(WmqConnection connection, int brokerVersion)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CheckBrokerStatus(WmqConnection,int)");

			// Default to true
			bool retVal = true;
			// 0 and -1 both mean no broker was configured, so no queue manager inquiry is made and
			// V7 is allowed.
			if (brokerVersion == 0 ||
				brokerVersion == -1)
			{
				// No broker specified, we just return true
				retVal = true;
			}
			else
			{
				// Need to inquire on the broker - we need a  queue manager started for this to work.
				// to inquire on the qmgr. We open the broker control queue first.
				String queue = null;
				try
				{
					queue = connection.GetStringProperty("XMSC_WMQ_BROKER_CONTROLQ");
				}
				catch (XMSException xmse)
				{
					if (tc.DebugEnabled) Tr.Exception(tc, xmse);
					if (tc.EntryEnabled) Tr.Exit(tc, "CheckBrokerStatus(WmqConnection,int)");
					throw;
				}

				try
				{
					NmqiMQ nmqiTestMQ = connection.GetNmqiMq;
					NmqiEnvironment nmqiTestEnv = connection.GetNmqiEnvironment;
					Hconn testHconn = connection.GetHconn();

					int compCode = 0;
					int reason = 0;

					MQObjectDescriptor jmoDescriptor = nmqiTestEnv.NewMQOD();
					jmoDescriptor.ObjectName = queue;

					int optionsIn = 8208;

					Phobj targetHobj = nmqiTestEnv.NewPhobj();

					// Attempt to open the queue
					nmqiTestMQ.MQOPEN(
						testHconn,
						//oD a handle to the object descriptor
						ref jmoDescriptor,
						// options int the options that control the action of MQOPEN
						optionsIn,
						//hobj a pointer to the object handle
						targetHobj,
						// compcode a pointer to the MQOPEN completion code
						out compCode,
						// reason a pointer to the MQOPEN reason code
						out reason);

					// Completion codes 0 and 1 are both accepted, so an open that completes with a
					// warning still proceeds to the queue manager inquiry.
					if ((compCode == 0) || (compCode == 1))
					{
						MQObjectDescriptor cmdMqod = nmqiTestEnv.NewMQOD();
						// Object type 5 opens the queue manager object itself, which MQINQ needs
						// for queue manager attributes.
						cmdMqod.ObjectType = 5;
						int cmdOptions = 32;

						Phobj cmdHobj = nmqiTestEnv.NewPhobj();

						nmqiTestMQ.MQOPEN(
							testHconn,
							// oD a handle to the object descriptor
							ref cmdMqod,
							// options int the options that control the action of MQOPEN
							cmdOptions,
							// hobj a pointer to the object handle
							cmdHobj,
							// compcode a pointer to the MQOPEN completion code
							out compCode,
							// reason a pointer to the MQOPEN reason code
							out reason);

						if ((compCode == 0) || (compCode == 1))
						{
							// We have a queue manager handle
							Hobj commandHandle = cmdHobj.HOBJ;
							// Issue the inquire.
							int[] intAttrSelectors = new int[] { 187 };
							int[] intAttrValues = new int[intAttrSelectors.Length];
							nmqiTestMQ.MQINQ(
								testHconn,
								// Queue handle
								commandHandle,
								// Count of int attributes selectors.
								intAttrSelectors.Length,
								// int attributes selectors
								intAttrSelectors,
								// IntAttrCount
								intAttrValues.Length,
								// intAttrs array of int attribute values
								intAttrValues,
								0,
								// the character attributes
								new Byte[0],
								// The completion code
								out compCode,
								// The reason code
								out reason);

							// Only the reason code is checked; on success the single selected
							// attribute value sits in intAttrValues[0].
							if (reason == 0)
							{
								int psMode = intAttrValues[0];

								// For a pub/sub mode of 1 or 0, return false to ensure V6 is selected
								if (psMode == 1 || psMode == 0)
								{
									retVal = false;
								}
								else
								{
									retVal = true;
								}
								// Trace the Broker Checks
								if (tc.DebugEnabled) Tr.Debug(tc, "CheckBrokerStatus() - Final BrokerVer results", new Object[] { "psMode", psMode, "suitableForV7PubSub", retVal });
							}
							else
							{
								// Attempt to close the queue manager object
								nmqiTestMQ.MQCLOSE(
									testHconn,
									// handle input object handle
									cmdHobj,
									// options input options
									0,
									// cc out code
									out compCode,
									// rc out code
									out reason);

								MQException rrc = null;
								if (nmqiTestEnv.LastException != null)
								{
									rrc = new MQException(compCode, reason, nmqiTestEnv.LastException);
								}
								else
								{
									rrc = new MQException(compCode, reason);
								}
								// This exception and the one for the failed MQOPEN are built but
								// not thrown, so the method still returns retVal, which stays
								// true.
								XMSException xmse = (XMSException)XMSErrUtils.NewException(
										typeof(XMSException),
										"XMSCMQ0002",
										new object[] { "MQINQ" },
										null,
										null);
								xmse.LinkedException = rrc;
							}
						}
						else
						{
							MQException rrc = null;
							if (nmqiTestEnv.LastException != null)
							{
								rrc = new MQException(compCode, reason, nmqiTestEnv.LastException);
							}
							else
							{
								rrc = new MQException(compCode, reason);
							}

							XMSException xmse = (XMSException)XMSErrUtils.NewException(
									typeof(XMSException),
									"XMSCMQ0002",
									new object[] { "MQOPEN" },
									null,
									null);
							xmse.LinkedException = rrc;
						}

						// Attempt to close the queue we opened
						optionsIn = 0;

						nmqiTestMQ.MQCLOSE(
							testHconn,
							// handle input queue handle
							targetHobj,
							// options input options
							optionsIn,
							// cc out code
							out compCode,
							// rc out code
							out reason);
					}
					else
					{
						// We cannot open the broker control queue, this maybe because we
						// are running off a non-pub/sub broker
						// Let it create a connection using the latest available levels
						// Return true to bypass any further check
						if (tc.DebugEnabled) Tr.Debug(tc, "CheckBrokerStatus() - Unable to open the broker control queue");
						retVal = true;
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled) Tr.Exception(tc, e);
					if (tc.EntryEnabled) Tr.Exit(tc, "CheckBrokerStatus", connection);
					throw;
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "CheckBrokerStatus", connection);
			return retVal;
		}





		protected ProviderConnection CreateV7ProviderConnection(XmsPropertyContext connectionProps)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateV7ProviderConnection(XmsPropertyContext)");
			ProviderConnection connection = null;

			try
			{
				// Obtain the connection mode
				int connectionMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
				String host = connectionProps.GetStringProperty("XMSC_WMQ_HOST_NAME");

				// Use utility framework to load correct common services for Provider Version chosen
				LoadMqiCommonServices(connectionMode);

				// Trace the parameters to be used...
				TraceConnectionInfo(connectionMode, host);

				// Get our handle on the NMQI env. This will create a new
				// one if it does not already exist.
				nmqiEnvironment = NmqiFactory.GetInstance(propertyStore);

				// Get the NMQI level of MQI object for this connection
				int mqiModel = -1;

				int mqiConnectionMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
				// Maps connection mode to the NMQI model: bindings 0 to model 0, client 1 to model
				// 2, mode 5 to model 1, and any other mode to the client model 2.
				if (mqiConnectionMode == 0)
				{
					mqiModel = 0;
				}
				else if (mqiConnectionMode == 1)
				{
					mqiModel = 2;
				}
				else if (mqiConnectionMode == 5)
				{
					mqiModel = 1;
				}
				else
				{
					mqiModel = 2;
				}

				// Need to arbitrate NMQI request through NMQI object to force correct "level" of MQI
				NmqiMQ nmqiMQI = null;

				try
				{
					nmqiMQI = nmqiEnvironment.GetMQI(mqiModel);
				}
				catch (NmqiException nmqie)
				{
					if (tc.DebugEnabled) Tr.Exception(tc, nmqie);

					// Wrap this connection establishment
					// exception in an XMSException, not just a MQException
					XMSException xmsex = (XMSException)XMSErrUtils.NewException(
						typeof(XMSException),
						"XMSFMQ6312",
						null,
						null,
						this,
						tc,
						null
						);
					MQException rrc = new MQException(nmqie.CompCode, nmqie.Reason, nmqie);
					xmsex.LinkedException = rrc;
					throw xmsex;
				}

				// The password is read here only so it can be traced as "****" or "<null>"; its
				// value is never written to the trace.
				String userName = connectionProps.GetStringProperty("XMSC_USERID");
				String password = connectionProps.GetStringProperty("XMSC_PASSWORD");

				if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(String, String): userName = " + ((userName == null) ? "<null>" : userName));
				if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(String, String): password = " + ((password == null) ? "<null>" : "****"));

				connection = new WmqConnection(nmqiEnvironment, nmqiMQI, connectionProps);
				return connection;
			}
			catch (SocketException socks)
			{
				// Check if we received a socket exception
				// Wrap this as we expect it in some cases
				throw XMSErrUtils.NewException(typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSMQ0006",
						new object[] { socks, "ConnectionFactory.CreateConnection" },
						socks,
						this,
						tc,
						null);
			}
			catch (NmqiException nmqie)
			{
				// The NMQI failure is also attached as an MQException so callers reading
				// LinkedException get CompCode and Reason in the form the fallback logic expects.
				MQException rrc = new MQException(nmqie.CompCode, nmqie.Reason, nmqie);
				// This is an error condition, and should be notified
				// Wrap this as we have many return codes that we want to give back in the
				// linked exception in the connection exception thrown
				XMSException xmse = (XMSException)XMSErrUtils.NewException(
						typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSMQ0006",
						new object[] { nmqie, "ConnectionFactory.CreateConnection" },
						nmqie,
						null,
						null,
						null);
				xmse.LinkedException = rrc;
				throw xmse;
			}
			catch (XMSException xmsex)
			{
				// Rethrown as is so that the LinkedException set on the XMSFMQ6312 wrapper keeps
				// its reason code for the fallback checks.
				throw;
			}
			catch (Exception e)
			{
				throw XMSErrUtils.NewException(
					typeof(XMSException),
					"EXCEPTION_RECEIVED_CWSMQ0006",
					new object[] { e, "ConnectionFactory.CreateConnection" },
					e,
					this,
					tc,
					null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateV7ProviderConnection(XmsPropertyContext)");
			}
		}

		/// <summary>
		/// Method to make a V6 provider type connection
		/// </summary>
		/// <returns></returns>
		protected internal virtual ProviderConnection CreateV6ProviderConnection(XmsPropertyContext connectionProps, bool isCCDTSet)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateV6ProviderConnection(XMSPropertyContext)");
			String userName = connectionProps.GetStringProperty("XMSC_USERID");
			String password = connectionProps.GetStringProperty("XMSC_PASSWORD");

			try
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(String, String): userName = " + ((userName == null) ? "<null>" : userName));
				if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(String, String): password = " + ((password == null) ? "<null>" : "****"));

				// Obtain the connection mode
				int connectionMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
				String host = connectionProps.GetStringProperty("XMSC_WMQ_HOST_NAME");

				// Use utility framework to load correct common services for Provider Version chosen
				LoadMqiCommonServices(connectionMode);

				// Trace the parameters to be used...
				TraceConnectionInfo(connectionMode, host);

				// Using reflection, call the intended "Connection factory" for the provider's version wanted

				ProviderConnection connection = null;

				try
				{
					// The V6 factory is found by reflection in the calling assembly; GetType with
					// true throws when the type is absent, and that lands in the general catch and
					// is wrapped as CWSMQ0006.
					connection =
						(ProviderConnection)
								Assembly.GetCallingAssembly()
								.GetType(IBM_WMQ_V6_CONNECTION_WRAPPER, true)
								.GetMethod("GetV6Connection").Invoke(null, new Object[]
								{
										userName,
										password,
										connectionProps,
										isCCDTSet
								});
				}
				catch (SocketException socks)
				{
					throw XMSErrUtils.NewException(
						typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSMQ0006",
						new object[] { socks, "ConnectionFactory.CreateConnection" },
						socks,
						this,
						tc,
						null);
				}
				catch (MQException mqex)
				{
					throw XMSErrUtils.NewException(
						typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSMQ0006",
						new object[] { mqex, "ConnectionFactory.CreateConnection" },
						mqex,
						null,
						null,
						null);
				}
				catch (XMSException xmsex)
				{
					// XMSExceptions from the V6 factory pass through unwrapped so that their
					// LinkedException reason codes reach the bindings-then-client checks in
					// CreateProviderConnection.
					throw;
				}
				catch (Exception e)
				{
					throw XMSErrUtils.NewException(
						typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSMQ0006",
						new object[] { e, "ConnectionFactory.CreateConnection" },
						e,
						this,
						tc,
						null);
				}
				return connection;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateV6ProviderConnection(XMSPropertyContext)");
			}
		}

		protected ProviderConnection CreateDirectConnection(XmsPropertyContext connectionProps)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateDirectConnection(XmsPropertyContext)");

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateDirectConnection(XmsPropertyContext)");
			return null;
		}

		/// <summary>
		/// Convert an Internal (wmq) based key-value convention to external (xms) based key-value convention.
		/// Normally, this is a no-op as a lot of time is wasted.
		/// Only applies to properties that are known to be XMSC based i.e. not WMQ (XMSC_DESC) orSSL (XMSC_SSL_DESC).
		/// <see cref="IBM.XMS.Client.XMSC"/>
		/// </summary>
		/// <param name="keyIn">XMS property name e.g. XMSC.WMQ_HOST_NAME</param>
		/// <param name="valueIn">XMS property value (cast as correct type for the canonical property being set) i.e. Integer for Port, String for hostname</param>
		/// <returns>object - XMS property value (cast as correct type for the XMSC property being set</returns>
		public override Object MapFromCanonical(String keyIn, Object valueIn)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "MapFromCanonical(String,Object)");
			Object valueOut = null;
			// With no validators registered, null is returned and valueIn is dropped, whereas an
			// unknown key with validators present returns valueIn unchanged.
			if (propertyValidators.Count > 0)
			{
				WmqStandardValidators.WmqPropertyValidator val = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
				if (val != null)
				{
					// Sanity check on properties being set...
					valueOut = val.FromCanonical(keyIn, valueIn).Value;
					if (tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)");


				}
				else
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)");
					// Do nothing - just return the value in (we may have been asked to interpret a non-JMS-technology property/attribute
					valueOut = valueIn;
				}
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)");
			return valueOut;
		}

		/// <summary>
		/// Convert an External (XMS) based key-value convention.
		/// Normally, this is a no-op as a lot of time is wasted.
		/// Only applies to properties that are known to be XMSC based i.e. not WMQ (XMSC_DESC) or SSL (XMSC_SSL_DESC).
		/// <see cref="IBM.XMS.Client.XMSC"/>
		/// </summary>
		/// <param name="keyIn">XMS property name e.g. XMSC.WMQ_HOST_NAME</param>
		/// <returns>string - XMS property name e.g. hostName</returns>
		public override String GetCanonicalKey(String keyIn)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetCanonicalKey(String)");
			// Keys with no validator come back unchanged, so override-file keys not in the table
			// keep their own name.
			if (propertyValidators.Count > 0)
			{
				WmqStandardValidators.WmqPropertyValidator val = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
				if (val != null)
				{
					// Sanity check on properties being set...
					String canonicalKey = val.GetDomainName(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

					if (tc.EntryEnabled) Tr.Exit(tc, "GetCanonicalKey(String)");
					return canonicalKey;
				}
				else
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "GetCanonicalKey(String)");
					// Do nothing - just return the key in (we may have been asked to interpret a non-JMS-technology property/attribute
					return keyIn;
				}
			}

			// If none defined for this entity, just return the key...
			if (tc.EntryEnabled) Tr.Exit(tc, "GetCanonicalKey(String)");
			return keyIn;
		}  // end getCanonicalKey()
	}
}
