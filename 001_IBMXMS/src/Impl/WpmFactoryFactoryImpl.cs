/*
 * Provides the WPM singleton factory-factory and rebuilds XMS admin objects from directory
 * Reference objects. The static constructor creates the single instance first. The instance's
 * private constructor fills the inherited destination utilities, destination creator, metadata and
 * connection type for WPM. The static constructor then loads the table that maps stored class
 * names to the local ConnectionFactory, Queue, Topic and Destination types. GetObject resolves the
 * reference's class name through that table, loads the type by name and constructs it with
 * ConnectionType.WPM. It then copies every translated property onto it, with no TRAN filter.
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
    internal class WpmFactoryFactoryImpl : XMSFactoryFactoryImpl
    {
        /// <summary>
        /// The static field initializer runs before the static constructor body, so the private
        /// constructor can already test tc.DebugEnabled.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WpmFactoryFactoryImpl),"XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        //*************************************************************************************//
        // Static variables.
        //*************************************************************************************//
        protected static WpmFactoryFactoryImpl instance_;
        /// <summary>
        /// Maps class names stored in a directory Reference to local type names. The static
        /// constructor fills it once, and afterwards only GetObject reads it.
        /// </summary>
        private  static Hashtable typeMappings_;

        //*************************************************************************************//
        // Static Constructors
        //*************************************************************************************//
        static WpmFactoryFactoryImpl() 
        {
            instance_ = new WpmFactoryFactoryImpl();
            // The table must exist before InitializeTypeMappings writes into it. Any exception
            // thrown while building the instance surfaces as a TypeInitializationException on
            // first use of the class.
            typeMappings_ = new Hashtable();

            if (tc.DebugEnabled) {
                Tr.Debug(tc, "@(#) 1.10 clients/dotnetclient/src/code/XmsImpl/Impl/WpmFactoryFactoryImpl.cs, netClient, nn00 09/03/09 15:55:21");
            }

            InitializeTypeMappings();
        }

        //*************************************************************************************//
        // Constructor
        //*************************************************************************************//
        private WpmFactoryFactoryImpl()
        {
            try
            {
                // Fills the inherited fields that XMSFactoryFactoryImpl hands out, such as
                // DestEncodingUtils and MetaData, all for WPM.
                destUtils_ = MsgDestEncodingUtils.GetInstance(ConnectionType.WPM);
                destCreator_ = new URIDestinationCreator(ConnectionType.WPM);
                connMetaData_ = new ConnectionMetaData(ConnectionType.WPM);
                connType_ = ConnectionType.WPM;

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
            // Both the generic interface names and the concrete implementation names map to local
            // types. The generic Destination name maps to Queue, while the concrete destination
            // class maps to Destination.
            typeMappings_["javax.jms.ConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["javax.jms.QueueConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["javax.jms.TopicConnectionFactory"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["javax.jms.Destination"] = "IBM.XMS.Impl.Queue";
            typeMappings_["javax.jms.Queue"] = "IBM.XMS.Impl.Queue";
            typeMappings_["javax.jms.Topic"] = "IBM.XMS.Impl.Topic";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsManagedTopicConnectionFactoryImpl"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsManagedQueueConnectionFactoryImpl"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsManagedConnectionFactoryImpl"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsConnectionFactoryImpl"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsQueueConnectionFactoryImpl"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsTopicConnectionFactoryImpl"] = "IBM.XMS.Impl.ConnectionFactory";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsQueueImpl"] = "IBM.XMS.Impl.Queue";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsTopicImpl"] = "IBM.XMS.Impl.Topic";
            typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsDestinationImpl"] = "IBM.XMS.Impl.Destination";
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
                // ConnectionType argument, and passes WPM.
                PropertyContext res = (PropertyContext)t.GetConstructor(
                        System.Reflection.BindingFlags.Instance 
                        | System.Reflection.BindingFlags.Public  
                        | System.Reflection.BindingFlags.NonPublic, null, 
                        new System.Type[] {typeof(ConnectionType)}, 
                        null).Invoke(new object[] {ConnectionType.WPM});

                // obj is assigned before properties are applied, but an exception from NativeToXms
                // or SetObjectProperty still propagates, so nothing is returned in that case.
                obj = res;

                if(res != null) {
                    // Translates the reference's native property names and values into XMS ones
                    // for an admin object on a WPM connection; each pair is then applied through
                    // SetObjectProperty.
                    IDictionary xmsProps = PropertyMapper.NativeToXms(refObj.Properties,
                                                                      ConnectionType.WPM,
                                                                      PropertyMapper.ObjectType.AdminObject,
                                                                      true) ;

                    foreach (DictionaryEntry de in xmsProps)
                    {
                        res.SetObjectProperty((string)de.Key, de.Value);
                    }
                }
            }
           
            return obj ;
        }
    }
}
