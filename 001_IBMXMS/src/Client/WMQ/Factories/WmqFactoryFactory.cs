/*
 * Supplies the WMQ provider's factory objects to the XMS layer. The static constructor creates the
 * shared XMS and message factories once, before the type is first used, and the XmsFactory and
 * MessageFactory properties return those same objects from every instance. GetInstance creates one
 * WmqFactoryFactory on its first call and returns that instance afterwards.
 * CreateProviderConnectionFactory and CreateProviderDestination build a new object from the given
 * property context on each call. Capabilities fills its feature table on first use and shares it
 * among all callers.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ.Factories
{
    public class WmqFactoryFactory : ProviderFactoryFactory
    {
        #region internal


        /// <summary>
        /// Every Entry and Exit call in this class goes through this trace component; the
        /// EntryEnabled checks skip building trace arguments when tracing is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqFactoryFactory), "XmsFactories", "amqmxmsstd.NLS.CWSMQMessages");


        #endregion internal




        #region private


        /// <summary>
        /// Stays null until the first Capabilities call builds the table, which is then reused.
        /// </summary>
        private static Hashtable capabilities = null;

        private static ProviderMatchSpace providerMatchSpace = null;
        private static ProviderFactoryFactory factoryFactory;

        /// <summary>
        /// The name of a Connection property to force the TransportType to CLIENT
        /// </summary> 
        
        public const String forceClientProperty = "XMSC_WMQ_FORCEALLOWCLIENTCONNECTION";
       
        public const String overrideProviderVersion = "XMSC_WMQ_OVERRIDEPROVIDERVERSION";


        #endregion private
        /// <summary>
        /// Static constructor that registers this class to be used
        /// as the default provider.
        /// </summary>
        static WmqFactoryFactory()
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "WmqFactoryFactory_ctor(static)");


            // The static constructor runs once before the type is first used, so both factories
            // exist before any property or GetInstance call.
            providerXmsFactory = new WmqXmsFactory();
            providerMessageFactory = new WmqMessageFactory();
            if (tc.EntryEnabled) Tr.Exit(tc, "WmqFactoryFactory_ctor(static)");

        }


        /// <summary>
        /// Constructor for this class
        /// </summary>
        public WmqFactoryFactory()
        {
            // The instance constructor only traces; all shared state lives in static fields, so
            // every instance returns the same factories.
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqFactoryFactory_ctor()", null);

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqFactoryFactory_ctor()", null);
        }



        //********************************************************

        //
        // Overriden methods


        /// <summary>
        /// Returns the ProviderXmsFactory abstract factory object for this implementation
        /// </summary>
        public override ProviderXmsFactory XmsFactory
        {

            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "XmsFactory.get()");

                if (tc.EntryEnabled) Tr.Exit(tc, "XmsFactory.get()");
                return providerXmsFactory;
            }

        }

        /// <summary>
        /// Returns the ProviderMessageFactory abstract factory object for this implementation
        /// </summary>
        public override ProviderMessageFactory MessageFactory
        {

            get
            {
                return providerMessageFactory;
            }

        }

        /// <summary>
        /// Returns the ProviderMetaData object for this implementation
        /// </summary>
        public override ProviderMetaData MetaData
        {
            get
            {
                // Each get builds a new metadata object rather than caching one.
                return new WmqMetaData("7.0.0.0");
            }
        }

        /// <summary>
        /// Returns the ProviderFactoryFactory object for this implementation
        /// </summary>
        /// <returns>The ProviderFactoryFactory object for this implementation</returns>
        public static ProviderFactoryFactory GetInstance()
        {
            if (tc.EntryEnabled)  Tr.Entry(tc, "GetInstance()" );
            // The instance is created on the first request and reused on every later call.
            if (factoryFactory == null)
            {
                factoryFactory = new WmqFactoryFactory();
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetInstance()"  );
            return factoryFactory;
        }

        public virtual Hashtable Capabilities()
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "Capabilities()");

                // Only the first call fills the table. The Synchronized wrapper serialises writes
                // from several threads, and a change made through the returned table is seen by
                // every later caller.
                if (capabilities == null)
            {
                capabilities = Hashtable.Synchronized(new Hashtable());
                capabilities["XMSC_CAPABILITY_TRANSACTIONS_LOCAL"] = true;
                capabilities["XMSC_CAPABILITY_ASF"] = true; // ASF support
                capabilities["XMSC_CAPABILITY_POINT_TO_POINT"] = true;

                capabilities["XMSC_CAPABILITY_PUBLISH_SUBSCRIBE"] = true;
                /* Username/password support */
                capabilities["XMSC_CAPABILITY_USERNAME_PASSWORD"] = true;
                
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Capabilities()");

                return capabilities;

        }



        public override ProviderMatchSpace MatchSpace()
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "MatchSpace()");


            if (tc.EntryEnabled) Tr.Exit(tc, "MatchSpace()");

            return providerMatchSpace;
        }

        public override ProviderConnectionFactory CreateProviderConnectionFactory(XmsPropertyContext properties)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderConnectionFactory(XmsPropertyContext)");

            // A new connection factory is built on every call from the given property context.
            WmqConnectionFactory factory = new WmqConnectionFactory(properties);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderConnectionFactory(XmsPropertyContext)");

            return factory;


        }

        public override ProviderDestination CreateProviderDestination(int destType, String name, XmsPropertyContext properties)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderDestination(destType,name,properties)");

            // destType and name are passed unchanged to the WmqDestination constructor along with
            // the properties, and a new destination is returned on each call.
            WmqDestination dest = new WmqDestination(destType, name, properties);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderDestination(destType,name,properties)");
            return dest;

        }

    }

}
