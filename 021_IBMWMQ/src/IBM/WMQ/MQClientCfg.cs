/*
 * Resolves MQ client settings in a fixed order: a non-empty environment variable, then a key
 * within a stanza of the configuration file, then the property's default. Instance builds one
 * object on first use, and its constructor parses the file once into a dictionary. Each getter
 * then calls Lookup, which reads the environment afresh on every call but only consults the parsed
 * file. Properties are passed in as descriptor objects, which carry the stanza, key, environment
 * variable and default for one setting.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IBM.WMQ
{
    /// <summary>
    /// The client configuration: environment variables first, then the client configuration file
    /// (MQCLNTCF, else mqclient.ini in the working directory), "Stanza:" headers with "Key=Value" lines.
    /// </summary>
    public class MQClientCfg
    {
        /// <summary>
        /// Describes one text setting; since its fields are internal, outside code can only pass
        /// the static instances below back into GetStringValue.
        /// </summary>
        public class StringCfgProperty
        {
            internal StringCfgProperty(string stanza, string key, string envVar, string defaultValue)
            {
                Stanza = stanza; Key = key; EnvVar = envVar; Default = defaultValue;
            }
            internal string Stanza, Key, EnvVar, Default;
        }

        /// <summary>
        /// Describes a yes/no setting read through GetBoolValue; its default applies only when
        /// neither the environment nor the file gives a value.
        /// </summary>
        public class BoolCfgProperty
        {
            internal BoolCfgProperty(string stanza, string key, string envVar, bool defaultValue)
            {
                Stanza = stanza; Key = key; EnvVar = envVar; Default = defaultValue;
            }
            internal string Stanza, Key, EnvVar;
            internal bool Default;
        }

        /// <summary>
        /// A null envVar means the value comes from the file only, a null stanza means environment
        /// only, and both set means the environment variable overrides the file entry; defaults are
        /// stored as text even for numbers.
        /// </summary>
        public static StringCfgProperty TCP_KEEPALIVE { get; } = new StringCfgProperty("TCP", "KeepAlive", null, "NO");
        public static StringCfgProperty TCP_LINGER { get; } = new StringCfgProperty("TCP", "Linger", null, null);
        public static StringCfgProperty TCP_STRPORT { get; } = new StringCfgProperty("TCP", "StrPort", null, null);
        public static StringCfgProperty TCP_ENDPORT { get; } = new StringCfgProperty("TCP", "EndPort", null, null);
        public static StringCfgProperty TCP_CLNTRCVBUFFSIZE { get; } = new StringCfgProperty("TCP", "ClntRcvBuffSize", null, "32768");
        public static StringCfgProperty TCP_CLNTSNDBUFFSIZE { get; } = new StringCfgProperty("TCP", "ClntSndBuffSize", null, "32768");
        public static StringCfgProperty MESSAGEBUFFER_MAXIMUMSIZE { get; } = new StringCfgProperty("MessageBuffer", "MaximumSize", null, "100");
        public static StringCfgProperty MESSAGEBUFFER_UPDATEPERCENTAGE { get; } = new StringCfgProperty("MessageBuffer", "UpdatePercentage", null, "-1");
        public static StringCfgProperty MESSAGEBUFFER_PURGETIME { get; } = new StringCfgProperty("MessageBuffer", "PurgeTime", null, "600");
        public static StringCfgProperty ENV_MQCLNTCF { get; } = new StringCfgProperty(null, null, "MQCLNTCF", null);
        public static StringCfgProperty ENV_MQ_FILE_PATH { get; } = new StringCfgProperty(null, null, "MQ_FILE_PATH", null);
        public static StringCfgProperty ENV_MQ_LCLADDR { get; } = new StringCfgProperty("CHANNELS", "MQ_LCLADDR", "MQ_LCLADDR", null);
        public static StringCfgProperty ENV_MQRCVBLKTO { get; } = new StringCfgProperty(null, null, "MQRCVBLKTO", null);
        public static StringCfgProperty ENV_MQRCVBLKMIN { get; } = new StringCfgProperty(null, null, "MQRCVBLKMIN", null);
        public static StringCfgProperty ENV_MQ_COMM { get; } = new StringCfgProperty(null, null, "MQ_COMM", null);
        public static StringCfgProperty ENV_MQIPADDRV { get; } = new StringCfgProperty("CHANNELS", "MQIPADDRV", "MQIPADDRV", null);
        public static StringCfgProperty ENV_MQ_READA { get; } = new StringCfgProperty("CHANNELS", "MQ_READA", "MQ_READA", null);
        public static StringCfgProperty ENV_MQCCSID { get; } = new StringCfgProperty("CHANNELS", "MQCCSID", "MQCCSID", null);
        public static StringCfgProperty ENV_MQSERVER { get; } = new StringCfgProperty("CHANNELS", "ServerConnectionParms", "MQSERVER", null);
        public static StringCfgProperty ENV_MQCHLLIB { get; } = new StringCfgProperty("CHANNELS", "ChannelDefinitionDirectory", "MQCHLLIB", null);
        public static StringCfgProperty ENV_MQCHLTAB { get; } = new StringCfgProperty("CHANNELS", "ChannelDefinitionFile", "MQCHLTAB", null);
        public static StringCfgProperty ENV_MQPUT1DEFSYNC { get; } = new StringCfgProperty("CHANNELS", "Put1DefaultAlwaysSync", "MQPUT1DEFSYNC", null);
        public static StringCfgProperty CLIENTEXITPATH_EXITSDEFAULTPATH { get; } = new StringCfgProperty("ClientExitPath", "ExitsDefaultPath", null, null);
        public static StringCfgProperty CLIENTEXITPATH_EXITSDEFAULTPATH64 { get; } = new StringCfgProperty("ClientExitPath", "ExitsDefaultPath64", null, null);
        public static StringCfgProperty XMS_ENV_PROVIDER_VERSION { get; } = new StringCfgProperty("XMS", "XMSC_WMQ_OVERRIDEPROVIDERVERSION", "XMSC_WMQ_OVERRIDEPROVIDERVERSION", null);

        private static MQClientCfg instance;
        /// <summary>
        /// Holds file entries keyed "Stanza/Key", ignoring case, so "tcp/keepalive" finds a "TCP:"
        /// / "KeepAlive=" entry.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The configuration of the process, read on first use.</summary>
        public static MQClientCfg Instance
        {
            get
            {
                if (instance == null) instance = new MQClientCfg();
                return instance;
            }
        }

        private MQClientCfg()
        {
            // A relative "mqclient.ini" resolves against the current working directory; if the
            // file is absent the dictionary stays empty and only environment values and defaults
            // apply.
            string file = Environment.GetEnvironmentVariable("MQCLNTCF");
            if (string.IsNullOrEmpty(file)) file = "mqclient.ini";
            if (!File.Exists(file)) return;
            // Entries placed before any stanza header are stored under an empty stanza, as "/Key",
            // which no descriptor with a stanza will match.
            string stanza = "";
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(";")) continue;
                // A header such as "TCP:" switches the stanza for all following lines until the
                // next header.
                if (line.EndsWith(":")) { stanza = line.TrimEnd(':').Trim(); continue; }
                int eq = line.IndexOf('=');
                // Lines without '=' or starting with '=' are skipped; only the first '=' splits,
                // so values may contain '='. A later duplicate overwrites an earlier one. Example:
                // " KeepAlive = yes " under TCP gives "TCP/KeepAlive" = "yes".
                if (eq > 0) values[stanza + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        private string Lookup(string stanza, string key, string envVar)
        {
            if (envVar != null)
            {
                string env = Environment.GetEnvironmentVariable(envVar);
                // An environment variable set to an empty string counts as unset and falls through
                // to the file.
                if (!string.IsNullOrEmpty(env)) return env;
            }
            string value;
            // A null stanza skips the file entirely, so environment-only descriptors such as
            // ENV_MQ_COMM never read it.
            if (stanza != null && values.TryGetValue(stanza + "/" + key, out value)) return value;
            return null;
        }

        public string GetStringValue(StringCfgProperty property)
        {
            return Lookup(property.Stanza, property.Key, property.EnvVar) ?? property.Default;
        }

        public bool GetBoolValue(BoolCfgProperty property)
        {
            string v = Lookup(property.Stanza, property.Key, property.EnvVar);
            if (v == null) return property.Default;
            // Any present value other than yes, true (either ignoring case) or exactly "1" yields
            // false, so "no", "on" or "Y" all give false rather than the default.
            return v.Equals("yes", StringComparison.OrdinalIgnoreCase) || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v == "1";
        }

        private int IntValue(string key, int defaultValue)
        {
            int n;
            // Reads only the XMS stanza with no environment override; a missing or unparsable
            // value gives the default, so "XmsTraceLevel=abc" returns 0.
            return int.TryParse(Lookup("XMS", key, null), out n) ? n : defaultValue;
        }

        public int XmsTraceLevel { get { return IntValue("XmsTraceLevel", 0); } }
        public int XmsTraceFileNumber { get { return IntValue("XmsTraceFileNumber", 4); } }
        /// <summary>
        /// Unlike the two properties below, this one returns null when the entry is absent.
        /// </summary>
        public string XMSTraceSpecification { get { return Lookup("XMS", "XMSTraceSpecification", null); } }
        /// <summary>
        /// Absent entries yield an empty string rather than null.
        /// </summary>
        public string XmsTraceFilePath { get { return Lookup("XMS", "XmsTraceFilePath", null) ?? ""; } }
        public string XmsTraceFileSize { get { return Lookup("XMS", "XmsTraceFileSize", null) ?? ""; } }
    }
}
