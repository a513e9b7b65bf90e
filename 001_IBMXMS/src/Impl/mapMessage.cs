/*
 * Implements a map-bodied message whose named entries are stored in a lower-layer IJsJmsMapMessage
 * held in mapMsg_; this class adds checks, type conversion, byte-array copying and tracing around
 * it. Setters check that the body is writeable and that the name passes the name check. They then
 * hand the value to mapMsg_ and clear cachedMapToString_. Getters fetch the raw stored object and
 * convert it, either with base-class Parse helpers or with explicit type tests. mapMsg_ is
 * assigned either by InstantiateMessage or by the constructor that wraps an existing lower-layer
 * message. ToString appends a lazily built, cached listing of the entries to the base text.
 */
using System;
using System.Text;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Adapts IMapMessage onto a lower-layer map message: every entry lives in mapMsg_, and the
    /// only map state kept here is the cached text form in cachedMapToString_.
    /// </summary>
    class MapMessage : Message, IMapMessage
    {
        /// <summary>
        /// Builds an empty map message for the given connection type. mapMsg_ is not assigned in
        /// this body; InstantiateMessage is the assignment this path relies on, and every getter
        /// and setter dereferences mapMsg_.
        /// </summary>
        internal MapMessage(ConnectionType connType) : base (connType)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "MapMessage()");

            messageClass_ = "XMS_MESSAGE_TYPE_MAP";
            if (tc.EntryEnabled) Tr.Exit(tc, "MapMessage()");
        }
        /// <summary>
        /// Wraps an existing lower-layer map message. The base receives the same object typed only
        /// as IJsJmsMessage, so the typed reference is kept here for the map-specific calls.
        /// </summary>
        internal MapMessage(IJsJmsMapMessage newMsg, Session newSess) : base ((IJsJmsMessage)newMsg, newSess)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MapMessage(JsJmsMessage, Session)");

            mapMsg_ = newMsg;
            messageClass_ = "XMS_MESSAGE_TYPE_MAP";
            if (tc.EntryEnabled) Tr.Exit(tc, "MapMessage(JsJmsMessage, Session)");

        }

        /// <summary>
        /// A MapMessage argument gives its own ConnectionType; a foreign one gets WMQI. Entries go
        /// through SetObject, so each value is type-checked again and byte arrays are copied rather
        /// than shared. A null MapNames enumerator yields an empty map.
        /// </summary>
        internal MapMessage(IMapMessage mapMessage) : base((mapMessage is MapMessage) ? ((MapMessage)mapMessage).ConnectionType : ConnectionType.WMQI)
        {
            if ( tc.EntryEnabled )
                Tr.Entry( tc, "MapMessage(IMapMessage)" );

            // The source may be any IMapMessage implementation, so entries are read through its
            // public interface rather than through its lower-layer storage.
            IEnumerator enumerator = mapMessage.MapNames;
            if (enumerator != null)
            {
                while (enumerator.MoveNext())
                {
                    String name = (String)enumerator.Current;
                    Object value = mapMessage.GetObject(name);
                    // If a value's type is outside SetObject's accepted list, the
                    // MessageFormatException leaves this constructor and the copy is abandoned.
                    SetObject(name, value);
                }
            }
            if ( tc.EntryEnabled )
                Tr.Exit( tc, "MapMessage(IMapMessage)" );
        }

        /// <summary>
        /// Reads the raw stored object and lets ParseInt64 decide how to convert it, including what
        /// a missing entry (null) yields. There is no finally block, so the exit trace is written
        /// only when parsing succeeds.
        /// </summary>
        public long GetLong(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetLong()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetLong(): name = " + name);
            Object rc = mapMsg_.GetObject(name);
            long Value = 0;
            try
            {
                Value = ParseInt64(rc, name);
            }
            catch (XMSException e)
            {
                // Only XMSException is logged here; the bare throw rethrows it with its original
                // stack trace, and exceptions of other types pass through without this log line.
                if (tc.DebugEnabled) Tr.Debug(tc, "GetLong(): Error parsing object : " + e.ToString());
                // rethrow the exception
                throw;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetLong()");
            return Value;
        }
        /// <summary>
        /// Shape shared by the typed setters. The writeable check runs before the name check, so a
        /// read-only body is reported even when name is null. The cached text is cleared only after
        /// the store succeeds, and the finally block traces exit on both success and failure.
        /// </summary>
        public void SetInt(String name, int value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetInt()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetInt(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetInt(): value = " + value);

            try
            {
                CheckBodyWriteable("SetInt");
                CheckNotNullPropName(name, "SetInt");
                mapMsg_.SetInt(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetInt()");
            }
        }
        public void SetLong(String name, long value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetLong()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetLong(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetLong(): value = " + value);
            try
            {
                CheckBodyWriteable("SetLong");
                CheckNotNullPropName(name, "SetLong");
                mapMsg_.SetLong(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetLong()");
            }
        }
        public void SetByte(String name, byte value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetByte()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetByte(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetByte(): value = " + value);
            try
            {
                CheckBodyWriteable("SetByte");
                CheckNotNullPropName(name, "SetByte");
                mapMsg_.SetByte(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetByte()");
            }
        }
        /// <summary>
        /// Stores the low eight bits of value as an unsigned byte. In an unchecked context, -1
        /// (0xFFFF) becomes 255 and 300 becomes 44, so only -128..127 come back unchanged from
        /// GetSignedByte.
        /// </summary>
        public void SetSignedByte(String name, short value) 
        {
            SetByte(name, (byte)value);
        }
        /// <summary>
        /// A missing entry returns null rather than throwing. A stored byte array is returned as a
        /// fresh copy, so changes made by the caller don't reach the map. Any other stored type, a
        /// string included, raises MessageFormatException with no conversion attempted.
        /// </summary>
        public byte[] GetBytes(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBytes()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetBytes(): name = " + name);
            Object rc = mapMsg_.GetObject(name);
            byte[] Value = null;
            if (rc != null)
            {
                byte[] bytes = rc as byte[];
                if (bytes != null)
                {
                    Value = new byte[bytes.Length];
                    Array.Copy(bytes, 0, Value, 0, bytes.Length);
                }
                else
                {
                    XMSException e = new MessageFormatException(GetBadConvertMessage(rc, name, "Byte[]"));
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetBytes(): " + e.ToString());
                    throw e;
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetBytes()");
            return Value;
        }

        /// <summary>
        /// Same shape as GetLong, with ParseInt16 choosing how the stored object is converted.
        /// </summary>
        public short GetShort(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetShort()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetShort(): name = " + name);
            Object rc = mapMsg_.GetObject(name);
            short Value = 0;
            try
            {
                Value = ParseInt16(rc, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "GetShort(): Error parsing object: " + e.ToString());
                // rethrow the exception
                throw;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetShort()");
            return Value;
        }
        /// <summary>
        /// Same shape as GetLong, with ParseByte doing the conversion; the result is unsigned,
        /// 0..255.
        /// </summary>
        public byte GetByte(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetByte()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetByte(): name = " + name);
            Object rc = mapMsg_.GetObject(name);
            byte Value = 0;
            try
            {
                Value = ParseByte(rc, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "GetByte(): Error parsing object: " + e.ToString());
                // rethrow the exception
                throw;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetByte()");
            return Value;
        }
        /// <summary>
        /// Reinterprets the stored byte as signed and then widens it: 255 becomes (sbyte)-1 and
        /// then -1, while 127 stays 127.
        /// </summary>
        public short GetSignedByte(String name) 
        {
            return (short)(sbyte)GetByte(name);
        }
        /// <summary>
        /// A read-only query, so only the name check applies and the writeable check does not. A
        /// failing name throws before the debug line is written.
        /// </summary>
        public bool ItemExists(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ItemExists()");
            CheckNotNullPropName(name, "ItemExists");
            if (tc.DebugEnabled) Tr.Debug(tc, "ItemExist(): name = " + name);

            bool rc = mapMsg_.ItemExists(name);

            if (tc.DebugEnabled) Tr.Debug(tc, "ItemExist(): exists = " + rc);
            if (tc.EntryEnabled) Tr.Exit(tc, "ItemExists()");
            return rc;
        }
        /// <summary>
        /// Returns the lower-layer enumerator directly. ToString and the copy constructor walk it,
        /// casting each Current to String.
        /// </summary>
        public IEnumerator MapNames 
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "MapNames.get()");
                IEnumerator rc = mapMsg_.MapNames;
                if (tc.EntryEnabled) Tr.Exit(tc, "MapNames.get()");
                return rc;
            }
        }

        public void SetDouble(String name, double value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetDouble()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetDouble(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetDouble(): value = " + value);
            try
            {
                CheckBodyWriteable("SetDouble");
                CheckNotNullPropName(name, "SetDouble");
                mapMsg_.SetDouble(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetDouble()");
            }
        }
        /// <summary>
        /// ParseDouble decides the conversion; the catch only logs and rethrows.
        /// </summary>
        public double GetDouble(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetDouble()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetDouble(): name = " + name);
            Object rc = mapMsg_.GetObject(name);
            double Value = 0;
            try
            {
                Value = ParseDouble(rc, name);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "GetDouble(): Error parsing object : " + e.ToString());
                // rethrow the exception
                throw;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetDouble()");
            return Value;
        }
        /// <summary>
        /// The return sits inside try, so the finally block traces exit both for a parsed value and
        /// for a rethrown failure.
        /// </summary>
        public Boolean GetBoolean(String name) 
        {

            bool Value = false;
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBoolean()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetBoolean(): name = " + name);
            Object rc = mapMsg_.GetObject(name);
            try
            {
                Value = ParseBoolean(rc, name);
                if (tc.DebugEnabled) Tr.Debug(tc, "GetBoolean(): Return bool : " + Value);
                return Value;
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "GetBoolean(): Error parsing object : " + e.ToString());
                // rethrow the exception
                throw;
            }
            finally
            {           
                if (tc.EntryEnabled) Tr.Exit(tc, "GetBoolean()");
            }
        }
        /// <summary>
        /// Copies value[offset .. offset+length-1] into a new array before storing; for example,
        /// value {1,2,3,4,5} with offset 1 and length 3 stores {2,3,4}. A null value stores null
        /// and ignores offset and length. A negative length fails at allocation, and a range past
        /// the end fails in Array.Copy; both happen before mapMsg_ is touched.
        /// </summary>
        public void SetBytes(String name, byte[] value, int offset, int length) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): value = " + value);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): offset = " + offset);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): length = " + length);
            try
            {
                CheckBodyWriteable("SetBytes");
                CheckNotNullPropName(name, "SetBytes(String, byte[], int, int)");
                byte[] copy;

                if (value != null)
                {
                    copy = new byte[length];
                    Array.Copy(value, offset, copy, 0, length);
                }
                else
                {
                    copy = null;
                }
                mapMsg_.SetBytes(name, copy);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
            }
        }
        public void SetFloat(String name, float value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetFloat()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetFloat(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetFloat(): value = " + value);
            try
            {
                CheckBodyWriteable("SetFloat");
                CheckNotNullPropName(name, "SetFloat");
                mapMsg_.SetFloat(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetFloat()");
            }
        }
        /// <summary>
        /// No check is made on value here, so a null string reaches mapMsg_.SetString unchanged.
        /// </summary>
        public void SetString(String name, String value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetString()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetString(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetString(): value = " + value);
            try
            {
                CheckBodyWriteable("SetString");
                CheckNotNullPropName(name, "SetString");
                mapMsg_.SetString(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetString()");
            }
        }
        /// <summary>
        /// The mapMsg_.GetObject call sits inside the outer try, so a failure in the lookup itself
        /// also gets the exit trace from finally, while only parse errors get the debug line.
        /// </summary>
        public float GetFloat(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetFloat()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetFloat(): name = " + name);
            float Value = 0;
            try
            {
                Object rc = mapMsg_.GetObject(name);
                try
                {
                    Value = ParseSingle(rc, name);
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetFloat(): Returns float : " + Value);
                    return Value;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetFloat(): Error parsing object : " + e.ToString());
                    // rethrow the exception
                    throw;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetFloat()");
            }
        }
        public void SetChar(String name, char value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetChar()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetChar(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetChar(): value = " + value);
            try
            {
                CheckBodyWriteable("SetChar");
                CheckNotNullPropName(name, "SetChar");
                mapMsg_.SetChar(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetChar()");
            }
        }
        public void SetBoolean(String name, bool value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBoolean()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBoolean(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBoolean(): value = " + value);
            try
            {
                CheckBodyWriteable("SetBoolean");
                CheckNotNullPropName(name, "SetBoolean");
                mapMsg_.SetBoolean(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBoolean()");
            }
        }
        /// <summary>
        /// Delegates to the four-argument form with the whole array. A null value becomes length 0,
        /// which that form ignores before storing null. The writeable and name checks therefore run
        /// twice, once here and once in the callee.
        /// </summary>
        public void SetBytes(String name, byte[] value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): value = " + value);
            try
            {
                CheckBodyWriteable("SetBytes(String, byte[])");
                CheckNotNullPropName(name, "SetBytes(String, byte[])");
                int length;
                if (value != null)
                {
                    length = value.Length;
                }
                else
                {
                    length = 0;
                }
                SetBytes(name, value, 0, length);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
            }
        }
        /// <summary>
        /// Only byte arrays are copied; a string or boxed primitive is returned as stored, and a
        /// missing entry returns null.
        /// </summary>
        public Object GetObject(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetObject()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetObject(): name = " + name);
            Object Value;
            Object rc = mapMsg_.GetObject(name);
            byte[] bytes = rc as byte[];
            if (bytes != null)
            {
                byte[] copy = new byte[bytes.Length];
                Array.Copy(bytes, 0, copy, 0, bytes.Length);
                Value = copy;
            }
            else
            {
                Value = rc;
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "GetObject(): Obj = " + Value);
            if (tc.EntryEnabled) Tr.Exit(tc, "GetObject()");
            return Value;
        }
        /// <summary>
        /// Same nested-try shape as GetFloat, with ParseInt32 choosing the conversion.
        /// </summary>
        public int GetInt(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetInt()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetInt(): name = " + name);
            int Value = 0;
            try
            {
                Object rc = mapMsg_.GetObject(name);
                try
                {
                    Value = ParseInt32(rc, name);
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetInt(): Returns int : " + Value);
                    return Value;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetInt(): Error parsing object : " + e.ToString());
                    // rethrow the exception
                    throw;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetInt()");
            }
        }
        /// <summary>
        /// A stored string is returned as is, and a missing entry returns null. Any other non-array
        /// value is turned into text by its own ToString, so a stored int 42 yields "42" and a bool
        /// true yields "True".
        /// </summary>
        public string GetString(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetString()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetString(): name = " + name);
            Object value = mapMsg_.GetObject(name);
            string rc = null;
            if (value != null)
            {
                rc = value as string;
                if (rc == null)
                {
                    // Tested before the ToString fallback, because an array's ToString gives only
                    // its type name, not its contents.
                    if (value is byte[])
                    {
                        XMSException e = new MessageFormatException(GetBadConvertMessage(value, name, "String"));
                        if (tc.DebugEnabled) Tr.Debug(tc, "GetString(): " + e.ToString());
                        throw e;
                    }
                    rc = value.ToString();
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "GetString()");
            return rc;
        }
        /// <summary>
        /// Uses no Parse helper and accepts only a stored char. A missing entry raises the
        /// FIELD_NOT_SET_CWSIA0105 error, requested as a NullReferenceException type. Any other
        /// type, even a one-character string, raises MessageFormatException.
        /// </summary>
        public char GetChar(String name) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetChar()");
            if (tc.DebugEnabled) Tr.Debug(tc, "GetChar(): name = " + name);
            try
            {
                Object rc = mapMsg_.GetObject(name);

                if (rc is char)
                {
                    char Value = (char)rc;
                    if (tc.DebugEnabled) Tr.Debug(tc, "GetChar(): Returns char : " + Value);
                    return Value;
                }
                if (rc == null)
                {
                    throw XMSErrUtils.NewException(typeof(NullReferenceException),
                                    "FIELD_NOT_SET_CWSIA0105",
                                    new object[] { name },
                                    null, this, tc);
                }
                XMSException e = new MessageFormatException(
                        GetBadConvertMessage(rc, name, "Character"));
                if (tc.DebugEnabled) Tr.Debug(tc, "GetChar(): " + e.ToString());
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetChar()");
            }
        }
        /// <summary>
        /// The list accepts exactly the boxed types named in the condition, plus byte[] and null.
        /// Types such as sbyte, ushort or decimal are rejected with BAD_OBJECT_CWSIA0188, which
        /// names the runtime type. value.GetType() is reached only for non-null values, since null
        /// passes the first test. This method itself makes no copy of a byte array.
        /// </summary>
        public void SetObject(String name, Object value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetObject()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetObject(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetObject(): value = " + value);
            try
            {
                CheckBodyWriteable("SetObject");
                CheckNotNullPropName(name, "SetObject");
                // Valid object types: String, Char, Boolean, Byte, Short, Integer,
                // Long, Float, Double, byte[] and null.

                if ((value == null) || (value is string) || (value is char) ||
                    (value is bool) || (value is byte) || (value is short) ||
                    (value is int) || (value is long) || (value is float) ||
                    (value is double) || (value is byte[]))
                {
                    mapMsg_.SetObject(name, value);
                    cachedMapToString_ = null;
                }
                else
                {
                    throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                    "BAD_OBJECT_CWSIA0188",
                                    new object[] { value.GetType().FullName },
                                    null, this, tc);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetObject()");
            }
        }
        public void SetShort(String name, short value) 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetShort()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetShort(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetShort(): value = " + value);
            try
            {
                CheckBodyWriteable("SetShort");
                CheckNotNullPropName(name, "SetShort");
                mapMsg_.SetShort(name, value);
                cachedMapToString_ = null;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetShort()");
            }
        }
        /// <summary>
        /// The base text is rebuilt on every call, but the map part is built once and reused until
        /// a setter clears cachedMapToString_. Each entry adds a newline followed by "name =
        /// value", and a null value prints as &lt;null&gt;.
        /// </summary>
        public override string ToString()
        {
            String str = base.ToString();
            if (cachedMapToString_ == null)
            {
                // Create string on demand. Note: this method is not thread safe-
                // thread safety is the responsibility of the caller.
                StringBuilder sb = new StringBuilder();
                try
                {
                    IEnumerator propNames = MapNames;
                    while (propNames.MoveNext())
                    {
                        String name = (String)propNames.Current;
                        // Reading through GetObject means a byte array prints as its type name,
                        // System.Byte[], since string concatenation calls the array's ToString.
                        Object value = GetObject(name);
                        if (value == null)
                        {
                            value = "<null>";
                        }
                        sb.Append("\n" + name + " = " + value);
                    }
                }
                catch (XMSException)
                {
                    // do nothing - no properties will be appended to the string.
                }
                cachedMapToString_ = sb.ToString();
            }
            str = str + cachedMapToString_;
            return str;
        }
        //----
        // The hidden methods
        //----
        /*
         * Instantiate the message (i.e. connect it up to an underlying object)
         * Used only at construction time
         */
        protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
        {
            // Obtains the factory for connType, creates a map message, and stores it in mapMsg_
            // before returning it. The caller receives the same object typed only as
            // IJsJmsMessage.
            if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateMessage()");
            IJsJmsMapMessage newMsg;
            try
            {
                newMsg = Message.GetJmsMessageFactory(connType).CreateJmsMapMessage();
            }
            catch (MessageCreateFailedException e)
            {
                // A factory failure is logged and rethrown unchanged, and mapMsg_ keeps whatever
                // value it had before.
                if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateMessage(): Caught exception : " + e.ToString());
                throw;
            }
            mapMsg_ = newMsg;
            if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateMessage()");
            return newMsg;
        }
        /// <summary>
        /// Trace component shared by all instances. Each trace call is guarded by EntryEnabled or
        /// DebugEnabled, so the message strings are built only when that tracing level is on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(MapMessage), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        // Member data - this message is attached to a message of this type at the lower layers
        private IJsJmsMapMessage mapMsg_;
        /// <summary>
        /// Map part of ToString; null means it must be rebuilt. Every setter, SetObject and both
        /// SetBytes forms included, resets it to null after a successful store, so a failed set
        /// keeps the old text.
        /// </summary>
        private String cachedMapToString_;
    }
}
