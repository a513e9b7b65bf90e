/*
 * Reads the XA monitor's connection settings from the configuration file of the assembly that
 * holds this class and returns them as a Hashtable. ReadFromAppConfig finds the assembly path
 * through an instance of this class and opens that assembly's configuration. It looks for a
 * section named dnetxa in the IBM.WMQ section group, reloads the file's XML and parses that node
 * into name/value pairs. Each recognised setting is copied under a key that starts with a
 * lower-case letter, such as ChannelName to channelName. An unrecognised key raises
 * WmqDotnetXAMonitorException.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace IBM.WMQ.Nmqi
{
    internal class MQDnetAppConfigReader
    {
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/xamonitor/MQDnetAppConfigReader.cs";

        /// <summary>
        /// GetType() needs an instance, so ReadFromAppConfig builds a throwaway object to call
        /// this; OpenExeConfiguration then uses the returned path to find that assembly's
        /// configuration file.
        /// </summary>
        private string GetExePath()
        {
            return Assembly.GetAssembly(GetType()).Location;
        }

        /// <summary>
        /// The result is never null: it is empty when the group is missing, when no dnetxa section
        /// is declared, or when the section has no keys.
        /// </summary>
        internal static Hashtable ReadFromAppConfig()
        {

            NameValueCollection ibmConfigurations = null;
            string exePath = new MQDnetAppConfigReader().GetExePath();
            Configuration configFile = ConfigurationManager.OpenExeConfiguration(exePath);
            Hashtable ht = new Hashtable();

            //IBM.WMQ group is created in App.config to support .NET section grouping for WMQ
            ConfigurationSectionGroup dotnetGroup = configFile.GetSectionGroup("IBM.WMQ");

            //No config section group is available
            if (dotnetGroup == null)
                return ht;

            //Get all dnetxa sectiongroups
            foreach (string secName in dotnetGroup.Sections.Keys)
            {
                // Only the dnetxa section is read, and the loop stops at the first match.
                if (secName == "dnetxa")
                {
                    XmlDocument doc = new XmlDocument();
                    // Mono gives the group's sections no name and no raw XML: the section is read from the file.
                    doc.Load(configFile.FilePath);

                    NameValueSectionHandler section = new NameValueSectionHandler();
                    // With null parent and context, the handler builds a fresh collection from the
                    // node's own entries, with nothing inherited.
                    ibmConfigurations = (NameValueCollection)section.Create(null, null, doc.SelectSingleNode("/configuration/IBM.WMQ/dnetxa"));
                    break;
                }
            }
            try
            {
                if (ibmConfigurations != null && ibmConfigurations.HasKeys())
                {
                    // AllKeys lists each key once, so the Add calls below never meet a duplicate
                    // key.
                    string[] keys = ibmConfigurations.AllKeys;
                    foreach (string key in keys)
                    {
                        // Only the first value of a key is used; any further values are ignored.
                        string[] values = ibmConfigurations.GetValues(key);
                        switch (key)
                        {
                            case "ChannelName":
                                // A null or empty value leaves the key out of the table rather
                                // than storing an empty string, so later checks see it as missing.
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("channelName", values[0]);
                                break;
                            case "ConnectionName":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("connectionName", values[0]);
                                break;
                            case "QueueManagerName":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("queueManagerName", values[0]);
                                break;
                            case "UserId":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("userId", values[0]);
                                break;
                            case "SecurityExit":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("securityExit", values[0]);
                                break;
                            case "SecurityExitUserData":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("securityExitUserData", values[0]);
                                break;
                            case "SSLKeyRepository":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("sslKeyRepository", values[0]);
                                break;
                            case "SSLPeerName":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("sslPeerName", values[0]);
                                break;
                            case "SSLCipherSpec":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("sslCipherSpec", values[0]);
                                break;
                            case "SSLKeyResetCount":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("sslKeyResetCount", values[0]);
                                break;
                            case "SSLCertRevocationCheck":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("sslCertRevocationCheck", values[0]);
                                break;
                            case "CertificateLabel":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("certificateLabel", values[0]);
                                break;
                            case "OutboundSNI":
                                if (values != null && values[0] != null && values[0].Length > 0)
                                    ht.Add("outboundSNI", values[0]);
                                break;
                            // The switch matches key names exactly, so a name in another case, for
                            // example channelname, lands here and throws.
                            default:
                                // The offending key becomes the exception's first insert so the
                                // message can name it; the exception leaves this method and no
                                // partial table is returned.
                                throw new WmqDotnetXAMonitorException(
                    MQDotnetXAMonitorTools.xadmRC_UNEXPECTED_CMD_LINE_OPT
                    , key);

                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            return ht;
        }
    }
}
