/*
 * Exposes fixed version and provider metadata for a connection, both through typed properties and
 * through lookup by property name. The constructor fills a synchronized hashtable with seven
 * constant values. It also registers accessor mappings so that a property name can be answered by
 * a typed getter. GetObjectProperty tries those mappings first and falls back to the hashtable.
 * The metadata is read-only, because any attempt to set a property throws.
 */
using System.Collections;
using System;

using IBM.XMS.Core;

namespace IBM.XMS.Impl {
    internal class ConnectionMetaData : PropertyContext,
                                        IConnectionMetaData {

        /// <summary>
        /// Set once in the constructor; its only effect is to decide which JMSX property names are
        /// reported.
        /// </summary>
        private ConnectionType connType_ = 0;
        private Hashtable properties_ = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Starts as an empty array, so a connection that is not WPM gets an enumerator with no
        /// items.
        /// </summary>
        private String[] supportedJMSXProps_ = new String[0];

        /// <summary>Map of property names to accessors</summary>
        protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

        public ConnectionMetaData(ConnectionType connType) {
            connType_ = connType;

            // Add all of our properties into the hashtable container.
            properties_.Add("XMSC_JMS_MAJOR_VERSION", 1);
            // Values are stored as boxed Int32 or String, and the getters below unbox them with a
            // direct cast, so each entry must keep that exact type; storing a long here, for
            // example, would make the Int32 cast throw.
            properties_.Add("XMSC_JMS_MINOR_VERSION", 1);
            properties_.Add("XMSC_JMS_VERSION", "1.1");
            properties_.Add("XMSC_PROVIDER_NAME", "IBM");
            properties_.Add("XMSC_MAJOR_VERSION", 1);
            properties_.Add("XMSC_MINOR_VERSION", 1);
            properties_.Add("XMSC_VERSION", "1.1");

            // register all the accessor methods
            propAccessors.AddMapping(this, "XMSC_JMS_MAJOR_VERSION", "MajorVersion", typeof(Int32));
            // These mappings pair each property name with a getter on this object and its expected
            // type; GetObjectProperty consults them before the hashtable.
            propAccessors.AddMapping(this, "XMSC_JMS_MINOR_VERSION", "MinorVersion", typeof(Int32));
            propAccessors.AddMapping(this, "XMSC_JMS_VERSION", "ProviderVersion", typeof(String));
            propAccessors.AddMapping(this, "XMSC_PROVIDER_NAME", "ProviderName", typeof(String));
            propAccessors.AddMapping(this, "XMSC_MAJOR_VERSION", "ProviderMajorVersion", typeof(Int32));
            propAccessors.AddMapping(this, "XMSC_MINOR_VERSION", "ProviderMinorVersion", typeof(Int32));
            propAccessors.AddMapping(this, "XMSC_VERSION", "Version", typeof(String));

            // Only WPM connections report the five JMSX names; any other type keeps the empty
            // array.
            if (connType_ == ConnectionType.WPM) {
                supportedJMSXProps_ = new String[]{ "JMSXUserID",
                                                    "JMSXDeliveryCount",
                                                    "JMSXAppID",
                                                    "JMSXGroupID",
                                                    "JMSXGroupSeq"
                                                  };
            }
        }

        public override Object GetObjectProperty(String name) {
            CheckPropName(name, "GetObjectProperty");
            Object retVal = null;

            // First we will use our accessor which is an enhancement to IPropertyContext.
            // If this fails, we will use our generic method and hit the hashtable.
            if (!(propAccessors.ExecuteGet(name, out retVal))) {
                // Hashtable returns null for an absent key, so a name that matches neither a
                // mapping nor a stored value yields null instead of an exception.
                retVal = properties_[name];
            }
            return retVal;
        }

        public override void SetObjectProperty(String name,
                                         Object value) {
            // The metadata is fixed after construction, so every write is refused whatever the
            // name.
            throw new System.NotSupportedException("ConnectionMetaData.SetObjectProperty():" + name);
        }

        // -------------------- IConnectionMetaData Interface -------------------

        public String Version {
            get {
                return (String)properties_["XMSC_JMS_VERSION"];
            }
        }

        public Int32 MajorVersion {
            get {
                return (Int32)properties_["XMSC_JMS_MAJOR_VERSION"];
            }
        }

        public Int32 MinorVersion {
            get {
                return (Int32)properties_["XMSC_JMS_MINOR_VERSION"];
            }
        }

        public String ProviderName {
            get {
                return (String)properties_["XMSC_PROVIDER_NAME"];
            }
        }

        public String ProviderVersion {
            get {
                return (String)properties_["XMSC_VERSION"];
            }
        }

        public Int32 ProviderMajorVersion {
            get {
                return (Int32)properties_["XMSC_MAJOR_VERSION"];
            }
        }

        public Int32 ProviderMinorVersion {
           get {
                return (Int32)properties_["XMSC_MINOR_VERSION"];
            }
        }

        /// <summary>
        /// Yields the five JMSX names for a WPM connection and nothing for any other type.
        /// </summary>
        public IEnumerator JMSXPropertyNames {
            get {
                if (supportedJMSXProps_ == null)
                    return null;
                else
                    return (IEnumerator)supportedJMSXProps_.GetEnumerator();
            }
        }

        // --End----------------- IConnectionMetaData Interface -------------------
    }  // End of class ConnectionMetaData
}  // End of namespace
