using System;
using System.Collections;
using System.Diagnostics;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Property context over a caller-supplied Hashtable, plus static tables that translate
    /// property names and values between XMS and each native back end. The tables are built once in
    /// the static constructor and only read afterwards.
    /// </summary>
    class PropertyMapper : PropertyContext
    {
        private Hashtable propertiesToMap;

        //CLASS VARIABLES
        private static TraceComponent tc = Tr.Register(typeof(PropertyMapper), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Defines valid types of property.
        /// </summary>
        public enum ObjectType
        {
            AdminObject,
            DestinationURI
        }

        #region static initialization
        /// <summary>
        /// C# runs the static field initializers before this body, so the six PropertyMapping
        /// objects exist before they are filled here. Every mapping is complete before any static
        /// conversion method can run.
        /// </summary>
        static PropertyMapper()
        {
            MakeSibToXmsMapForAdminObject();
            MakeSibToXmsMapForDestinationURI();
            MakeWmqiToXmsMapForAdminObject();
            MakeWmqiToXmsMapForDestinationURI();
            MakeWmqToXmsMapForAdminObject();
            MakeWmqToXmsMapForDestinationURI();
        }
        #endregion static initialization
        //This class is created to map properties from one type of connection to XMS.
        //ie. for mapping SIB specific properties to XMS properties and vice versa
        internal class PropertyMapping
        {

            #region Fields

            //this class would encapsulate all the mappings required for one connection type and one object type,
            //for mapping various properties for that connection type and object type to XMS properties and vice versa.
            //the entries at one index of the lists hold the mapping of one property,
            //ie. the map from XMS name to native name, XMS value to native value, and XMS type to native type.

            private ArrayList xmsNames = new ArrayList();
            /// <summary>
            /// The five lists are parallel: index i in each describes the same property. AddMap is
            /// the only place that adds to them, and it appends to all five or to none, so the
            /// indexes stay aligned.
            /// </summary>
            private ArrayList nativeNames = new ArrayList();
            private ArrayList valueMaps = new ArrayList();
            private ArrayList xmsTypes = new ArrayList();
            private ArrayList nativeTypes = new ArrayList();

            #endregion Fields

            #region Methods

            /// <summary>
            /// this is used to define the maping for a property
            /// </summary>
            /// <param name="xmsName">name of the property in XMS</param>
            /// <param name="nativeName">name of the property in the native protocol</param>
            /// <param name="valueMap">mapping from XMS values to native values</param>
            /// <param name="xmsType">data type of the property in XMS</param>
            /// <param name="nativeType">data type of the property in the native protocol</param>
            internal bool AddMap(string xmsName, string nativeName, ValueMapping valueMap, Type xmsType, Type nativeType)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "AddMap");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "AddMap(): xmsName = " + xmsName);
                    Tr.Debug(tc, "AddMap(): nativeName = " + nativeName);
                    Tr.Debug(tc, "AddMap(): valueMap = " + ((valueMap == null) ? "null" : "provided"));
                    Tr.Debug(tc, "AddMap(): xmsType = " + ((xmsType == null) ? null : xmsType.ToString()));
                    Tr.Debug(tc, "AddMap(): nativeType = " + ((nativeType == null) ? null : nativeType.ToString()));
                }

                bool added = false;
                // A mapping with any null name or type is dropped and false is returned. The value
                // map alone may be null, which means the value passes through unchanged.
                if (xmsName != null && nativeName != null && xmsType != null && nativeType != null)
                {
                    xmsNames.Add(xmsName);
                    nativeNames.Add(nativeName);
                    valueMaps.Add(valueMap);
                    xmsTypes.Add(xmsType);
                    nativeTypes.Add(nativeType);
                    added = true;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "AddMap");
                return added;
            }

            /// <summary>
            /// Convert native property values to XMS property values - input is a native (name,value) pair
            /// </summary>
            /// <param name="nativeEntry">native (name,value) pair</param>
            /// <returns>XMS (name,value) pair</returns>
            internal DictionaryEntry NativeToXms(DictionaryEntry nativeEntry)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NativeToXms");

                object xmsKey = nativeEntry.Key;
                object xmsValue = nativeEntry.Value;

                // IndexOf returns the first match. If a name was registered twice, the earliest
                // registration decides the translated name and value map, and later entries are
                // never reached.
                int propertyIndex = nativeNames.IndexOf(nativeEntry.Key);

                if (propertyIndex != -1)
                {
                    //if the name was found in the mapping, the equivalent Xms name will be returned
                    xmsKey = xmsNames[propertyIndex];

                    //if there is a mapping for the value - value mapping will only exist for limited
                    //number of properties, so this must be checked for
                    if (xmsValue != null && valueMaps != null && valueMaps[propertyIndex] != null)
                    {
                        //find the mapping equivalent of the value - there should be one
                        object newValue = ((ValueMapping)(valueMaps[propertyIndex])).NativeToXms(nativeEntry.Value);

                        //set the Xms value to the mapping equivalent
                        if (newValue != null) xmsValue = newValue;
                        else if (tc.DebugEnabled) Tr.Debug(tc, "Value was not found in value mapping: " + ((nativeEntry.Value != null) ? nativeEntry.Value.ToString() : ""));
                    }
                }

                //set the Xms name-value map
                DictionaryEntry xmsEntry = new DictionaryEntry(xmsKey, xmsValue);

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Native Entry: " + ((nativeEntry.Key != null) ? nativeEntry.Key.ToString() : "") + " = " + ((nativeEntry.Value != null) ? nativeEntry.Value.ToString() : ""));
                    Tr.Debug(tc, "Xms Entry: " + ((xmsEntry.Key != null) ? xmsEntry.Key.ToString() : "") + " = " + ((xmsEntry.Value != null) ? xmsEntry.Value.ToString() : ""));
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "NativeToXms");
                return xmsEntry;
            }


            /// <summary>
            /// Convert XMS property values to native property values - input is an XMS (name,value) pair
            /// </summary>
            /// <param name="xmsEntry">XMS (name,value) pair</param>
            /// <returns>native (name,value) pair</returns>
            internal DictionaryEntry XmsToNative(DictionaryEntry xmsEntry)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "XmsToNative");

                object nativekey = xmsEntry.Key;
                object nativeValue = xmsEntry.Value;

                // Keys not in the table pass through unchanged, so unknown XMS properties reach
                // the native side under their own names.
                int propertyIndex = xmsNames.IndexOf(xmsEntry.Key);

                if (propertyIndex != -1)
                {
                    //if the name was found in the mapping, the equivalent native name will be returned
                    nativekey = nativeNames[propertyIndex];

                    //if there is a mapping for the value - value mapping will only exist for limited
                    //number of properties, so this must be checked for
                    if (nativeValue != null && valueMaps != null && valueMaps[propertyIndex] != null)
                    {
                        //find the mapping equivalent of the value - there should be one
                        object newValue = ((ValueMapping)(valueMaps[propertyIndex])).XmsToNative(xmsEntry.Value);

                        //set the native value to the mapping equivalent
                        if (newValue != null) nativeValue = newValue;
                        else if (tc.DebugEnabled) Tr.Debug(tc, "Value was not found in value mapping: " + ((xmsEntry.Value != null) ? xmsEntry.Value.ToString() : ""));
                    }

                }

                //set the native name-value map
                DictionaryEntry nativeEntry = new DictionaryEntry(nativekey, nativeValue);

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Xms Entry: " + ((xmsEntry.Key != null) ? xmsEntry.Key.ToString() : "") + " = " + ((xmsEntry.Value != null) ? xmsEntry.Value.ToString() : ""));
                    Tr.Debug(tc, "Native Entry: " + ((nativeEntry.Key != null) ? nativeEntry.Key.ToString() : "") + " = " + ((nativeEntry.Value != null) ? nativeEntry.Value.ToString() : ""));
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "XmsToNative");
                return nativeEntry;
            }

            /// <summary>
            /// get the type of the specified native property
            /// </summary>
            /// <param name="nativePropName">name of the native property</param>
            /// <returns>type of the native property</returns>
            internal Type GetNativeType(string nativePropName)
            {
                int index = nativeNames.IndexOf(nativePropName);
                if (index == -1) return null;
                return (Type)nativeTypes[index];
            }

            /// <summary>
            /// get the type of the specified Xms property
            /// </summary>
            /// <param name="xmsPropName">name of the Xms property</param>
            /// <returns>type of the Xms property</returns>
            internal Type GetXmsType(string xmsPropName)
            {
                int index = xmsNames.IndexOf(xmsPropName);
                if (index == -1) return null;
                return (Type)xmsTypes[index];
            }

            /// <summary>
            /// checks whether the supplied name is for an XMS property
            /// </summary>
            /// <param name="name">name of the property to check for</param>
            /// <returns>true if the name is the name of an XMS property; false otherwise</returns>
            internal bool IsXmsProperty(string name)
            {
                return xmsNames.Contains(name);
            }

            /// <summary>
            /// checks whether the supplied name is for a native property
            /// </summary>
            /// <param name="name">name of the property to check for</param>
            /// <returns>true if the name is the name of a native property; false otherwise</returns>
            internal bool IsNativeProperty(string name)
            {
                return nativeNames.Contains(name);
            }

            #endregion Methods
        }


        //This class is created to map property values from one type of connection to XMS.
        //ie. for mapping SIB specific properties to XMS properties and vice versa
        internal class ValueMapping
        {

            #region Fields

            /// <summary>
            /// Both tables are keyed by ToString of the value, so the boxed int 1 and the string
            /// "1" share one key. The stored value keeps its original type. For example,
            /// NativeToXms("AlwaysOn") returns the int 1.
            /// </summary>
            private Hashtable xmsValueNames = new Hashtable();
            private Hashtable nativeValueNames = new Hashtable();

            #endregion Fields

            #region Methods

            /// <summary>
            /// for this to be used the values supplied must ToString() to a unique value
            /// </summary>
            /// <param name="XmsValue">value in the XMS domain</param>
            /// <param name="NativeValue">equivalent value in the native protocol</param>
            /// <returns>success</returns>
            internal bool AddMap(Object XmsValue, Object NativeValue)
            {
                bool added = false;
                if (XmsValue != null && NativeValue != null)
                {
                    // Hashtable.Add throws if the key already exists, so two XMS values with the
                    // same ToString in one ValueMapping make the static constructor fail. The same
                    // applies to native values on the next line.
                    xmsValueNames.Add(XmsValue.ToString(), NativeValue);
                    nativeValueNames.Add(NativeValue.ToString(), XmsValue);
                    added = true;
                }
                return added;
            }

            /// <summary>
            /// Convert the supplied value from XMS domain value to native value
            /// </summary>
            /// <param name="XmsValue">value from XMS</param>
            /// <returns>equivalent native value</returns>
            internal object XmsToNative(Object XmsValue)
            {
                // Returns null when the value has no mapping. Callers treat null as "keep the
                // original value".
                return xmsValueNames[XmsValue.ToString()];
            }

            /// <summary>
            /// Convert the supplied value from native value to XMS domain value 
            /// </summary>
            /// <param name="NativeValue">value from native</param>
            /// <returns>equivalent XMS value</returns>
            internal object NativeToXms(Object NativeValue)
            {
                return nativeValueNames[NativeValue.ToString()];
            }

            #endregion Methods
        }


        #region Start of mappings
        private static PropertyMapping sibXmsAdminObjectMapping = new PropertyMapping();
        private static PropertyMapping sibXmsDestinationURIMapping = new PropertyMapping();
        private static PropertyMapping wmqiXmsAdminObjectMapping = new PropertyMapping();
        private static PropertyMapping wmqiXmsDestinationURIMapping = new PropertyMapping();
        private static PropertyMapping wmqXmsAdminObjectMapping = new PropertyMapping();
        private static PropertyMapping wmqXmsDestinationURIMapping = new PropertyMapping();


        //Note: The mapping entries for value are not checked to check that they are
        //valid in the native protocol.  This is left up to validatitions in the native component.
        #endregion


        /// <summary>
        /// Constructor for a PropertyMapper holding the given properties.
        /// </summary>
        /// <param name="propertiesToMap">The properties held by this object.</param>
        private PropertyMapper(Hashtable propertiesToMap)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PropertyMapper");

            this.propertiesToMap = propertiesToMap;

            if (tc.EntryEnabled) Tr.Exit(tc, "PropertyMapper");
        }

        #region IXMSPropertyContext Members

        public override object GetObjectProperty(string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty");

            object value = propertiesToMap[name];

            if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): value = " + ((value != null) ? value.ToString() : null));

            if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty");

            return value;

        }

        public override void SetObjectProperty(string name, object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty");

            if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): " + name + " " + ((value != null) ? value.ToString() : null));

            propertiesToMap[name] = value;

            if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty");
        }
        #endregion

        #region Conversions from XMS to SI names and values
        internal static SICoreConnectionProperties XmsToSIConnectionFactoryProperties(Hashtable xmsProps)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsToSIConnectionFactoryProperties");

            PropertyMapper propMapper = new PropertyMapper(xmsProps);

            SICoreConnectionProperties siProps = new SICoreConnectionProperties();

            if (propMapper.PropertyExists("XMSC_CONNECTION_TYPE"))
            {
                propMapper.GetIntProperty("XMSC_CONNECTION_TYPE");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "XmsToSIConnectionFactoryProperties");

            return siProps;
        }
        #endregion Conversions from XMS to SI names and values

        #region Mapping from XMS to native and vice versa
        /// <summary>
        /// Any ObjectType other than AdminObject selects the destination URI table. A connection
        /// type outside the three handled here throws NotSupportedException, and the finally block
        /// still writes the exit trace.
        /// </summary>
        private static PropertyMapper.PropertyMapping GetMapping(ConnectionType connType, ObjectType obType)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetMapping");
                switch (connType)
                {
                    case (ConnectionType.WPM):
                        if (obType == ObjectType.AdminObject) return sibXmsAdminObjectMapping;
                        else return sibXmsDestinationURIMapping;

                    case (ConnectionType.WMQI):
                        if (obType == ObjectType.AdminObject) return wmqiXmsAdminObjectMapping;
                        else return wmqiXmsDestinationURIMapping;

                    case (ConnectionType.WMQ):
                        if (obType == ObjectType.AdminObject) return wmqXmsAdminObjectMapping;
                        else return wmqXmsDestinationURIMapping;

                    default:
                        throw new NotSupportedException("Connection type : " + connType);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetMapping");
            }
        }

        /// <summary>
        /// Converts xms properties from a Hashtable to native properties
        /// </summary>
        /// <param name="xmsProps">XMS properties to convert</param>
        /// <param name="connType">native connection protocol to convert to</param>
        /// <param name="obType">resource object type</param>
        /// <returns>Hashtable of native properties</returns>
        internal static Hashtable XmsToNative(IDictionary xmsProps, ConnectionType connType, PropertyMapper.ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsToNative");

            Hashtable tempNative = new Hashtable();
            PropertyMapper.PropertyMapping mapping = GetMapping(connType, obType);

            //copy the mappings into a hashtable
            foreach (DictionaryEntry xms in xmsProps)
            {
                DictionaryEntry native = mapping.XmsToNative(xms);
                tempNative.Add(native.Key, native.Value);
            }

            //remove weird key-value pair
            switch (connType)
            {
                case (ConnectionType.WPM):
                    //remove 'topicSpace'
                    tempNative.Remove("topicSpace");
                    break;

                case (ConnectionType.WMQI):
                    // If TOP was not present, the indexer reads null and DEST_DISCRIM is still
                    // added with a null value. The same happens for DEST_NAME below when QU is
                    // absent.
                    tempNative["DEST_DISCRIM"] = tempNative["TOP"];
                    tempNative.Remove("TOP");
                    break;

                case (ConnectionType.WMQ):
                    tempNative["DEST_NAME"] = tempNative["QU"];
                    tempNative.Remove("QU");
                    tempNative["DEST_DISCRIM"] = tempNative["TOP"];
                    tempNative.Remove("TOP");
                    break;

                default:

                    break;

            }

            if (tc.EntryEnabled) Tr.Exit(tc, "XmsToNative");

            return tempNative;
        }


        //This method converts the native property set passed in into the equivalent XMS. 
        //If 'removeUnrecognised' is true, it will ignore unrecognised properties and null properties of a primitive native type.
        //This will prevent the XMS connection creation failing at a later time due to null properties. 
        internal static Hashtable NativeToXms(IDictionary nativeProps, ConnectionType connType, PropertyMapper.ObjectType obType, bool removeUnrecognised)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NativeToXms");

            Hashtable tempXms = new Hashtable();

            //retrieve the class for conversion
            PropertyMapper.PropertyMapping mapping = GetMapping(connType, obType);

            //copy the mappings into a hashtable
            foreach (DictionaryEntry native in nativeProps)
            {
                bool setValue = true;

                //if in removeUnrecognised mode, check whether type was not recognised - if so remove the value
                //BUT only if the value is null AND is a primitive type - numbers such as port number could justifiably 
                //be null without the native type being recognised
                if (removeUnrecognised)
                {

                    // && binds tighter than ||. An entry is dropped if it is unrecognised, or if
                    // it is recognised with a null value and a primitive native type.
                    // GetNativeType is only reached for recognised names, so it cannot return null
                    // there. For example, a null PORT (int) is dropped under WMQI, while a null
                    // HOST (string) is kept. Keys must be strings, or the cast throws
                    // InvalidCastException.
                    if (!(mapping.IsNativeProperty((string)native.Key)) || (native.Value == null) && mapping.GetNativeType((string)native.Key).IsPrimitive)
                    {
                        setValue = false;
                    }
                }

                if (setValue)
                {
                    DictionaryEntry xms = mapping.NativeToXms(native);
                    tempXms.Add(xms.Key, xms.Value);
                }
                else if (tc.DebugEnabled) Tr.Debug(tc, "Prop removed (unrecognised or primitive type being set to null): " + (String)native.Key);
            }


            if (tc.EntryEnabled) Tr.Exit(tc, "NativeToXms");

            return tempXms;
        }

        /// <summary>
        /// Translates a single pair with the table only. Unlike the Hashtable overload, it does not
        /// do the topicSpace, QU or TOP renames.
        /// </summary>
        internal static DictionaryEntry XmsToNative(string xmsPropName, object xmsPropValue, ConnectionType connType, PropertyMapper.ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsToNative");

            PropertyMapper.PropertyMapping mapping = GetMapping(connType, obType);
            DictionaryEntry XmsPair = new DictionaryEntry(xmsPropName, xmsPropValue);
            DictionaryEntry nativePair = mapping.XmsToNative(XmsPair);


            if (tc.EntryEnabled) Tr.Exit(tc, "XmsToNative");

            return nativePair;
        }

        internal static DictionaryEntry NativeToXms(string nativePropName, object nativePropValue, ConnectionType connType, PropertyMapper.ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NativeToXms");

            PropertyMapper.PropertyMapping mapping = GetMapping(connType, obType);
            DictionaryEntry nativePair = new DictionaryEntry(nativePropName, nativePropValue);
            DictionaryEntry xmsPair = mapping.NativeToXms(nativePair);

            if (tc.EntryEnabled) Tr.Exit(tc, "NativeToXms");

            return xmsPair;
        }

        /// <summary>
        /// Returns null when the name is not in the table for this connection and object type. For
        /// a name registered twice, the first registration's type is returned.
        /// </summary>
        internal static Type GetNativeType(string nativePropName, ConnectionType connType, PropertyMapper.ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetNativeType");

            PropertyMapper.PropertyMapping mapping = GetMapping(connType, obType);
            Type nativePropType = mapping.GetNativeType(nativePropName);


            if (tc.EntryEnabled) Tr.Exit(tc, "GetNativeType");
            return nativePropType;
        }
        #endregion

        #region Mapping methods - set up static mapping stuff

        private static void MakeSibToXmsMapForAdminObject()
        {
            sibXmsAdminObjectMapping.AddMap("XMSC_PASSWORD", "password", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_USERID", "userName", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("busName", "busName", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID", "clientID", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("durableSubscriptionHome", "durableSubscriptionHome", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TEMP_Q_PREFIX", "temporaryQueueNamePrefix", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TEMP_TOPIC_PREFIX", "temporaryTopicNamePrefix", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_PROVIDER_ENDPOINTS", "providerEndpoints", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_GROUP", "target", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_TRANSPORT_CHAIN", "targetTransportChain", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_MULTICAST_INTERFACE", "multicastInterface", null, typeof(string), typeof(string));

            ValueMapping subscriptionProtocolMapping = new ValueMapping();
            // The native values are SubscriptionProtocol members. Their ToString keys must differ
            // from one another for AddMap to succeed.
            subscriptionProtocolMapping.AddMap(0, SubscriptionProtocol.Unicast);
            subscriptionProtocolMapping.AddMap(1, SubscriptionProtocol.Multicast);
            subscriptionProtocolMapping.AddMap(2, SubscriptionProtocol.UnicastAndMulticast);
            sibXmsAdminObjectMapping.AddMap("multicast", "subscriptionProtocol", subscriptionProtocolMapping, typeof(int), typeof(string));

            ValueMapping targetSignificanceMapping = new ValueMapping();
            targetSignificanceMapping.AddMap("Preferred", "Preferred");
            targetSignificanceMapping.AddMap("Required", "Required");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_SIGNIFICANCE", "targetSignificance", targetSignificanceMapping, typeof(string), typeof(string));

            ValueMapping targetTypeMapping = new ValueMapping();
            targetTypeMapping.AddMap("BusMember", "BusMember");
            targetTypeMapping.AddMap("Custom", "Custom");
            targetTypeMapping.AddMap("ME", "ME");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_TYPE", "targetType", targetTypeMapping, typeof(string), typeof(string));

            ValueMapping connectionProximityMapping = new ValueMapping();
            connectionProximityMapping.AddMap("Bus", "Bus");
            connectionProximityMapping.AddMap("Host", "Host");
            connectionProximityMapping.AddMap("Cluster", "Cluster");
            connectionProximityMapping.AddMap("Server", "Server");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_CONNECTION_PROXIMITY", "connectionProximity", connectionProximityMapping, typeof(string), typeof(string));

            // XMS ints map to native names: 1 is "AlwaysOn", 0 is "AlwaysOff", -2 is "Default" and
            // -1 is "AsConnection".
            ValueMapping readAheadValueMapping = new ValueMapping();
            readAheadValueMapping.AddMap(1, "AlwaysOn");
            readAheadValueMapping.AddMap(0, "AlwaysOff");
            readAheadValueMapping.AddMap(-2, "Default");
            readAheadValueMapping.AddMap(-1, "AsConnection");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_READ_AHEAD", "readAhead", readAheadValueMapping, typeof(int), typeof(string));

            ValueMapping deliveryDelayValueMapping = new ValueMapping();
            deliveryDelayValueMapping.AddMap(45, "AssuredPersistent");

            deliveryDelayValueMapping.AddMap(5, "BestEffortNonPersistent");
            deliveryDelayValueMapping.AddMap(15, "ExpressNonPersistent");
            deliveryDelayValueMapping.AddMap(25, "ReliableNonPersistent");
            deliveryDelayValueMapping.AddMap(35, "ReliablePersistent");

            deliveryDelayValueMapping.AddMap(0, "None");
            // The same ValueMapping instance serves both the non-persistent and persistent
            // properties, so a change here affects both.
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_NON_PERSISTENT_MAP", "nonPersistentMapping", deliveryDelayValueMapping, typeof(int), typeof(string));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_PERSISTENT_MAP", "persistentMapping", deliveryDelayValueMapping, typeof(int), typeof(string));


            //other messaging properties have 1 direct mapping

            sibXmsAdminObjectMapping.AddMap("timeToLive", "timeToLive", null, typeof(long), typeof(long));
            sibXmsAdminObjectMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_INHIBIT_DESTINATION", "inhibitJMSDest", null, typeof(bool), typeof(bool));

            //'topicSpace' is removed from the native values again when converting from XMS to native
            sibXmsAdminObjectMapping.AddMap("topicSpace", "topicSpace", null, typeof(string), typeof(string));
            // On WPM, the XMS DEST_DISCRIM and DEST_NAME become topicName and queueName directly,
            // so the renaming switch has nothing to do for them.
            sibXmsAdminObjectMapping.AddMap("DEST_DISCRIM", "topicName", null, typeof(string), typeof(string));
            sibXmsAdminObjectMapping.AddMap("DEST_NAME", "queueName", null, typeof(string), typeof(string));

            ValueMapping deliveryModeMapping = new ValueMapping();
            deliveryModeMapping.AddMap(-2, "Application");
            deliveryModeMapping.AddMap(1, "NonPersistent");
            deliveryModeMapping.AddMap(2, "Persistent");
            sibXmsAdminObjectMapping.AddMap("deliveryMode", "deliveryMode", deliveryModeMapping, typeof(int), typeof(string));
        }

        private static void MakeSibToXmsMapForDestinationURI()
        {
            sibXmsDestinationURIMapping.AddMap("timeToLive", "timeToLive", null, typeof(long), typeof(long));
            sibXmsDestinationURIMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));
            sibXmsDestinationURIMapping.AddMap("busName", "busName", null, typeof(string), typeof(string));


            ValueMapping deliveryModeValueMapping = new ValueMapping();
            deliveryModeValueMapping.AddMap(-2, "Application");
            deliveryModeValueMapping.AddMap(1, "NonPersistent");
            deliveryModeValueMapping.AddMap(2, "Persistent");
            sibXmsDestinationURIMapping.AddMap("deliveryMode", "deliveryMode", deliveryModeValueMapping, typeof(int), typeof(string));

            ValueMapping readAheadValueMapping = new ValueMapping();
            readAheadValueMapping.AddMap(1, "AlwaysOn");
            readAheadValueMapping.AddMap(0, "AlwaysOff");
            readAheadValueMapping.AddMap(-2, "Default");
            readAheadValueMapping.AddMap(-1, "AsConnection");

            sibXmsDestinationURIMapping.AddMap("XMSC_WPM_READ_AHEAD", "readAhead", readAheadValueMapping, typeof(int), typeof(string));
        }


        private static void MakeWmqiToXmsMapForAdminObject()
        {
            wmqiXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID", "CID", null, typeof(string), typeof(string));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_HOST_NAME", "HOST", null, typeof(string), typeof(string));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_PORT", "PORT", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_LOCAL_ADDRESS", "LA", null, typeof(string), typeof(string));

            ValueMapping tranmap = new ValueMapping();
            // Only XMS 1 is translated, to native 2, and back again. Any other protocol value
            // passes through unchanged in both directions.
            tranmap.AddMap(1, 2);
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_CONNECTION_PROTOCOL", "TRAN", tranmap, typeof(int), typeof(int));

            //note that the unresolved topic name does not exist for the client connections
            wmqiXmsAdminObjectMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(string), typeof(string));

            wmqiXmsAdminObjectMapping.AddMap("priority", "PRI", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("timeToLive", "EXP", null, typeof(long), typeof(long));
            wmqiXmsAdminObjectMapping.AddMap("multicast", "MCAST", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("targetClient", "TC", null, typeof(string), typeof(string));
            wmqiXmsAdminObjectMapping.AddMap("brokerDurSubQueue", "BDSUB", null, typeof(string), typeof(string));
            wmqiXmsAdminObjectMapping.AddMap("brokerVersion", "BVER", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ_QMGR", "BPQM", null, typeof(string), typeof(string));
            wmqiXmsAdminObjectMapping.AddMap("CCSID", "CCS", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("encoding", "ENC", null, typeof(string), typeof(string));
            wmqiXmsAdminObjectMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(int), typeof(int));

            ValueMapping deliveryModeValueMapping = new ValueMapping();
            // This is an identity map. It only has an effect through ToString keying: a string "2"
            // from the native side comes back as the int 2.
            deliveryModeValueMapping.AddMap(-2, -2);
            deliveryModeValueMapping.AddMap(-1, -1);
            deliveryModeValueMapping.AddMap(1, 1);
            deliveryModeValueMapping.AddMap(2, 2);
            wmqiXmsAdminObjectMapping.AddMap("deliveryMode", "PER", deliveryModeValueMapping, typeof(int), typeof(int));
        }

        private static void MakeWmqiToXmsMapForDestinationURI()
        {
            wmqiXmsDestinationURIMapping.AddMap("timeToLive", "expiry", null, typeof(long), typeof(long));
            wmqiXmsDestinationURIMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));
            wmqiXmsDestinationURIMapping.AddMap("multicast", "multicast", null, typeof(int), typeof(int));

            //note that the unresolved topic name does not exist for the client connections
            wmqiXmsDestinationURIMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(string), typeof(string));

            ValueMapping deliveryModeValueMapping = new ValueMapping();
            deliveryModeValueMapping.AddMap(-2, -2);
            deliveryModeValueMapping.AddMap(-1, -1);
            deliveryModeValueMapping.AddMap(1, 1);
            deliveryModeValueMapping.AddMap(2, 2);
            wmqiXmsDestinationURIMapping.AddMap("deliveryMode", "persistence", deliveryModeValueMapping, typeof(int), typeof(int));

        }

        private static void MakeWmqToXmsMapForAdminObject()
        {
            //some initializing stuff
            ValueMapping connectModeValueMapping = new ValueMapping();
            connectModeValueMapping.AddMap(0, 0);
            connectModeValueMapping.AddMap(1, 1);

            ValueMapping deliveryModeValueMapping = new ValueMapping();
            deliveryModeValueMapping.AddMap(-2, -2);
            deliveryModeValueMapping.AddMap(-1, -1);
            deliveryModeValueMapping.AddMap(1, 1);
            deliveryModeValueMapping.AddMap(2, 2);

            ValueMapping scalValueMapping = new ValueMapping();
            scalValueMapping.AddMap(1, 1);
            scalValueMapping.AddMap(0, 0);

            //WEBSPHERE MQ specific stuff
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CONNECTION_MODE", "TRAN", connectModeValueMapping, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID", "CID", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_QUEUE_MANAGER", "QMGR", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_HOST_NAME", "HOST", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PORT", "PORT", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CHANNEL", "CHAN", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("CCSID", "CCS", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RECEIVE_EXIT", "RCX", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RECEIVE_EXIT_INIT", "RCXI", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SECURITY_EXIT", "SCX", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SECURITY_EXIT_INIT", "SCXI", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_EXIT", "SDX", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_EXIT_INIT", "SDXI", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SYNCPOINT_ALL_GETS", "SPAG", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_USE_CONNECTION_POOLING", "UCP", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_POLLING_INTERVAL", "PINT", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RESCAN_INTERVAL", "RINT", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_MSG_BATCH_SIZE", "MBS", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_LOCAL_ADDRESS", "LA", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_CONTROLQ", "BCON", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ", "BPUB", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_SUBQ", "BSUB", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_QMGR", "BQM", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("brokerVersion", "BVER", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_MESSAGE_SELECTION", "MSEL", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PUB_ACK_INTERVAL", "PAI", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_STATUS_REFRESH_INTERVAL", "SRI", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SUBSCRIPTION_STORE", "SUBST", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLEANUP_LEVEL", "CL", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLEANUP_INTERVAL", "CLINT", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SPARSE_SUBSCRIPTIONS", "SSUBS", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_TEMPORARY_MODEL", "TM", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_TEMP_Q_PREFIX", "TQPFX", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLIENT_RECONNECT_TIMEOUT", "CRT", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_CERT_STORES", "SCRL", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_CIPHER_SUITE", "SCPHS", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_FIPS_REQUIRED", "SFIPS", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_PEER_NAME", "SPEER", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_KEY_RESETCOUNT", "SRC", null, typeof(string), typeof(string));


            //generic stuff

            wmqXmsAdminObjectMapping.AddMap("DEST_NAME", "QU", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(string), typeof(string));

            wmqXmsAdminObjectMapping.AddMap("priority", "PRI", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("timeToLive", "EXP", null, typeof(long), typeof(long));
            wmqXmsAdminObjectMapping.AddMap("multicast", "MCAST", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("targetClient", "TC", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("brokerDurSubQueue", "BDSUB", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("brokerVersion", "BVER", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ_QMGR", "BPQM", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("CCSID", "CCS", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("encoding", "ENC", null, typeof(string), typeof(string));
            wmqXmsAdminObjectMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("deliveryMode", "PER", deliveryModeValueMapping, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SHARE_CONV_ALLOWED", "SCALD", scalValueMapping, typeof(int), typeof(int));
        }

        private static void MakeWmqToXmsMapForDestinationURI()
        {
            //some initializing stuff
            ValueMapping deliveryModeValueMapping = new ValueMapping();
            deliveryModeValueMapping.AddMap(-2, -2);
            deliveryModeValueMapping.AddMap(-1, -1);
            deliveryModeValueMapping.AddMap(1, 1);
            deliveryModeValueMapping.AddMap(2, 2);

            //note that all destination specific stuff is mapped to DEST_NAME (instead of QU)
            wmqXmsDestinationURIMapping.AddMap("DEST_NAME", "QU", null, typeof(string), typeof(string));
            wmqXmsDestinationURIMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(string), typeof(string));

            wmqXmsDestinationURIMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));
            wmqXmsDestinationURIMapping.AddMap("timeToLive", "expiry", null, typeof(long), typeof(long));
            wmqXmsDestinationURIMapping.AddMap("multicast", "multicast", null, typeof(int), typeof(int));
            wmqXmsDestinationURIMapping.AddMap("targetClient", "TC", null, typeof(string), typeof(string));
            wmqXmsDestinationURIMapping.AddMap("brokerDurSubQueue", "BDSUB", null, typeof(string), typeof(string));
            wmqXmsDestinationURIMapping.AddMap("brokerVersion", "BVER", null, typeof(int), typeof(int));
            wmqXmsDestinationURIMapping.AddMap("CCSID", "CCS", null, typeof(int), typeof(int));
            wmqXmsDestinationURIMapping.AddMap("encoding", "ENC", null, typeof(string), typeof(string));
            wmqXmsDestinationURIMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(int), typeof(int));
            wmqXmsDestinationURIMapping.AddMap("deliveryMode", "persistence", deliveryModeValueMapping, typeof(int), typeof(int));
        }
        #endregion Mapping methods - set up static mapping stuff

    }
}
