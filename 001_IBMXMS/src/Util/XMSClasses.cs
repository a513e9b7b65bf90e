/*
 * Holds the fixed provider assembly and class names and the static lookup tables built from them,
 * which connect a numeric connection type, an assembly name, a factory-factory class name, a
 * provider title and a full assembly name. The static constructor fills every table once, before
 * any static method or field of the class is first used. Callers go from a connection type to an
 * assembly name with GetAssemblyName, and back with GetConnectionType. Those names then key
 * GetTypeName, GetProviderTitle and GetAssemblyFullName. GetVersionInfo scans the loaded
 * assemblies for its own version string.
 */
using System;
using System.Collections;
using System.Configuration.Assemblies;
using System.Reflection;
using System.Text;

namespace IBM.XMS.Util
{
    public class XMSClasses
    {
        public const String SSL_ASSEMBLY = "IBM.XMS.Comms.SSL";
        public const String COMMS_ASSEMBLY = "IBM.XMS.Comms";
        public const String MFP_ASSEMBLY = "IBM.XMS.Formats.MFP";
        public const String SIB_ASSEMBLY = "IBM.XMS.SIB";
        public const String WMQI_ASSEMBLY = "IBM.XMS.WMQI";
        public const String WPM_ASSEMBLY = "IBM.XMS.Impl";
        public const String WMQ_FACTORY_ASSEMBLY = "IBM.XMS.Client.WMQ";
        public const String ADMIN_OBJECTS_ASSEMBLY = "IBM.XMS.Admin.Objects";
        public const String COMMON_CLIENT_ASSEMBLY = "IBM.XMS.Client.Impl";
        public const String XMS_IMPL_ASSEMBLY = "IBM.XMS.Impl";
        public const String WMQ_V6_LIB = "IBM.XMS.Client.WMQ.MqV6Impl";
        public const String SECURE_SOCKET= "IBM.XMS.Comms.SSL.SecureSocket";
        public const String MULTICAST_FACTORY = "IBM.XMS.Comms.Multicast.RmmImpl.RMMFactory";
        public const String SI_DESTINATION_ADDRESS_FACTORY = "IBM.XMS.Formats.MFP.JsDestinationAddressFactoryImpl";
        public const String WPM_CONNECTION_FACTORY = "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactory";
        public const String WMQI_CONNECTION_FACTORY = "IBM.XMS.WMQI.WmqiConnectionFactory";
        public const String WPM_FACTORY_FACTORY = "IBM.XMS.Impl.WpmFactoryFactoryImpl";
        public const String WMQI_FACTORY_FACTORY = "IBM.XMS.Impl.WmqiFactoryFactoryImpl";
        public const String WMQ_FACTORY_FACTORY = "IBM.XMS.Client.WMQ.Factories.WmqFactoryFactory";
        public const String WMQ_ADMIN_FACTORY_FACTORY = "IBM.XMS.Client.Impl.WmqFactoryFactoryImpl";
        public const String XMS_WMQ_ADMIN_OBJECT_FACTORY = "IBM.XMS.Admin.Objects.WmqXmsFactory";

        /// <summary>
        /// Suffix appended to a simple assembly name to form the full name returned by
        /// GetAssemblyFullName.
        /// </summary>
        public const string assemblyPKeyVersionCultureInfo = ", PublicKeyToken=d2666ab12fca862b, Version=9.4.4.0, Culture=Neutral";

        private const string IBM_WMQ_BASE_ASSEMBLY_FULLNAME = "amqmdnetstd";
        private const string IBM_WMQ_SPI_ASSEMBLY_FULLNAME = "amqmdnsp";
        private const string IBM_WMQ_CMS_ASSEMBLY_FULLNAME = "amqmdxcs";
        private const string IBM_XMS_FULLNAME = "amqmxmsstd";

        private static Hashtable assemblyToClassesMap;

        /// <summary>
        /// Keys are consecutive ints starting at 0, which GetConnectionType relies on when it
        /// iterates by index up to Count.
        /// </summary>
        public static Hashtable XMSAssemblies;

        private static Hashtable ProviderTitiles;

        private static Hashtable xmsAssemblyGACInfo;

        static XMSClasses()
        {
            assemblyToClassesMap = new Hashtable(5);
            ProviderTitiles = new Hashtable(2);
            // All three tables are created before anything is added, because
            // ConstructXMSGACAssemblyInformation writes into xmsAssemblyGACInfo and must run after
            // it exists.
            xmsAssemblyGACInfo = new Hashtable(10);
            
            XMSAssemblies = new Hashtable();
            XMSAssemblies.Add(0, "Dummy");
            XMSAssemblies.Add(1, WMQ_FACTORY_ASSEMBLY);
            XMSAssemblies.Add(2, WMQI_ASSEMBLY);
            // Key 3 holds the same string as WPM_ASSEMBLY, so both names resolve to connection
            // type 3.
            XMSAssemblies.Add(3, XMS_IMPL_ASSEMBLY);

            assemblyToClassesMap.Add(XMS_IMPL_ASSEMBLY, WPM_FACTORY_FACTORY);
            assemblyToClassesMap.Add(WMQI_ASSEMBLY, WMQI_FACTORY_FACTORY);
            assemblyToClassesMap.Add(WMQ_FACTORY_ASSEMBLY, WMQ_FACTORY_FACTORY);

            ProviderTitiles.Add(WMQ_FACTORY_ASSEMBLY, "IBM WebSphere MQ");
            ProviderTitiles.Add(WMQ_V6_LIB, "IBM WebSphere MQ");
            ConstructXMSGACAssemblyInformation();
        }

        private static void ConstructXMSGACAssemblyInformation()
        {
            // Only WMQ_V6_LIB gets the suffix; the base assembly name maps to itself unchanged.
            xmsAssemblyGACInfo.Add(WMQ_V6_LIB, WMQ_V6_LIB + assemblyPKeyVersionCultureInfo);
            xmsAssemblyGACInfo.Add(IBM_WMQ_BASE_ASSEMBLY_FULLNAME, IBM_WMQ_BASE_ASSEMBLY_FULLNAME);
        }

        public static Type GetType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName, throwOnError: true);
            return type;
        }

        public static Type GetType(string assemblyName)
        {
            if (assemblyName == null)
            {
                throw new SystemException("Could not load assembly " + assemblyName);
            }

            var type = Type.GetType(assemblyName, throwOnError: true);
            return type;
        }

        /// <summary>
        /// Returns null for any name not added in the static constructor, since a Hashtable lookup
        /// of a missing key yields null.
        /// </summary>
        public static String GetTypeName(string assemblyName)
        {
            return (String)assemblyToClassesMap[assemblyName];
        }

        public static string GetAssemblyName(int connectionType)
        {
            // An int key that is absent, such as a negative value or one equal to Count, passes
            // this check and returns null rather than throwing.
            if (connectionType <= XMSAssemblies.Count)
                return (string)XMSAssemblies[connectionType];
            else
                throw new SystemException("Could not find assembly for given ConnectionType");
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower on both sides; for example
        /// "ibm.xms.client.wmq" returns 1. Returns -1 when no entry matches.
        /// </summary>
        public static int GetConnectionType(string assemblyName)
        {
            for (int i = 0; i < XMSAssemblies.Count; i++)
            {
                if (((string)XMSAssemblies[i]).ToLower().Equals(assemblyName.ToLower()))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Both WMQ assembly names give the same title; any other key gives null.
        /// </summary>
        public static string GetProviderTitle(string p)
        {
                return (string)ProviderTitiles[p];
        }

        /// <summary>
        /// Returns String.Empty instead of null for unknown names, so callers can use the result
        /// without a null check.
        /// </summary>
        public static String GetAssemblyFullName(string assemblyName)
        {
            if (xmsAssemblyGACInfo.ContainsKey(assemblyName))
                return (string)xmsAssemblyGACInfo[assemblyName];
            else
                return String.Empty;
        }

        public static string GetVersionInfo()
        {
            string fullVersion = null;

            // Takes the version of the first loaded assembly whose simple name equals
            // IBM_XMS_FULLNAME and stops searching there.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == IBM_XMS_FULLNAME)
                {
                    fullVersion = assembly.GetName().Version.ToString();
                    break;
                }
            }

            string[] tokens = fullVersion.Split('.');
            StringBuilder buf = new StringBuilder();
            if (tokens.Length > 0)
                buf.AppendFormat(tokens[0].PadLeft(2, '0'));
            if (tokens.Length > 1)
                buf.AppendFormat(tokens[1].PadLeft(2, '0'));
            if (tokens.Length > 2)
                buf.AppendFormat(tokens[2].PadLeft(2, '0'));
            if (tokens.Length > 3)
                buf.AppendFormat(tokens[3].PadLeft(2, '0'));
            return buf.ToString();
        }
    }
}
