using System;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Connection factory that lazily builds its provider factory and creates connections carrying
	/// optional user credentials.
	/// </summary>
	public class XmsConnectionFactoryImpl : XmsPropertyContextImpl, IConnectionFactory
	{

		private String connectionTypeName_ = null;
		private int connectionType_;

		protected internal IBM.XMS.Provider.ProviderFactoryFactory providerFactory_;
		protected internal IBM.XMS.Provider.ProviderConnectionFactory providerConnectionFactory_ = null;

		//
		// Place sync fields here
		//
		private readonly Object synchronized_ = new Object();

		//------------------------------------
		// Configure trace with MSResources   
		//------------------------------------
		private static readonly TraceComponent tc = Tr.Register(
														typeof(XmsConnectionFactoryImpl), 
														"XmsClientImpl", 
														"amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// Default constructor. 
		/// </summary>
		public XmsConnectionFactoryImpl()
		{
		}

		/// <summary>
		/// Build an XMS connection factory from its type name.
		/// The connection factory type should be a 
		/// known connection type that is registered in the XMSAssemblies
		/// hash table list.  
		/// </summary>
		/// <param name="connectionTypeName">Identifies the connection factory type to be created. The string must be of a known type in the XMSClasses.XMSAssemblies hash table otherwise an error is thrown. </param>
		protected internal XmsConnectionFactoryImpl(String connectionTypeName)
		{
			// The type name and type are stored before validation, so an unknown name still leaves
			// them set (with type -1) when the exception is thrown.
			bool connectionTypeValid;
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsConnectionFactoryImpl_ctor(String)",
					"ConnectionTypeName ", connectionTypeName);

			try
			{
				// Set the connection type name, which should be valid 
				SetStringProperty("XMSC_CONNECTION_TYPE_NAME", connectionTypeName);

				// Check if the connection type name is known
				connectionTypeValid = (XMSClasses.XMSAssemblies.ContainsValue(connectionTypeName) == true) ;
			
				// Runs before the validity check, so GetConnectionType is asked about unknown
				// names as well.
				SetIntProperty("XMSC_CONNECTION_TYPE", XMSClasses.GetConnectionType(connectionTypeName));
				if (!connectionTypeValid)
				{
						SetIntProperty("XMSC_CONNECTION_TYPE", -1);
						
						// connection type is not valid so throw exception
						throw XMSErrUtils.NewException(typeof(XMSException), "Unknown connection type name", new
							String[] { connectionTypeName }, null, null);                
				}                
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionFactoryImpl_ctor(String)");
			}
		}


		//------------------------------------------------------------------------------
		// Method: XmsConnectionFactoryImpl.setProviderFactory
		//------------------------------------------------------------------------------ 
		///<summary>
		/// This method sets the Provider level factories for a Connection Factory.
		///
		/// <para> </para>
		///</summary>
		protected virtual void SetProviderFactory()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, " SetProviderFactory()");
			try
			{
				// The lock with the null check makes the provider factories get built at most
				// once, even with concurrent callers.
				lock (synchronized_)
				{

					if (providerFactory_ == null)
					{
						// Connection type name and number are read from the properties here, so
						// they must be set before the first call.
						connectionTypeName_ = GetStringProperty("XMSC_CONNECTION_TYPE_NAME");
						connectionType_ = GetIntProperty("XMSC_CONNECTION_TYPE");
						XmsFactoryFactoryImpl clientFactory = (XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName_);
						providerFactory_ = clientFactory.ProviderFactoryFactory;
						try
						{
							ProviderConnectionFactory = providerFactory_.CreateProviderConnectionFactory(this);
						}
						catch (XMSException)
						{ 
							// Cleared on failure so that a later call tries again instead of
							// keeping a half-initialised factory.
							providerFactory_ = null;
							throw;
						}

                    }
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, " SetProviderFactory()");
			}
		}

		//------------------------------------------------------------------------------
		// Method: XmsConnectionFactoryImpl.setProviderConnectionFactory
		//------------------------------------------------------------------------------ 
		///<summary>
		/// This method sets the Provider level Connection Factory for a
		/// Connection Factory.
		/// <para> </para>
		///</summary>
		IBM.XMS.Provider.ProviderConnectionFactory ProviderConnectionFactory
		{
			set
			{
				providerConnectionFactory_ = value;

			}
		}
		/// <summary>
		/// Creates a connection. 
		/// </summary>
		/// <returns>Returns a connection as an object of type IConnection. </returns>
		public virtual IConnection CreateConnection()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection()");
			try
			{
				// Null credentials mean no user ID or password property is set on the connection.
				return CreateConnection(null, null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection()");
			}
		}

		/// <summary>
		/// Creates a connection using UserName and password.
		/// </summary>
		/// <param name="userID">username to be used to create the connection</param>
		/// <param name="password">password related to the username specified</param>
		/// <returns>instance of IConnection.</returns>
		public virtual IConnection CreateConnection(string userID, string password)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection(String,String)");
			// The password itself is never written to the trace.
			if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(String,String), UserId = " + userID + "Password = " + "*******");

			XmsConnectionImpl connImpl = null;
			try
			{
				// create an instance of the connection type specific for this class of CF objects. For example an MQ connection for a MQCF
				connImpl = new XmsConnectionImpl(this);
				if (userID != null)
					connImpl.SetStringProperty("XMSC_USERID", userID);
				if (password != null)
					connImpl.SetStringProperty("XMSC_PASSWORD", password);

				// Need to create a provider Connection and set on the new IConnection
				ProviderConnection providerConnection =
					providerConnectionFactory_.CreateProviderConnection(connImpl);

				connImpl.ProviderConnection = providerConnection;
				//
				// For a provider of version 6 or below, use the version 6 connection type.
				//                       
				String vendorVersion = connImpl.GetStringProperty("XMSC_WMQ_PROVIDER_VERSION");
				// Only the major part counts: "6.0.2" gives 6, "7" gives 7. A non-numeric part
				// throws FormatException.
				if (vendorVersion != null)
				{
					int majorVendorVersion = 0;
					if (vendorVersion.IndexOf('.') > -1)
					{
						majorVendorVersion = Convert.ToInt32(vendorVersion.Split(new char[] {'.'})[0]);
					}
					else
					{
						majorVendorVersion = Convert.ToInt32(vendorVersion);
					}
					// Providers at version 6 or lower switch the connection to the version 6
					// implementation type.
					if (majorVendorVersion <= 6)
					{
						connImpl.connectionTypeName_ = "IBM.XMS.Client.WMQ.MqV6Impl";
					}
				}
				
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection(Stirng,String)");
			}
			return connImpl;
		}
	}
}
