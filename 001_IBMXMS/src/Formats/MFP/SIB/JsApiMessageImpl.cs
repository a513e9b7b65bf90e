/*
 * Gives messages one property surface: GetMessageProperty, SetMessageProperty and
 * DeleteMessageProperty route a name by its prefix, sending "user." names to the user-property
 * methods, "SI_" names to the SI handlers and "JMS" names to the JMS system-property handlers, and
 * throw ArgumentException for any other prefix. User, other-user, JMS system and system-context
 * values live in four JsMsgMap views. Each view is built lazily from a key-list and value-list
 * pair of Api fields, and UpdateDataFields writes it back only when the map reports a change.
 * Report, exception and identity names bypass the maps and read or write header properties, and
 * deleting them resets choice fields on Hdr2 or Api. The user property "transportVersion" is kept
 * in a Hdr2 field rather than in a map.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;
namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// This is an internal base class for the implementation of messages. Logic that is common across both JMS messages and non-JMS messages is contained in this class.
    /// </summary>
    internal abstract class JsApiMessageImpl : JsApiHdrsImpl, IJsApiMessage, IJsMessage, ISIBusMessage, ICommonMessageHeaders
    {
        private const long serialVersionUID = 1;
        /// <summary>
        /// Registered once in the static constructor; the methods here test its DebugEnabled or
        /// EntryEnabled flag before building trace arguments, so with tracing off a call costs only
        /// that flag test.
        /// </summary>
        private static readonly TraceComponent tc;
        /// <summary>
        /// The two settable-name sets are declared further down, but C# runs all static field
        /// initializers before the static constructor body, so both sets already exist when these
        /// Add calls run. SetJMSSystemProperty and DeleteJMSSystemProperty accept only the names in
        /// these sets in their JMSX and JMS_IBM_ branches, so a name missing here is rejected with
        /// ArgumentException even when GetJMSSystemProperty can read it.
        /// </summary>
        static JsApiMessageImpl()
        {
            {
                tc = Tr.Register(typeof(JsApiMessageImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
            }
            if (tc.DebugEnabled)
                Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/JsApiMessageImpl.cs, netClient, nn00 1.14");
            // Four JMSX names: the setter sends JMSXAppID and JMSXUserID to header properties,
            // while JMSXGroupID and JMSXGroupSeq fall through to the JMS system-property map.
            SETTABLE_JMSX.Add("JMSXAppID");
            SETTABLE_JMSX.Add("JMSXUserID");
            SETTABLE_JMSX.Add("JMSXGroupID");
            SETTABLE_JMSX.Add("JMSXGroupSeq");
            // Eighteen JMS_IBM_ names. The nine Report_ flags and Feedback are written to header
            // fields, and the other eight (Format, MsgType, PutApplType, Last_Msg_In_Group,
            // PutDate, PutTime, Encoding, Character_Set) are stored in the JMS system-property
            // map.
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Exception");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Expiration");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_COA");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_COD");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_PAN");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_NAN");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Pass_Msg_ID");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Pass_Correl_ID");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Report_Discard_Msg");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Feedback");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Format");
            SETTABLE_JMS_IBM.Add("JMS_IBM_MsgType");
            SETTABLE_JMS_IBM.Add("JMS_IBM_PutApplType");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Last_Msg_In_Group");
            SETTABLE_JMS_IBM.Add("JMS_IBM_PutDate");
            SETTABLE_JMS_IBM.Add("JMS_IBM_PutTime");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Encoding");
            SETTABLE_JMS_IBM.Add("JMS_IBM_Character_Set");
        }
        /// <summary>
        /// The four map fields are lazily filled views over Api fields and are excluded from
        /// serialization. A null field means the map was never touched, and UpdateDataFields then
        /// has nothing to write back for it.
        /// </summary>
        [NonSerialized()]
        private JsMsgMap jmsSystemPropertyMap = null;
        [NonSerialized()]
        private JsMsgMap jmsUserPropertyMap = null;
        [NonSerialized()]
        private JsMsgMap otherUserPropertyMap = null;
        [NonSerialized()]
        private JsMsgMap systemContextMap = null;
        private const String ID_STRING = "ID:";
        /// <summary>
        /// Stripped before the user-property lookups, so "user.color" becomes "color", the
        /// substring from index 5.
        /// </summary>
        private const String USER_PREFIX = "user.";
        private static readonly int USER_PREFIX_LENGTH = USER_PREFIX.Length;
        /// <summary>
        /// SI names are matched in pieces. "SI_" is 3 characters, "Report" 6 and "Exception" 9, so
        /// the specific part of an SI_Report name starts at offset 9 and that of an SI_Exception
        /// name at offset 12. For "SI_ReportCOA" the compared tail is "COA".
        /// </summary>
        private const String SI_PREFIX = "SI_";
        private static readonly int SI_PREFIX_LENGTH = SI_PREFIX.Length;
        private const String SI_REPORT = "Report";
        private static readonly int SI_REPORT_LENGTH = SI_REPORT.Length;
        private static readonly int SI_REPORT_OFFSET = SI_PREFIX_LENGTH + SI_REPORT_LENGTH;
        private const String SI_EXCEPTION = "Exception";
        private static readonly int SI_EXCEPTION_LENGTH = SI_EXCEPTION.Length;
        private static readonly int SI_EXCEPTION_OFFSET = SI_PREFIX_LENGTH + SI_EXCEPTION_LENGTH;
        /// <summary>
        /// JMS_LENGTH 3 is the index just after "JMS", where an 'X' selects the JMSX branch.
        /// JMSX_LENGTH 4 is the length of "JMSX", JMS_IBM_LENGTH 8 the length of "JMS_IBM_", and
        /// REPORT_OFFSET 15 the start of the tail of a "JMS_IBM_Report_" name.
        /// </summary>
        internal  const String JMS_PREFIX = "JMS";
        internal const int JMS_LENGTH = 3;
        internal const char JMSX_EXTRA_PREFIX = 'X';
        internal const int JMSX_LENGTH = 4;
        internal const String JMS_IBM_EXTRA_PREFIX = "_IBM_";
        internal const int JMS_IBM_LENGTH = 8;
        internal const String REPORT = "Report_";
        internal static readonly int REPORT_LENGTH = REPORT.Length;
        internal static readonly int REPORT_OFFSET = JMS_IBM_LENGTH + REPORT_LENGTH;
        /// <summary>
        /// The constructor arguments, 4 and 18, equal the number of names the static constructor
        /// adds to each set.
        /// </summary>
        private static readonly HashSet SETTABLE_JMSX = new HashSet(JMSX_LENGTH);
        private static readonly HashSet SETTABLE_JMS_IBM = new HashSet(18);
        internal JsApiMessageImpl()
        {
        }
        internal JsApiMessageImpl(int flag) : base(flag)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "<init>");
        }
        /// <summary>
        /// Wraps an existing JsMsgObject through the base class. No map is built here, so the
        /// property lists of an inbound message are only turned into maps when a property is first
        /// read or written.
        /// </summary>
        internal JsApiMessageImpl(JsMsgObject inJmo) : base(inJmo)
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "<init>, inbound jmo_ ");
        }
        // IJsMessage properties
        /// <summary>
        /// This returns a list of all user property names.
        /// </summary>
        /// <returns>The list of all user-defined  properties.</returns>
        public virtual IList UserPropertyNames 
        {
            // Concatenates the keys of both user maps, JMS-valid ones first. Unlike
            // GetUserPropertyNames, it does not add "transportVersion" when that value is held in
            // the header.
            get 
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "getUserPropertyNames");

                // Reading Keys forces JmsUserPropertyMap to be built from its Api fields, and the
                // next line does the same for OtherUserPropertyMap.
                ArrayList result = new ArrayList(JmsUserPropertyMap.Keys);
                result.AddRange(OtherUserPropertyMap.Keys);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "getUserPropertyNames", result);
                return result;
            }
        }

        /// <summary>
        /// True only when Hdr2 choice 74 equals 1. GetUserProperty, DeleteUserProperty,
        /// UserPropertyExists and GetUserPropertyNames use it to decide whether "transportVersion"
        /// is served from the header or looked up in the user maps.
        /// </summary>
        protected bool IsTransportVersionSet
		{
			get
			{
				return (Hdr2.GetChoiceField(74) == 1);
			}
		}

		/// <summary>
		/// Reads and writes Hdr2 field 55. SetUserProperty stores a JMS-valid "transportVersion"
		/// here instead of in JmsUserPropertyMap.
		/// </summary>
		protected Object TransportVersion
        {
            get
            {
                return Hdr2.GetField(55);
            }
            set 
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "setTransportVersion", value);

                Hdr2.SetField(55, value);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "setTransportVersion");
            }
		}

		/// <summary>
		/// Resets only choice 74 to 0, which makes IsTransportVersionSet false; field 55 itself is
		/// not written here.
		/// </summary>
		protected void ClearTransportVersion()
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "clearTransportVersion");

            Hdr2.SetChoiceField(74, 0);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "clearTransportVersion");
		}

        /// <summary>
        /// Built on first access from Api field 36 (keys) and field 37 (values). UpdateDataFields
        /// writes back to the same pair, so a change of index here must be made there too. Holds
        /// JMSX and JMS_IBM_ names that have no dedicated header property, such as JMSXGroupID.
        /// </summary>
        virtual internal IDictionary JmsSystemPropertyMap
        {
            get 
            {
                if (jmsSystemPropertyMap == null)
                {
                    IList keys = (IList)Api.GetField(36);
                    IList obj = (IList)Api.GetField(37);
                    jmsSystemPropertyMap = new JsMsgMap(keys, obj);
                }
                return jmsSystemPropertyMap;
            }
        }
        /// <summary>
        /// Built from Api fields 38 and 39 and written back to them. SetUserProperty stores here
        /// the values that pass IsValidForJms.
        /// </summary>
        virtual internal IDictionary JmsUserPropertyMap
        {
            get 
            {
                if (jmsUserPropertyMap == null)
                {
                    IList keys = (IList)Api.GetField(38);
                    IList obj = (IList)Api.GetField(39);
                    jmsUserPropertyMap = new JsMsgMap(keys, obj);
                }
                return jmsUserPropertyMap;
            }
        }
        /// <summary>
        /// Built from Api fields 40 and 41 and written back to them. SetUserProperty stores here,
        /// through FlattenMapObject, the values that fail IsValidForJms.
        /// </summary>
        virtual internal IDictionary OtherUserPropertyMap
        {
            get 
            {
                if (otherUserPropertyMap == null)
                {
                    IList keys = (IList)Api.GetField(40);
                    IList obj = (IList)Api.GetField(41);
                    otherUserPropertyMap = new JsMsgMap(keys, obj);
                }
                return otherUserPropertyMap;
            }
        }
        /// <summary>
        /// Built from Api fields 42 and 43. Only GetSystemContextItem and PutSystemContextItem use
        /// it, and ClearMessageProperties does not clear it.
        /// </summary>
        private IDictionary SystemContextMap
        {
            get 
            {
                if (systemContextMap == null)
                {
                    IList keys = (IList)Api.GetField(42);
                    IList obj = (IList)Api.GetField(43);
                    systemContextMap = new JsMsgMap(keys, obj);
                }
                return systemContextMap;
            }
        }
		
		// This method is called below to get an indicator of the size
        // of a message -- so we can decide what to commit inline
        // and what to commit as lurk data.
        protected override int GuessApproxLength
        {
            get 
            {
                // Adds 40 for each entry in the user (field 38), other-user (field 40) and JMS
                // system (field 36) key lists, read straight from Api, and skips any list that is
                // null. For example 2, 1 and 3 keys give 6 * 40 = 240 on top of the base estimate.
                // The system-context list is not counted.
                int hdrsLength = base.GuessApproxLength;
                int mapSize = 0;
                IList user = (IList)Api.GetField(38);
                if (user != null)
                    mapSize += user.Count;
                IList application = (IList)Api.GetField(40);
                if (application != null)
                    mapSize += application.Count;
                IList sys = (IList)Api.GetField(36);
                if (sys != null)
                    mapSize += sys.Count;
                return hdrsLength + (mapSize*40);
            }
        }
        /// <summary>
        /// A null name returns null without error. Only the first matching prefix is used, so
        /// "user.JMSType" is a user property named "JMSType". These lookups pass forMatching false,
        /// so SI_ names other than Report and Exception names throw, and other-map user values are
        /// passed to RestoreMapObject.
        /// </summary>
        public Object GetMessageProperty(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetMessageProperty", name);
            Object val = null;
            if (name != null)
            {
                // The test order decides the route: "user." is checked first, then "SI_", then
                // "JMS".
                if (name.StartsWith(USER_PREFIX))
                {
                    String propertyName = name.Substring(USER_PREFIX_LENGTH);
                    val = GetUserProperty(propertyName, false);
                }
                else if (name.StartsWith(SI_PREFIX))
                {
                    val = GetSIProperty(name, false);
                }
                else if (name.StartsWith(JMS_PREFIX))
                {
                    val = GetJMSSystemProperty(name, false);
                }
                else
                {
                    throw new ArgumentException(name);
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetMessageProperty");
            return val;
        }
		
		/// <summary>
		/// A null name is ignored. A null item turns the call into DeleteMessageProperty, so a
		/// property is removed by setting it to null. Non-null items are routed by prefix as in
		/// GetMessageProperty, and an unknown prefix throws ArgumentException.
		/// </summary>
		public void SetMessageProperty(String name, Object item)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetMessageProperty", name);
            if (name != null)
            {
                if (item != null)
                {
                    if (name.StartsWith(USER_PREFIX))
                    {
                        String propertyName = name.Substring(USER_PREFIX_LENGTH);
                        SetUserProperty(propertyName, item);
                    }
                    else if (name.StartsWith(SI_PREFIX))
                    {
                        SetSIProperty(name, item);
                    }
                    else if (name.StartsWith(JMS_PREFIX))
                    {
                        SetJMSSystemProperty(name, item);
                    }
                    else
                    {
                        throw new ArgumentException(name);
                    }
                }
                else
                {
                    DeleteMessageProperty(name);
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetMessageProperty");
		}

		/// <summary>
		/// Uses the same prefix routing as the getter and setter. For SI_ names only Report names
		/// can be deleted, and for JMS names only the settable ones and JMSType; other names throw
		/// ArgumentException.
		/// </summary>
		public void DeleteMessageProperty(String name)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteMessageProperty", name);
            if (name != null)
            {
                if (name.StartsWith(USER_PREFIX))
                {
                    String propertyName = name.Substring(USER_PREFIX_LENGTH);
                    DeleteUserProperty(propertyName);
                }
                else if (name.StartsWith(SI_PREFIX))
                {
                    DeleteSIProperty(name);
                }
                else if (name.StartsWith(JMS_PREFIX))
                {
                    DeleteJMSSystemProperty(name);
                }
                else
                {
                    throw new ArgumentException(name);
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "DeleteMessageProperty");
		}
		
		/// <summary>
		/// Empties the three property maps, then ClearSmokeAndMirrorsProperties resets the
		/// header-held report, feedback, user-id and transport-version choices, and JmsType is set
		/// to null. The system-context map is left as it is.
		/// </summary>
		public override void ClearMessageProperties()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearMessageProperties");
            JmsSystemPropertyMap.Clear();
            JmsUserPropertyMap.Clear();
            OtherUserPropertyMap.Clear();
            ClearSmokeAndMirrorsProperties();
            JmsType = null;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ClearMessageProperties");
        }
		
		/// <summary>
		/// A null name returns null. Any other name goes to the private overload with forMatching
		/// false, so non-JMS values are passed to RestoreMapObject.
		/// </summary>
		public Object GetUserProperty(String name)
		{
            if (name != null)
            {
                return GetUserProperty(name, false);
            }
            return null;
		}
		
		public void SetUserProperty(String name,Object item)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetUserProperty", name);
            if (name != null)
            {
                if (item != null)
                {
                    bool isTransportVersion = name == "transportVersion";
                    // After a store into one user map, the name is removed from the other map, so
                    // a later lookup cannot find a stale copy there. Values that pass
                    // IsValidForJms are stored as given; all others are passed through
                    // FlattenMapObject into OtherUserPropertyMap.
                    if (IsValidForJms(item))
                    {
                        if (isTransportVersion)
                        {
                            // A JMS-valid "transportVersion" goes into the Hdr2 field rather than
                            // a map, and any copy in the other map is dropped.
                            TransportVersion = item;
                            OtherUserPropertyMap.Remove(name);
                        }
                        else
                        {
                            JmsUserPropertyMap[name] = item;
                            OtherUserPropertyMap.Remove(name);
                        }
                    }
                    else
                    {
                        OtherUserPropertyMap[name] = FlattenMapObject(item);
                        JmsUserPropertyMap.Remove(name);
                    }
                }
                else
                {
                    // A null item is treated as a deletion.
                    DeleteUserProperty(name);
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetUserProperty");
		}

		public void DeleteUserProperty(String name)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteUserProperty", name);
            if (name != null)
            {
                // "transportVersion" is cleared from the header when IsTransportVersionSet is
                // true. Otherwise it is removed from the other map, where a non-JMS value for it
                // would have been stored.
                if (name == "transportVersion")
                {
                    if (IsTransportVersionSet)
                    {
                        ClearTransportVersion();
                    }
                    else
                    {
                        OtherUserPropertyMap.Remove(name);
                    }
                }
                else
                {
                    // The value is read before removal to learn which map held the name. A
                    // non-null value means the JMS map had it, so the other map is left alone.
                    Object val = JmsUserPropertyMap[name];
                    JmsUserPropertyMap.Remove(name);
                    if (val == null)
                    {
                        // Need to delete from the other map
                        OtherUserPropertyMap.Remove(name);
                    }
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "DeleteUserProperty");
		}

		/// <summary>
		/// Empties both user maps and resets the transport-version choice, which covers every place
		/// a user property is kept. JMS system properties and system-context items are kept.
		/// </summary>
		public void ClearUserProperties()
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearUserProperties");
            JmsUserPropertyMap.Clear();
            OtherUserPropertyMap.Clear();
            ClearTransportVersion();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ClearUserProperties");
		}

		/// <summary>
		/// Lists the JMS map keys, then the other map keys, then "transportVersion" if the header
		/// holds it. For example, JMS keys {a}, other keys {b} and the header choice set give [a,
		/// b, transportVersion].
		/// </summary>
		public IList GetUserPropertyNames()
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "getUserPropertyNames");

            IList result = new ArrayList(JmsUserPropertyMap.Keys);

            IEnumerator it = OtherUserPropertyMap.Keys.GetEnumerator();
            while (it.MoveNext())
            {
                result.Add(it.Current);
            }

            if (IsTransportVersionSet)
                result.Add("transportVersion");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "UserPropertyNames", result);
            return result;
        }

		/// <summary>
		/// Checks the header, then the JMS map, then the other map, the same places GetUserProperty
		/// reads from. A null name gives false.
		/// </summary>
		public bool UserPropertyExists(String name)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "UserPropertyExists", name);
            bool exists = false;
            if (name != null)
            {
                if ((name == "transportVersion") && (IsTransportVersionSet))
                {
                    exists = true;
                }
                else if (JmsUserPropertyMap.Contains(name))
                {
                    exists = true;
                }
                else if(OtherUserPropertyMap.Contains(name))
                {
                    exists = true;
                }
            }

             if (tc.EntryEnabled)
                Tr.Exit(tc, "UserPropertyExists", exists);
            return exists;
		}
		
		/// <summary>
		/// Unlike the user-property methods, a null name throws ArgumentException here. A missing
		/// name gives null.
		/// </summary>
		public Object GetSystemContextItem(String name)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetSystemContextItem", name);
            Object val = null;
            if (name != null)
            {
                val = SystemContextMap[name];

                // Strings and value types are returned as stored. Any other stored value is cast
                // to byte[] and passed to RestoreMapObject, the reverse of PutSystemContextItem
                // sending non-JMS items through FlattenMapObject.
                if (val != null && !(val is String) && !(val is ValueType) && !(val is bool))
                {
                    // non-primitive and non-valuetype;  we need to restore it from bytes
                    val = RestoreMapObject((byte[])val);
                }
            }

            else
                {
                    throw new ArgumentException("null");
                }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetSystemContextItem", val);
            return val;
        }

		/// <summary>
		/// A null name throws ArgumentException, and a null item removes the entry instead of
		/// storing null.
		/// </summary>
		public virtual void PutSystemContextItem(String name, Object item)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "PutSystemContextItem", name, item);
            if (name != null)
            {
                if (item != null)
                {
                    // The same IsValidForJms split as SetUserProperty, but both outcomes go into
                    // the single system-context map.
                    if (IsValidForJms(item))
                    {
                        SystemContextMap[name] = item;
                    }
                    else
                    {
                        SystemContextMap[name] = FlattenMapObject(item);
                    }
                }
                else
                {
                    SystemContextMap.Remove(name);
                }
            }
            else
            {
                throw new ArgumentException("null");
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "PutSystemContextItem");
		}
		
		/// <summary>
		/// The base class updates its own fields first. Each map's keys and values are then pushed
		/// back into the Api field pair that its lazy getter reads.
		/// </summary>
		protected internal  override void UpdateDataFields ()
        {
            base.UpdateDataFields();
            // A map that is still null was never built, and one whose IsChanged is false was not
            // modified, so in both cases the stored lists are left unwritten.
            if ((jmsSystemPropertyMap != null) &&
                (jmsSystemPropertyMap.IsChanged))
            {
                Api.SetField(36, jmsSystemPropertyMap.Keys);
                Api.SetField(37, jmsSystemPropertyMap.Values);
            }
            if ((jmsUserPropertyMap != null) &&
                (jmsUserPropertyMap.IsChanged))
            {
                Api.SetField(38, jmsUserPropertyMap.Keys);
                Api.SetField(39, jmsUserPropertyMap.Values);
            }
            if ((otherUserPropertyMap != null) &&
                (otherUserPropertyMap.IsChanged))
            {
                Api.SetField(40, otherUserPropertyMap.Keys);
                Api.SetField(41, otherUserPropertyMap.Values);
            }
            if ((systemContextMap != null) &&
                (systemContextMap.IsChanged))
            {
                Api.SetField(42, systemContextMap.Keys);
                Api.SetField(43, systemContextMap.Values);
            }
        }

		

        /// <summary>
        /// With forMatching true, an other-map value is returned as stored, without passing through
        /// RestoreMapObject.
        /// </summary>
        private Object GetUserProperty(String name, bool forMatching)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetUserProperty", name, forMatching);
            Object val = null;
            // A header-held transport version takes priority. When the header choice is not set,
            // "transportVersion" is looked up in the maps like any other name.
            if (name == "transportVersion" && IsTransportVersionSet)
            {
                // Transport Version property
                val = TransportVersion;
            }
            else
            {
                // Attempt to get it from the JMS user property list
                val = JmsUserPropertyMap[name];
            }

            // A null from the first lookup, whether the name is missing or a header value is null,
            // falls through to the other map.
            if (val == null)
            {
                // ok, try the non-jms property list
                val = OtherUserPropertyMap[name];
                if (val != null && !forMatching)
                {
                    val = RestoreMapObject((byte[])val);
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetUserProperty", val);
            return val;
        }

		/// <summary>
		/// Splits on the text after "SI_". "Report" names map to report properties, "Exception"
		/// names to exception properties, and every other SI_ name is recognised only when
		/// forMatching is true. With forMatching false, those names throw ArgumentException, as do
		/// unknown Report and Exception names. With forMatching true, an unknown name returns null
		/// instead.
		/// </summary>
		private Object GetSIProperty(String name, bool forMatching)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetSIProperty", name);
            Object val = null;
            int itemLen;
            // Example: "SI_ReportCOA" has "Report" at index 3, so itemLen is 12 - 9 = 3, and each
            // candidate is compared on its characters from index 9. "COA" first equals the tail of
            // "SI_ReportCOA", which gives ReportCOA.
            if (string.Compare(name, SI_PREFIX_LENGTH, SI_REPORT, 0, SI_REPORT_LENGTH) == 0)
            {
                itemLen = name.Length - SI_REPORT_OFFSET;
                if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportExpiration", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportExpiry;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportException", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportException;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOA", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportCOA;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOD", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportCOD;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPAN", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportPAN;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportNAN", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportNAN;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassMsgID", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportPassMsgId;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassCorrelID", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportPassCorrelId;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportDiscardMsg", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportDiscardMsg;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportFeedback", SI_REPORT_OFFSET, itemLen))
                {
                    val = ReportFeedback;
                }
                else if(!forMatching)
                {
                    throw new ArgumentException(name);
                }
            }
            else if (string.Compare(name, SI_PREFIX_LENGTH, SI_EXCEPTION, 0, SI_EXCEPTION_LENGTH) == 0)
            {
                itemLen = name.Length - SI_EXCEPTION_OFFSET;
                if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionReason", SI_EXCEPTION_OFFSET, itemLen))
                {
                    val = ExceptionReason;
                }
                else if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionInserts", SI_EXCEPTION_OFFSET, itemLen))
                {
                    val = ExceptionInserts;
                }
                else if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionTimestamp", SI_EXCEPTION_OFFSET, itemLen))
                {
                    val = ExceptionTimestamp;
                }
                else if (RegionMatches(name, SI_EXCEPTION_OFFSET, "SI_ExceptionProblemDestination", SI_EXCEPTION_OFFSET, itemLen))
                {
                    val = ExceptionProblemDestination;
                }
                else if(!forMatching)
                {
                    throw new ArgumentException(name);
                }
            }
            else if (forMatching)
            {
                itemLen = name.Length - SI_PREFIX_LENGTH;
                if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_NextDestination", SI_PREFIX_LENGTH, itemLen))
                {
                    // Gives the DestinationName of the first address in ForwardRoutingPath, or
                    // null when the path is null or empty.
                    IList dests = ForwardRoutingPath;
                    if ((dests != null) && (dests.Count > 0))
                    {
                        val = ((IJsDestinationAddress)dests[0]).DestinationName;
                    }
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_SystemMessageID", SI_PREFIX_LENGTH, itemLen))
                {
                    val = SystemMessageId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Reliability", SI_PREFIX_LENGTH, itemLen))
                {
                    val = Reliability;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Priority", SI_PREFIX_LENGTH, itemLen))
                {
                    val = Priority;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_TimeToLive", SI_PREFIX_LENGTH, itemLen))
                {
                    val = TimeToLive;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Discriminator", SI_PREFIX_LENGTH, itemLen))
                {
                    val = Discriminator;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyReliability", SI_PREFIX_LENGTH, itemLen))
                {
                    val = ReplyReliability;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyPriority", SI_PREFIX_LENGTH, itemLen))
                {
                    val = ReplyPriority;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyTimeToLive", SI_PREFIX_LENGTH, itemLen))
                {
                    val = ReplyTimeToLive;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_ReplyDiscriminator", SI_PREFIX_LENGTH, itemLen))
                {
                    val = ReplyDiscriminator;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_RedeliveredCount", SI_PREFIX_LENGTH, itemLen))
                {
                    val = RedeliveredCount;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_MessageID", SI_PREFIX_LENGTH, itemLen))
                {
                    val = ApiMessageId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_CorrelationID", SI_PREFIX_LENGTH, itemLen))
                {
                    val = CorrelationId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_UserID", SI_PREFIX_LENGTH, itemLen))
                {
                    val = UserId;
                }
                else if (RegionMatches(name, SI_PREFIX_LENGTH, "SI_Format", SI_PREFIX_LENGTH, itemLen))
                {
                    val = Format;
                }
            }
            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetSIProperty", val);
            return val;
		}
		
		/// <summary>
		/// Set a system-wide property on this message.
		/// </summary>
		/// <param name="name"> Name of property to set</param>
		/// <param name="val"> Value of property to set</param>
		private void SetSIProperty(String name, Object val)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetSIProperty", name, val);
            // Only SI_Report names can be set; any other SI_ name, SI_Exception ones included,
            // throws ArgumentException. Each value is unboxed to the exact type of its property:
            // byte for Expiration, Exception, COA and COD; bool for PAN, NAN, PassMsgID,
            // PassCorrelID and DiscardMsg; int for Feedback. A boxed value of another type, such
            // as an int for ReportCOA, throws InvalidCastException.
            if (string.Compare(name, SI_PREFIX_LENGTH, SI_REPORT, 0, SI_REPORT_LENGTH) == 0)
            {
                int itemLen = name.Length - SI_REPORT_OFFSET;
                if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportExpiration", SI_REPORT_OFFSET, itemLen))
                {
                    ReportExpiry = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportException", SI_REPORT_OFFSET, itemLen))
                {
                    ReportException = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOA", SI_REPORT_OFFSET, itemLen))
                {
                    ReportCOA = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOD", SI_REPORT_OFFSET, itemLen))
                {
                    ReportCOD = (byte)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPAN", SI_REPORT_OFFSET, itemLen))
                {
                    ReportPAN = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportNAN", SI_REPORT_OFFSET, itemLen))
                {
                    ReportNAN = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassMsgID", SI_REPORT_OFFSET, itemLen))
                {
                    ReportPassMsgId = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassCorrelID", SI_REPORT_OFFSET, itemLen))
                {
                    ReportPassCorrelId = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportDiscardMsg", SI_REPORT_OFFSET, itemLen))
                {
                    ReportDiscardMsg = (bool)val;
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportFeedback", SI_REPORT_OFFSET, itemLen))
                {
                    ReportFeedback = (int)val;
                }
                else
                {
                    throw new ArgumentException(name);
                }
            }
            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetSIProperty");
		}
		
		/// <summary>
		/// Delete a system-wide property from this message.
		/// </summary>
		/// <param name="name"> Name of property to delete</param>
		private void DeleteSIProperty(String name)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteSIProperty", name);
            // Deleting resets the choice field behind each report property instead of writing a
            // value: Hdr2 choices 59, 61 and 60 for Expiration, COA and COD, and Api choices 51 to
            // 57 for the rest. An unknown SI_Report name is ignored without error, while a
            // non-Report SI_ name throws ArgumentException.
            if (string.Compare(name, SI_PREFIX_LENGTH, SI_REPORT, 0, SI_REPORT_LENGTH) == 0)
            {
                int itemLen = name.Length - SI_REPORT_OFFSET;
                if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportExpiration", SI_REPORT_OFFSET, itemLen))
                {
                    Hdr2.SetChoiceField(59, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOA", SI_REPORT_OFFSET, itemLen))
                {
                    Hdr2.SetChoiceField(61, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportCOD", SI_REPORT_OFFSET, itemLen))
                {
                    Hdr2.SetChoiceField(60, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportException", SI_REPORT_OFFSET, itemLen))
                {
                    // DeleteJMSSystemProperty resets these same choices for the JMS_IBM_Report_
                    // names, so the SI_ and JMS_IBM_ spellings clear the same value.
                    Api.SetChoiceField(51, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPAN", SI_REPORT_OFFSET, itemLen))
                {
                    Api.SetChoiceField(52, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportNAN", SI_REPORT_OFFSET, itemLen))
                {
                    Api.SetChoiceField(53, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassMsgID", SI_REPORT_OFFSET, itemLen))
                {
                    Api.SetChoiceField(54, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportPassCorrelID", SI_REPORT_OFFSET, itemLen))
                {
                    Api.SetChoiceField(55, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportDiscardMsg", SI_REPORT_OFFSET, itemLen))
                {
                    Api.SetChoiceField(56, 0);
                }
                else if (RegionMatches(name, SI_REPORT_OFFSET, "SI_ReportFeedback", SI_REPORT_OFFSET, itemLen))
                {
                    Api.SetChoiceField(57, 0);
                }
            }
            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteSIProperty");
		}

		/// <summary>
		/// Picks a branch from the characters after "JMS": an 'X' at index 3 selects the JMSX
		/// names, a following "_IBM_" selects the JMS_IBM_ names, and anything else selects the JMS
		/// header names. Unknown JMSX names and unknown non-report JMS_IBM_ names fall back to
		/// JmsSystemPropertyMap, which is where SetJMSSystemProperty stores names such as
		/// JMSXGroupID or JMS_IBM_Format. Unknown Report_ names and unknown header names give null,
		/// not an exception.
		/// </summary>
		internal object GetJMSSystemProperty(string name, bool forMatching)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetJMSSystemProperty", name);
            Object val = null;
            int itemLen;
            // Example: for "JMSXAppID", name[3] is 'X', itemLen is 9 - 4 = 5, and "AppID" is
            // compared with the tail of each candidate from index 4.
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
            {
                itemLen = name.Length - JMSX_LENGTH;
                if (RegionMatches(name, JMSX_LENGTH, "JMSXDeliveryCount", JMSX_LENGTH, itemLen))
                {
                    val = JmsXDeliveryCount;
                }
                else if (RegionMatches(name, JMSX_LENGTH, "JMSXAppID", JMSX_LENGTH, itemLen))
                {
                    val = JmsXAppId;
                }
                else if (RegionMatches(name, JMSX_LENGTH, "JMSXUserID", JMSX_LENGTH, itemLen))
                {
                    // JMSXUserID and the matching-only SI_UserID both read UserId.
                    val = UserId;
                }
                else
                {
                    val = JmsSystemPropertyMap[name];
                }
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))
            {
                // Example: "JMS_IBM_Report_COA" has "Report_" at index 8, so itemLen is 18 - 15 =
                // 3, and "COA" selects ReportCOA.
                if (string.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0)
                {
                    // Convert "JMS_IBM_Report_x" to "x"
                    itemLen = name.Length - REPORT_OFFSET;
                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, itemLen))
                    {
                        val = ReportExpiry;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, itemLen))
                    {
                        val = ReportException;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, itemLen))
                    {
                        val = ReportCOA;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, itemLen))
                    {
                        val = ReportCOD;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, itemLen))
                    {
                        val = ReportPAN;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, itemLen))
                    {
                        val = ReportNAN;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, itemLen))
                    {
                        val = ReportPassMsgId;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, itemLen))
                    {
                        val = ReportPassCorrelId;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, itemLen))
                    {
                        val = ReportDiscardMsg;
                    }
                }
                else
                {
                    // Non-report JMS_IBM_ names are compared from index 8. JMS_IBM_Feedback is
                    // handled here rather than under Report_, and it reads the same ReportFeedback
                    // as SI_ReportFeedback.
                    itemLen = name.Length - JMS_IBM_LENGTH;
                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionReason", JMS_IBM_LENGTH, itemLen))
                    {
                        val = ExceptionReason;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionTimestamp", JMS_IBM_LENGTH, itemLen))
                    {
                        val = ExceptionTimestamp;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionProblemDestination", JMS_IBM_LENGTH, itemLen))
                    {
                        val = ExceptionProblemDestination;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionMessage", JMS_IBM_LENGTH, itemLen))
                    {
                        val = ExceptionMessage;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, itemLen))
                    {
                        val = ReportFeedback;
                    }
                    else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_System_MessageID", JMS_IBM_LENGTH, itemLen))
                    {
                        val = SystemMessageId;
                    }
                    else
                    {
                        val = JmsSystemPropertyMap[name];
                    }
                }
            }
            else
            {
                // Plain header names are compared from index 3, so "JMSType" compares "Type".
                // Several names share a property with their SI_ form: JMSPriority and SI_Priority
                // both read Priority, and JMSMessageID and SI_MessageID both read ApiMessageId.
                itemLen = name.Length - JMS_LENGTH;
                if (RegionMatches(name, JMS_LENGTH, "JMSDestination", JMS_LENGTH, itemLen))
                {
                    val = JmsDestination;
                    // With forMatching true, no copy is made here and the array is returned as
                    // obtained from JmsDestination.
                    if (val != null && !forMatching)
                    {
                        // return a copy of the array so the user can't inadvertently change the raw message
                        byte[] original = (byte[]) val;
                        byte[] copy = new byte[original.Length];
                        System.Array.Copy(original, 0, copy, 0, original.Length);
                        val = copy;
                    }
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSDeliveryMode", JMS_LENGTH, itemLen))
                {
                    val = JmsDeliveryMode;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSMessageID", JMS_LENGTH, itemLen))
                {
                    val = ApiMessageId;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSTimestamp", JMS_LENGTH, itemLen))
                {
                    val = Timestamp;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSExpiration", JMS_LENGTH, itemLen))
                {
                    val = JmsExpiration;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSRedelivered", JMS_LENGTH, itemLen))
                {
                    val = JmsRedelivered;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSPriority", JMS_LENGTH, itemLen))
                {
                    val = Priority;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSReplyTo", JMS_LENGTH, itemLen))
                {
                    val = JmsReplyTo;
                    if (val != null && !forMatching)
                    {
                        // return a copy of the array so the user can't inadvertently change the raw message
                        byte[] original = (byte[]) val;
                        byte[] copy = new byte[original.Length];
                        System.Array.Copy(original, 0, copy, 0, original.Length);
                        val = copy;
                    }
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSCorrelationID", JMS_LENGTH, itemLen))
                {
                    val = CorrelationId;
                }
                else if (RegionMatches(name, JMS_LENGTH, "JMSType", JMS_LENGTH, itemLen))
                {
                    val = JmsType;
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetJMSSystemProperty", val);
            return val;
        }
		
		/// <summary>
		/// Set a JMS system-wide property on this
        /// message.  Only the properties that are settable by the end
		/// user are supported.
		/// </summary>
		/// <param name="name"> Name of property to set</param>
		/// <param name="val"> Value of property to set</param>
		internal void SetJMSSystemProperty(String name, Object val)
		{
            // Names are checked against the settable sets before any dispatch, so read-only names
            // such as JMSXDeliveryCount throw ArgumentException. Among plain JMS names only
            // JMSType is accepted. Values are unboxed to the exact property type, as in
            // SetSIProperty.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetJMSSystemProperty", name, val);
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
            {
                if (!SETTABLE_JMSX.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                // JMSXAppID and JMSXUserID go to header properties, and UserId is what JMSXUserID
                // reads back. JMSXGroupID and JMSXGroupSeq go into the system map.
                if (name.Equals("JMSXAppID"))
                {
                    JmsXAppId = (string) val;
                }
                else if (name.Equals("JMSXUserID"))
                {
                    UserId = (string) val;
                }
                else
                    JmsSystemPropertyMap[name] = val;
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))
            {
                if (!SETTABLE_JMS_IBM.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                int itemLen;
                // Each of the nine settable Report_ names matches one branch below, so every name
                // that passes the set check is handled.
                if (string.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0)
                {
                    // Convert "JMS_IBM_Report_x" to "x"
                    itemLen = name.Length - REPORT_OFFSET;
                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, itemLen))
                    {
                        ReportExpiry = (byte) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, itemLen))
                    {
                        ReportCOA = (byte) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, itemLen))
                    {
                        ReportCOD = (byte) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, itemLen))
                    {
                        ReportException = (byte) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, itemLen))
                    {
                        ReportPAN = (bool) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, itemLen))
                    {
                        ReportNAN = (bool) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, itemLen))
                    {
                        ReportPassMsgId = (bool) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, itemLen))
                    {
                        ReportPassCorrelId = (bool) val;
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, itemLen))
                    {
                        ReportDiscardMsg = (bool) val;
                    }
                }
                else
                {
                    // JMS_IBM_Feedback needs a boxed int. The other eight settable non-report
                    // names are stored in the system map as given, where GetJMSSystemProperty
                    // reads them back.
                    itemLen = name.Length - JMS_IBM_LENGTH;
                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, itemLen))
                    {
                        ReportFeedback = (int) val;
                    }
                    else
                        JmsSystemPropertyMap[name] = val;
                }
            }
            else if (name == "JMSType")
            {
                // Must be a string or null, and JmsType is what GetJMSSystemProperty returns for
                // "JMSType".
                JmsType = (string) val;
            }
            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetJMSSystemProperty");
		}
		
		/// <summary>
		/// Delete a JMS system-wide property on this
        /// message.  ONLY SUPPORTS settable JMS system properties.
		/// </summary>
		/// <param name="name"> Name of property to delete</param>
		private void DeleteJMSSystemProperty(String name)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteJMSSystemProperty", name);
            // Uses the same dispatch and settable-set check as SetJMSSystemProperty. Report names
            // reset their choice field, map-held names are removed from the system map, and
            // JMSType is set to null.
            if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
            {
                if (!SETTABLE_JMSX.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                if (name.Equals("JMSXAppID"))
                {
                    // A null JMSXAppID or JMSXUserID clears its header field. The other settable
                    // JMSX names are removed from the system map.
                    JmsXAppId = null;
                }
                else if (name.Equals("JMSXUserID"))
                {
                    UserId = null;
                }
                else
                    JmsSystemPropertyMap.Remove(name);
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))
            {
                if (!SETTABLE_JMS_IBM.Contains(name))
                {
                    throw new ArgumentException(name);
                }
                int itemLen;
                if (string.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0)
                {
                    // Convert "JMS_IBM_Report_x" to "x"
                    itemLen = name.Length - REPORT_OFFSET;
                    if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration", REPORT_OFFSET, itemLen))
                    {
                        Hdr2.SetChoiceField(59, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, itemLen))
                    {
                        Hdr2.SetChoiceField(61, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, itemLen))
                    {
                        Hdr2.SetChoiceField(60, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, itemLen))
                    {
                        Api.SetChoiceField(51, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, itemLen))
                    {
                        Api.SetChoiceField(52, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, itemLen))
                    {
                        Api.SetChoiceField(53, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, itemLen))
                    {
                        Api.SetChoiceField(54, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, itemLen))
                    {
                        Api.SetChoiceField(55, 0);
                    }
                    else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, itemLen))
                    {
                        Api.SetChoiceField(56, 0);
                    }
                }
                else
                {
                    itemLen = name.Length - JMS_IBM_LENGTH;
                    if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, itemLen))
                    {
                        // The same Api choice 57 that DeleteSIProperty resets for
                        // SI_ReportFeedback.
                        Api.SetChoiceField(57, 0);
                    }
                    else
                        JmsSystemPropertyMap.Remove(name);
                }
            }
            else if (name == "JMSType")
            {
                JmsType = null;
            }
            else
            {
                throw new ArgumentException(name);
            }
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteJMSSystemProperty");
		}
		
		/// <summary>
		/// Resets in one pass every choice field that DeleteSIProperty and DeleteJMSSystemProperty
		/// reset name by name (Hdr2 59, 60 and 61, Api 51 to 57), plus Hdr2 choices 56 and 74, and
		/// sets UserId to null. Choice 74 is the one IsTransportVersionSet reads.
		/// ClearMessageProperties calls this after emptying the maps.
		/// </summary>
		internal void ClearSmokeAndMirrorsProperties()
		{
            Hdr2.SetChoiceField(56, 0);
            UserId = null;
            Api.SetChoiceField(57, 0);
            Hdr2.SetChoiceField(59, 0);
            Hdr2.SetChoiceField(61, 0);
            Hdr2.SetChoiceField(60, 0);
            Api.SetChoiceField(51, 0);
            Api.SetChoiceField(52, 0);
            Api.SetChoiceField(53, 0);
            Api.SetChoiceField(54, 0);
            Api.SetChoiceField(55, 0);
            Api.SetChoiceField(56, 0);
            Hdr2.SetChoiceField(74, 0);
		}
		private byte[] FlattenMapObject(Object item)
		{
            // no serialization on .NET yet (6.0.2.4)
            throw new InvalidOperationException();
		}
		
		private Object RestoreMapObject(byte[] mapItemArray)
		{
            // no serialization on .net yet (6.0.2.4)
            throw new InvalidOperationException();
		}
		
		/// <summary>
		/// Accepts strings, bools and every value type except decimal, so ints, doubles, chars,
		/// enums and structs such as DateTime all count as JMS-valid and are stored as given. Null,
		/// arrays and other reference types return false.
		/// </summary>
		private bool IsValidForJms(Object obj)
		{
            // .NET does not have numeric wrapper classes
            if ((obj is String) || (obj is bool) ||
                // Numeric Primitive check
                ((obj is ValueType) && !(obj is decimal) && !(obj is decimal)))
            {
                return true;
            }
            else
            {
                return false;
            }
		}

		/// <summary>
		/// Compares count characters of str1 from offset1 with count characters of str2 from
		/// offset2 using string equality, which is ordinal. It returns false instead of throwing
		/// when either string is null or a range runs past its end. Example: ("JMSType", 3,
		/// "JMSTimestamp", 3, 4) compares "Type" with "Time" and returns false. For
		/// "SI_ReportExpirationX", 11 characters from index 9 do not fit in "SI_ReportExpiration",
		/// so that candidate gives false.
		/// </summary>
		private bool RegionMatches(string str1, int offset1, string str2, int offset2, int count) 
        {
            if (str1 == null || str2 == null)
            {
                return false;
            }
            if ((str1.Length < offset1 + count) || (str2.Length < offset2 + count))
            {
                return false;
            }
            return str1.Substring(offset1, count).Equals(str2.Substring(offset2, count));
		}
    }
}
