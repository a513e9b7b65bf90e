namespace IBM.XMS.Client.WMQ.Messages
{
    using System;
    using System.Text;
    using IBM.XMS;
    using IBM.XMS.Client.WMQ.Common;
    using IBM.XMS.Util;
    using System.Collections;
 
    /// <summary>
    /// Holds message properties in a Hashtable keyed by name. The typed setters store the boxed
    /// value unchanged, and the typed getters convert on read through the Parse methods. Byte-array
    /// and char properties always throw MessageFormatException.
    /// </summary>
    public abstract class WmqMessageProps : XmsPropertyContext, XmsReadablePropertyContext
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageProps),
            "XmsCommon",
            "amqmxmsstd.NLS.CWSMQMessages");

        // HashMap containing the properties for this context
        protected Hashtable properties_ = new Hashtable(15);

        protected WmqMessageProps()
            : base()
        {
        }

        //-------------------------------------------------------------------------
        // Methods from XmsPropertyContext
        //-------------------------------------------------------------------------

        /// <summary>
        /// Checks if a message property with the given name exists
        /// </summary>
        /// <param name="name">The name of the Message Property to search for</param>
        /// <returns>True if the property exists.
        ///          False if the property does not exist.</returns>
        public Boolean PropertyExists(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PropertyExists()", new object[] { name });

            // Hashtable.ContainsKey throws ArgumentNullException for a null name, unlike
            // RemoveProperty, which checks for null first.
            Boolean retVal = properties_.ContainsKey(name);
            if (tc.EntryEnabled) Tr.Exit(tc, "PropertyExists()", new object[] { name, retVal });

            return retVal;
        }

        /// <summary>
        /// RemoveProperty(String)
        /// </summary>
        /// <param name="name">The name of the Message Property to remove</param>
        public void RemoveProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveProperty()", new object[] { name });

            // The null check is needed because Hashtable.Remove throws on a null key. Removing an
            // absent name does nothing.
            if (name != null)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "RemoveProperty : name = " + name);
                properties_.Remove(name);
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "RemoveProperty : name is null");
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "RemoveProperty()");
        }

        /// <summary>
        /// ClearProperties()
        /// </summary>
        public void ClearProperties()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearProperties()");

            properties_.Clear();

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearProperties()");
        }

        /// <summary>
        /// Retrieves the names of all the properties that exist in the MessageProperties
        /// </summary>
        public IEnumerator PropertyNames
        {
            // The enumerator becomes invalid if properties are added or removed while it is in
            // use.
            get { return properties_.Keys.GetEnumerator(); }
        }

        //---------------------------------------------------------------------
        // Methods from XmsReadablePropertyContext
        //---------------------------------------------------------------------

        /// <summary>
        /// Gets the boolean value of a Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve.</param>
        /// <returns>True if the value of the Message Property is "true" ignoring
        ///          case. False if the value of the Message Property is anything else.</returns>
        public Boolean GetBooleanProperty(String name)
        {
            object obj = null;
            Boolean retVal = false;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetBooleanProperty()", new object[] { name });

            try
            {
                // A missing name gives null here, which each Parse method turns into its own null
                // exception.
                obj = GetObjectProperty(name);
                retVal = ParseBoolean(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetBooleanProperty()", new object[] { name, retVal });
            }

            return retVal;
        }

        /// <summary>
        /// Gets the byte value of a Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve</param>
        /// <returns>The String value of the Message Property as a byte</returns>
        public Byte GetByteProperty(String name)
        {
            object obj = null;
            byte retVal = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetByteProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseByte(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetByteProperty()", new object[] { name, retVal });
            }

            return retVal;
        }

        /// <summary>
        /// Gets the message property as a byte array.
        /// This is not allowed in Websphere MQ.
        /// </summary>
        /// <param name="name">the name of the MessageProperty to retrieve</param>
        /// <returns>Raises a MessageFormatException exception as the type is invalid</returns>
        public Byte[] GetBytesProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBytesProperty()", new object[] { name });
            if (tc.DebugEnabled) Tr.Debug(tc, "GetBytedProperty() not allowed on WMQ message properties. Throwing exception");
            if (tc.EntryEnabled) Tr.Exit(tc, "GetBytesProperty()");

            // The throw comes after the exit trace, so the trace records a normal exit even though
            // the call always fails.
            throw XMSErrUtils.NewException(typeof(MessageFormatException), "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "byte[]", name }, null, this, tc, null);
        }

        /// <summary>
        /// Gets the message property as a Char.
        /// This is not allowed in Websphere MQ.
        /// </summary>
        /// <param name="name">the name of the MessageProperty to retrieve</param>
        /// <returns>Raises a MessageFormatException exception as the type is invalid</returns>
        public Char GetCharProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetCharProperty()", new object[] { name });
            if (tc.DebugEnabled) Tr.Debug(tc, "GetCharProperty() not allowed on WMQ message properties. Throwing exception");
            if (tc.EntryEnabled) Tr.Exit(tc, "GetCharProperty()");

            throw XMSErrUtils.NewException(typeof(MessageFormatException), "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "Char", name }, null, this, tc, null);
        }

        /// <summary>
        /// Gets the Double value of the MessageProperty.
        /// </summary>
        /// <param name="name">the name of the MessageProperty to retrieve</param>
        /// <returns>Value of Message Property as a Double</returns>
        public Double GetDoubleProperty(String name)
        {
            object obj = null;
            double retVal = 0.0;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetDoubleProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseDouble(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetDoubleProperty()", new object[] { name, retVal });
            }
            return retVal;
        }

        /// <summary>
        /// Gets the Float value of the MessageProperty.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve</param>
        /// <returns>Value of Message Property as a Float</returns>
        public float GetFloatProperty(String name)
        {
            object obj = null;
            float retVal = 0.0f;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetFloatProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseSingle(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetFloatProperty()", new object[] { name, retVal });
            }
            return retVal;
        }

        /// <summary>
        /// Gets the Int value of a Message property
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve</param>
        /// <returns>Value of Message Property as a Int</returns>
        public Int32 GetIntProperty(String name)
        {
            object obj = null;
            Int32 retVal = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetIntProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseInt32(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetIntProperty()", new object[] { name, retVal });
            }

            return retVal;
        }

        /// <summary>
        /// Gets the Long value of a Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve.</param>
        /// <returns>The Long value of the Message Property</returns>
        public Int64 GetLongProperty(String name)
        {
            object obj = null;
            Int64 retVal = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetLongProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseInt64(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetLongProperty()", new object[] { name, retVal });
            }

            return retVal;
        }

        /// <summary>
        /// Gets the Object value of a MessageProperty
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve</param>
        /// <returns>Value of Message Property as an Object.</returns>
        public Object GetObjectProperty(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty()", new object[] { name });

            // The Hashtable indexer returns null for an absent name, so a missing property and one
            // explicitly set to null look the same.
            Object retVal =  properties_[name]; 

            if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()", new object[] { name, retVal });

            return retVal;
        }

        /// <summary>
        /// Gets the SignedByte value of a Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve</param>
        /// <returns>The String value of the Message Property as a signed byte</returns>
				public virtual short GetSignedByteProperty(String name)
				{
					short retVal = 0;

					if (tc.EntryEnabled)
					Tr.Entry(tc, "GetByteProperty()", new Object[] { name });

					try
					{
						// A value stored by SetSignedByteProperty is a boxed short and is returned
						// as it is. Any other value, including a missing one, goes through
						// ParseSignedByte.
						object obj = GetObjectProperty(name);
						if (obj is short)
							retVal = (short)obj;
						else
							retVal = ParseSignedByte(obj, name);
					}
					finally
					{
						if (tc.EntryEnabled)
						Tr.Exit(tc, "GetByteProperty()", new Object[] { name, retVal });
					}

					return retVal;
				}

        /// <summary>
        /// Gets the Short value of a Message Property
        /// </summary>
        /// <param name="name">The name of the MessageProperty to retrieve</param>
        /// <returns>Value of Message Property as a Short</returns>
        public short GetShortProperty(String name)
        {
            object obj = null;
            short retVal = 0;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetShortProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseInt16(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetShortProperty()", new object[] { name, retVal });
            }
            return retVal;
        }

        /// <summary>
        /// Gets a String value of the Message Property
        /// </summary>
        /// <param name="name">The name of the Message Property to retrieve</param>
        /// <returns>The Object value of the Message Property as a String</returns>
        public String GetStringProperty(String name)
        {
            object obj = null;
            String retVal = null;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetStringProperty()", new object[] { name });

            try
            {
                obj = GetObjectProperty(name);
                retVal = ParseString(obj, name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetStringProperty()", new object[] { name, retVal });
            }

            return retVal;
        }

        //-------------------------------------------------------------------------
        // Methods from XmsWritablePropertyContext
        //-------------------------------------------------------------------------

        /// <summary>
        /// Sets a Boolean Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetBooleanProperty(String name, Boolean value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBooleanProperty()", new object[] { name, value });

            // The ContainsKey/Add branch behaves exactly like the indexer assignment alone; either
            // way an existing value is replaced. A null name makes Hashtable throw
            // ArgumentNullException.
            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetBooleanProperty()");
        }

        /// <summary>
        /// Sets a Signed Byte Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetSignedByteProperty(String name, short value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetSignedByteProperty()", new object[] { name, value });

            // The short is stored as a boxed Int16, not an sbyte, so ParseSignedByte's sbyte
            // branch never matches it directly.
            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetSignedByteProperty()");
        }

        /// <summary>
        /// Sets a Byte Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetByteProperty(String name, Byte value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetByteProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetByteProperty()");
        }

        /// <summary>
        /// Sets a Bytes Message Property.
        /// Not allowed in Websphere MQ
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        /// <returns>Exception MessageFormatException is always raised</returns>
        public void SetBytesProperty(String name, Byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytesProperty()", new object[] { name, value });
            if (tc.EntryEnabled) Tr.Exit(tc, "SetBytesProperty()");

            throw XMSErrUtils.NewException(typeof(MessageFormatException), "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "byte[]", name }, null, this, tc, null);
        }

        /// <summary>
        /// Sets a Char Message Property.
        /// Not allowed in Websphere MQ
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        /// <returns>Exception MessageFormatException is always raised</returns>
        public void SetCharProperty(String name, Char value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetCharProperty()", new object[] { name, value });
            if (tc.EntryEnabled) Tr.Exit(tc, "SetCharProperty()");

            throw XMSErrUtils.NewException(typeof(MessageFormatException), "INVALID_OBJECT_TYPE_CWSMQ0104", new object[] { "Char", name }, null, this, tc, null);
        }

        /// <summary>
        /// Sets a Double Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetDoubleProperty(String name, Double value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetDoubleProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetDoubleProperty()");
        }

        /// <summary>
        /// Sets a Float Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetFloatProperty(String name, float value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetFloatProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetFloatProperty()");
        }

        /// <summary>
        /// Sets an Int Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetIntProperty(String name, Int32 value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetIntProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetIntProperty()");
        }

        /// <summary>
        /// Sets a Long Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetLongProperty(String name, Int64 value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetLongProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetLongProperty()");
        }

        /// <summary>
        /// Sets an Object Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetObjectProperty(String name, Object value)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "SetObjectProperty()", new object[] { name, value });

            // No type check is made, so any object, including null or a type later rejected by the
            // Parse methods, can be stored.
            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetObjectProperty()"); 
        }

        /// <summary>
        /// Sets a Short Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetShortProperty(String name, Int16 value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetShortProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "SetShortProperty()");
        }

        /// <summary>
        /// Sets a String Message Property.
        /// </summary>
        /// <param name="name">The name of the MessageProperty to set.</param>
        /// <param name="value">The value of the MessageProperty to set.</param>
        public void SetStringProperty(String name, String value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetStringProperty()", new object[] { name, value });

            if (!properties_.ContainsKey(name))
            {
                // not already there. Simple add
                properties_.Add(name, value);
            }
            else
            {
                properties_[name] = value;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetStringProperty()");
        }


        //-------------------------------------------------------------------------
        // Methods from Hashtable
        //-------------------------------------------------------------------------

        public virtual bool Contains(Object key)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Contains(Object)", new object[] { key });

            // Hashtable.Contains checks keys, not values, so this is equivalent to PropertyExists.
            bool retVal = properties_.Contains(key);

            if (tc.EntryEnabled) Tr.Exit(tc, "Contains(Object)", new object[] { key, retVal });

            return retVal;
        }

        public virtual bool ContainsValue(Object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ContainsValue(Object)", new object[] { value });

            bool retVal = properties_.ContainsValue(value);

            if (tc.EntryEnabled) Tr.Exit(tc, "ContainsValue(Object)", new object[] { value, retVal });

            return retVal;
        }

        public virtual bool IsEmpty()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsEmpty()");

            // The exit trace omits the result, unlike the other query methods.
            bool retVal = (properties_.Count == 0);

            if (tc.EntryEnabled) Tr.Exit(tc, "IsEmpty()");

            return retVal;
        }

        public virtual int Count
        {
            get
            {
                return properties_.Count;
            }
        }

		public virtual ICollection Values
        {
            get
            {
                return properties_.Values;
            }
        }

        /// <summary>
        /// Returns the live table, so internal callers modifying it bypass the setters and their
        /// tracing.
        /// </summary>
        internal Hashtable Properties
        {
            get
            {
                return properties_;
            }
        }
        
        protected int PropertyCount
        {
            get
            {
                return properties_.Count;
            }
        }

        //-------------------------------------------------------------------------
        // Local methods
        //-------------------------------------------------------------------------

        /// <summary>
        /// Sets a Hashtable with message properties 
        /// </summary>
        public virtual Hashtable BatchProperties
        {
            set
            {
                // Each key is cast to String, so a non-string key throws InvalidCastException
                // partway through, leaving earlier keys already copied. A null Hashtable throws
                // NullReferenceException.
                IEnumerator en = value.Keys.GetEnumerator();
                while (en.MoveNext())
                {
                    Object key = en.Current;
                    // Existing properties with the same name are overwritten; properties not in
                    // the batch are kept.
                    SetObjectProperty((String)key, value[key]);
                }
            }
        }

        /// <summary>
        /// check if object can be converted to boolean
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected internal bool ParseBoolean(object obj, String name)
        {
            // obtain the boolean value
            if (obj != null)
            {
                // Only bool and string are accepted. Numeric values such as 1 or 0 stored as ints
                // are rejected as a bad conversion.
                if (obj is bool)
                {
                    return ((bool)obj);
                }
                else if (obj is String)
                {
                    String tmpString = (String)obj;
                    // Only "true"/"false" in any case, or the exact digits "1"/"0", are
                    // normalised. Any other string goes to Convert.ToBoolean unchanged, which
                    // throws a FormatException unless it is already a boolean literal.
                    if (String.Compare(tmpString, "TRUE", true) == 0 || (tmpString).Equals("1"))
                    {
                        tmpString = bool.TrueString;
                    }
                    else if (String.Compare(tmpString, "FALSE", true) == 0 || (tmpString).Equals("0"))
                    {
                        tmpString = bool.FalseString;
                    }
                    return Convert.ToBoolean(tmpString);
                }
                else
                {
                    // unknown type is not allowed
                    XMSException ex = NewBadConvertException(obj, name, "Boolean", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Exception throwing - " + ex);
                    }
                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseBoolean(): Retrieved object is null - " + name);
                }
                throw new System.NullReferenceException(name);
            }
        }

        protected internal byte ParseByte(object obj, String name)
        {
            // obtain the byte value
            if (obj != null)
            {
                // Byte, bool and string are accepted. A short or int holding a small value is
                // still rejected.
                if (obj is Byte)
                {
                    return ((Byte)obj);
                }
                else if (obj is bool)
                {
                    return System.Convert.ToByte((bool)obj);
                }
                else if (obj is String)
                {
                    try
                    {
                        String stringObj = (String)obj;

                        // if the first character is '-', then it is treated as signed byte conversion
                        if (((String)obj)[0].CompareTo('-') == 0)
                            return (byte)System.Convert.ToSByte(stringObj, 10);
                        else
                            return System.Convert.ToByte(stringObj, 10);
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseByte(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else
                {
                    // unknown type is not allowed
                    XMSException ex = NewBadConvertException(obj, name, "Byte", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseByte(): Invalid conversion: " + ex);
                    }

                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseByte(): Retrieved object is null - " + name);
                }
                throw new NullReferenceException(name);
            }
        }

        /// <summary>
        /// Parse a byte array from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        /// <returns>The given object parsed as a byte array.</returns>
        
        protected internal byte[] ParseBytes(Object obj, String name)
        {
            //convert the byte[], obtained from websphere mq, to an object
            if (obj != null)
            {
                // A null value returns null rather than throwing, so callers must handle a null
                // array.
                if (obj is byte[])
                {
                    return (byte[])obj;
                }
                else
                {
                    XMSException ex = NewBadConvertException(obj, name, "Byte[]", null, null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseBytes(): exception = " + ex);
                    }
                    throw ex;
                }
            }
            else
            {
                // null value was found
                // return null
                return (byte[])null;
            }
        }

        /// <summary>
        /// Parse a signed byte (/sbyte) from the given object.
        /// </summary>
        /// <param name="obj">the value to be parsed.</param>
        /// <param name="name">the name corresponding to the object to be parsed.</param>
        /// <returns>the given object parsed as a signed byte.</returns>
        protected internal sbyte ParseSignedByte(object obj, String name)
        {
            // obtain the signed byte value
            if (obj != null)
            {
                // Only sbyte, bool and string are accepted, so a boxed byte or short falls into
                // the bad-conversion branch.
                if (obj is sbyte)
                {
                    // in this case, we just return the byte value
                    return (sbyte)obj;
                }
                else if (obj is bool)
                {
                    return System.Convert.ToSByte((bool)obj);
                }
                else if (obj is String)
                {
                    try
                    {
                        String stringObj = (String)obj;
                        return System.Convert.ToSByte(stringObj, 10);
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseSignedByte(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else
                {
                    // unknown type is not allowed
                    XMSException ex = NewBadConvertException(obj, name, "SignedByte", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseSignedByte(): Invalid conversion: " + ex);
                    }

                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseSignedByte(): Retrieved object is null - " + name);
                }
                throw new System.NullReferenceException(name);
            }
        }

        /// <summary>
        /// Parse a double from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        /// <returns>The given object parsed as a double.</returns>
        protected internal double ParseDouble(object obj, String name)
        {

            if (obj != null)
            {
                // return the double value
                if (obj is double)
                {
                    return ((double)obj);
                }
                else if (obj is float)
                {
                    // A float widens exactly to double. There is no branch for integer types, so
                    // an int property cannot be read as a double.
                    return (Convert.ToDouble((float)obj));
                }
                else if (obj is String)
                {
                    try
                    {
                        return (System.Convert.ToDouble((String)obj));
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else
                {
                    XMSException ex = NewBadConvertException(obj, name, "Double", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseDouble(): Invalid conversion: " + ex);
                    }

                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseDouble(): Retrieved object is null - " + name);
                }
                throw new System.NullReferenceException(name);
            }
        }

        /// <summary>
        /// Parse an float from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        /// <returns>The given object parsed as a Float.</returns>
        protected internal float ParseSingle(object obj, String name)
        {
            // return the float value
            if (obj != null)
            {
                // Only float and string are accepted. A stored double is rejected, not narrowed.
                if (obj is float)
                {
                    return ((float)obj);
                }
                else if (obj is String)
                {
                    try
                    {
                        return (System.Convert.ToSingle((String)obj));
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseSingle(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else
                {

                    XMSException ex = NewBadConvertException(obj, name, "Single", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseSingle(): Invalid conversion: " + ex);
                    }

                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseSingle(): Retrieved object is null - " + name);
                }
                throw new System.NullReferenceException(name);
            }
        }

        /// <summary>
        /// Parse an int from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        /// <returns>The given object parsed as an int.</returns>

        protected internal int ParseInt32(object obj, String name)
        {
            // return the int value
            if (obj != null)
            {
                if (obj is int)
                {
                    return ((int)obj);
                }
                else if (obj is String)
                {
                    try
                    {
                        // String parsing uses the current culture's number format, and a string
                        // outside the int range throws OverflowException. Both are rethrown
                        // unchanged rather than wrapped as an XMS exception.
                        return (System.Convert.ToInt32((String)obj));
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseInt32(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else if (obj is bool)
                {
                    return System.Convert.ToInt32((bool)obj);
                }
                else if (obj is byte)
                {
                    return System.Convert.ToInt32((byte)obj);
                }
                else if (obj is short)
                {
                    return System.Convert.ToInt32((short)obj);
                }
                else if (obj is DeliveryMode)
                {
                    // DeliveryMode and AcknowledgeMode values are returned as their underlying
                    // enum integers.
                    return (int)obj;
                }
                // START NON-JMS
                else if (obj is System.Text.Encoding)
                {
                    // An Encoding value is reported as its coded character set id, as computed by
                    // WmqCcsid.GetMqCcsid.
                    return WmqCcsid.GetMqCcsid((System.Text.Encoding)obj);
                }
                else if (obj is AcknowledgeMode)
                {
                    return (int)(AcknowledgeMode)obj;
                }
                // END NON-JMS
                else
                {
                    XMSException ex = NewBadConvertException(obj, name, "Int32", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseInt32(): Invalid conversion: " + ex);
                    }
                    throw ex;
                }
            }

            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseInt32(): Retrieved object is null - " + name);
                }

                // A missing Int32, Int64 or Int16 property raises a NullReferenceException built
                // with a message key. The Boolean, Byte, SignedByte, Double and Single parsers
                // throw a plain NullReferenceException carrying only the name.
                throw XMSErrUtils.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200", new object[] { name }, null, this, tc, null);
            }
        }

        /// <summary>
        /// Parse an long from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        ///<returns>The given object parsed as a long.</returns>
        protected internal long ParseInt64(object obj, String name)
        {
            // return the long value
            if (obj != null)
            {
                if (obj is long)
                {
                    return ((long)obj);
                }
                else if (obj is String)
                {
                    try
                    {
                        return (System.Convert.ToInt64((String)obj));
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseInt64(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else if (obj is bool)
                {
                    // Booleans widen to 1 or 0, and byte, short and int widen with no loss.
                    // Strings must fit the long range or Convert throws OverflowException.
                    return System.Convert.ToInt64((bool)obj);
                }
                else if (obj is byte)
                {
                    return System.Convert.ToInt64((byte)obj);
                }
                else if (obj is short)
                {
                    return System.Convert.ToInt64((short)obj);
                }
                else if (obj is int)
                {
                    return System.Convert.ToInt64((int)obj);
                }
                else
                {
                    XMSException ex = NewBadConvertException(obj, name, "Int64", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseInt64(): Invalid conversion: " + ex);
                    }
                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseInt64(): Retrieved object is null - " + name);
                }

                throw XMSErrUtils.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200", new object[] { name }, null, this, tc, null);
            }
        }

        /// <summary>
        /// Parse an short from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        /// <returns>The given object parsed as a short.</returns>
        protected internal short ParseInt16(object obj, String name)
        {
            // return the short value
            if (obj != null)
            {
                if (obj is short)
                {
                    return ((short)obj);
                }
                else if (obj is String)
                {
                    try
                    {
                        return (System.Convert.ToInt16((String)obj));
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and pass it back to the caller
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ParseInt16(): Invalid conversion: " + e);
                        }
                        throw;
                    }
                }
                else if (obj is bool)
                {
                    // Only short, string, bool and byte are accepted. An int stored by
                    // SetIntProperty is rejected even when its value would fit in a short.
                    return System.Convert.ToInt16((bool)obj);
                }
                else if (obj is byte)
                {
                    return System.Convert.ToInt16((byte)obj);
                }
                else
                {
                    XMSException ex = NewBadConvertException(obj, name, "Int16", null, null);

                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseInt16(): Invalid conversion: " + ex);
                    }

                    throw ex;
                }
            }
            else
            {
                // null value was found
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseInt16(): Retrieved object is null - " + name);
                }

                throw XMSErrUtils.NewException(typeof(NullReferenceException), "INVALID_NULL_VALUE_CWSMQ0200", new object[] { name }, null, this, tc, null);
            }
        }

        /// <summary>
        /// Parse a string from the given object.
        /// </summary>
        /// <param name="obj">The value to be parsed.</param>
        /// <param name="name">The name corresponding to the object to be parsed.</param>
        /// <returns>The given object parsed as a string.</returns>
        protected internal String ParseString(object obj, String name)
        {
            // return the string value
            if (obj is String)
            {
                return (String)obj;
            }
            else if (obj is byte[])
            {
                byte[] tmpByte = (byte[])obj;

                // Byte arrays of 1073741824 bytes or more are rejected because each byte becomes
                // two characters, so the hex string would reach 2^31 characters and overflow int
                // capacity. For example, 1073741823 bytes gives 2147483646 characters, which is
                // still within the limit.
                if (tmpByte.Length > (1073741824 - 1))
                {
                    XMSException ex = NewBadConvertException(obj, name, "String", null, null);
                    // Trace the exception and then throw it
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ParseString(): Invalid conversion: " + ex);
                    }

                    throw ex;
                }

                // Capacity is exactly two hex digits per byte, so the builder never grows. For
                // example, a 3-byte array reserves 6 characters.
                StringBuilder retVal = new StringBuilder(tmpByte.Length * 2);
                char[] tmpHex = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

                foreach (byte aSingleByte in tmpByte)
                {
                    // The high nibble comes first, then the low nibble, so the byte 0xA5 appears
                    // as "A5". Shifting a byte right by 4 always gives 0 to 15, so the table index
                    // cannot go out of range.
                    retVal.Append(tmpHex[aSingleByte >> 4]);
                    retVal.Append(tmpHex[aSingleByte & 0x0F]);
                }

                return (retVal.ToString());
            }
            else
            {
                // Any other non-null value, including numbers and booleans, falls back to
                // ToString(). A missing property returns null here instead of throwing, unlike the
                // numeric parsers.
                return ((obj == null) ? null : (obj.ToString()));
            }
        }

        //-------------------------------------------------------------------------
        // Methods to be overriden
        //-------------------------------------------------------------------------

        public virtual bool ValidateProperty(string name, Object value)
        {
            // The base implementation accepts every name and value; nothing in this class calls
            // it.
            return true;
        }

        //-------------------------------------------------------------------------
        // End of public, external methods.
        //-------------------------------------------------------------------------

        //-------------------------------------------------------------------------
        // Local functions
        //-------------------------------------------------------------------------
        // get a BadConvert exception

        internal XMSException NewBadConvertException(object obj, String propName, String dType, TraceComponent callerTc, String trcMsg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NewBadConvertException(obj, propName, dType, callerTc,trcMsg)");

            try
            {
                // Determine the type of the object received
                String recvdType = null;
                // Defaults to the base XMSException type; callers receive this object and throw it
                // themselves.
                Type t = typeof(XMSException);
                int cond_num_format = 0;
                if (!(obj is byte[]))
                {
                    // obj must be non-null here; every caller in this class checks for null before
                    // building this exception.
                    recvdType = obj.GetType().Name;
                }
                else
                {
                    // straight name would be IBM.XMS.Client.WMQ.ByteArray
                    recvdType = "Byte[]";
                }

                // cond_num_format is always 0, so t stays XMSException and MessageFormatException
                // is never selected here.
                if (cond_num_format != 0)
                {
                    t = typeof(MessageFormatException);
                }

                // Build an exception object
                XMSException ex = null;
                // callerTc and trcMsg are never passed as non-null by callers in this class, so
                // the second overload is the one always used.
                if (callerTc != null)
                {
                    ex = (XMSException)XMSErrUtils.NewException(t, "INVALID_TYPE_CONVERSION_CWSMQ0105",
                                                                new object[] { propName, recvdType, dType }, null, this, callerTc, null);
                }
                else
                {
                    ex = (XMSException)XMSErrUtils.NewException(t, "INVALID_TYPE_CONVERSION_CWSMQ0105",
                                                                new object[] { propName, recvdType, dType }, null, null);
                }

                // return the exception created
                return ex;

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "NewBadConvertException(obj, propName, dType, callerTc,trcMsg)");
            }
        }

    }
}
