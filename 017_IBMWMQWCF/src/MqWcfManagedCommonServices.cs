using System;
using System.Collections;
using System.Diagnostics;

using IBM.XMS.Util;

namespace IBM.WMQ.WCF {
    /// <summary>
    /// Implements a CommonServices object that routes all these trace
    /// functions to XMS tracing.
    /// </summary>
    internal class MqWcfManagedCommonServices : ManagedCommonServices
    {
        /// <summary>
        /// Static, so each constructor call replaces the cache and root component for every
        /// instance.
        /// </summary>
        private static Hashtable traceComponents;
        private static TraceComponent tcRoot;
        private bool tracedEnvironment = false;

        private long mqVersion;
        private long mqRelease;
        private long mqCsdApplied;
        private string mqVrmf;

        /// <summary>
        /// Once-only initialisation, and build the anchor trace point
        /// </summary>
        public MqWcfManagedCommonServices()
        {
            // Registered against CommonServices rather than this class; every trace call below
            // checks this root before doing any per-class work.
            tcRoot = Tr.Register(typeof(CommonServices), "WcfClient", null);
            if (tcRoot.DebugEnabled)
            {
                Tr.Debug(tcRoot, "MqWcfManagedCommonServices loaded");
            }
            // Setup a hashtable of components (excluding tcRoot).
            //   These will be activated on a per-MQ-Class basis
            traceComponents = new Hashtable(20);

            // Load up the MQ 'version numbers'
            mqVersion = GetMQVersion();
            // All four version values are read once here, so the properties later return them as
            // they were at construction.
            mqRelease = GetMQRelease();
            mqCsdApplied = GetMQCSDApplied();
            mqVrmf = GetMQVRMF();
        }

        /// <summary>
        /// Dump all environment strings into the trace
        /// </summary>
        private void TraceEnvironmentInternal()
        {
            if (tcRoot.DebugEnabled)
            {
                // Set before the lines below are written, so the traceIsOn line always reports
                // true.
                traceIsOn = true;
                Tr.Debug(tcRoot, "Info from IBM.WMQ: pid           = " + processId.ToString());
                Tr.Debug(tcRoot, "Info from IBM.WMQ: tid           = " + threadId.ToString());
                Tr.Debug(tcRoot, "Info from IBM.WMQ: process       = " + processName);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: productName   = " + productName);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: vrmf          = " + vrmf);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: cmvcLevelName = " + cmvcLevelName);
                Tr.Debug(tcRoot, "Info from IBM.WMQ: buildDate     = " + buildDate.ToString());
                Tr.Debug(tcRoot, "Info from IBM.WMQ: API traceIsOn = " + traceIsOn.ToString());
                Tr.Debug(tcRoot, "Info from IBM.WMQ: ffstIsOn      = " + ffstIsOn.ToString());
                Tr.Debug(tcRoot, "Info from IBM.WMQ: logIsOn       = " + logIsOn.ToString());
            }
        }

        /// <summary>
        /// Dump some details about the environment, once only
        /// </summary>
        public override void TraceEnvironment()
        {
            // The flag is per instance, so a second instance dumps the environment again.
            if (!tracedEnvironment)
            {
                tracedEnvironment = true;
                base.TraceEnvironment();
                TraceEnvironmentInternal();
            }
        }

        /// <summary>
        /// Register and track different TraceComponents one per '.NET MQ Class'
        /// </summary>
        /// <param name="key">The name of the MQ Class to get a TraceComponent for</param>
        /// <returns>Some new or cached trace component for this MQ class</returns>
        private static TraceComponent TraceComponentFactory(string key)
        {
            // A null key would throw on Hashtable lookup; unknown callers share one component
            // under this fixed name.
            if (key == null) key = "IBM.WMQ.UnknownClass";

            // Check-then-insert with no lock; two threads may both register a component for the
            // same key, and the later one stays in the table.
            if (traceComponents[key] == null)
            {
                TraceComponent newTc = Tr.Register(key, "WcfClient");
                traceComponents[key] = newTc;
                return newTc;
            }
            else
            {
                return (TraceComponent)traceComponents[key];
            }
        }

        /// <summary>
        /// Looks up the 'Class.method' function name for the component/method numbers,
        ///    splits it into class and method names, and extracts the namespace prefix
        ///    before any '#' from the objectId
        /// </summary>
        /// <param name="objectId">The MQ C#-style 'full-name</param>
        /// <param name="component">MQ magic number for this function</param>
        /// <param name="method">MQ magic number for this function</param>
        /// <param name="fullName">OUTPUT fully qualified namespace in dot format</param>
        /// <param name="className">OUTPUT classname</param>
        /// <param name="methodName">OUTPUT method name only</param>
        private static void ParseMQStyleFunctionName(string objectId, uint component, uint method, 
            out string fullName, out string className, out string methodName)
        {
            // Function name really needs to be pulled from a function table (component/method),
            //   since our objectId is no good for it (too long and not formed correctly)
            string javaStyleName = FUNCID.GetFunctionName(component, method);
            if (javaStyleName != null)
            {
                string[] javaStyleNameElements = javaStyleName.Split('.');
                // Split always yields at least one element, so only the method part can fall back;
                // a name with no dot gives the whole name as class and "UnknownMethod".
                className = (javaStyleNameElements.Length > 0) ? javaStyleNameElements[0] : "UnknownClass";
                methodName = (javaStyleNameElements.Length > 1) ? javaStyleNameElements[1] : "UnknownMethod";
            }
            else
            {
                className = "UnknownClass";
                methodName = "UnknownMethod";
            }

            // Keeps everything before the first '#', for example "IBM.WMQ.MQQueue#Get" gives
            // "IBM.WMQ.MQQueue"; with no '#' the whole objectId is used. A null objectId throws
            // here.
            string[] optionalNamespaceElements = objectId.Split('#');
            fullName = (optionalNamespaceElements.Length > 0) ?
                optionalNamespaceElements[0] : null;
        }

        /// <summary>
        /// Takes a long C#-style 'MQNamespace.Class#Method' name and extracts just the Class name part
        /// </summary>
        /// <param name="objectId">The C#-style 'full-name</param>
        /// <param name="fullName">OUTPUT only the fully-qualified dot-format class namespace prefix
        /// (and no '#' or scoped method name suffix)</param>
        private static void ParseMQStyleFunctionName(string objectId, out string fullName)
        {
            // Same '#' split as the longer overload, without the function table lookup.
            string[] optionalNamespaceElements = objectId.Split('#');
            fullName = (optionalNamespaceElements.Length > 0) ?
                optionalNamespaceElements[0] : null;
        }

        public override void TraceEntry(string objectId, uint component, uint method, object[] parameters)
        {
            // The cheap root check comes first so names are parsed and components created only
            // when entry tracing is on.
            if (tcRoot.EntryEnabled)
            {
                string fullClassName;
                string className;
                string methodName;
                ParseMQStyleFunctionName(objectId, component, method, out fullClassName, out className, out methodName);

                TraceComponent tc = TraceComponentFactory(fullClassName);
                if (tc.EntryEnabled)
                {
                    if (parameters == null)
                    {
                        Tr.Entry(tc, methodName);
                    }
                    else
                    {
                        Tr.Entry(tc, methodName, parameters);
                    }
                }
            }
        }

        public void TraceEntry(string objectId, uint component, uint method)
        {
            TraceEntry(objectId, component, method, null);
        }

        public override void TraceExit(string objectId, uint component, uint method, object result, int index, int returnCode)
        {
            // Exit is gated on EntryEnabled, the same switch as entry, so the two always appear in
            // pairs.
            if (tcRoot.EntryEnabled)
            {
                string fullClassName;
                string className;
                string methodName;
                ParseMQStyleFunctionName(objectId, component, method, out fullClassName, out className, out methodName);

                TraceComponent tc = TraceComponentFactory(fullClassName);
                if (tc.EntryEnabled)
                {
                    // A returnCode of 0 prints " rc=OK", and anything else prints its number, so
                    // 2033 gives " rc=(Unknown(2033))".
                    string oldStyleSuffix = (returnCode == 0) ? " rc=OK" : " rc=(Unknown(" + returnCode.ToString() + "))";
                    if (result == null)
                    {
                        Tr.Exit(tc, methodName + oldStyleSuffix);
                    }
                    else
                    {
                        Tr.Exit(tc, methodName + oldStyleSuffix, result);
                    }
                }
            }
        }

        public void TraceExit(string objectId, uint component, uint method, int returnCode)
        {
            // Index -1 is passed only to fill the signature; TraceExit never reads it.
            TraceExit(objectId, component, method, null, -1, returnCode);
        }

        public override void TraceData(string objectId, uint component, uint method, ushort level,
            string caption, uint offset, int length, byte[] buf)
        {
            // The root is checked for dump while the class component is checked for debug; both
            // must be on for bytes to appear.
            if (tcRoot.DumpEnabled)
            {
                string fullClassName;
                string className;
                string methodName;
                ParseMQStyleFunctionName(objectId, component, method, out fullClassName, out className, out methodName);

                TraceComponent tc = TraceComponentFactory(fullClassName);
                if (tc.DebugEnabled)
                {
                    // As long as we have an array
                    //  - the caller may ask for -1 meaning whatever is left
                    //  - a offset into the buffer may have been specified
                    // and the combination doesn't break
                    if (buf != null && length >= -1 && offset <= Int32.MaxValue)
                    {
                        // Dump something believable back to them
                        int realLength = (length == -1) ? (buf.Length - (int)offset) : length;
                        // Length -1 means the rest of the buffer after offset, so a 100-byte
                        // buffer at offset 40 dumps 60 bytes. Other lengths and offsets are passed
                        // on without a bounds check against buf.
                        Tr.Bytes(tc, buf, (int)offset, realLength, caption);
                    }
                    else
                    {
                        // Taken for a null buffer, a length below -1, or an offset above
                        // Int32.MaxValue that would turn negative when cast.
                        Tr.Debug(tc, caption + " <Unknown>");
                    }
                }
            }
        }

        public override void TraceUserData(string objectId, uint component, uint method, ushort level,
            string caption, uint offset, int length, byte[] buf)
        {
            // The level argument is ignored here and in TraceData alike; user data follows the
            // same dump and debug gates.
            if (tcRoot.DumpEnabled)
            {
                // If they requested User data, they don't get level checking as that'd defeat the point
                this.TraceData(objectId, component, method, level, caption, offset, length, buf);
            }
        }

        public override void TraceDetail(string objectId, uint component, uint method, ushort level, string text)
        {
            if (tcRoot.DebugEnabled)
            {
                string fullClassName;
                string className;
                string methodName;
                ParseMQStyleFunctionName(objectId, component, method, out fullClassName, out className, out methodName);

                TraceComponent tc = TraceComponentFactory(fullClassName);
                if (tc.DebugEnabled)
                {
                    if (text != null)
                    {
                        // Strip the '!! - ' prefix from the front of any 'caller' string
                        if (text.StartsWith("!! - ")) text = text.Substring(5);
                        // Avoid blank lines in XMS debug output
                        if (text == "") text = "<empty>";
                        Tr.Debug(tc, text);
                    }
                    else
                    {
                        Tr.Debug(tc, "<null>");
                    }
                }
            }
        }

        public override void TraceException(string objectId, uint component, uint method, Exception ex)
        {
            // Only route this out when trace is on and turned to a reasonable level
            if (tcRoot.DebugEnabled)
            {
                string fullClassName;
                string className;
                string methodName;
                ParseMQStyleFunctionName(objectId, component, method, out fullClassName, out className, out methodName);

                // Class-specific component to help carry more filtered information back
                TraceComponent tc = TraceComponentFactory(fullClassName);
                // Exceptions are gated on the root's debug level but the class component's event
                // level, so both must be on.
                if (tc.EventEnabled)
                {
                    if (ex != null)
                    {
                        // The method name comes from the function table, since Tr.Exception does
                        // not carry it.
                        Tr.Debug(tc, "Exception in method " + methodName);
                        Tr.Exception(tc, ex);
                    }
                    else
                    {
                        Tr.Debug(tc, "<null>");
                    }
                }
            }
        }

        public long MQVersion {
            get {
                return mqVersion;
            }
        }
        public long MQRelease {
            get
            {
                return mqRelease;
            }
        }
        public long MQCSDApplied {
            get
            {
                return mqCsdApplied;
            }
        }
        public string MQVRMF {
            get
            {
                return mqVrmf;
            }
        }
    }
}
