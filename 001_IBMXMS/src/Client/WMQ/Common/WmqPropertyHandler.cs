using System;
using System.Collections;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
    /// <summary>
    /// Registers itself with the NMQI factory on first construction and maps XMS configuration
    /// names onto client configuration properties shared by every instance.
    /// </summary>
    internal class WmqPropertyHandler : NmqiPropertyHandler
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqPropertyHandler), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        //Declaring map to check xms validation config entries
        private static Hashtable xmsConfigParams = Hashtable.Synchronized(new Hashtable());

        // Get a reference to the MQClient configuration object. Note thta since the
        // MQClientCfg object is static, all WmqPropertyHandler instances will share a reference to
        // the first or "master" MQClientCfg object. This is the same approach as used in the MQ base code.
        // Marking cfg as static since the configuration is always global
        private static MQClientCfg cfg = null;

        //marking the nmqiFactory instances also as static, as they should be global
        private static bool isInitialized = false;

        // Lock to prevent concurrent registration from multiple unique threads
        private static readonly object locker = new object();

        /// <summary>
        /// Stays null until the first instance registers; the trace properties below fall back to
        /// defaults while it is null.
        /// </summary>
        private static NmqiEnvironment nmqiEnv = null;

        /// <summary>
        /// Construct a property handler
        /// </summary>
        public WmqPropertyHandler()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyHandler()");
            try
            {
                // The lock makes registration and the name table fill run once; without it two
                // threads could both see isInitialized false and the second Add of the same key
                // would throw.
                lock (locker)
                {
                    // Register this handler with the NmqiFactory
                    if (!isInitialized)
                    {
                        // Register this property handler with the Nmqi Factory and get back the NmqiEnvironment.
                        nmqiEnv = NmqiFactory.GetInstance(this);
                        // Get the MQClientCfg object ready for reading the property settings.
                        cfg = nmqiEnv.Cfg;

                        // The check on isInitialized here repeats the outer one and never changes
                        // the result inside this block.
                        if (xmsConfigParams != null && !isInitialized)
                        {
                            //Collect the xms keys and store the respective mq client configuration props
                            //KeepAlive-TCP_KEEPALIVE
                            xmsConfigParams.Add("KeepAlive", MQClientCfg.TCP_KEEPALIVE);
                            //Linger-TCP_LINGER
                            xmsConfigParams.Add("Linger", MQClientCfg.TCP_LINGER);
                            //StrPort-TCP_STRPORT
                            xmsConfigParams.Add("StrPort", MQClientCfg.TCP_STRPORT);
                            //EndPort-TCP_ENDPORT
                            xmsConfigParams.Add("EndPort", MQClientCfg.TCP_ENDPORT);
                            //ClntRcvBuffSize-TCP_CLNTRCVBUFFSIZE
                            xmsConfigParams.Add("ClntRcvBuffSize", MQClientCfg.TCP_CLNTRCVBUFFSIZE);
                            //ClntSndBuffSize-TCP_CLNTSNDBUFFSIZE
                            xmsConfigParams.Add("ClntSndBuffSize", MQClientCfg.TCP_CLNTSNDBUFFSIZE);
                            //MaximumSize-MESSAGEBUFFER_MAXIMUMSIZE
                            xmsConfigParams.Add("MaximumSize", MQClientCfg.MESSAGEBUFFER_MAXIMUMSIZE);
                            //UpdatePercentage-MESSAGEBUFFER_UPDATEPERCENTAGE
                            xmsConfigParams.Add("UpdatePercentage", MQClientCfg.MESSAGEBUFFER_UPDATEPERCENTAGE);
                            //PurgeTime-MESSAGEBUFFER_PURGETIME
                            xmsConfigParams.Add("PurgeTime", MQClientCfg.MESSAGEBUFFER_PURGETIME);
                            //MQCLNTCF-ENV_MQCLNTCF
                            xmsConfigParams.Add("MQCLNTCF", MQClientCfg.ENV_MQCLNTCF);
                            //MQ_FILE_PATH-ENV_MQ_FILE_PATH
                            xmsConfigParams.Add("MQ_FILE_PATH", MQClientCfg.ENV_MQ_FILE_PATH);
                            //MQ_LCLADDR-ENV_MQ_LCLADDR
                            xmsConfigParams.Add("MQ_LCLADDR", MQClientCfg.ENV_MQ_LCLADDR);
                            //MQRCVBLKTO-ENV_MQRCVBLKTO
                            xmsConfigParams.Add("MQRCVBLKTO", MQClientCfg.ENV_MQRCVBLKTO);
                            //MQRCVBLKMIN-ENV_MQRCVBLKMIN
                            xmsConfigParams.Add("MQRCVBLKMIN", MQClientCfg.ENV_MQRCVBLKMIN);
                            //MQ_COMM-ENV_MQ_COMM
                            xmsConfigParams.Add("MQ_COMM", MQClientCfg.ENV_MQ_COMM);
                            //MQIPADDRV-ENV_MQIPADDRV
                            xmsConfigParams.Add("MQIPADDRV", MQClientCfg.ENV_MQIPADDRV);
                            //MQ_READA-ENV_MQ_READA
                            xmsConfigParams.Add("MQ_READA", MQClientCfg.ENV_MQ_READA);
                            //MQCCSID-ENV_MQCCSID
                            xmsConfigParams.Add("MQCCSID", MQClientCfg.ENV_MQCCSID);
                            //MQSERVER-ENV_MQSERVER
                            xmsConfigParams.Add("MQSERVER", MQClientCfg.ENV_MQSERVER);
                            //MQCHLLIB-ENV_MQCHLLIB
                            xmsConfigParams.Add("MQCHLLIB", MQClientCfg.ENV_MQCHLLIB);
                            //MQCHLTAB-ENV_MQCHLTAB
                            xmsConfigParams.Add("MQCHLTAB", MQClientCfg.ENV_MQCHLTAB);
                            // ExitsDefaultPath-CLIENTEXITPATH_EXITSDEFAULTPATH
                            xmsConfigParams.Add("ExitsDefaultPath", MQClientCfg.CLIENTEXITPATH_EXITSDEFAULTPATH);
                            // ExitsDefaultPath64-CLIENTEXITPATH_EXITSDEFAULTPATH64
                            xmsConfigParams.Add("ExitsDefaultPath64", MQClientCfg.CLIENTEXITPATH_EXITSDEFAULTPATH64);
                            // Put1DefaultAlwaysSync-ENV_MQPUT1DEFSYNC
                            xmsConfigParams.Add("Put1DefaultAlwaysSync", MQClientCfg.ENV_MQPUT1DEFSYNC);
                            // XMSC_WMQ_OVERRIDEPROVIDERVERSION-XMS_ENV_PROVIDER_VERSION
                            xmsConfigParams.Add("XMSC_WMQ_OVERRIDEPROVIDERVERSION", MQClientCfg.XMS_ENV_PROVIDER_VERSION);
                        }

                        // Set only after the table is filled, so a throw from the factory or an
                        // Add leaves the handler unregistered and the next constructor tries
                        // again.
                        isInitialized = true;

                        // If Trace spec is enabled,load remaning settings and override the MqClient.Ini settings
                        if (!tc.EntryEnabled) // during debug, we always need trace-specification to be from mqclient.ini, so trace info should go to console
                        {
                            // Trace settings are loaded only when a level or a specification is
                            // configured; with both absent the current trace setup is left alone.
                            if (TraceLevel > 0 || !string.IsNullOrEmpty(TraceSpecification))
                            {
                                Tr.LoadTraceFromMqClientIni(TraceSpecification, TraceFilePath, TraceFileNumber, TraceFileSize, TraceLevel);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "WmqPropertyHandler()");
                }
            }
        }

        /// <summary>
        /// Returns the requested property.
        /// </summary>
        /// <param name="name">The property to return</param>
        /// <returns>The property converted to string</returns>
        /// <see cref="NmqiPropertyHandler.GetProperty(string)">
        public string GetProperty(string name)
        {
            // Always returns null, whatever name is asked for.
            return null;
        }

        /// <summary>
        /// Returns the requested property.
        /// </summary>
        /// <param name="name">The property to return</param>
        /// <returns>The property converted to string</returns>
        /// <see cref="NmqiPropertyHandler.GetProperty(string)">
        public string GetStringProperty(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetStringProperty(String)", name);
            string result = null;
            try
            {

                //fetch the xms config param and corresponding property from the hasttable.
                var xmsConfProperty = xmsConfigParams[name];

                //if a matching xms config param is found BAU, else return null
                if (xmsConfProperty != null)
                {
                    // The cast assumes the mapped value is a string configuration property; a name
                    // mapped to a boolean property would throw an invalid cast here.
                    result = cfg.GetStringValue((MQClientCfg.StringCfgProperty)xmsConfProperty);

                }
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "GetStringProperty(String)", name, result);
                }
            }
            // Null when the name is not in the table, so unknown names and unset values look the
            // same to the caller.
            return result;
        }

        /// <summary>
        /// Returns the requested property.
        /// </summary>
        /// <param name="name">The property to return</param>
        /// <returns>The property converted to bool</returns>
        /// <see cref="NmqiPropertyHandler.GetProperty(string)">
        public bool GetBooleanProperty(string name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBooleanProperty(String)", name);
            bool result = false;
            try
            {

                //fetch the xms config param and corresponding property from the hasttable.
                var xmsConfProperty = xmsConfigParams[name];
                if (xmsConfProperty != null)
                {
                    // The same cast rule applies: only names mapped to boolean properties may be
                    // read through this method.
                    result = cfg.GetBoolValue((MQClientCfg.BoolCfgProperty)xmsConfProperty);

                }
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "GetBooleanProperty(String)", name, result);
                }
            }
            // False for an unknown name, the same as a property that is configured false.
            return result;
        }
        /// <summary>
        /// Tells the MQI to use the XMS trace level (as read from mqclient.ini)
        /// in preference to the existing MQ trace level.
        /// </summary>
        internal static int TraceLevel
        {
            get
            {
                if (nmqiEnv != null)
                    return nmqiEnv.Cfg.XmsTraceLevel;
                else
                    return 0;

            }
        }

        /// <summary>
        /// Defaults to 4 files until the environment exists.
        /// </summary>
        internal static int TraceFileNumber
        {
            get
            {
                if (nmqiEnv != null)
                    return nmqiEnv.Cfg.XmsTraceFileNumber;
                else
                    return 4;

            }
        }

        internal static string TraceSpecification
        {
            get
            {
                if (nmqiEnv != null)
                    return nmqiEnv.Cfg.XMSTraceSpecification;
                else
                    return null;
            }
        }
        /// <summary>
        /// Empty rather than null before registration, unlike TraceSpecification.
        /// </summary>
        internal static string TraceFilePath
        {
            get
            {
                if (nmqiEnv != null)
                    return nmqiEnv.Cfg.XmsTraceFilePath;
                else
                    return "";
            }
        }

        internal static string TraceFileSize
        {
             get
             {
                 if (nmqiEnv != null)
                    return nmqiEnv.Cfg.XmsTraceFileSize;
                 else
                    return "";

             }
        }
    }
}
