using System;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ.Common
{
    /// <summary>
    /// Metadata/configuration data for the IBM MQSeries XMS.NET Connection Factory.
    /// </summary>
    public class WmqMetaData : ProviderMetaData
    {
        // Tracing support
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMetaData),
                                                                "XmsCommon",
                                                                "amqmxmsstd.NLS.CWSMQMessages");
        private const int REF_MAJOR_VERSION = 1;
        private const int REF_MINOR_VERSION = 0;

        /// <summary>
        /// This list is shared by all instances and is never filled here, so the enumerator it
        /// returns is empty unless other code adds to it.
        /// </summary>
        private static ArrayList XMSPropertyNames
                = ArrayList.Synchronized(new ArrayList(10));
        private static String providerTitle = XMSClasses.GetProviderTitle(XMSClasses.WMQ_FACTORY_ASSEMBLY);

        private int providerMajorVersion;
        private int providerMinorVersion;
        private String providerVersion;

        public WmqMetaData(string providerVersion)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqMetaData_ctor()");
            // Initialize this Meta-data object
            this.providerVersion = providerVersion;
            // The version string is split on '.'. For example, "8.0.0" gives major 8 and minor 0,
            // and "8.1" gives major 8 and minor 1.
            string[] version = providerVersion.Split(new char[] { '.' });
            // A non-numeric part is traced and ignored, so the fields keep whatever was parsed
            // before the failure, and 0 otherwise.
            try
            {
                if (version.Length > 1)
                {
                    providerMajorVersion = Int32.Parse(version[0]);
                    providerMinorVersion = Int32.Parse(version[1]);
                }
                else
                {
                    providerMajorVersion = Int32.Parse(providerVersion);
                }
            }
            catch (FormatException fe)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, fe);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqMetaData_ctor()");
        }

        /// <summary>
        /// Returns the type name of connections that are supported. Used where the 
        /// direct 'type' can be referenced at the front-end level.
        /// </summary>
        public virtual string ConnectionTypeName
        {
            get
            {
                return "XMSC_PROVIDER_NAME";
            }
        }


        /// <summary>
        /// Returns an <code>IEnumerator</code> containing the supported JMSX property names.
        /// </summary>
        public virtual IEnumerator JMSXPropertyNames
        {
            get
            {
                return XMSPropertyNames.GetEnumerator();
            }
        }

        /// <summary>
        /// Returns the major version of this provider.
        /// </summary>
        public virtual int ProviderMajorVersion
        {
            get
            {
                return providerMajorVersion;
            }
        }

        /// <summary>
        /// Returns the minor version of this provider.
        /// </summary>
        public virtual int ProviderMinorVersion
        {
            get
            {
                return providerMinorVersion;
            }
        }

        /// <summary>
        /// Returns the name of this provider.
        /// </summary>
        public virtual string ProviderName
        {
            get
            {
                return providerTitle;
            }
        }

        /// <summary>
        /// Returns the version of this provider.
        /// </summary>
        public virtual string ProviderVersion
        {
            get
            {
                return providerVersion;
            }
        }
    }
}
