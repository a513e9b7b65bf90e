/*
 * Exposes a map message body that lives in field 29 of the message object as a table, through a
 * dictionary view cached in bodyMap_. The first read of BodyMap builds that dictionary from field
 * 29 using the shared static accessor. Every setter writes only into the cached dictionary, and
 * the changes reach field 29 only when UpdateDataFields finds the map changed. So UpdateDataFields
 * must run before the message object is encoded, or edits made through the setters stay in the
 * cache. ClearBody resets both the field and the cache. WmqiNullObject stands in for a null string
 * or byte-array value.
 */
using System;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// Placeholder stored as a map value in place of null, recording the type the null value was
    /// declared as.
    /// </summary>
    internal class WmqiNullObject
    {
        #region Member data
        private Type classType_;
        #endregion Member data

        internal WmqiNullObject(Type obClassType)
        {
            classType_ = obClassType;
        }

        public Type ClassType
        {
            get
            {
                return classType_;
            }
        }
    }

    /// <summary>
    /// WMQI JMS Map Message
    /// </summary>
    internal class WmqiJmsMapMessageImpl : WmqiJmsMessageImpl,
                                           IJsJmsMapMessage
    {
        #region Static data
        /// <summary>
        /// Shared by all instances, both to build the cached map from field 29 and to write it
        /// back, so both directions use the same type mappings.
        /// </summary>
        private static AnySimpleType mapMessageAccessor;

        /// <summary>
        /// Registers each of the ten supported value types once with a pair of numbers; a type not
        /// listed here has no mapping in the accessor.
        /// </summary>
        static WmqiJmsMapMessageImpl()
        {
            // Create the mapMessageAccessor to give access to the MapMessage body
            mapMessageAccessor = new AnySimpleType(10);
            mapMessageAccessor.AddMapping(typeof(bool),
                                          1,
                                          1);
            mapMessageAccessor.AddMapping(typeof(Byte),
                                          2,
                                          2);
            mapMessageAccessor.AddMapping(typeof(Char),
                                          4,
                                          4);
            mapMessageAccessor.AddMapping(typeof(Double),
                                          8,
                                          8);
            mapMessageAccessor.AddMapping(typeof(float),
                                          7,
                                          7);
            mapMessageAccessor.AddMapping(typeof(Int32),
                                          5,
                                          5);
            mapMessageAccessor.AddMapping(typeof(Int64),
                                          6,
                                          6);
            mapMessageAccessor.AddMapping(typeof(Int16),
                                          3,
                                          3);
            mapMessageAccessor.AddMapping(typeof(String),
                                          9,
                                          9);
            mapMessageAccessor.AddMapping(typeof(Byte[]),
                                          10,
                                          10);
        }
        #endregion Static data

        #region Member data
        // Cache map locally
        private JsMsgMap bodyMap_;
        #endregion Member data

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiJmsMapMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiJmsMapMessageImpl(int flag) : base(flag)
        {
            // ClearBody at the end sets field 29 to an empty list, so a new message starts with an
            // empty, readable body; the inbound constructor leaves field 29 as received.
            Format = "JMS:map";
            BodyType = JmsBodyType.Map;
            ClearBody();
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiJmsMapMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Sizes the buffer at 60 bytes per entry, so a map with 5 entries gives 5 * 60 = 300.
        /// Reading BodyMap here builds the cache if it does not exist yet.
        /// </summary>
        protected override Int32 GuessPayloadLength
        {
            get
            {
                // Initial guess at how big the send buffer needs to be.
                return BodyMap.Count * 60;
            }
        }
        #endregion Overrides

        #region IJsJmsMapMessage implementation
        /// <summary>
        /// This function provides map access
        /// </summary>
        internal IDictionary BodyMap
        {
            get
            {
                // Built lazily on first access and reused after that, so later reads and writes
                // share one dictionary until ClearBody drops it.
                if (bodyMap_ == null)
                {
                    IList dataList
                        = (IList)jmo_.GetField(29);
                    bodyMap_ = jmo_.CreateMsgMapFromTable(dataList,
                                                          mapMessageAccessor,
                                                          0,
                                                          11);
                }
                return bodyMap_;
            }
        }

        protected internal override void UpdateDataFields()
        {
            base.UpdateDataFields();

            // A map that was never read, or read but not changed, leaves field 29 exactly as it
            // was.
            if (bodyMap_ != null && bodyMap_.IsChanged)
            {
                // Writes the whole cached map back into field 29 through the same accessor used to
                // read it.
                jmo_.SetSimpleTypeMapField(bodyMap_,
                                           mapMessageAccessor,
                                           29,
                                           0);
            }
        }

        public override void ClearBody()
        {
            jmo_.SetField(29,
                          MessageImpl.EmptyList_);
            // Dropping the cache matters: a stale map would otherwise keep serving old entries and
            // could be written back over the empty list by UpdateDataFields.
            bodyMap_ = null;
        }

        public IEnumerator MapNames
        {
            get
            {
                return BodyMap.Keys.GetEnumerator();
            }
        }

        /// <summary>
        /// Looks the name up in the cached map, building it from field 29 first if needed.
        /// </summary>
        public Object GetObject(String name)
        {
            return BodyMap[name];
        }

        public void SetBoolean(String name,
                               Boolean value)
        {
            BodyMap[name] = value;
        }

        public void SetByte(String name,
                            Byte value)
        {
            BodyMap[name] = value;
        }

        public void SetShort(String name,
                             Int16 value)
        {
            BodyMap[name] = value;
        }

        public void SetChar(String name,
                            Char value)
        {
            BodyMap[name] = value;
        }

        public void SetInt(String name,
                           Int32 value)
        {
            BodyMap[name] = value;
        }

        public void SetLong(String name,
                            Int64 value)
        {
            BodyMap[name] = value;
        }

        public void SetFloat(String name,
                             float value)
        {
            BodyMap[name] = value;
        }

        public void SetDouble(String name,
                              double value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// A null string is stored as a WmqiNullObject tagged with String, so the entry still
        /// records which type the null value had.
        /// </summary>
        public void SetString(String name,
                              String value)
        {
            // Special case for null.
            BodyMap[name] = value ?? (Object)new WmqiNullObject(typeof(String));
        }

        /// <summary>
        /// Same rule as SetString, tagged with the byte-array type instead.
        /// </summary>
        public void SetBytes(String name,
                             Byte[] value)
        {
            // Special case for null.
            BodyMap[name] = value ?? (Object)new WmqiNullObject(typeof(Byte[]));
        }

        /// <summary>
        /// Stores the value as given, with no check against the types registered in the static
        /// accessor.
        /// </summary>
        public void SetObject(String name,
                              Object value)
        {
            BodyMap[name] = value;
        }

        public Boolean ItemExists(String name)
        {
            return BodyMap.Contains(name);
        }
        #endregion IJsJmsMapMessage implementation
    }
}
