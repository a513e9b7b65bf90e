/*
 * Provides the WMQI singleton factory-factory and turns directory Reference objects into XMS admin
 * objects. The static constructor builds the single instance first. The instance's private
 * constructor fills the inherited destination utilities, destination creator, metadata and
 * connection type for WMQI, and then the static constructor loads the table that maps stored class
 * names to local type names. GetObject looks the reference's class name up in that table and loads
 * the type by name. It builds the object through a constructor taking a ConnectionType, drops
 * connection factories whose TRAN property is not 2, and copies the translated properties onto the
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IBM.XMS.Admin;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    // Summary:
    //      Implementation of the <see cref="XMSFactoryFactory"/> abstract class.
    internal class WmqiFactoryFactoryImpl : XMSFactoryFactoryImpl
    {
        /// <summary>
        /// The static field initializer runs before the static constructor body, so the private
        /// constructor can already test tc.DebugEnabled.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiFactoryFactoryImpl),"XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        //*************************************************************************************//
        // Static variables.
        //*************************************************************************************//
        protected static WmqiFactoryFactoryImpl instance_;
        /// <summary>
        /// Maps class names stored in a directory Reference to local type names. The static
        /// constructor fills it once, and afterwards only GetObject reads it.
        /// </summary>
        private  static Hashtable typeMappings_;

        //*************************************************************************************//
        // Static Constructors
        //*************************************************************************************//
        static WmqiFactoryFactoryImpl() 
        {
            // Create the instance
            instance_ = new WmqiFactoryFactoryImpl() ;
            // The table must exist before InitializeTypeMappings writes into it. Any exception
            // thrown while building the instance surfaces as a TypeInitializationException on
            // first use of the class.
            typeMappings_ = new Hashtable();

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "@(#) 1.17 clients/dotnetclient/src/code/XmsImpl/Impl/WmqiFactoryFactoryImpl.cs, netClient, nn00 09/03/09 15:55:02");
            }

            InitializeTypeMappings();
        }

        //*************************************************************************************//
        // Constructor
        //*************************************************************************************//
        private WmqiFactoryFactoryImpl()
        {
            try 
            {
                // Fills the inherited fields that XMSFactoryFactoryImpl hands out, such as
                // DestEncodingUtils and MetaData, all for WMQI.
                destUtils_ = MsgDestEncodingUtils.GetInstance(ConnectionType.WMQI);
                destCreator_ = new URIDestinationCreator(ConnectionType.WMQI);
                connMetaData_ = new ConnectionMetaData(ConnectionType.WMQI);
                connType_ = ConnectionType.WMQI;

            } 
            catch (XMSException xe) 
            {
                // Only an XMSException is wrapped into a plain Exception here; other exception
                // types pass through unchanged.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ERROR: failed to initialise destEncodingUtils: " + xe);

                // rethrow this as a runtime exception - we cannot handle it
                throw new Exception("Failed to initialize MsgDestEncodingUtils", xe);
            }
        }

        //*************************************************************************************//
        // INSTANCE METHODS
        //*************************************************************************************//

        public static XMSFactoryFactoryImpl Instance
        {
            get {
               return instance_;
            }
        }

        private static void InitializeTypeMappings()
        {
            typeMappings_["com.ibm.mq.jms.MQConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXAConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQTopicConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXATopicConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQQueueConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXAQueueConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            // Only this topic class has a mapping; any other class name falls through to
            // Type.GetType unchanged.
            typeMappings_["com.ibm.mq.jms.MQTopic"] = "IBM.XMS.Impl.TopicMQRTTSyncImpl";
        }

        // Summary:
        //      Converts a reference retrieved form a directory to an object.
        // Detailed Description:
        //      To convert a reference to an object, the classout package for the 
        //      specified reference is loaded (client and factoryClass), and the
        //      object is re-created.
        // Input Parameters:
        //      refObj -- Reference object.
        // Returns:
        //      Output object.
        //
        public static Object GetObject(Reference refObj)
        {
            Object obj = null ;

            string className = refObj.ClassName ;
            // A class name with no entry is used as it stands. A null ClassName makes the
            // Hashtable indexer throw ArgumentNullException.
            if (typeMappings_[refObj.ClassName] != null)
                className = (string)typeMappings_[refObj.ClassName] ;

            // Load class
            Type t = Type.GetType(className) ;

            // Type.GetType returns null for a name it cannot resolve, and the method then returns
            // null. A type that does not derive from PropertyContext also yields null.
            if((t != null) && t.IsSubclassOf(typeof(PropertyContext))) 
            {
                // Creates the object through a constructor, public or not, that takes one
                // ConnectionType argument, and passes WMQI.
                PropertyContext res = (PropertyContext)t.GetConstructor(
                        System.Reflection.BindingFlags.Instance 
                        | System.Reflection.BindingFlags.Public  
                        | System.Reflection.BindingFlags.NonPublic, null, 
                        new System.Type[] {typeof(ConnectionType)}, 
                        null).Invoke(new object[] {ConnectionType.WMQI});

                if(res != null)
                {
                    ConnectionType connType = ConnectionType.WMQI ;

                    if (res is ConnectionFactory)
                    {
                        // A connection factory is kept only when TRAN is absent or equals 2. TRAN
                        // "2" or 2 keeps it, and TRAN "1" makes the method return null. A
                        // non-numeric string throws from Convert.ToInt32, and a value of any other
                        // type leaves xaValue at 2.
                        if (refObj.Properties.ContainsKey("TRAN"))
                        {
                            object o = refObj.Properties["TRAN"];
                            int xaValue = 2;
                            if (o is System.String)
                            {
                                xaValue = Convert.ToInt32((string)o);
                            }
                            else if (o is Int32)
                            {
                                xaValue = (int)o;
                            }
                            
                            if (xaValue != 2)
                                res = null;
                        }
                    }

                    // Add properties to new object
                    if (res != null)
                    {
                        // Translates the reference's native property names and values into XMS
                        // ones for an admin object on a WMQI connection; each pair is then applied
                        // through SetObjectProperty.
                        IDictionary xmsProps = 
                                        PropertyMapper.NativeToXms(refObj.Properties,
                                                                    connType,
                                                                    PropertyMapper.ObjectType.AdminObject,
                                                                    true) ;

                        foreach (DictionaryEntry de in xmsProps)
                        {
                            res.SetObjectProperty((string)de.Key, de.Value);
                        }
                    }
                }
                
                // res is null here when the TRAN check rejected a connection factory.
                obj = res;
            }
           
            return obj ;
        }
    }
}
