using System;
using System.Collections;
using System.Collections.Generic;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Admin;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// This class is intended to provide the implementation to dynamically create a
    /// specific implementation of the ConnectionFactory interface 
    /// </summary>
    class WmqFactoryFactoryImpl : XMSFactoryFactoryImpl
    {
        /// <summary>
        /// Registered in the initializer before instance_, because the private constructor traces
        /// through tc.
        /// </summary>
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqFactoryFactoryImpl),
            "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Created eagerly by the type initializer, so a failing constructor surfaces as a
        /// TypeInitializationException when the type is first used.
        /// </summary>
        protected static WmqFactoryFactoryImpl instance_ = new WmqFactoryFactoryImpl();

        /// <summary>
        /// Simple Mappings for types/classes
        /// </summary>
        static private Hashtable typeMappings_ = new Hashtable();

        /// <summary>
        /// Constructor : must be declared private as per the
        /// requirements of the singleton pattern
        /// </summary>
        private WmqFactoryFactoryImpl()
        {
            // Try to obtain the Destination encoding Utility object
            try
            {
                destUtils_ = MsgDestEncodingUtils.GetInstance(ConnectionType.WMQ);
                destCreator_ = new URIDestinationCreator(ConnectionType.WMQ);
                connMetaData_ = new ConnectionMetaData(ConnectionType.WMQ);
                connType_ = ConnectionType.WMQ;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ERROR: failed to initialise destEncodingUtils: " + xmse);
                }
                // The trace is written before rethrowing, because the wrapped exception may only
                // appear inside a type-initialization failure.
                throw new Exception("Failed to initialize MsgDestEncodingUtils", xmse);
            }

        }

        static WmqFactoryFactoryImpl()
        {
            if (tc.DebugEnabled)
            {
                Tr.Debug(
                    tc,
                    "@(#) 1.7 clients/dotnetclient/src/code/XmsImpl/Impl/WmqFactoryFactoryImpl.cs, netClient, nn00 09/11/11 09:49:51");
            }
        }

        /// <summary>
        /// This is used to return a full implementation
        /// </summary>
        public static XMSFactoryFactoryImpl Instance
        { // singleton pattern
            get
            {
                return WmqFactoryFactoryImpl.instance_;
            }
        }

        /// <summary>
        /// Return an instance of a class given an admin object referece.
        /// </summary>
        /// <returns></returns>
        public new static Object GetObject(Reference refObj)
        {
            Object o = null;

            // Used cached mapping for speed.
            String classNname = refObj.ClassName;
            // Only class names present in typeMappings_ get an object; a null mapped value means
            // the class name is used as is.
            if (!typeMappings_.ContainsKey(classNname))
            {
                return null;
            }
            if (typeMappings_[refObj.ClassName] != null)
            {
                classNname = (String)typeMappings_[refObj.ClassName];
            }

            //Get Class but only Interface if required
            Type type = XMSClasses.GetType("IBM.XMS.Client.WMQ", classNname);
            if (type != null)
            {
                if (type.GetInterface("IBM.XMS.IPropertyContext") != null)
                {
                    // Built with a non-public parameterless constructor, so the type must declare
                    // one; otherwise GetConstructor returns null and Invoke throws.
                    IPropertyContext o2 = (IPropertyContext)type.GetConstructor(
                          System.Reflection.BindingFlags.Instance |
                          System.Reflection.BindingFlags.Public |
                          System.Reflection.BindingFlags.NonPublic, null,
                          System.Type.EmptyTypes, null).Invoke(null);

                    if (o2 != null)
                    {
                        // We have to consider the massive hack that is the type. This is 
                        // because only a MTConnectionFactory que can have its transmission mode set.
                        Core.ConnectionType cType = Core.ConnectionType.WMQ;
                        if (o2 is IConnectionFactory)
                        {
                            if (refObj.Properties.ContainsKey("TRAN"))
                            {
                                Object tran = refObj.Properties["TRAN"];
                                // A TRAN key with neither string nor int value counts as 2; a
                                // string that is not a number makes Convert throw.
                                int tranVal = 2;
                                if (tran is string)
                                {
                                    tranVal = Convert.ToInt32((string)tran);
                                }
                                else if (tran is int)
                                {
                                    tranVal = (int)tran;
                                }
                                // With transport 2 no object is returned, and a null comes back to
                                // the caller.
                                if (tranVal == 2)
                                {
                                    // We can't handle creating an instance of IConnectionFactory..
                                    // but we should have sent one thats a specific type!
                                    o2 = null;
                                }
                            }
                        }
                        if (o2 != null)
                        {
                            //OK  set it's properties after converting from Admin Object
                            //parameter value names to XMS parameter name equivalent.

                            IDictionary rProps = (IDictionary)refObj.Properties;

                            // Admin-object property names are mapped to XMS names before being
                            // set; each entry is set separately.
                            foreach (DictionaryEntry d in PropertyMapper.NativeToXms(rProps,
                                      cType,
                                      PropertyMapper.ObjectType.AdminObject,
                                      true))
                            {
                                // Cast to String Used directly as key when setting is yet to be values.
                                o2.SetObjectProperty((String)d.Key, d.Value);
                            }

                            o = (Object)o2;
                        }
                    }
                }
            }

            return o;
        }
    } // End of Class WmqFactoryFactoryImpl
} // end of namespace
