/*
 * Decides, for each registered class, which of six trace kinds are on: debug, entry/exit, warning,
 * dump, audit and event. ProcessTraceSpecification parses a spec string into a static table keyed
 * by prefix, swaps it in under a writer lock and bumps a modification number. Each instance builds
 * its flags by merging, in order, the entries for its class name and each dotted parent, its group
 * entry, the .NET TraceSwitch settings for class and group, and the default entry; for each kind,
 * the earlier source wins. The Enabled getters compare the saved modification number with the
 * static one and recompute under syncLock when they differ.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace IBM.XMS.Util
{
    /// <summary>
    /// TraceComponent is used as the entry point for all classes that
    /// wish to use trace. An instance of TraceComponent should be created
    /// for each class and registered when the class is loaded.
    /// </summary>
    public class TraceComponent
    {
        /// <summary>
        /// Group name, tried as a trace-table key and as a TraceSwitch name when flags are
        /// computed. Hashtable.Contains throws on a null key, so this must not be null.
        /// </summary>
        private string messageGroup;
        /// <summary>
        /// Full class name; GetTraceFlags tries it and then each shorter dotted prefix as table
        /// keys.
        /// </summary>
        private string className;
        /// <summary>
        /// Class name right-padded with spaces to 40 characters; a longer name is kept whole, so
        /// this is never shorter than 40.
        /// </summary>
        private string classNameWithPadding;
        /// <summary>
        /// Always exactly 40 characters: shorter names are padded and longer ones cut, e.g. a
        /// 45-character name keeps only its first 40.
        /// </summary>
        private string fixedWidthClassName;
        /// <summary>
        /// The constructors create this only when a bundle name is given; otherwise it stays null
        /// until set through the NLSHelper property.
        /// </summary>
        private NLSHelper nls;
        /// <summary>
        /// Value of traceTableModNumber_ when traceFlags was last computed; a mismatch makes the
        /// next Enabled getter recompute.
        /// </summary>
        private int currentTraceModNumber;
        /// <summary>
        /// Serialises recomputation inside the Enabled getters. It is created after the
        /// constructor's own first computation, which runs before any getter can be called.
        /// </summary>
        private Object syncLock;

        /// <summary>
        /// traceFlags_ maintains the tracing state for this class.
        /// </summary>
        private TraceFlags traceFlags;

        // trace spec lock for reader and writer access
        private static ReaderWriterLock traceTableRWLock_ = new ReaderWriterLock();
        // trace spec mod number, which is increased when a new table is created
        private static int traceTableModNumber_ = 0;
        // hashtable that maintain all the trace specifications.
        private static Hashtable traceTable_ = new Hashtable();
        // non-thread-safe flag holding the last specification set, which could be null
        private static string traceSpecCache_ = null; 

        // Constants
        private const string ENTRY_TRACE = "entryExit";
        private const string DEBUG_TRACE = "debug";
        private const string AUDIT_TRACE = "audit";
        private const string DUMP_TRACE  = "dump";
        private const string EVENT_TRACE = "event";
        private const string WARNING_TRACE = "warning";
        private const string ALL_TRACE   = "all";
        /// <summary>
        /// Only these two words are accepted after a level's '='. These comparisons and the switch
        /// on level words are case-sensitive, so 'Enabled' or 'DEBUG' is rejected.
        /// </summary>
        private const string TRACE_ENABLED  = "enabled";
        private const string TRACE_DISABLED = "disabled";

        // Does anyone need trace?

        private static bool traceDisabled = true;

        /// <summary>
        /// These six fields cache the enabled array of traceFlags, so each getter returns a plain
        /// field after its staleness check. RefreshTraceFlags rewrites all six together.
        /// </summary>
        private bool auditEnabled;

        private bool debugEnabled;

        private bool entryEnabled;

        private bool dumpEnabled;

        private bool eventEnabled;

        private bool warningEnabled;

        internal string ClassName 
        {
            get { return className; }
        }

        internal string ClassNameWithPadding
        {
            get { return classNameWithPadding; }
        }

        internal string FixedWidthClassName
        {
            get { return fixedWidthClassName; }
        }

        public NLSHelper NLSHelper
        {
            get { return nls; }
            set { nls = value;}
        }

        /// <summary>
        /// <p>
        /// Parse the trace specification.  It follows the following format
        /// <br />    traceSpec = prefix "=" level ( ":" prefix "=" level) *
        /// <br />    prefix    = packagename ".*" / classname / groupname
        /// <br />    level     = leveltype [ "," leveltype ] *
        /// <br />    leveltype = ("event" / "entryExit" / "debug" / "dump" / "warning" / "audit" / "all") [ "=" ("enabled" / "disabled") ]
        /// </p>
        /// </summary>
        public static void ProcessTraceSpecification(string traceSpec)
        {
            // A fresh table is built on every call. The empty-string key holds the default entry,
            // which GetTraceFlags merges last, so it has the lowest priority. A prefix of '*' or
            // '.*' strips to the empty string and writes into this default entry, e.g. '*=debug'
            // turns debug on for every class.
            Hashtable newTable = new Hashtable();
            newTable[""] = new TraceFlags();

            // If the spec string is not null, parse it
            if (traceSpec != null)
            {
                try
                {
                    String[] spec = traceSpec.Split(':');
                    foreach (String s in spec)
                    {
                        String[] types = s.Split(',');
                        String lvl;
                        // The first '=' must follow at least one character, so a clause such as
                        // 'debug' or '=debug' is rejected.
                        if (types.Length > 0 && types[0].IndexOf('=') > 0)
                        {
                            // Splits at the first '=': for 'IBM.XMS.*=debug=enabled,dump', lvl
                            // becomes 'IBM.XMS.*' and types[0] becomes 'debug=enabled'.
                            lvl = types[0].Substring(0, types[0].IndexOf('='));
                            types[0] = types[0].Substring(types[0].IndexOf('=') + 1);
                            if (lvl.EndsWith(".*"))
                            {
                                // A trailing '.*' or '*' is removed, so 'IBM.XMS.*' becomes
                                // 'IBM.XMS'. Lookup later compares whole keys, so what remains
                                // must equal a class name, a dotted prefix of one, or a group
                                // name.
                                lvl = lvl.Substring(0, lvl.Length - 2);
                            }
                            else if (lvl.EndsWith("*"))
                            {
                                lvl = lvl.Substring(0, lvl.Length - 1);
                            }
                        }
                        else
                        {
                            // This throw and the ones below are caught at the end of the parse,
                            // where the message is printed again. Clauses parsed before the bad
                            // one stay in newTable, and that partial table is still installed.
                            Console.Error.WriteLine("Illegal trace specification : " + traceSpec);
                            throw new ArgumentException(traceSpec);
                        }

                        TraceFlags tf = new TraceFlags();
                        for (int i = 0; i < types.Length; i++)
                        {
                            // 'dump=disabled' splits into two parts and turns dump off; a bare
                            // 'dump' has one part and turns it on; 'dump=on' or 'dump=a=b' throws.
                            String[] typeContent = types[i].Split('=');
                            bool typeValue = true;
                            if (typeContent.Length == 1)
                            {
                                typeValue = true;
                            }
                            else if (typeContent.Length == 2 && (typeContent[1] == TRACE_ENABLED || typeContent[1] == TRACE_DISABLED))
                            {
                                typeValue = typeContent[1] == TRACE_ENABLED;
                            }
                            else
                            {
                                Console.Error.WriteLine("Illegal trace specification : " + traceSpec);
                                throw new ArgumentException(traceSpec);
                            }

                            // Anyone enabled, we need to setup trace
                            if (typeValue)
                            {
                                // This is the only assignment in the class, so the flag stays
                                // false even after a later spec disables every kind.
                                traceDisabled = false;
                            }

                            switch (typeContent[0])
                            {
                                case ENTRY_TRACE:
                                    tf.Set(TraceType.Entry, typeValue);
                                    break;
                                case DEBUG_TRACE:
                                    tf.Set(TraceType.Debug, typeValue);
                                    break;
                                case EVENT_TRACE:
                                    tf.Set(TraceType.Event, typeValue);
                                    break;
                                case DUMP_TRACE:
                                    tf.Set(TraceType.Dump, typeValue);
                                    break;
                                case AUDIT_TRACE:
                                    tf.Set(TraceType.Audit, typeValue);
                                    break;
                                case WARNING_TRACE:
                                    tf.Set(TraceType.Warning, typeValue);
                                    break;
                                case ALL_TRACE:
                                    tf.Set(TraceType.Entry, typeValue);
                                    tf.Set(TraceType.Debug, typeValue);
                                    tf.Set(TraceType.Event, typeValue);
                                    tf.Set(TraceType.Dump, typeValue);
                                    tf.Set(TraceType.Audit, typeValue);
                                    tf.Set(TraceType.Warning, typeValue);
                                    break;
                                default:
                                    Console.Error.WriteLine("Illegal trace specification : " + traceSpec);
                                    throw new ArgumentException(traceSpec);
                            }
                        }
                        
                        // Clauses with the same prefix combine, and the later clause wins on kinds
                        // both set: 'A=debug:A=debug=disabled,dump' leaves A with debug off and
                        // dump on.
                        tf = tf.MergeFlags((TraceFlags)newTable[lvl]);
                        newTable[lvl] = tf;
                    }
                }
                catch (Exception)
                {
                    Console.Error.WriteLine("Illegal trace specification : " + traceSpec);
                }
            }

            // Something has changed in trace setting, abandon previous table
            if (traceSpec == null && traceSpecCache_ != null || traceSpec != null && !traceSpec.Equals(traceSpecCache_))
            {
                // update both trace table and modify number in a writer lock
                traceTableRWLock_.AcquireWriterLock(Timeout.Infinite);
                // Reached only when the spec differs from the last one installed, with null
                // treated as its own value. Repeating an identical spec leaves both the table and
                // the modification number untouched.
                try
                {
                    traceTable_ = newTable;
                    // Bumping the number makes every component's saved number stale, so each one
                    // recomputes on its next Enabled call.
                    traceTableModNumber_++;
                    traceSpecCache_ = traceSpec;
                    // Full fence after the three writes; the Enabled getters compare
                    // traceTableModNumber_ without taking the reader lock.
                    Thread.MemoryBarrier();
                }
                finally
                {
                    traceTableRWLock_.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Builds this component's flags in priority order. For each kind the first source that
        /// sets it wins, because MergeFlags only fills kinds still unset. The order is the class
        /// name, each shorter dotted prefix, the group entry, the class and group TraceSwitches,
        /// then the default entry. For class 'IBM.XMS.Util.UTF' and spec
        /// 'IBM.XMS=all:IBM.XMS.Util.UTF=debug=disabled', debug ends off and every other kind on.
        /// </summary>
        private TraceFlags GetTraceFlags(out int currentTraceModNumber)
        {
            TraceFlags tfTrace = new TraceFlags();
            TraceSwitch swTrace;

            // trace table is a static member, lock is required for read
            traceTableRWLock_.AcquireReaderLock(Timeout.Infinite);
            try
            {
                // Read under the same reader lock as the table, so the saved number always matches
                // the table these flags came from.
                currentTraceModNumber = traceTableModNumber_;
                String key = className;
                // check for class trace
                while (key != null)
                {
                    if (traceTable_.Contains(key))
                    {
                        tfTrace = tfTrace.MergeFlags((TraceFlags)traceTable_[key]);
                    }
                    // Stops after the last segment that has no dot, e.g. 'IBM.XMS.Util' tries
                    // 'IBM.XMS.Util', then 'IBM.XMS', then 'IBM'.
                    int dot = key.LastIndexOf('.');
                    if (dot < 0)
                    {
                        break;
                    }
                    key = key.Substring(0, dot);
                }
                if (traceTable_.Contains(this.messageGroup))
                {
                    tfTrace = tfTrace.MergeFlags((TraceFlags)traceTable_[this.messageGroup]);
                }

                // A TraceSwitch takes its level from the application's configured switch of that
                // name; at Off it adds nothing.
                swTrace = new TraceSwitch(className, "Trace setting for class " + className);
                tfTrace = tfTrace.MergeFlags(swTrace);

                swTrace = new TraceSwitch(messageGroup, "Trace setting for group " + messageGroup);
                tfTrace = tfTrace.MergeFlags(swTrace);

                // The static table starts out empty, so before any spec is processed this lookup
                // yields null and MergeFlags returns the flags unchanged.
                tfTrace = tfTrace.MergeFlags((TraceFlags)traceTable_[""]);
            }
            finally
            {
                traceTableRWLock_.ReleaseReaderLock();
            }

            return tfTrace;
        }


        /// <summary>
        /// Computes the padded names, loads the message bundle if one is named, then takes the
        /// current flags and copies them into the cached booleans.
        /// </summary>
        internal TraceComponent(string className, string messageGroup, string messageBundle)
        {
            this.className = className;
            this.messageGroup = messageGroup;
            this.classNameWithPadding = className + (className.Length<40?(new string(' ', 40-className.Length)):String.Empty);
            this.fixedWidthClassName = className.PadRight(40).Substring(0,40);

            if (messageBundle != null)
            {
                nls = new NLSHelper(messageBundle);
            }

            traceFlags = GetTraceFlags(out this.currentTraceModNumber);

            RefreshTraceFlags(traceFlags);

            syncLock = new Object();
        }

        internal TraceComponent(string className, string messageGroup, string messageBundle, ref Assembly messageAssembly)
        {
            this.className = className;
            this.messageGroup = messageGroup;
            this.classNameWithPadding = className + (className.Length < 40 ? (new string(' ', 40 - className.Length)) : String.Empty);
            this.fixedWidthClassName = className.PadRight(40).Substring(0, 40);

            if (messageBundle != null)
            {
                nls = new NLSHelper(messageBundle, ref messageAssembly);
            }

            traceFlags = GetTraceFlags(out this.currentTraceModNumber);

            RefreshTraceFlags(traceFlags);

            syncLock = new Object();
        }

        /// <summary>
        /// Are any debug trace points currently enabled?
        /// </summary>

        public bool DebugEnabled
        {
            get
            {
                // Double-checked staleness test. The unlocked compare skips the lock in the usual
                // case, and the repeat under syncLock stops two threads from both recomputing. A
                // recompute refreshes all six cached booleans, and the other five getters follow
                // the same pattern.
                if (currentTraceModNumber != traceTableModNumber_)
                {
                    lock (syncLock)
                    {
                        if (currentTraceModNumber != traceTableModNumber_)
                        {
                            this.traceFlags = GetTraceFlags(out this.currentTraceModNumber);
                            RefreshTraceFlags(traceFlags);
                        }
                    }
                }
                return debugEnabled;
            }
        }

        /// <summary>
        /// Are any dump trace points currently enabled?
        /// </summary>

        public bool DumpEnabled
        {
            get
            {
                if (currentTraceModNumber != traceTableModNumber_)
                {
                    lock (syncLock)
                    {
                        if (currentTraceModNumber != traceTableModNumber_)
                        {
                            this.traceFlags = GetTraceFlags(out this.currentTraceModNumber);
                            RefreshTraceFlags(traceFlags);
                        }
                    }
                }
                return dumpEnabled;
            }
        }

        /// <summary>
        /// Are any entry/exit trace points currently enabled?
        /// </summary>

        public bool EntryEnabled
        {
            get
            {
                if (currentTraceModNumber != traceTableModNumber_)
                {
                    lock (syncLock)
                    {
                        if (currentTraceModNumber != traceTableModNumber_)
                        {
                            this.traceFlags = GetTraceFlags(out this.currentTraceModNumber);
                            RefreshTraceFlags(traceFlags);
                        }
                    }
                }
                return entryEnabled;
            }
        }

        /// <summary>
        /// Are any event trace points currently enabled?
        /// </summary>

        public bool EventEnabled
        {
            get
            {
                if (currentTraceModNumber != traceTableModNumber_)
                {
                    lock (syncLock)
                    {
                        if (currentTraceModNumber != traceTableModNumber_)
                        {
                            this.traceFlags = GetTraceFlags(out this.currentTraceModNumber);
                            RefreshTraceFlags(traceFlags);
                        }
                    }
                }
                return eventEnabled;
            }
        }

        /// <summary>
        /// Are any info ("audit") trace points currently enabled?
        /// </summary>

        public bool AuditEnabled
        {
            get
            {
                if (currentTraceModNumber != traceTableModNumber_)
                {
                    lock (syncLock)
                    {
                        if (currentTraceModNumber != traceTableModNumber_)
                        {
                            this.traceFlags = GetTraceFlags(out this.currentTraceModNumber);
                            RefreshTraceFlags(traceFlags);
                        }
                    }
                }
                return auditEnabled;
            }
        }

        /// <summary>
        /// Are any warning trace points currently enabled?
        /// </summary>

        public bool WarningEnabled
        {
            get
            {
                if (currentTraceModNumber != traceTableModNumber_)
                {
                    lock (syncLock)
                    {
                        if (currentTraceModNumber != traceTableModNumber_)
                        {
                            this.traceFlags = GetTraceFlags(out this.currentTraceModNumber);
                            RefreshTraceFlags(traceFlags);
                        }
                    }
                }
                return warningEnabled;
            }
        }

        /// <summary>
        /// True until some parsed spec has enabled at least one kind for any prefix.
        /// </summary>
        internal static bool TraceDisabled
        {
            get 
            {
                return traceDisabled;
            }
        }

        /// <summary>
        /// Copies the six enabled entries into fields. It must follow every GetTraceFlags call, or
        /// the getters return values from the earlier table.
        /// </summary>
        private void RefreshTraceFlags(TraceFlags tf)
        {
            this.debugEnabled = tf.enabled[(int)TraceType.Debug];

            this.dumpEnabled = tf.enabled[(int)TraceType.Dump];

            this.entryEnabled = tf.enabled[(int)TraceType.Entry];

            this.eventEnabled = tf.enabled[(int)TraceType.Event];

            this.auditEnabled = tf.enabled[(int)TraceType.Audit];

            this.warningEnabled = tf.enabled[(int)TraceType.Warning];
        }

        /// <summary>
        /// TraceFlags is used to maintain the current trace state, it allows different
        /// TraceSpecifications to be overlayed
        /// </summary>
        private class TraceFlags
        {
            /// <summary>
            /// Indexed by TraceType value. The arrays have MaxType + 1 = 7 slots, and slot 0 is
            /// never used because Debug starts at 1.
            /// </summary>
            internal bool[] enabled;
            /// <summary>
            /// Records which kinds a source named explicitly. An explicit 'disabled' therefore
            /// blocks lower-priority sources, while an unnamed kind stays open to them.
            /// </summary>
            private bool[] isSet;

            internal TraceFlags()
            {
                enabled = new bool[(int)TraceType.MaxType + 1];
                isSet = new bool[(int)TraceType.MaxType + 1];
            }

            internal bool Enabled(TraceType traceType)
            {
                return enabled[(int)traceType];
            }

            internal void Set(TraceType traceType, bool flag)
            {
                enabled[(int)traceType] = flag;
                isSet[(int)traceType] = true;
            }

            /// <summary>
            /// Returns a new object when newFlags is given, leaving both inputs unchanged, and
            /// returns this object itself when newFlags is null. Kinds already set here keep their
            /// value; unset kinds take newFlags' value only where newFlags set them. Example: this
            /// has debug=false set and newFlags has debug and dump true, so the result has debug
            /// off and dump on.
            /// </summary>
            internal TraceFlags MergeFlags(TraceFlags newFlags)
            {
                TraceFlags mergedFlags = this;
                if (newFlags != null)
                {
                    mergedFlags = new TraceFlags();

                    // First set flags with values in the current flags
                    for (int i = 0; i <= (int)TraceType.MaxType; i++)
                    {
                        mergedFlags.enabled[i] = this.enabled[i];
                        mergedFlags.isSet[i] = this.isSet[i];
                    }

                    // Now set flags with values in the new settings
                    for (int i = (int)TraceType.Debug; i <= (int)TraceType.MaxType; i++)
                    {
                        if (newFlags.isSet[i] && !mergedFlags.isSet[i])
                        {
                            mergedFlags.Set((TraceType)i, newFlags.enabled[i]);
                        }
                    }
                }

                return mergedFlags;
            }

            /// <summary>
            /// Maps a TraceSwitch level onto kinds. Info and above sets audit and event, Verbose
            /// adds debug and entry, and Warning and above sets warning. Verbose therefore sets
            /// everything but dump, Error sets nothing, and no switch level ever sets dump. The
            /// switch settings rank below anything this object already set.
            /// </summary>
            internal TraceFlags MergeFlags(TraceSwitch traceSwitch)
            {
                TraceFlags mergedFlags = this;
                if (traceSwitch.Level != TraceLevel.Off)
                {
                    TraceFlags switchFlags = new TraceFlags();
                    if(traceSwitch.TraceInfo)
                    {
                        switchFlags.Set(TraceType.Audit, traceSwitch.TraceInfo);
                        switchFlags.Set(TraceType.Event, traceSwitch.TraceInfo);
                    }

                    if(traceSwitch.TraceVerbose)
                    {
                        switchFlags.Set(TraceType.Debug, traceSwitch.TraceVerbose);
                        switchFlags.Set(TraceType.Entry, traceSwitch.TraceVerbose);
                        switchFlags.Set(TraceType.Event, traceSwitch.TraceVerbose);
                    }

                    if(traceSwitch.TraceWarning)
                    {
                        switchFlags.Set(TraceType.Warning, traceSwitch.TraceWarning);
                    }

                    mergedFlags = MergeFlags(switchFlags);
                }

                return mergedFlags;
            }
        }

        /// <summary>
        /// Values start at 1, so slot 0 of the flag arrays is unused. MaxType shares Event's value
        /// and sizes the arrays, so adding a kind means raising MaxType with it.
        /// </summary>
        private enum TraceType
        {
            Debug = 1,
            Entry = 2,
            Warning = 3,
            Dump = 4,
            Audit = 5,
            Event = 6,
            MaxType = 6
        }
   }

}
