/*
 * Presents a WMQI message object as a JMS message. Header-like values such as delivery mode,
 * expiry, reply-to, timestamp, correlation ID, JMS type and report options are read and written
 * directly in fields of the shared jmo_ object. All other properties live in a property map that
 * is built on first use. Named-property calls are routed by name prefix through GetJMSProperty,
 * SetJMSProperty and DeleteJMSProperty: plain names go to the map, JMSX and JMS_IBM_ names are
 * checked against fixed settable sets and then sent to an accessor or the map, and other JMS names
 * reach the header accessors. The map is read from the message's property table when first
 * touched, and map edits reach that table only when UpdateDataFields runs and finds the map
 * changed.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using System;
using System.Text;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// JMS message built on the normal WMQI message. Every value is kept in jmo_, either as a typed
    /// field or inside the property table behind JmsPropertyMap, so subclasses only need to add
    /// their body field.
    /// </summary>
    class WmqiJmsMessageImpl : WmqiNormalMessageImpl, IJsJmsMessage
    {
        // ------------------------------------------------------------------------
        // Constants
        // ------------------------------------------------------------------------

        // ------------------------------------------------------------------------
        // SeriaLuidy Version.
        // ------------------------------------------------------------------------
        private const long serialVersionUID = 1L;

        // ------------------------------------------------------------------------
        // Debug/Trace
        // ------------------------------------------------------------------------
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiJmsMessageImpl),
                                                             "XmsFormats",
                                                             "amqmxmsstd.NLS.CWSIFMessages");

        // Access to the JMS property names.
        [NonSerialized]
        private JsMsgMap m_jmsPropertyMap;

        /// <summary>
        /// Shared by every instance. It defines which value types the property map accepts when the
        /// map is read from the table and when it is written back to the table.
        /// </summary>
        private static AnySimpleType jmsPropertyValueAccessor;

        // Prefix defintions
        internal const String JMS_PREFIX = "JMS";
        /// <summary>
        /// Length of "JMS". It is also the index of the character that separates JMSX names from
        /// JMS_IBM_ names and from plain JMS header names.
        /// </summary>
        internal const int JMS_LENGTH = 3;

        /// <summary>
        /// A name with 'X' right after "JMS" is handled as a JMSX property.
        /// </summary>
        internal const char JMSX_EXTRA_PREFIX = 'X';
        /// <summary>
        /// Length of "JMSX". The JMSX comparisons start from this index.
        /// </summary>
        internal const int JMSX_LENGTH = 4;

        /// <summary>
        /// Matched against the text after "JMS", so the full prefix is "JMS_IBM_".
        /// </summary>
        internal const String JMS_IBM_EXTRA_PREFIX = "_IBM_";
        /// <summary>
        /// Length of "JMS_IBM_". It is where the word "Report_" is looked for and where non-report
        /// JMS_IBM_ suffixes start.
        /// </summary>
        internal const int JMS_IBM_LENGTH = 8;

        // Extra includes the trailing dot
        internal const String REPORT = "Report_";
        /// <summary>
        /// Set in the static constructor to 7, the length of "Report_".
        /// </summary>
        internal static readonly int REPORT_LENGTH;
        // Part of REPORT_LENGTH calculation, so must be calculated in the order
        // of appearance to avoid NPE.
        internal static readonly int REPORT_OFFSET;

        // ------------------------------------------------------------------------
        // Property name sets
        // ------------------------------------------------------------------------
        // JMS_IBM_ properties which the user can set as named in the manual for
        // fjava Java property names
        private static readonly HashSet SETTABLE_JMSX; // standard JMSX props
        /// <summary>
        /// Only names in these two sets may be set or deleted through the JMSX and JMS_IBM_ routes.
        /// Any other name with those prefixes raises ArgumentException.
        /// </summary>
        private static readonly HashSet SETTABLE_JMS_IBM; // JMS_IBM_ props


        // ------------------------------------------------------------------------
        // Static ctor
        // ------------------------------------------------------------------------

        static WmqiJmsMessageImpl()
        {
            // REPORT_OFFSET is computed from REPORT_LENGTH, so REPORT_LENGTH must be assigned
            // first. Here 8 + 7 gives 15, the index of the suffix in names such as
            // "JMS_IBM_Report_COA".
            if (tc.DebugEnabled) Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Wmqi/Impl/WmqiJmsMessageImpl.cs, netClient, nn00 1.16");

            REPORT_LENGTH = REPORT.Length;
            REPORT_OFFSET = JMS_IBM_LENGTH + REPORT_LENGTH;

            // The four JMSX names that SetJMSProperty and DeleteJMSProperty accept.
            // JMSXDeliveryCount is readable but not in this set, so it cannot be set.
            SETTABLE_JMSX = new HashSet(4);
            SETTABLE_JMSX.Add("JMSXAppID");
            SETTABLE_JMSX.Add("JMSXUserID");
            SETTABLE_JMSX.Add("JMSXGroupID");
            SETTABLE_JMSX.Add("JMSXGroupSeq");

            // Nine Report_ names plus nine other JMS_IBM_ names. Only Feedback and the Report_
            // names have dedicated accessors; the rest are stored in the property map.
            SETTABLE_JMS_IBM = new HashSet(18);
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

            // Define what types can be assigned to:
            jmsPropertyValueAccessor = new AnySimpleType(8);
            // Each supported .NET type is paired with a code for the accessor. There is no char
            // entry, which is why SetNonNullProperty converts a char to a short before storing it.
            jmsPropertyValueAccessor.AddMapping(typeof(bool), 1, 1);
            jmsPropertyValueAccessor.AddMapping(typeof(byte), 2, 2);
            // We cant support char as an "actual" object assignment, but it can be
            // assigned to a short.
            jmsPropertyValueAccessor.AddMapping(typeof(double), 7, 7);
            jmsPropertyValueAccessor.AddMapping(typeof(float), 6, 6);
            jmsPropertyValueAccessor.AddMapping(typeof(int), 4, 4);
            jmsPropertyValueAccessor.AddMapping(typeof(long), 5, 5);
            jmsPropertyValueAccessor.AddMapping(typeof(short), 3, 3);
            jmsPropertyValueAccessor.AddMapping(typeof(string), 8, 8);
        }

        // Allow deserialization
        internal WmqiJmsMessageImpl() { }

        // ------------------------------------------------------------------------
        // Constructors
        // ------------------------------------------------------------------------

        ///
        // Overrides the base flag constructor.
        //
        // @param flag type flag
        //
        internal
        WmqiJmsMessageImpl(int flag)
            : base(flag)
        {
            // Flag constructor. A message built for sending gets every JMS header reset to its
            // default; a message built for receive keeps what base(flag) produced.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(EnvelopeType) ");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor(flag) : " + flag);

            // The JsMessageType override below ignores the assigned value, and its getter returns
            // JMS in every case.
            JsMessageType = IBM.XMS.Core.MessageType.JMS;

            // Only messages not built for receive get the defaults here. The Format and BodyType
            // assignments after this block apply on both paths.
            if (flag != WmqiJmsMessageFactory.MESSAGEFORRECEIVE)
            {
                JmsDeliveryMode = (PersistenceType.NonPersistent);
                JmsExpiration = (0L);
                JmsDestination = (null);
                JmsReplyTo = (null);
                // This null is overwritten a few lines later. Format = "JMS:" goes through the
                // Format override at the end of this class, which stores the value as JmsType, so
                // JmsType ends up as "JMS:".
                JmsType = null;
                CorrelationId = (null);

                // The first call sets the base class's own timestamp. The second goes through this
                // class's override, which writes both the put-time field and the JMS timestamp
                // field.
                base.Timestamp = 0;
                Timestamp = 0;

                JmsRedelivered = false;

                // Starts the message with an empty property list.
                jmo_.SetField(JmoDef.PROPERTY, MessageImpl.EmptyList_);
            }
            // Give it a format of "JMS:" instead of the McdMsg which ends up
            // being MQFMT_STRING.
            Format = "JMS:";

            // Set default body type.
            BodyType = JmsBodyType.Null;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(EnvelopeType) ");
        }

        /// <summary>
        /// Wraps an existing message object as is, with no defaults applied. The property map is
        /// not read until something first touches JmsPropertyMap.
        /// </summary>
        internal WmqiJmsMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(WmqiMsgObject) ");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(WmqiMsgObject) ");
        }

        // ------------------------------------------------------------------------
        // Additional overrides
        // ------------------------------------------------------------------------

        public override int ApproximateLength
        {
            // The size is an estimate, not a measurement. It adds 40 bytes per map entry to the
            // base estimate plus the subclass's payload guess. For example, a base of 200, three
            // properties and a 100-byte object payload give 200 + 120 + 100 = 420.
            get
            {
                int l = base.ApproximateLength;
                // Reading JmsPropertyMap builds and caches the map if it has not been built yet,
                // so even a size estimate loads the properties.
                System.Collections.IDictionary m = JmsPropertyMap;
                int jmsPropLength = 0;
                if (m != null)
                {
                    jmsPropLength += m.Count;
                }

                return l + jmsPropLength * 40 + GuessPayloadLength;
            }
        }


        // ------------------------------------------------------------------------
        // JMS attribute impelementations
        // ------------------------------------------------------------------------
        protected virtual int GuessPayloadLength
        {
            // Payload size hook for ApproximateLength. It returns 0 here; subclasses with a body
            // override it.
            get
            {
                return 0;
            }
        }


        // ------------------------------------------------------------------------
        // Programmer access methods
        // ------------------------------------------------------------------------

        public
            override MessageType JsMessageType
        {
            // The getter always reports JMS, so the message type cannot be changed by assignment.
            get
            {
                return IBM.XMS.Core.MessageType.JMS;
            }
            set
            {
                ; //do nothing. Emtry method for backward compatibility purposes.
            }
        }


        // === IMessage Methods ===
        public override void ClearMessagePayload()
        {
            // ClearBody is virtual, so this clears whichever body field the runtime subclass uses.
            ClearBody();
        }


        // ------------------------------------------------------------------------
        // Programmer implementation
        // ------------------------------------------------------------------------

        // === Public Methods ===

        // ------------------------------------------------------------------------

        // IJmsMessage backing
        public JmsBodyType BodyType
        {
            get
            {
                // Converts the message object's body choice into the public enum.
                switch (jmo_.GetChoiceField(JmoDef.BODY))
                {
                    case JmoDef.BODYTYPE_BYTES:
                        return JmsBodyType.Bytes;

                    case JmoDef.BODYTYPE_MAP:
                        return JmsBodyType.Map;

                    case JmoDef.BODYTYPE_OBJECT:
                        return JmsBodyType.Object;

                    case JmoDef.BODYTYPE_STREAM:
                        return JmsBodyType.Stream;

                    case JmoDef.BODYTYPE_TEXT:
                        return JmsBodyType.Text;

                    // Any choice not listed, including an unset one, is reported as Null.
                    default:
                        return JmsBodyType.Null;
                }
            }
            // Inverse of the getter. An unlisted enum value selects the null body choice.
            set
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetBodyType() : value = " + value);

                int choice;

                switch (value)
                {
                    case JmsBodyType.Bytes:
                        choice = JmoDef.BODYTYPE_BYTES;
                        break;
                    case JmsBodyType.Map:
                        choice = JmoDef.BODYTYPE_MAP;
                        break;
                    case JmsBodyType.Object:
                        choice = JmoDef.BODYTYPE_OBJECT;
                        break;
                    case JmsBodyType.Stream:
                        choice = JmoDef.BODYTYPE_STREAM;
                        break;
                    case JmsBodyType.Text:
                        choice = JmoDef.BODYTYPE_TEXT;
                        break;
                    default:
                        choice = JmoDef.BODYTYPE_NULL;
                        break;
                }
                jmo_.SetChoiceField(JmoDef.BODY, choice);
            }
        }


        // ------------------------------------------------------------------------
        internal void SetDerivedJmsFields()
        {
            // Call after a message is loaded. When no reply-to queue is recorded, JmsReplyTo is
            // explicitly set to null, and its setter marks the reply-to choice as null.
            if (jmo_.GetChoiceField(JmoDef.REPLYTOQUEUE) == JmoDef.NULLFIELD)
            {
                JmsReplyTo = null;
            }

            if (jmo_.GetChoiceField(JmoDef.USER_JMSTYPE) == JmoDef.NULLFIELD)
            {
                // A message with no user JMS type takes the type derived by the base class, so
                // JmsType reads non-null afterwards whenever DerivedJmsType is non-null.
                JmsType = DerivedJmsType;
            }
        }

        // ------------------------------------------------------------------------
        public string UncheckedDiscriminator
        {
            // Writes the discriminator string directly, without the UTF-8 step that the
            // JmsDestination setter applies.
            set
            {
                jmo_.SetField(JmoDef.DISCRIM, value);
            }
        }

        /// <summary>
        /// String form of the JmsReplyTo setter. A non-null value is stored as the reply-to
        /// discriminator; null marks the reply-to queue choice as null.
        /// </summary>
        public string UncheckedReplyDiscriminator
        {
            set
            {
                if (value != null)
                {
                    jmo_.SetField(JmoDef.REPLYTODISCRIM, value);
                }
                else
                {
                    jmo_.SetChoiceField(JmoDef.REPLYTOQUEUE, JmoDef.NULLFIELD);
                }
            }
        }

        public override PersistenceType JmsDeliveryMode
        {
            get
            {
                // The default is NonPersistent. Persistent is returned only when the user delivery
                // mode is set, the delivery mechanism field is set and the derive flag is true,
                // all three together.
                PersistenceType pt = PersistenceType.NonPersistent;
                // Only return the value if this field has been set, if we derived the delivery mode
                // from MQMD.
                if ((jmo_.GetChoiceField(JmoDef.USER_JMSDELIVERYMODE) != JmoDef.NULLFIELD)
                    && (jmo_.GetChoiceField(JmoDef.USER_WMQI_DELIVERYMECHANISM) != JmoDef.NULLFIELD)
                    && (jmo_.GetBooleanField(JmoDef.USER_JMSDELIVERYMODEDERIVE)))
                {
                    pt = PersistenceType.Persistent;
                }

                return pt;
            }

            // Stores the flag in two boolean fields identified by number rather than through the
            // JmoDef names the getter reads.
            set
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "JmsDeliveryMode.set: JmsDeliveryMode to " + value);

                bool isPersistent = (value == PersistenceType.Persistent);

                jmo_.SetBooleanField(10, isPersistent);
                jmo_.SetBooleanField(20, isPersistent);
            }
        }

        /// <summary>
        /// Always true, whether or not an expiry has ever been written.
        /// </summary>
        public bool IsJmsExpirationSet
        {
            get
            {
                return true;
            }
        }

        // JMS Expiration is denoted in milliseconds
        public virtual long JmsExpiration
        {
            get
            {
                // The stored field is unboxed straight to long, so it must hold a boxed long; the
                // setter stores one.
                return (long)(jmo_.GetField(JmoDef.EXPIRY));
            }
            set
            {
                jmo_.SetField(JmoDef.EXPIRY, value);
            }
        }

        public override byte[] JmsDestination
        {
            get
            {
                return base.JmsDestination;
            }
            set
            {
                // The destination bytes are decoded as UTF-8 text and stored as the discriminator.
                // Null clears it.
                Discriminator = (value == null) ? null : utf8Encoder_.GetString(value);
            }

        }

        public override byte[] JmsReplyTo
        {
            get
            {
                // A reply-to value exists only when the choice field selects a reply-to queue. In
                // every other state, including when the discriminator string is null, the getter
                // returns null.
                if (jmo_.GetChoiceField(JmoDef.REPLYTOQUEUE) == JmoDef.REPLYTOQ)
                {
                    // We need to write the bytes out to be utf encoded.
                    String rd = (String)(jmo_.GetField(JmoDef.REPLYTODISCRIM));

                    // Encoding.GetBytes allocates a new array, so each read returns a fresh array.
                    if (rd != null)
                        return utf8Encoder_.GetBytes(rd);
                }
                return null;
            }
            set
            {
                // Round trip with the getter: the bytes are decoded as UTF-8 here and encoded
                // again on read.
                if (value != null)
                {
                    // We need to decode this value back into a utf8 string before storing it.
                    String rd = utf8Encoder_.GetString(value);
                    jmo_.SetField(JmoDef.REPLYTODISCRIM, rd);
                }
                else
                {
                    // Setting null removes the reply-to by marking the choice field as null, not
                    // by storing a null string.
                    jmo_.SetChoiceField(JmoDef.REPLYTOQUEUE, JmoDef.NULLFIELD);
                }
            }
        }


        public override long Timestamp
        {
            get
            {
                long ts = 0L;

                // The timestamp is read only when the JMS timestamp choice is set; otherwise 0 is
                // returned.
                if (jmo_.GetChoiceField(JmoDef.USER_JMSTIMESTAMP) == JmoDef.TIMESTAMP)
                {
                    ts = jmo_.GetLongField(JmoDef.USER_JMSTIMESTAMP_);
                }
                return ts;
            }
            set
            {
                // The same value goes to the put-time field and the JMS timestamp field, so they
                // stay equal.
                jmo_.SetLongField(JmoDef.WMQPUTTIME, value);
                jmo_.SetLongField(JmoDef.USER_JMSTIMESTAMP_, value);
            }
        }

        public ISet PropertyNameSet
        {
            get
            {
                // Returns only the names held in the property map. Values kept in header fields,
                // such as UserId or JmsXAppId, are not listed.
                return NonSmokeAndMirrorsPropertyNameSet;
            }
        }

        public virtual void ClearBody()
        {
            // Resets the body choice by numeric id. WmqiJmsObjectMessageImpl overrides this to
            // null its binary field instead.
            jmo_.SetChoiceField(152, 0);
        }

        // ------------------------------------------------------------------------
        public Object GetObjectProperty(String name)
        {
            // A direct map lookup with no prefix routing. A name such as JMSType returns only what
            // the map holds, not the header value.
            return JmsPropertyMap[name];
        }


        public void SetObjectProperty(String name, Object value)
        {
            // A null value removes the entry, so a property is never stored with a null value on
            // this path.
            if (value != null)
            {
                SetNonNullProperty(name, value);
            }
            else
            {
                // Removal goes straight to the map, so JMSX and JMS_IBM_ names are not checked
                // against the settable sets here.
                JmsPropertyMap.Remove(name);
            }
        }

        // value must be non-null.
        public void SetNonNullProperty(String name, Object value)
        {
            // A char is unboxed and widened to short because the value accessor has no char
            // mapping. For example, 'A' is stored as (short)65.
            if (value is char)
                value = (short)(char)value;

            JmsPropertyMap[name] = value;
        }

        public void ClearProperties()
        {
            JmsPropertyMap.Clear();
            // UserId is held outside the map, so clearing the map alone would leave it set.
            ClearSmokeAndMirrorsProperties();
        }
        // ------------------------------------------------------------------------

        // === Internal Methods ===

        // ------------------------------------------------------------------------
        internal ISet NonSmokeAndMirrorsPropertyNameSet
        {
            get
            {
                // Returns a new set copied from the current keys. Later map changes do not show in
                // a set that has already been returned.
                return new HashSet(JmsPropertyMap.Keys);
            }
        }


        // ------------------------------------------------------------------------
        public bool PropertyExists(String name)
        {
            // Only the map is checked, so header-backed names such as JMSType report false.
            return JmsPropertyMap.Contains(name);
        }


        // ------------------------------------------------------------------------
        // Property map and wrapper methods
        // ------------------------------------------------------------------------

        // Created on get and on construction
        internal virtual System.Collections.IDictionary JmsPropertyMap
        {
            get
            {
                JsMsgMap properties = null;

                // The map is built once and cached. Because the field is marked NonSerialized, a
                // deserialized message rebuilds it from jmo_ on first access.
                if (m_jmsPropertyMap == null)
                {
                    // Get non-null properties from any container.
                    if (jmo_.GetChoiceField(JmoDef.PROPS) == JmoDef.PROPS_MAPMSG)
                    {
                        // We know this is a table
                        System.Collections.IList table = (System.Collections.IList)jmo_.GetField(JmoDef.SMTSTRUCT);
                        // The property table is turned into a map that uses the shared value
                        // accessor. The map stays linked to this message so that UpdateDataFields
                        // can write changes back.
                        m_jmsPropertyMap = jmo_.CreateMsgMapFromTable(table, jmsPropertyValueAccessor, 0,
                                                        9);
                        properties = m_jmsPropertyMap;
                    }
                    else
                    {
                        // When the message has no property table, an empty map is created and
                        // cached, so anything set on it is written back by UpdateDataFields.
                        m_jmsPropertyMap = new JsMsgMap(null, null); // would be pointless to delegate
                        properties = m_jmsPropertyMap;
                    }
                }
                else
                    properties = m_jmsPropertyMap;

                // Callers hold the cached instance, so edits made through this map are what
                // UpdateDataFields checks for changes.
                return properties;
            }
        }

        // JMS interface support
        // ------------------------------------------------------------------------

      public override object GetMessageProperty(String name)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "GetMessageProperty", name);
         Object r = null;
         // A null name returns null; GetJMSProperty itself would fail on name.Length.
         if (name != null)
         {
            r = GetJMSProperty(name, false);
         }

         if (tc.EntryEnabled) Tr.Exit(tc, "GetMessageProperty");
         return r;
      }

      public override void SetMessageProperty(String name, Object item)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageProperty", name);
         if (name != null)
         {
            // Assigning null is treated as a delete, so a null value for a JMS name outside the
            // settable sets raises ArgumentException.
            if (item != null)
            {
               SetJMSProperty(name, item);
            }
            else
            {
               DeleteMessageProperty(name);
            }
         }
         if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageProperty");
      }

      public override void DeleteMessageProperty(String name)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "DeleteMessageProperty", name);
         if (name != null)
         {
            // Delete rules follow DeleteJMSProperty. A null name is silently ignored.
            DeleteJMSProperty(name);
         }
         if (tc.EntryEnabled) Tr.Exit(tc, "DeleteMessageProperty");
      }

      public override void ClearMessageProperties()
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ClearMessageProperties");
         JmsPropertyMap.Clear();
         // Clears the map and UserId like ClearProperties, and also clears JmsType.
         ClearSmokeAndMirrorsProperties();
         // JmsType is a header field, not a map entry, so it has to be cleared separately.
         JmsType = null;
         if (tc.EntryEnabled) Tr.Exit(tc, "ClearMessageProperties");
      }

      // === CommonMessageHeaders methods ===
      public override Object GetUserProperty(String name)
      {
         // Same routing as GetMessageProperty, with forMatching false, so byte-array headers come
         // back as copies.
         if (name != null)
         {
            return GetJMSProperty(name, false);
         }
         return null;
      }

      public override void SetUserProperty(String name, Object item)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "SetUserProperty", name);
         // The name is not checked for null here. A null name fails inside SetJMSProperty, and a
         // null item is passed on instead of being turned into a delete.
         SetJMSProperty(name, item);
         if (tc.EntryEnabled) Tr.Exit(tc, "SetUserProperty");
      }

      public override bool UserPropertyExists(String name)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "UserPropertyExists", name);
         bool result = false;
         // Checks the map only, so header-backed names such as JMSType or JMSXUserID report false
         // even when they have values.
         if (name != null
                && JmsPropertyMap.Contains(name))
         {
            result = true;
         }
         if (tc.EntryEnabled) Tr.Exit(tc, "UserPropertyExists", result);
         return result;
      }
        // ------------------------------------------------------------------------
        internal Object GetJMSProperty(String name, bool forMatching)
        {
            // Routes a property read by name. Plain names come from the map; JMSX, JMS_IBM_ and
            // other JMS names go to header accessors. With forMatching true, byte-array headers
            // are returned without being copied.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetJMSProperty", name);
            Object value = null;

            // A name must be longer than "JMS" and start with it to reach the header routes. "JMS"
            // on its own is an ordinary map key.
            if (name.Length <= JMS_LENGTH || !name.StartsWith(JMS_PREFIX))
            {
                value = JmsPropertyMap[name];
            }
            else
            {
                int jmsPropertyNamesuffixLength;
                if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
                {
                    // The comparisons start after "JMSX". For "JMSXUserID" this compares "UserID"
                    // (6 characters) against the same region of each candidate name.
                    jmsPropertyNamesuffixLength = name.Length - JMSX_LENGTH;
                    if (RegionMatches(name, JMSX_LENGTH, "JMSXDeliveryCount", JMSX_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsXDeliveryCount;
                    }
                    else if (RegionMatches(name, JMSX_LENGTH, "JMSXAppID", JMSX_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsXAppId;
                    }
                    else if (RegionMatches(name, JMSX_LENGTH, "JMSXUserID", JMSX_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = UserId;
                    }
                    else
                    {
                        // JMSX names without a dedicated accessor, such as JMSXGroupID, are read
                        // from the map.
                        value = JmsPropertyMap[name];
                    }
                }
                else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))
                {
                    // Compares the 7 characters starting at index 8 with "Report_". For
                    // "JMS_IBM_Report_COA", characters 8 to 14 are "Report_", so the report branch
                    // is taken.
                    if (String.Compare(name, JMS_IBM_LENGTH, WmqiJmsMessageImpl.REPORT, 0, WmqiJmsMessageImpl.REPORT_LENGTH) == 0)
                    {
                        // The suffix starts at index 15. For "JMS_IBM_Report_COA" that gives "COA"
                        // with length 3.
                        jmsPropertyNamesuffixLength = name.Length - WmqiJmsMessageImpl.REPORT_OFFSET;
                        if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_Expiration",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportExpiry;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_Exception",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportException;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_COA",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportCOA;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_COD",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportCOD;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_PAN",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportPAN;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_NAN",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportNAN;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportPassMsgId;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            value = ReportPassCorrelId;
                        }
                        else if (RegionMatches(name, WmqiJmsMessageImpl.REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg",
                            WmqiJmsMessageImpl.REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            // A Report_ name that matches none of these candidates leaves value
                            // null; the map is not consulted in this branch.
                            value = ReportDiscardMsg;
                        }
                    }
                    else
                    {
                        // Non-report names are compared from index 8. For "JMS_IBM_Feedback" the
                        // suffix is "Feedback".
                        jmsPropertyNamesuffixLength = name.Length - JMS_IBM_LENGTH;
                        if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionReason", JMS_IBM_LENGTH, jmsPropertyNamesuffixLength))
                        {
                            value = ExceptionReason;
                        }
                        else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionTimestamp", JMS_IBM_LENGTH, jmsPropertyNamesuffixLength))
                        {
                            value = ExceptionTimestamp;
                        }
                        else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_ExceptionMessage", JMS_IBM_LENGTH, jmsPropertyNamesuffixLength))
                        {
                            value = ExceptionMessage;
                        }
                        else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, jmsPropertyNamesuffixLength))
                        {
                            value = ReportFeedback;
                        }
                        else if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_System_MessageID", JMS_IBM_LENGTH, jmsPropertyNamesuffixLength))
                        {
                            value = SystemMessageId;
                        }
                        else
                        {
                            // Other JMS_IBM_ names, such as JMS_IBM_Format, come from the map,
                            // where SetJMSProperty stores them.
                            value = JmsPropertyMap[name];
                        }

                    }

                }
                else
                {

                    // Plain JMS header names. A JMS name that matches none of the candidates below
                    // yields null rather than a map lookup.
                    jmsPropertyNamesuffixLength = name.Length - JMS_LENGTH;
                    if (RegionMatches(name, JMS_LENGTH, "JMSDestination", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsDestination;
                        // Outside matching, the caller gets its own copy of the array, so changes
                        // to the returned bytes do not reach the array the getter produced.
                        if (value != null && !forMatching)
                        {
                            byte[] destination = (byte[])value;

                            byte[] destinationCopy = new byte[destination.Length];
                            Array.Copy(destination, 0, destinationCopy, 0, destination.Length);

                            value = destinationCopy;
                        }
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSDeliveryMode", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsDeliveryMode;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSMessageID", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = ApiMessageId;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSTimestamp", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = Timestamp;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSExpiration", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsExpiration;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSRedelivered", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsRedelivered;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSPriority", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = Priority;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSReplyTo", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsReplyTo;
                        // Same copy rule as JMSDestination. When forMatching is true the getter's
                        // array is returned directly.
                        if (value != null && !forMatching)
                        {
                            byte[] replyTo = (byte[])value;

                            byte[] replyToCopy = new byte[replyTo.Length];
                            Array.Copy(replyTo, 0, replyToCopy, 0, replyTo.Length);

                            value = replyToCopy;
                        }
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSCorrelationID", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = CorrelationId;
                    }
                    else if (RegionMatches(name, JMS_LENGTH, "JMSType", JMS_LENGTH, jmsPropertyNamesuffixLength))
                    {
                        value = JmsType;
                    }
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetJMSProperty", value);
            // Returns the value boxed as object. For example, JMSDeliveryMode comes back as a
            // boxed PersistenceType.
            return value;
        }

        // ------------------------------------------------------------------------
        internal
        void SetJMSProperty(String name,
                            Object val)
        {
            // Write-side counterpart of GetJMSProperty. Names with the JMS prefix must be settable
            // or the call throws, and header values are unboxed to exact types, so a boxed int
            // passed where a byte is expected throws InvalidCastException.
            if (tc.EntryEnabled) Tr.Entry(tc, "SetJMSProperty", name, val);

            // Names that are not JMS names are stored in the map without any type check in this
            // method.
            if (name.Length <= JMS_LENGTH || !name.StartsWith(JMS_PREFIX))
            {
                JmsPropertyMap[name] = val;
            }
            else
            {

                if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
                {
                    // An unlisted JMSX name, including JMSXDeliveryCount, throws ArgumentException
                    // before anything is stored.
                    if (!SETTABLE_JMSX.Contains(name))
                    { // not in HashTable
                        throw (new ArgumentException(name));
                    }

                    // JMSXAppID and JMSXUserID need string values. JMSXGroupID and JMSXGroupSeq go
                    // into the map as given.
                    if (name.Equals("JMSXAppID"))
                        JmsXAppId = (String)val;
                    else if (name.Equals("JMSXUserID"))
                        UserId = (String)val;
                    else
                    {
                        // standard message property used (user io
                        // group id).
                        JmsPropertyMap[name] = val;
                    }
                }
                else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))
                {
                    // Only the eighteen listed JMS_IBM_ names get past this check.
                    if (!SETTABLE_JMS_IBM.Contains(name))
                    { // not in HashTable
                        throw (new ArgumentException(name));
                    }

                    // Same "Report_" test and index-15 suffix comparison as in GetJMSProperty.
                    if (String.Compare(name, JMS_IBM_LENGTH, REPORT, 0, REPORT_LENGTH) == 0)
                    {
                        int jmsPropertyNamesuffixLength = name.Length - REPORT_OFFSET;
                        if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Expiration",
                                                                   REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            // Expiration, COA, COD and Exception need a boxed byte; PAN, NAN,
                            // Pass_Msg_ID, Pass_Correl_ID and Discard_Msg need a boxed bool.
                            ReportExpiry = (byte)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COA", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportCOA = (byte)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_COD", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportCOD = (byte)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Exception", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportException = (byte)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_PAN", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportPAN = (bool)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_NAN", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportNAN = (bool)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Msg_ID", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportPassMsgId = (bool)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Pass_Correl_ID", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportPassCorrelId = (bool)val;
                        }
                        else if (RegionMatches(name, REPORT_OFFSET, "JMS_IBM_Report_Discard_Msg", REPORT_OFFSET, jmsPropertyNamesuffixLength))
                        {
                            ReportDiscardMsg = (bool)val;
                        }
                    }
                    else
                    {
                        int jmsPropertyNamesuffixLength = name.Length - JMS_IBM_LENGTH;
                        if (RegionMatches(name, JMS_IBM_LENGTH, "JMS_IBM_Feedback", JMS_IBM_LENGTH, jmsPropertyNamesuffixLength))
                        {
                            // Feedback is the only non-report JMS_IBM_ name with a header field.
                            // The other settable names, such as JMS_IBM_Format or
                            // JMS_IBM_Encoding, are stored in the map.
                            ReportFeedback = (byte)val;
                        }
                        else
                        {
                            // this must be a simple type property of Jms xc namespace
                            JmsPropertyMap[name] = val;
                        }
                    }
                }
                else if (name == "JMSType")
                {
                    // JMSType is the only plain JMS header that can be set by name, and its value
                    // must be a string.
                    JmsType = (String)val;
                }
                else
                {
                    // Any other JMS name, such as JMSPriority or JMSTimestamp, is rejected with
                    // ArgumentException.
                    throw (new ArgumentException(name));
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetJMSProperty");
        }


        // ------------------------------------------------------------------------
        private void DeleteJMSProperty(String name)
        {
            // Removal follows the same prefix rules and settable sets as SetJMSProperty. A
            // non-settable JMS name throws instead of being ignored.
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteJMSProperty", name);

            // A plain name is removed from the map; removing an absent key raises no exception
            // here.
            if (name.Length <= JMS_LENGTH || !name.StartsWith(JMS_PREFIX))
            {
                JmsPropertyMap.Remove(name);
            }
            else if (name[JMS_LENGTH] == JMSX_EXTRA_PREFIX)
            {
                if (!SETTABLE_JMSX.Contains(name))
                { // not in HashTable
                    throw (new ArgumentException(name));
                }

                // JMSXAppID is cleared through its accessor. The other settable JMSX names are
                // removed from the map.
                if (name.Equals("JMSXAppID"))
                    JmsXAppId = null;
                else
                {
                    // a standard message property used (user io group id).
                    JmsPropertyMap.Remove(name);
                }
            }
            else if (name.Substring(JMS_LENGTH).StartsWith(JMS_IBM_EXTRA_PREFIX))
            {
                // Every settable JMS_IBM_ name, including the Report_ names that SetJMSProperty
                // keeps in header fields, is deleted by removing it from the map.
                if (!SETTABLE_JMS_IBM.Contains(name))
                { // not in HashTable
                    throw (new ArgumentException(name));
                }

                // a non standard message property used (report exception type).
                JmsPropertyMap.Remove(name);
            }
            else if (name == "JMSType")
            {
                // Clearing JMSType writes null to the JMS type string field.
                JmsType = null;
            }
            else
            {
                // Other JMS header names cannot be deleted by name.
                throw (new ArgumentException(name));
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteJMSProperty");
        }


        // ------------------------------------------------------------------------
        // Removes smoke and mirrors properties, called by Clear which is called by Clear*BufferLength
        // ------------------------------------------------------------------------
        internal
        void ClearSmokeAndMirrorsProperties()
        {
            // UserId is the only value cleared here. JmsXAppId and the report fields are not
            // touched.
            UserId = null;
        }


        // ------------------------------------------------------------------------
        // Method that checks for a valid object type.
        // ------------------------------------------------------------------------
        private
        bool IsValidForJms(Object obj)
        {
            // Accepts strings and every value type except decimal; bool is already a value type.
            // For example, a boxed int or DateTime returns true, and a decimal or an array returns
            // false.
            if (obj is String
                || obj is Boolean
                || (obj is ValueType && !(obj is decimal)))
            {
                return true;
            }

            return false;
        }

        // ------------------------------------------------------------------------
        private
        bool RegionMatches(String str1, int offset1, String str2, int offset2, int count)
        {
            // Do not accept regions which would fall outside the test
            if (str1 == null || str2 == null)
                return false;
            // A region that would run past either string's end counts as no match, rather than
            // letting Substring throw.
            if (str1.Length < offset1 + count)
                return false;
            if (str2.Length < offset2 + count)
                return false;

            // The comparison is ordinal and case-sensitive. For example, ("JMSXUserID", 4,
            // "JMSXUserID", 4, 6) compares "UserID" with "UserID" and returns true.
            return str1.Substring(offset1, count).Equals(str2.Substring(offset2, count));
        }


        // =========================== ACCESSORS =================================
        // ------------------------------------------------------------------------

        public virtual String JmsType
        {
            get
            {
                // The string is returned only when the type choice field is set. A string field
                // with no choice set reads as null.
                if (jmo_.GetChoiceField(JmoDef.USER_JMSTYPE) == JmoDef.JMSTYPE)
                    return (String)(jmo_.GetField(JmoDef.USER_JMSTYPESTR));
                else
                    return null;
            }

            set
            {
                // Writes the string field. Null is passed through as given, which is how
                // ClearMessageProperties and DeleteJMSProperty clear the type.
                jmo_.SetField(JmoDef.USER_JMSTYPESTR, value);
            }
        }

        public virtual
        bool JmsRedelivered
        {
            get
            {
                return jmo_.GetBooleanField(JmoDef.USER_JMSREDELIVERED);
            }
            set
            {
                jmo_.SetBooleanField(JmoDef.USER_JMSREDELIVERED, value);
            }
        }


        public override int RedeliveredCount
        {
            get
            {
                // Only a redelivered flag is stored, so any count collapses to 0 or 1.
                return JmsRedelivered ? 1 : 0;
            }

            set
            {

                // Any non-zero value sets the flag. For example, setting 3 and reading back gives
                // 1.
                JmsRedelivered = value != 0;
            }
        }

        public override String CorrelationId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.get_()");
                String correlId = null;
                // The string is read only when the correlation ID choice is set; otherwise null is
                // returned.
                if (jmo_.GetChoiceField(JmoDef.USER_JMSCORRELID) == JmoDef.CORRELID)
                {
                    correlId = (String)(jmo_.GetField(JmoDef.USER_JMSCORRELIDSTR));
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.get_(): Returning: " + correlId);
                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.get_()");
                return correlId;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_(): value = " + value);

                try
                {
                    // Record if the correlation ID is already in the binary string
                    // format, and if it is check that it is valid. We'll always
                    // convert the value to lower-case, because we want the byte[]
                    // and String representations of the correlation ID to be
                    // effectively interchangeable.
                    if (value != null)
                    {
                        // Only values with the ID_STRING prefix are checked as hex. Any other
                        // string is stored as it is.
                        if (value.StartsWith(ID_STRING))
                        {
                            bool upperCase = false;
                            int len = value.Length;

                            // Even ID_STRING: characters should result in even size
                            if (len % 2 == 0)
                            {
                                String s = nls.FormatResString("BAD_HEX_STRING_CWSIF0191",
                                                                        new Object[] { value });
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "CorrelationId.set_() : " + s);
                                throw (new ArgumentException(s));
                            }


                            // Now check each character to see if it's an invalid char or it's in upper case
                            for (int i = ID_STRING.Length; i < len; i++)
                            {
                                Char c = value[i];
                                try
                                {
                                    // Each character after the prefix must parse as a hex digit. A
                                    // FormatException from Convert is caught and rethrown as
                                    // ArgumentException carrying the NLS message.
                                    Convert.ToInt32(c.ToString(), 16);
                                }
                                catch (Exception) //Invalid hex character
                                {
                                    String s = nls.FormatResString("BAD_HEX_STRING_CWSIF0191",
                                                                            new Object[] { value });
                                    if (tc.DebugEnabled)
                                        Tr.Debug(tc, "CorrelationId.set_(): " + s);
                                    throw (new ArgumentException(s));
                                }

                                // Check to see if it's in upper case
                                if (Char.IsUpper(c))
                                {
                                    upperCase = true;
                                }
                            }

                            // Upper-case hex is rewritten in lower case, so ID_STRING + "AB" is
                            // stored as ID_STRING + "ab", matching the form the byte-array setter
                            // produces.
                            if (upperCase)
                            {
                                value = ID_STRING + value.Substring(ID_STRING.Length).ToLower();
                            }
                        }
                    }

                    // A null value marks the correlation ID field as null instead of storing a
                    // null string.
                    if (value != null)
                        jmo_.SetField(JmoDef.USER_JMSCORRELIDSTR, value);
                    else
                        jmo_.SetField(JmoDef.USER_JMSCORRELID, JmoDef.NULLFIELD);
                }
                finally
                {
                    // The exit trace runs even when validation throws.
                    if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.set_()");
                }
            }
        }


        //--------------------------------------------------------------------
        public override byte[] CorrelationIdAsBytes
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationIdAsBytes.get_()");
                String value = CorrelationId;

                byte[] bytes;

                // Work out how we wrote the value
                if (value == null)
                {
                    bytes = null;
                }
                else if (value.StartsWith(ID_STRING))
                {
                    // A hex-form ID is decoded from its hex digits back into the original bytes.
                    bytes = HexString.HexToBin(value, 3);
                }
                else
                {
                    // Try to encode it to utf8, but if you get an argument exception because of
                    // surrogate pairs, encode each character individually.
                    try
                    {
                        // Non-hex IDs are returned as their UTF-8 bytes.
                        bytes = utf8Encoder_.GetBytes(value);
                    }
                    catch (ArgumentException)
                    {
                        // Unicode suggests we split the UTF16 up into pieces.
                        bytes = new byte[value.Length * 2];
                        for (int c = 0; c < value.Length; c++)
                        {
                            UInt16 tempChar = Convert.ToUInt16(value[c]);

                            // copy first byte in pair into the correct location
                            bytes[c * 2] = (byte)(tempChar & 0xFF);
                            // copy second byte in pair into the correct location
                            bytes[c * 2 + 1] = (byte)((tempChar & 0xFF00) >> 8);
                        }
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationIdAsBytes.get_()");
                return bytes;
            }
            set
            {
                String string_value_of_correl = null;

                // Convert the correlation ID to a string of hex characters
                if (value != null)
                {
                    System.Text.StringBuilder b = new StringBuilder();
                    // The bytes are written as hex after ID_STRING. The CorrelationId setter then
                    // lower-cases them, so the getter can decode them back to the same bytes.
                    HexString.BinToHex(value, 0, value.Length, b);
                    string_value_of_correl = ID_STRING + b.ToString();
                }
                // Going through the string setter applies its validation and storage rules, and a
                // null array clears the ID.
                CorrelationId = string_value_of_correl;
            }
        }

        [Obsolete]
        public
            override
            String Format
        {
            get
            {
                return JmsType;
            }
            set
            {
                // Format and JmsType share one field here, so setting either one replaces the
                // other.
                JmsType = value;
            }
        }

        // SMOKE AND MIRRORS FUNCTIONS - JMS HACKS

        public void SetJmsXAppId(String value)
        {
            // Returns without storing anything; the JmsXAppId property is the path that stores the
            // application ID.
            return;
        }

        // ------------------------------------------------------------------------

        // PutMessage methods
        // ------------------------------------------------------------------------
        protected
        internal override void UpdateDataFields()
        {
            // Need to call base because we cache the UUID for JMS
            base.UpdateDataFields();

            // Update the smart data arrays
            if ((m_jmsPropertyMap != null) && (m_jmsPropertyMap.IsChanged))
            {
                // The map is written back only if it was built and changed. A map that was never
                // read leaves the property table as it was. The base update runs first.
                jmo_.SetSimpleTypeMapField(m_jmsPropertyMap, jmsPropertyValueAccessor, JmoDef.SMTSTRUCT, 0);
            }
        }
    }
}
