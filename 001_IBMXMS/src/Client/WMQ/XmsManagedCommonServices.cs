namespace IBM.XMS.Client.WMQ
{
    using System;
    using System.Collections;
    using IBM.XMS;
    using IBM.XMS.Client.WMQ.Common;
    using IBM.XMS.Util;
    using IBM.WMQ;


    /// <summary>
    /// Serves as the base interface for diagnostics and utility services.
    /// </summary>

    internal sealed class XmsManagedCommonServices : ManagedCommonServices
    {
        /// <summary>
        /// This is a hastable containing all the TraceComponent objects. It is used
        /// to cache all the TraceComponent objects so that Whenever XmsManagedCommonServices code
        /// gets invoked form MQ code then we don't end up Registering the TraceComponent all over again.
        /// </summary>
        private static Hashtable traceComponents;

        private static TraceComponent tcRoot;

        private bool tracedEnvironment;

        /// <summary>
        /// This is needed to cache the MQInformation - which is to be accessed
        /// repeatedly by WMQ resource adapter. This is done for performance
        /// reasons. Caching is also easy as we expect no chagne during runtime.
        /// </summary>
        private static long mqVersion;
        private static long mqRelease;
        private static long mqCsdApplied;
        private static String mqVrmf;

        /// <summary>
        /// This checks whether the traceConfigInformation has been cached. If not no
        /// point in calling the checkTraceSetting method (which it expects it to have
        /// readTraceSettings() called).
        /// </summary>
        private static bool loadedTraceConfig;

        /// <summary>
        /// Initializes the TraceComponent objects and caches them.
        /// </summary>
        static XmsManagedCommonServices()
        {
            tcRoot = Tr.Register(typeof(CommonServices),
                                   "WMQClient",
                                   null);
            if (tcRoot.DebugEnabled)
                Tr.Debug(tcRoot, "XmsManagedCommonServices loaded");
            traceComponents = Hashtable.Synchronized(new Hashtable(20));
        }

        public XmsManagedCommonServices()
            : base()
        {
            /*
            * check if caching needed
            */
            if (mqVersion == 0 ||
                mqRelease == 0 ||
                mqCsdApplied == 0 ||
                mqVrmf == null)
            {
                mqVersion = GetMQVersion();
                mqRelease = GetMQRelease();
                mqCsdApplied = GetMQCSDApplied();
                mqVrmf = GetMQVRMF();
            }
        }


        private void TraceEnvironmentInternal()
        {
            if (tcRoot.DebugEnabled)
            {
                traceIsOn = true;
                Tr.Debug(tcRoot, "Info from IBM.WMQ: pid           = " + processId);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: tid           = " + threadId);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: process       = " + processName);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: productName   = " + productName);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: vrmf          = " + vrmf);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: cmvcLevelName = " + cmvcLevelName);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: buildDate     = " + buildDate);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: API traceIsOn = " + traceIsOn);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: ffstIsOn      = " + ffstIsOn);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: logIsOn       = " + logIsOn);
            }

            CheckTraceSettingsFromMqClientIni();

        }

        ///<summary>
        /// Records information about the runtime environment
        ///</summary>

        public override void TraceEnvironment()
        {
            // The environment is traced only once for each instance, even if the MQ layer calls
            // this repeatedly.
            if (!tracedEnvironment)
            {
                tracedEnvironment = true;
                // trace version info from Mq layer
                base.TraceEnvironment();
                TraceEnvironmentInternal();
            }

            return;
        }

        /// <summary>
        /// This method takes an FQ classname (as a string) and returns you back
        /// a trace component (already registered).
        ///
        /// This is needed as from MQ code we only get the classname as a string.
        /// </summary>
        ///
        /// <param name="key"> The FQ classname (like IBM.WMQ.xxx.SSLUtils.
        /// </param>
        /// <returns> The TraceComponent corresponding to this class.
        /// </returns>
        ///
        private static TraceComponent TraceComponentFactory(String key)
        {
            if (key == null)
            {
                key = "IBM.WMQ.UnknownClass";
            }

            TraceComponent tc = null;
            if (traceComponents.ContainsKey(key))
            {
                tc = (TraceComponent)traceComponents[key];
            }

            if (tc == null)
            {
                tc = Tr.Register(key, "WMQClient");
                traceComponents[key] = tc;
            }
            return tc;
        }

        /// <summary>
        /// Get the correct className and methodName from FUNCtionID.getFunctionName.
        /// This is very hacky but is copied from ManagedLogger.ParseMQStyleFunctionName
        /// which obviously couldnt be used here (since packaging).
        /// </summary>

        private static void ParseMQStyleFunctionName(
                    String objectId,
                    uint component,
                    uint method,
                    ref String fullName,
                    ref String className,
                    ref String methodName)
        {
            String ffdcFunctionName = FUNCID.GetFunctionName(component, method);
            if (ffdcFunctionName != null)
            {
                String[] splittedString = ffdcFunctionName.Split('.');
                className = splittedString.Length > 0 ? splittedString[0] : "UnknownClass";
                methodName = splittedString.Length > 1 ? splittedString[1] : "UnknownMethod";
            }
            else
            {
                className = "UnknownClass";
                methodName = "UnknownMethod";
            }

            // The object ID is split at the first '#' and the part before it becomes the trace
            // component name; when there is no '#', the whole ID is used.
            String[] splittedFullName = (objectId != null) ? objectId.Split('#') : new String[0];
            fullName = splittedFullName.Length > 0 ? splittedFullName[0] : null;
        }

        /// <summary>
        /// Gets the fullname from the objectId. This is very hacky but is copied from ManagedLogger.ParseMQStyleFunctionName
        /// which obviously couldnt be used here (since packaging).
        /// </summary>

        private static void ParseMQStyleFunctionName(
                    String objectId,
                    ref String fullName)
        {
            String[] splittedFullName = objectId.Split('#');
            fullName = splittedFullName.Length > 0 ? splittedFullName[0] : null;
        }

        /// <summary>
        /// Records method entry based on function ID data. This will trace on INFO level and higher.
        /// As in other components normal method entry and exits are traced on INFO
        /// </summary>
        /// <param name="objectId">
        /// object Identification number - eg. 10005005_1 where 10005005 is the classhash and 1 is the object number i.e. having constant _1
        /// to denote the static class
        /// </param>
        /// <param name="component">
        /// component identifier from the funcID. This defines the className
        /// </param>
        /// <param name="method">
        /// methos number from funcID.cs. This defines the method Name
        /// </param>
        /// <param name="parameters">
        /// The parameters passed. can be null
        /// </param>
        public override void TraceEntry(String objectId, uint component, uint method, Object[] parameters)
        {
            /* Some parts of the MQ code call TraceEntry/Exit with all 0 values.
             * most likey this is due to an absent FUNCID in funcID.cs */
            if (tcRoot.EntryEnabled)
            {
                String fullName = null;
                String className = null;
                String methodName = null;

                ParseMQStyleFunctionName(objectId, component, method, ref fullName, ref className, ref methodName);
                TraceComponent tc = TraceComponentFactory(fullName);

                if (tc.EntryEnabled)
                {
                    if (parameters == null)
                        Tr.Entry(tc, methodName);
                    else
                        Tr.Entry(tc, methodName, parameters);
                }
            }

            // Every callback re-checks the mqclient.ini trace settings, so a change in those
            // settings takes effect on the next trace call from the MQ layer.
            CheckTraceSettingsFromMqClientIni();
        }

        /// <summary>
        /// overload for TraceEntry
        /// </summary>
        public void TraceEntry(String objectId, uint component, uint method)
        {
            TraceEntry(objectId, component, method, null);
        }

        /// <summary>
        /// Records method end based on function ID data with a return code int. This will trace on INFO level and higher.
        /// As in other components normal method entry and exits are traced on INFO
        /// </summary>
        /// <param name="objectId">
        /// object Identification number - eg. 10005005_1 where 10005005 is the classhash and 1 is the object number i.e. having constant _1
        /// to denote the static class
        /// </param>
        /// <param name="component">
        /// component identifier from the funcID. This defines the className
        /// </param>
        /// <param name="method">
        /// methos number from funcID.cs. This defines the method Name
        /// </param>
        /// <param name="result">
        /// The return object. Can be null.
        /// </param>  
        /// <param name="index"> 
        /// Integer  to identify instance of the class.
        /// </param>
        /// <param name="returnCode">
        /// The return code for the method.
        /// </param>
        public override void TraceExit(String objectId, uint component, uint method, Object result, int index, int returnCode)
        {
            /* Some parts of the MQ code call TraceEntry/Exit with all 0 values.
             * most likey this is due to an absent FUNCID in funcID.cs */
            if (tcRoot.EntryEnabled)
            {
                String fullName = null;
                String className = null;
                String methodName = null;

                ParseMQStyleFunctionName(objectId, component, method, ref fullName, ref className, ref methodName);
                TraceComponent tc = TraceComponentFactory(fullName);

                if (tc.EntryEnabled)
                {
                    // Only a return code of 0 is shown as OK; any other value is printed as an
                    // unknown code. For example, 2033 is printed as " rc=(Unknown(2033))".
                    String rcString = (returnCode == 0) ? " rc=OK" : " rc=(Unknown(" + returnCode + "))";
                    if (result == null)
                        Tr.Exit(tc, methodName + rcString);
                    else
                        Tr.Exit(tc, methodName + rcString, result);
                }
            }

            CheckTraceSettingsFromMqClientIni();
        }

        /// <summary>
        /// overload for TraceExit
        /// </summary>
        public void TraceExit(String objectId, uint component, uint method, int returnCode)
        {
            TraceExit(objectId, component, method, null, -1, returnCode);
        }

        /// <summary>
        /// Records an MQ-style trace detail. This will trace on MEDIUM level and higher.
        /// </summary>
        /// <param name="objectId">
        /// object Identification number - eg. 10005005_1 where 10005005 is the classhash and 1 is the object number i.e. having constant _1
        /// to denote the static class
        /// </param>
        /// <param name="component">
        /// component identifier from the funcID. This defines the className
        /// </param>
        /// <param name="method">
        /// methos number from funcID.cs. This defines the method Name
        /// </param>
        /// <param name="level">
        /// The tracelevel.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>   
        /// <param name="offset">
        /// The number of bytes into buf at which to start dumping data.
        /// </param>
        /// <param name="length">
        /// The length of the data to dump. -1 can be specified to use the 'buf' length available from offset onwards.
        /// if both buflength and length are -1 then hexdump gives an Index Out bounds Exception
        /// </param>     
        /// <param name="buf">
        /// The data to dump
        /// </param>  
        public override void TraceData(String objectId, uint component, uint method, ushort level, String caption, uint offset, int length, byte[] buf)
        {
            if (tcRoot.DumpEnabled)
            {
                String fullName = null;
                String className = null;
                String methodName = null;
                ParseMQStyleFunctionName(objectId, component, method, ref fullName, ref className, ref methodName);

                TraceComponent tc = TraceComponentFactory(fullName);

                // Trace parameters at DEBUG - hexdump is worth it would be assumed that
                // when you hexdump something you would also want to see the other INFO info 
                // it wont be manyt traces before you realise whats going on
                if (tc.DebugEnabled)
                {
                    // A length of -1 means dumping from the offset to the end of the buffer. For
                    // example, with a buffer of 100 bytes and an offset of 10, 90 bytes are
                    // dumped.
                    if (buf != null &&
                        length >= -1 && offset <= Int32.MaxValue)
                    {
                        // dump buffer length
                        Int32 lengthUsed = (length == -1) ? buf.Length - (int)offset : length;

                        // note not using Tr.dump as it contains an offset (into trace file I think) which confuses people
                        Tr.Bytes(
                            tc,
                                buf,
                                (Int32)offset,
                                lengthUsed,
                                caption);
                    }
                    else
                    {
                        Tr.Debug(tc, caption + " <Unknown>");
                    }
                }
            }

            CheckTraceSettingsFromMqClientIni();
        }


        /// <summary>
        /// Traces data where the buffer is user data, which may be sensitive.
        /// Users can configure user data tracing to be off.
        /// For XMS this calls the normal TraceData which will only trace data if DumpEnabled
        /// While This is bad since the user cannot say 'dont trace userData but do trace the rest' it is better than
        /// trying to dump the buffer when it contains sensitive user data that we shouldnt be tracing or causes the underlying vm to crash).
        /// </summary>
        public override void TraceUserData(String objectId, uint component, uint method, ushort level, String caption, uint offset, int length, byte[] buf)
        {
            // User data is dumped under the same setting as other data, because there is no
            // separate switch for it.
            if (tcRoot.DumpEnabled)
            {
                TraceData(objectId, component, method, level, caption, offset, length, buf);
            }

            CheckTraceSettingsFromMqClientIni();
        }


        /// <summary>
        /// Records information about internal method operation.
        /// </summary>
        /// <param name="objectId">
        /// The object Id of the object being traced, can be null if a static class. 
        /// consists of the class hashcode and then the identifier. e.g. "10005005_1"
        /// where 10005005 is the classhash and 1 is the object number i.e. having constant _1
        /// to denote the static class
        /// </param>
        /// <param name="component">
        /// The individual component. This will be mapped to a classname in the underlying tracing.
        /// It may be null if the wrong components are passed. If the component is unknown then NULLCOMP is traced.
        /// </param>
        /// <param name="method">
        /// The method from which we are tracing. In the build this is added to the component (classname),
        /// to find a method name that we put as the method in the trace.
        /// If there is not method to be found then 1 is added to the build file.
        /// </param>
        /// <param name="level">
        /// The level at which to invoke the trace at. 
        /// </param>
        /// <param name="text">
        /// The text of the trace.   
        /// </param>
        public override void TraceDetail(String objectId, uint component, uint method, ushort level, String text)
        {
            if (tcRoot.DebugEnabled)
            {
                String fullName = null;
                String className = null;
                String methodName = null;
                ParseMQStyleFunctionName(objectId, component, method, ref fullName, ref className, ref methodName);
                TraceComponent tc = TraceComponentFactory(fullName);

                if (tc.DebugEnabled)
                {
                    if (text != null)
                    {
                        // remove any default prefixes used by MQ which need not be there
                        if (text.StartsWith("!! - "))
                        {
                            text = text.Substring(5);
                        }
                        // MQ sometimes passes empty strings which map to null/empty spaces in the xms trace details.
                        // change to <empty> instead to make that clear
                        if (text.Equals(""))
                        {
                            text = "<empty>";
                        }
                        Tr.Debug(tc, text);
                    }
                    else
                    {
                        Tr.Debug(tc, "<null>");
                    }
                }
            }

            CheckTraceSettingsFromMqClientIni();
        }

        public override void TraceException(String objectId, uint component, uint method, Exception ex)
        {
            if (tcRoot.DebugEnabled)
            {
                String fullName = null;
                String className = null;
                String methodName = null;
                ParseMQStyleFunctionName(objectId, component, method, ref fullName, ref className, ref methodName);
                TraceComponent tc = TraceComponentFactory(fullName);

                // Exceptions are traced only when the root component has debug enabled and the
                // class component has event enabled.
                if (tc.EventEnabled)
                {
                    if (ex != null)
                    {
                        Tr.Debug(tc, "Exception in method " + methodName);
                        Tr.Exception(tc, ex);
                    }
                    else
                    {
                        Tr.Debug(tc, "<null>");
                    }
                }
            }
            CheckTraceSettingsFromMqClientIni();
        }

        /// <summary>
        /// Checks to see whether the config properties read from the mqclient.ini indicates that XMS should start tracing.
        /// </summary>
        private static void CheckTraceSettingsFromMqClientIni()
        {
            // The configuration is loaded only once while tracing is requested, which avoids
            // reloading it on every callback.
            if (loadedTraceConfig == false)
            {
                if (WmqPropertyHandler.TraceLevel > 0 || !String.IsNullOrEmpty(WmqPropertyHandler.TraceSpecification))
                {
                    Tr.LoadTraceFromMqClientIni(
                        WmqPropertyHandler.TraceSpecification,
                        WmqPropertyHandler.TraceFilePath,
                        WmqPropertyHandler.TraceFileNumber,
                        WmqPropertyHandler.TraceFileSize,
                        WmqPropertyHandler.TraceLevel);
                    loadedTraceConfig = true;
                }
            }

            /* we needed to read the trace config to see if we were supposed to do tracing, but
             * we werent supposed to, so reset and read it back in again */
            if (loadedTraceConfig == true && WmqPropertyHandler.TraceLevel < 1 && String.IsNullOrEmpty(WmqPropertyHandler.TraceSpecification))
            {
                loadedTraceConfig = false;
                Tr.LoadTraceFromMqClientIni(
                        WmqPropertyHandler.TraceSpecification,
                        WmqPropertyHandler.TraceFilePath,
                        WmqPropertyHandler.TraceFileNumber,
                        WmqPropertyHandler.TraceFileSize,
                        WmqPropertyHandler.TraceLevel);
            }


        }

        /// <summary>
        /// Uses caching to optimize this call.
        /// </summary>
        public long MQVersion
        {
            get
            {
                return mqVersion;
            }
        }

        /// <summary>
        /// Uses caching to optimize this call.
        /// </summary>
        public long MQRelease
        {
            get
            {
                return mqRelease;
            }
        }

        /// <summary>
        /// Uses caching to optimize this call.
        /// </summary>
        public long MQCSDApplied
        {
            get
            {
                return mqCsdApplied;
            }
        }

        /// <summary>
        /// Uses caching to optimize this call.
        /// </summary>
        public String MQVRMF
        {
            get
            {
                return mqVrmf;
            }
        }
    }
}
