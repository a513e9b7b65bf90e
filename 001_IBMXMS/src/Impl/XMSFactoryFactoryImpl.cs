using System;
using System.Collections;
using System.Reflection;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	// Summary:
    //		Implementation of the <see cref="XMSFactoryFactory"/> abstract class.
	// Version:			DOTNET_FIRST
	internal class XMSFactoryFactoryImpl : XMSFactoryFactory 
	{
		private static readonly TraceComponent tc =	Tr.Register(typeof(XMSFactoryFactoryImpl), 
                                                                       "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");


		protected IConnectionMetaData connMetaData_;
		protected IMessageDestEncodingUtils destUtils_;

		protected URIDestinationCreator destCreator_;

		protected ConnectionType connType_;

		// Summary:
		//		Gets an instance of XMSFactoryFactory.
		// Input Parameters:
		//		connType -- Specifies the type of connection.
		// Return Value:
		//		XMSFactoryFactory.
		// Version:			DOTNET_FIRST
		public static XMSFactoryFactory GetInstance(ConnectionType connType)
		{
			// Each type returns the single shared instance of its subclass; any other
			// ConnectionType throws NotSupportedException.
			switch(connType) 
			{
				case ConnectionType.WPM: 
					return WpmFactoryFactoryImpl.Instance ;
				case ConnectionType.WMQI: 
					return WmqiFactoryFactoryImpl.Instance ;
				case ConnectionType.WMQ: 
					return WmqFactoryFactoryImpl.Instance ;
				default: 
					throw new NotSupportedException("Connection type "+connType.ToString()+" not supported.");
			}
		}

		// Summary:
		//		Creates a message factory.
		// Return Value:
		//		MessageFactory -- Message Factory created.
		// Version:			DOTNET_FIRST
		public IMessageFactory CreateMessageFactory()
		{			
			return MsgFactory.Instance ;
		}

        // Summary:     
        //      Gets DestEncodingUtils object
        // Version: DOTNET_FIRST
		internal virtual IMessageDestEncodingUtils DestEncodingUtils
        {
			get
			{
				return destUtils_ ;
			}
		}

        // Summary:     
        //      Gets MetaData object
        // Version: DOTNET_FIRST
        public override IConnectionMetaData MetaData
        {
            get
            {
                return connMetaData_;
            }
        }


        // Summary:     
        //      Returns a ConnectionFactory object for this type of connection
        // Version: DOTNET_PUBLISH
        public override IConnectionFactory CreateConnectionFactory()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateConnectionFactory");

            IConnectionFactory rc = null ;

            if (connType_ == ConnectionType.WMQ)
            {
                // The WMQ factory is loaded by name from its own assembly; if it cannot be found
                // or lacks IConnectionFactory, null is returned rather than an exception.
                Type t = XMSClasses.GetType("IBM.XMS.Client.WMQ", "IBM.XMS.Client.WMQ.Factories.WmqConnectionFactory");

                if ((t != null) && (t.GetInterface("IBM.XMS.IConnectionFactory") != null))
                {
                    rc = (IConnectionFactory)t.GetConstructor(
                        System.Reflection.BindingFlags.Instance 
                        | System.Reflection.BindingFlags.Public  
                        | System.Reflection.BindingFlags.NonPublic, null, 
                        new System.Type[] {}, 
                        null).Invoke(new object[] {});
                }
            }
            else
            {
                rc = new ConnectionFactory(connType_);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateConnectionFactory");

            return rc;
        }

        // Summary:     
        //      This method creates and returns a queue.
        // Input Parameters:
        //      name    -- The name of the queue.
        // Return Value:
        //      When this method is successful, it returns a Queue object.
        // Exceptions:
        //      XMSException        -- Generic XMS exception.  Possible reasons:
        //                             1) Failure to instantiate the destination.  
        //                             2) name is a NULL string
        //                             3) name is 0 length string.
        //                             4) name is just "queue://"
        //                             5) name starts with "topic://"
        // Version: DOTNET_FIRST
        public override IDestination CreateQueue(string name)
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CreateQueue()");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateQueue(): name = " + name);

                // Null, empty and a bare prefix are tested before trimming, so a name of only
                // spaces passes this check and is trimmed afterwards.
                if ((name == null) || (name == "") || (name == "queue://"))
                {
                    throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                                   "INVALID_VALUE_CWSIA0003",
                                                   new object[]{"Queue name", name},
                                                   null,
                                                   this, tc);
                }

                if (name.StartsWith("topic://"))
                {
                    throw XMSErrUtils.NewException( typeof(InvalidDestinationException),
                                                    "MALFORMED_DESCRIPTOR_CWSIA0047",
                                                    new object[]{"Queue", name},
                                                    null,
                                                    this, tc);
                }

                name = name.Trim();

                IDestination dest = destCreator_.CreateDestinationFromString(name, "QUEUE");
                
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateQueue(): Returns Queue: " + dest);

                return dest;
            }
            finally
            {
                // Exit trace is written in finally so it pairs with the entry trace even when
                // validation throws.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateQueue()");
            }
        }


        // Summary:     
        //      This method creates and returns a topic.
        // Input Parameters:
        //      name    -- The name of the topic.
        // Return Value:
        //      When this method is successful, it returns a Topic object.
        // Exceptions:
        //      XMSException        -- Generic XMS exception.  Possible reasons:
        //                             1) Failure to instantiate the destination.  
        //                             2) name is a NULL string
        //                             3) name is 0 length string.
        //                             4) name is just "topic://"
        //                             5) name starts with "queue://"
        // Version: DOTNET_FIRST
        public override IDestination CreateTopic(string name)
        {
            try {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CreateTopic()");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateTopic(): name = " + name);

                if ((name == null) || (name == "") || (name == "topic://"))
                {
                    throw XMSErrUtils.NewException( typeof(InvalidDestinationException),
                                                    "INVALID_VALUE_CWSIA0003",
                                                    new object[]{"Topic name", name}, null,
                                                    this, tc);

                }

                if (name.StartsWith("queue://"))
                {
                    throw XMSErrUtils.NewException( typeof(InvalidDestinationException),
                                                    "MALFORMED_DESCRIPTOR_CWSIA0047",
                                                    new object[]{"Topic", name}, null,
                                                    this, tc);

                }

                name = name.Trim();

                IDestination dest = (IDestination)destCreator_.CreateDestinationFromString(name, "TOPIC");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateTopic(): Returns Topic: " + dest);

                return dest;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateTopic()");
            }
        }

    }
}
