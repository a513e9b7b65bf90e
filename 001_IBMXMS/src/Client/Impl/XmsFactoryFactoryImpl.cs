/*
 * Hands out one cached factory object per connection type, built on first request by either of two
 * static lookups, one by number and one by connection type name, and held in a process-wide table.
 * On a miss the instance records its type, obtains a provider factory and then that provider's XMS
 * factory; the numeric lookup always uses the WMQ provider, while the named lookup finds the
 * provider by reflection. Connection factories, queues and topics are all created by the provider
 * XMS factory, and queues and topics are then tagged with an admin object type. Lookup failures
 * surface as an XMSException with code XMSCC0091, and entry and exit are traced when enabled.
 */
using System;
using System.Collections;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ.Factories;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	internal class XmsFactoryFactoryImpl : XMSFactoryFactory
  {

    private static readonly TraceComponent tc = Tr.Register(typeof(XmsFactoryFactoryImpl),
		"XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>
        /// Keyed by the integer connection type and shared by both overloads of GetClientFactory,
        /// so whichever overload first creates a type's factory decides which instance later calls
        /// of either overload get.
        /// </summary>
        private static readonly Hashtable factories_ = Hashtable.Synchronized(new Hashtable());
        private static readonly Object synchronizer = new Object();

    protected internal int connectionType_;
    protected internal string connectionTypeName_;
		private ProviderFactoryFactory providerFactory_;
    private ProviderXmsFactory providerXmsFactory_;

    public static XMSFactoryFactory GetClientFactory(int connectionType)
    {

        XmsFactoryFactoryImpl instance = null;

		if(tc.EntryEnabled)
			Tr.Entry(tc, "GetClientFactory(int)");

      try
      {
                // The lookup and the Add run under one lock so two threads cannot both miss and
                // both Add; Hashtable.Add throws ArgumentException for a key already present.
                lock (synchronizer)
                {

                    // The Hashtable indexer yields null for an absent key, which is how a first
                    // request is detected.
                    instance = (XmsFactoryFactoryImpl)factories_[connectionType];

                    if (instance == null)
                    {
                        instance = new XmsFactoryFactoryImpl();
                        instance.connectionType_ = connectionType;
                        instance.connectionTypeName_ = XMSClasses.GetAssemblyName(connectionType);
                        // The provider here is WMQ whatever the value of connectionType is.
                        instance.providerFactory_ = WmqFactoryFactory.GetInstance();
                        factories_.Add(connectionType, instance);
                        instance.providerXmsFactory_ = instance.providerFactory_.XmsFactory;
                    }
                }

      }
      catch (Exception e)
      {
				// Any failure, including an unknown type or a failed cast, is rethrown as
				// XMSCC0091 with the requested connection type as the message insert.
				throw XMSErrUtils.NewException
				(typeof(XMSException), "XMSCC0091", new object[] { connectionType}, e, null);
      }
      finally
      {
				if(tc.EntryEnabled)
					Tr.Exit(tc, "GetClientFactory(int)");
      }


      return instance;
    }

		public static XMSFactoryFactory GetClientFactory
    (
      string connectionTypeName
    ) 
    {

		int connectionType = -1;
        XmsFactoryFactoryImpl instance = null;

		if(tc.EntryEnabled)
			Tr.Entry(tc, "GetClientFactory(String)");

      try
      {
                lock (synchronizer)
                {

                    // The name is turned into the numeric key first, so factories created by name
                    // share the cache with the numeric overload.
                    connectionType = XMSClasses.GetConnectionType(connectionTypeName);

                    instance = (XmsFactoryFactoryImpl)factories_[connectionType];

                    if (instance == null)
                    {
                        instance = new XmsFactoryFactoryImpl();
                        instance.connectionType_ = connectionType;
                        instance.connectionTypeName_ = connectionTypeName;

                        // The factory class of the named connection type must expose a public
                        // static GetInstance with no parameters that returns a
                        // ProviderFactoryFactory; otherwise the call fails and is wrapped below.
                        System.Reflection.MethodInfo m = XMSClasses.GetType(XMSClasses.GetTypeName(instance.connectionTypeName_)).GetMethod("GetInstance");
                        // The named type must expose a public static parameterless GetInstance
                        // returning a ProviderFactoryFactory; it is invoked with a null target and
                        // no arguments.
                        instance.providerFactory_ = (ProviderFactoryFactory)m.Invoke(null, null);
                        factories_.Add(connectionType, instance);
                        instance.providerXmsFactory_ = instance.providerFactory_.XmsFactory;
                    }
                }

      }
      catch (Exception e)
      {
				throw XMSErrUtils.NewException
				(typeof(XMSException), "XMSCC0091", new object[] { connectionTypeName}, e, null);
      }
      finally
      {
				if(tc.EntryEnabled)
					Tr.Exit(tc, "GetClientFactory(String)");
      }

      return instance;
    }

    public override IConnectionFactory CreateConnectionFactory() 
    {
      IConnectionFactory result = null;

		if(tc.EntryEnabled)
			Tr.Entry(tc, "CreateConnectionFactory()");

      try 
      {
				// There is no catch here, so provider exceptions reach the caller unwrapped; the
				// finally block only traces the exit.
				result = providerXmsFactory_.CreateConnectionFactory();

      } 
      finally 
      {
				if(tc.EntryEnabled)
					Tr.Exit(tc, "CreateConnectionFactory()");
      }

      return result;
    }

		public override IDestination CreateQueue(string name) 
		{
			IDestination result = null;

			if(tc.EntryEnabled)
				Tr.Entry(tc, "CreateQueue(String)");

			try 
			{
				result = providerXmsFactory_.CreateQueue(name);
				// Every queue made here gets admin object type 33, while topics get 34, so the two
				// kinds can be told apart by this property.
				result.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", 33);
			}
			finally 
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "CreateQueue(String)");
			}
			return result;
		}

		public override IDestination CreateTopic(string name) 
		{
			IDestination result = null;

			if(tc.EntryEnabled)
				Tr.Entry(tc, "CreateTopic(String)");

			try 
			{
				result = providerXmsFactory_.CreateTopic(name);
				result.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", 34);
			}
			finally 
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "CreateTopic(String)");
			}
			return result;
		}
                public virtual ProviderFactoryFactory ProviderFactoryFactory
                {
                        get { return providerFactory_; }
                }

                protected internal virtual ProviderMessageFactory ProviderMessageFactory
                {
                        get { return providerFactory_.MessageFactory; }
                }

                protected internal virtual ProviderMetaData ProviderMetaData
                {
                        get { return providerFactory_.MetaData; }
                }

                public int ConnectionType
                {
                        get { return connectionType_; }
                }

                public string ConnectionTypeName
                {
                        get { return connectionTypeName_; }
                }

                public override IConnectionMetaData MetaData
                {
                        // The cast throws InvalidCastException if the provider's metadata object
                        // does not implement IConnectionMetaData.
                        get { return (IConnectionMetaData)ProviderMetaData; }
                }
    }
}
