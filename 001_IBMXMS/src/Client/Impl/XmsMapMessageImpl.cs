/*
 * Wraps a ProviderMapMessage as a map-bodied message: a set of named, typed values that the
 * getters and setters here read and write through providerMapMessage_. A read validates the name
 * with CheckPropName, fetches the raw stored object from the provider and converts it with an
 * inherited Parse helper, so a value can be asked for as a different type where that helper allows
 * it. A write checks that the body is writable and the name is valid, stores the value, and then
 * clears cachedMapToString_, which holds the map text that ToString appends to the base
 * description. The constructors differ in where the provider map comes from: created through a
 * session, adopted as given, or filled by copying each entry of another IMapMessage.
 */
using System;
using System.Text;
using System.Collections;
using System.Security.Permissions;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// The map operations below go through providerMapMessage_ rather than the inherited
  /// ProviderMessage, so that field must hold a ProviderMapMessage before any of them runs.
  /// </summary>
  internal class XmsMapMessageImpl : XmsMessageImpl, IMapMessage
  {
    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.XmsMapMessageImpl (session)
    //
    //
    // Constructor, delegates up the hierarchy.
    //--------------------------------------------------------------------------------
    public XmsMapMessageImpl(XmsSessionImpl session) :
      base(session)
    {
      // Most methods guard their trace calls with EntryEnabled or DebugEnabled, so trace strings
      // are built only when tracing is switched on.
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsMapMessageImpl_ctor(session)" );

      // The base constructor has already set ProviderMessage, so casting it here points the map
      // field at that same object. The cast throws InvalidCastException if the object is not a map
      // message.
      providerMapMessage_ = (ProviderMapMessage) ProviderMessage ;
      // Records in the inherited messageType_ field that this instance is a map message.
      messageType_ = MESSAGETYPE_MAP ;

      if (tc.EntryEnabled)
        Tr.Exit(tc, "XmsMapMessageImpl_ctor(session)" );

    }

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.XmsMapMessageImpl (connectionType)
    //
    //
    // Constructor, delegates up the hierarchy.
    //--------------------------------------------------------------------------------
    public XmsMapMessageImpl(string connectionType) :
      base(connectionType)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsMapMessageImpl_ctor(connectionType)" );

      // Unlike the session constructor, this one does not assign providerMapMessage_. The field
      // therefore holds whatever CreateProviderMessage stored if the base constructor called it,
      // and null otherwise, since the field has no initializer.
      messageType_ = MESSAGETYPE_MAP ;

      if (tc.EntryEnabled)
        Tr.Exit(tc, "XmsMapMessageImpl_ctor(connectionType)" );

    }


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.XmsMapMessageImpl (newMsg, newSess, connectionTypeName)
    //
    //
    // Constructor, delegates up the hierarchy.
    //--------------------------------------------------------------------------------
    protected internal XmsMapMessageImpl(ProviderMapMessage newMsg, XmsSessionImpl newSess, string connectionTypeName) :
      base(newMsg, newSess, connectionTypeName)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsMapMessageImpl_ctor(newMsg,newSess,connectionTypeName)" );

      // The caller's provider map is adopted by reference, so reads and writes through this
      // wrapper act on the same newMsg object.
      providerMapMessage_ = newMsg;
      messageType_ = MESSAGETYPE_MAP;

      if (tc.EntryEnabled)
        Tr.Exit(tc, "XmsMapMessageImpl_ctor(newMsg,newSess,connectionTypeName)" );

    }

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.XmsMapMessageImpl (session, mapMessage)
    //
    //
    // Copy constructor, delegates up the hierarchy.
    //--------------------------------------------------------------------------------
    internal XmsMapMessageImpl (XmsSessionImpl session, IMapMessage mapMessage) :
      base (session, mapMessage)
    {
        if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsMapMessageImpl_ctor(session,mapMessage)" );
      try
      {
        // Same step as in the session constructor: the map field is aligned with the
        // ProviderMessage that the base constructor produced.
        providerMapMessage_ = (ProviderMapMessage) ProviderMessage ;
        // A null enumerator is tolerated and leaves the new message with no entries.
        IEnumerator keys = mapMessage.MapNames;

        if( keys != null )
        {
          while (keys.MoveNext())
          {
            // Each key must be a string. Any other key type makes this cast throw
            // InvalidCastException, which stops the copy part way through.
            string name = (string)keys.Current;
            // The value is read with the source message's map GetObject.
            Object newValue = mapMessage.GetObject ((string)name);
            // SetObject applies the same writable, name and type checks as a direct caller would.
            // An entry whose type is outside SetObject's accepted list therefore raises
            // MessageFormatException out of this constructor. When the source is another
            // XmsMapMessageImpl, its GetObject returns a copied byte array, so the two messages do
            // not end up sharing a buffer.
            SetObject((string)name, newValue);
          }
        }
      }
      finally
      {
        // The exit trace sits in finally so it is written even when the copy fails.
        if (tc.EntryEnabled)
        Tr.Exit(tc, "XmsMapMessageImpl_ctor(session,mapMessage)" );
      }
    } // XmsMapMessageImpl ()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.CreateProviderMessage
    //
    //
    // Create a provider message containing this object's user properties.
    // Called by the base class constructors.
    //--------------------------------------------------------------------------------

    protected override ProviderMessage CreateProviderMessage(XmsSessionImpl session)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateProviderMessage(session)" );
      try
      {
        // Without a session, the factory is called with null instead of dereferencing
        // session.ProviderSession.
        if (session != null)
        {
          providerMapMessage_ = providerMessageFactory_.CreateMapMessage(session.ProviderSession);
        }
        else
        {
          providerMapMessage_ = providerMessageFactory_.CreateMapMessage(null);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateProviderMessage(session)" );
      }
      // The new map is stored in the field as well as returned. The map operations can then use it
      // even on a constructor path whose body never assigns providerMapMessage_.
      return providerMapMessage_;
    }

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetBoolean
    //
    //
    // Convenience: Return the named boolean value.
    //--------------------------------------------------------------------------------
    public virtual bool GetBoolean(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetBoolean()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetBoolean(): name = " + name);

      try
      {
        // The name is validated before the lookup, so a rejected name never reaches the provider
        // map.
        CheckPropName(name, "GetBoolean");

        // The raw stored object is fetched first and converted separately, so the stored value
        // need not be a bool.
        Object value = providerMapMessage_.GetObject(name);

        // ParseBoolean is inherited and performs the conversion. It receives the name together
        // with the value.
        bool res = ParseBoolean(value, name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetBoolean():Return Value : ",res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetBoolean(): Error reading object : " + e);

        // A bare throw rethrows the same XMSException with its original stack trace after the
        // debug line. Exceptions of other types skip this catch and pass straight through.
        throw;
      }
      finally
      {

        // The exit trace is written in finally, so it appears on both the normal and the
        // exceptional path.
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetBoolean()");
      }

    } // GetBoolean()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetByte
    //
    //
    // Convenience: Return the named Byte value.
    //--------------------------------------------------------------------------------
    public virtual byte GetByte(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetByte()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetByte(): name = " + name);

      try
      {
        CheckPropName(name, "GetByte");

        Object value = providerMapMessage_.GetObject(name);

        // Conversion to byte is left to the inherited ParseByte. GetSignedByte also relies on this
        // method.
        byte    res = ParseByte(value,name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetByte():Return Value",res );

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetByte(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetByte()");
      }

    } // GetByte()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetBytes
    //
    //
    // Convenience: Return the named bytes value.
    //--------------------------------------------------------------------------------
    public virtual byte[] GetBytes(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetBytes()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetBytes(): name = " + name);

      try
      {
        CheckPropName(name, "GetBytes");

        Object value = providerMapMessage_.GetObject(name);

        // ParseBytes converts the raw value. Unlike GetObject, this method does not copy the array
        // itself, so whether the caller receives the stored buffer depends on ParseBytes.
        byte[]    res = ParseBytes(value, name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetBytes():Return Value :" , res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetBytes(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetBytes()");
      }

    } // GetBytes()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetSignedByte
    //
    //
    // Convenience: Return the named SignedByte value.
    //--------------------------------------------------------------------------------
    public short GetSignedByte(String name)
    {
      // The unsigned byte is reinterpreted as signed and then widened. For example, a stored 200
      // becomes (sbyte)-56, which is returned as the short -56, while values 0 to 127 come back
      // unchanged.
      return ((sbyte)GetByte(name));

    } // GetSignedByte()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetShort
    //
    //
    // Convenience: Return the named short value.
    //--------------------------------------------------------------------------------
    public virtual short GetShort(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetShort()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetShort(): name = " + name);

      try
      {
        CheckPropName(name, "GetShort");

        Object value = providerMapMessage_.GetObject(name);

        // ParseInt16 converts the raw value. The name is passed along with it, as in every typed
        // getter here.
        short res = ParseInt16(value, name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetShort(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetShort(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetShort()");
      }

    } // GetShort()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetChar
    //
    // Convenience: Return the named Char value.
    //--------------------------------------------------------------------------------
    public virtual char GetChar(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetChar()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetChar(): name = " + name);

      try
      {
        CheckPropName(name, "GetChar");

        Object value = providerMapMessage_.GetObject(name);

        // ParseChar converts whatever object the provider stored under this name.
        char res = ParseChar(value, name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetChar(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetChar(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetChar()");
      }

    } // GetChar()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetInt
    //
    //
    // Convenience: Return the named Int value.
    //--------------------------------------------------------------------------------
    public virtual int GetInt(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetInt()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetInt(): name = " + name);

      try
      {
        CheckPropName(name, "GetInt");

        Object value = providerMapMessage_.GetObject(name);

        // ParseInt32 converts the raw value, so an entry stored with a narrower setter can still
        // be read here if that helper accepts its type.
        int     res = ParseInt32(value,name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetInt(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetInt(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetInt()");
      }

    } // GetInt()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetLong
    //
    //
    // Convenience: Return the named Long value.
    //--------------------------------------------------------------------------------
    public virtual long GetLong(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetLong()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetLong(): name = " + name);

      try
      {
        CheckPropName(name, "GetLong");

        Object value = providerMapMessage_.GetObject(name);

        // ParseInt64 converts the raw value. Failures arrive as XMSException and are rethrown by
        // the catch below.
        long    res = ParseInt64(value, name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetLong(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetLong(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetLong()");
      }

    } // GetLong()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetFloat
    //
    //
    // Convenience: Return the named Float value.
    //--------------------------------------------------------------------------------
    public virtual float GetFloat(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetFloat()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetFloat(): name = " + name);

      try
      {
        CheckPropName(name, "GetFloat");

        Object value = providerMapMessage_.GetObject(name);

        // ParseSingle converts the raw value to float.
        float   res = ParseSingle(value, name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetFloat(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetFloat(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetFloat()");
      }

    } // GetFloat()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetDouble
    //
    //
    // Convenience: Return the named Double value.
    //--------------------------------------------------------------------------------
    public virtual double GetDouble(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetDouble()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetDouble(): name = " + name);

      try
      {
        CheckPropName(name, "GetDouble");

        Object value = providerMapMessage_.GetObject(name);

        // ParseDouble converts the raw value to double.
        double  res = ParseDouble(value,name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetDouble(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetDouble(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetDouble()");
      }

    } // GetDouble()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetString
    //
    //
    // Convenience: Return the named String value.
    //--------------------------------------------------------------------------------
    public virtual String GetString(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetString()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetString(): name = " + name);

      try
      {
        CheckPropName(name, "GetString");

        Object value = providerMapMessage_.GetObject(name);

        // ParseString converts the raw value to a string.
        string  res = ParseString(value,name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetString(): Return value = " + res);

        return res;

      }
      catch (XMSException e)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetString(): Error reading object : " + e);

        throw;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetString()");
      }

    } // GetString()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.GetObject
    //
    //
    // Convenience: Return the named Object value.
    //--------------------------------------------------------------------------------
    public virtual Object GetObject(String name)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetObject()");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetObject(): name = " + name);

      // Unlike the typed getters, there is no catch here, so an exception from the name check or
      // the provider propagates without the debug line.
      try
      {
        CheckPropName(name, "GetObject");

        Object obj = providerMapMessage_.GetObject(name);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetObject():Return Value :",obj);

        // The as operator yields null for anything that is not a byte array, including a null
        // value, so only a real array takes the copy branch.
        byte[]  arr_byte = obj as byte[];

        if( arr_byte != null)
        {
           // A fresh array is returned so that a caller writing into it cannot change the bytes
           // held in the map. For example, a stored 3-byte array comes back as a new 3-byte array
           // with the same contents.
           byte[] byttmp = new byte[arr_byte.Length];
           Buffer.BlockCopy(arr_byte, 0, byttmp, 0, arr_byte.Length);

           obj = byttmp;
           return obj;
        }

        // Values other than byte arrays are returned exactly as the provider holds them.
        return obj;

      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetObject()");
      }

    } // GetObject()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.MapNames
    //
    //
    //
    //--------------------------------------------------------------------------------
    public virtual IEnumerator MapNames
    {
      get
      {
        // Returns the provider's own name enumerator with no trace or validation. ToString walks
        // the names through this property.
        return providerMapMessage_.MapNames;
      }
    }

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetBoolean
    //
    //
    // Convenience: Set the named boolean value.
    //--------------------------------------------------------------------------------
    public virtual void SetBoolean(String name, bool value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetBoolean()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetBoolean(): name = " + name);
        Tr.Debug(tc, "SetBoolean(): value = " + value);
      }

      try
      {
        // The writable check runs before the name check, and both run before the provider is
        // touched, so a call that either check rejects leaves the map unchanged.
        CheckBodyWriteable("SetBoolean");

        CheckPropName(name, "SetBoolean");

        providerMapMessage_.SetBoolean(name, value);
        // This line is reached only after the provider accepted the value. If a check throws, the
        // cached text is kept, because the map did not change.
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetBoolean()");
      }

    } // SetBoolean()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetByte
    //
    //
    // Convenience: Set the named Byte value.
    //--------------------------------------------------------------------------------
    public virtual void SetByte(String name, byte value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetByte()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetByte(): name = " + name);
        Tr.Debug(tc, "SetByte(): value = " + value);
      }

      try
      {
        // The same order holds in every setter: writable check, name check, store, then clear the
        // cache.
        CheckBodyWriteable("SetByte");

        CheckPropName(name, "SetByte");

        providerMapMessage_.SetByte(name, value);
      cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetByte()");
      }

    } // SetByte()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetBytes
    //
    //
    // Convenience: Set the named bytes value.
    //--------------------------------------------------------------------------------
    public virtual void SetBytes(String name, byte[] value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetBytes()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetBytes(): name = " + name);
        Tr.Debug(tc, "SetBytes(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetBytes");

        CheckPropName(name, "SetBytes(String, byte[])");

        // A null array is passed on with length 0, and the four-argument overload then stores null
        // without reading start or length.
        int length = 0;

        if(value != null)
          length = value.Length;

        // The overload repeats the writable and name checks and clears the cache itself, so the
        // assignment on the next line only repeats that work.
        SetBytes(name, value, 0, length);
      cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetBytes()");
      }

    } // SetBytes()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetBytes
    //
    //
    // Convenience: Set the named bytes value to a subset of the given bytes value.
    //--------------------------------------------------------------------------------
   public virtual void SetBytes(String name, byte[] value, int start, int length)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetBytes()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetBytes(): name = " + name);
        Tr.Debug(tc, "SetBytes(): value = " + value);
        Tr.Debug(tc, "SetBytes(): offset = " + start);
        Tr.Debug(tc, "SetBytes(): length = " + length);
      }

      try
      {
        CheckBodyWriteable("SetBytes");

        CheckPropName(name, "SetBytes(String, byte[], int, int)");

        byte[]   byttmp = null;

        if(value != null)
        {
          // The stored array is a new one holding only the requested slice. For example, with a
          // 10-byte value, start 2 and length 4, bytes 2 through 5 are copied into a new 4-byte
          // array. Later changes the caller makes to value do not reach the map.
          byttmp = new byte[length];
          // Buffer.BlockCopy throws if start or length is negative or if start + length runs past
          // value.Length. In that case nothing is stored and the cache is kept.
          Buffer.BlockCopy(value, start, byttmp, 0, length);
        }
        // When value is null, byttmp is still null here, so the provider is asked to store null
        // under the name.
        providerMapMessage_.SetBytes(name, byttmp);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetBytes()");
      }

    } // SetBytes()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetSignedByte
    //
    //
    // SetSignedByte
    //--------------------------------------------------------------------------------
    public void SetSignedByte(String name, short value)
    {
      // The cast keeps the low 8 bits in the default unchecked context. For example, -56 is stored
      // as 200, which GetSignedByte turns back into -56, while 300 is stored as 44 and does not
      // round-trip.
      SetByte(name,(byte)value);

    }

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetChar
    //
    //
    // Convenience: Set the named Char value.
    //--------------------------------------------------------------------------------
    public virtual void SetChar(String name, char value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetChar()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetChar(): name = " + name);
        Tr.Debug(tc, "SetChar(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetChar");

        CheckPropName(name, "SetChar");

        // The char goes to the provider's SetChar after the shared checks.
        providerMapMessage_.SetChar(name, value);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetChar()");
      }

    } // SetChar()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetDouble
    //
    //
    // Convenience: Set the named Double value.
    //--------------------------------------------------------------------------------
    public virtual void SetDouble(String name, double value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetDouble()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetDouble(): name = " + name);
        Tr.Debug(tc, "SetDouble(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetDouble");

        CheckPropName(name, "SetDouble");

        providerMapMessage_.SetDouble(name, value);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetDouble()");
      }

    } // SetDouble()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetFloat
    //
    //
    // Convenience: Set the named Float value.
    //--------------------------------------------------------------------------------
    public virtual void SetFloat(String name, float value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetFloat()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetFloat(): name = " + name);
        Tr.Debug(tc, "SetFloat(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetFloat");

        CheckPropName(name, "SetFloat");

        providerMapMessage_.SetFloat(name, value);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetFloat()");
      }

    } // SetFloat()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetInt
    //
    //
    // Convenience: Set the named int value.
    //--------------------------------------------------------------------------------
    public virtual void SetInt(String name, int value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetInt()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetInt(): name = " + name);
        Tr.Debug(tc, "SetInt(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetInt");

        CheckPropName(name, "SetInt");

        // The int is handed to the provider's SetInt. The getters can later read it back through
        // their Parse helpers.
        providerMapMessage_.SetInt(name, value);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetInt()");
      }

    } // SetInt()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetLong
    //
    //
    // Convenience: Set the named Long value.
    //--------------------------------------------------------------------------------
    public virtual void SetLong(String name, long value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetLong()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetLong(): name = " + name);
        Tr.Debug(tc, "SetLong(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetLong");

        CheckPropName(name, "SetLong");

        providerMapMessage_.SetLong(name, value);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetLong()");
      }

    } // SetLong()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetObject
    //
    //
    // Convenience: Set the named object value.
    //--------------------------------------------------------------------------------
    public virtual void SetObject(String name, Object value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetObject()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetObject(): name = " + name);
        Tr.Debug(tc, "SetObject(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetObject");

        CheckPropName(name, "SetObject");

        // Null is accepted before any type test, which also keeps the error branch from calling
        // GetType on null. Types outside this list, such as sbyte, uint, decimal or DateTime, go
        // to the error branch.
        if ( (value == null) ||
             (value is string) ||
             (value is char) ||
             (value is bool) ||
             (value is byte) ||
             (value is Int16) ||
             (value is Int32) ||
             (value is Int64) ||
             (value is float) ||
             (value is double) ||
             (value is byte[]) )
        {
          // A byte[] passed here is handed to the provider as the caller's own array, whereas
          // SetBytes stores a copy.
          providerMapMessage_.SetObject(name, value);
        }
        else
        {
          // The exception is built with the value's full type name as its insert, for example
          // System.Decimal for a decimal value.
          throw XMSErrUtils.NewException(typeof(MessageFormatException) , "BAD_OBJECT_CWSMQ0140" , new Object[] {value.GetType().FullName}, null, this, tc, null);
        }

        // This line is reached only when the value was stored, because the error branch throws
        // first and leaves the cache as it was.
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetObject()");
      }

    } // SetObject()


    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetShort
    //
    //
    // Convenience: Set the named Int16 value.
    //--------------------------------------------------------------------------------
    public virtual void SetShort(String name, Int16 value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetShort()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetShort(): name = " + name);
        Tr.Debug(tc, "SetShort(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetShort");

        CheckPropName(name, "SetShort");

        providerMapMessage_.SetShort(name, value);
        cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetShort()");
      }

    } // SetShort()

    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.SetString
    //
    //
    // Convenience: Set the named String value.
    //--------------------------------------------------------------------------------
    public virtual void SetString(String name, String value)
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetString()");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetString(): name = " + name);
        Tr.Debug(tc, "SetString(): value = " + value);
      }

      try
      {
        CheckBodyWriteable("SetString");

        CheckPropName(name, "SetString");

        // A null string is passed to the provider unchanged; nothing here rejects it.
        providerMapMessage_.SetString(name, value);
      cachedMapToString_ = null; // indicate cached string is not valid
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetString()");
      }

    } // SetString()



    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.ItemExists
    //
    //
    // Convenience: Check existence of the named item.
    //--------------------------------------------------------------------------------
    public virtual bool ItemExists(String name)
    {
      // The result defaults to false and is overwritten only by the provider's answer.
      bool bRes = false;

      if (tc.EntryEnabled)
        Tr.Entry(tc, "ItemExists()");

      //----------------------------------------------------------------
      // Validate the property name supplied by the caller.
      //----------------------------------------------------------------
      CheckPropName(name,"ItemExists");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ItemExist(): name = " + name);
      }

      // There is no writable check, so existence can be queried on any body. The name is still
      // validated first.
      bRes = providerMapMessage_.ItemExists(name);

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ItemExist(): exists = " + bRes);
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "ItemExists()");

      return bRes;
    } // ItemExists()



    //--------------------------------------------------------------------------------
    // Method: XmsMapMessageImpl.ToString()
    //
    //
    // Overridden to return an appropriate string for debug.
    //--------------------------------------------------------------------------------
    public override string ToString()
    {

      if (tc.EntryEnabled)
        Tr.Entry(tc, "ToString()");

      // The base description comes first, and the map listing is appended after it.
      string result = base.ToString();

      try
      {

        // The listing is built on the first call and again after any setter has cleared the cache.
        // Otherwise the stored text is reused, so repeated calls do not walk the map.
        if (cachedMapToString_ == null)
        {
          StringBuilder buf = new StringBuilder();

          try
          {
            IEnumerator e = MapNames;
            while (e.MoveNext())
            {
              string name = (string)e.Current;
              // Values are read through this class's GetObject, so each byte array is copied once
              // as it is listed.
              Object value = GetObject(name);

              //---------------------------------------------------
              // Convert a null value to a string
              //---------------------------------------------------
              if (value == null)
              {
                // Null becomes the literal text <null>, so the line still shows the name.
                value = "<null>";
              }

               // Each entry becomes a newline followed by name = value. For example, a map holding
               // a = 1 and b = null appends a newline, a = 1, another newline and b = <null>.
               if( value is byte[])
               {
                 byte[] arr_byte = value as byte[];
                 if (arr_byte != null)
                 {
                   buf.Append("\n" + name + " = ");
                   // Byte arrays are written into buf by BinToHex.Convert rather than through
                   // ToString, which for an array gives only its type name, System.Byte[].
                   BinToHex.Convert(arr_byte, 0, arr_byte.Length, buf);
                 }
                 else 
                 {
                   buf.Append("\n" + name + " = " + value?.ToString());
                 }
               }
               else
               {
                 buf.Append("\n" + name + " = " + value?.ToString());
               }

            }
          }
          catch (XMSException xe)
          {
            // Failures while reading the map are traced and swallowed, so building the listing
            // does not throw. The lines appended before the failure are kept.
            if (tc.DebugEnabled)
              Tr.Exception(tc, xe);
          }
          catch (Exception ex)
          {
            if (tc.DebugEnabled)
              Tr.Exception(tc, ex);
          }

          // A partial listing is cached just like a full one and stays cached until a setter
          // clears it.
          cachedMapToString_ = buf.ToString();
        }

        // On a repeated call with no writes in between, the map section comes straight from the
        // cache.
        result += cachedMapToString_;

      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "ToString()");
      }

      return result;
    } // ToString ()

     //----------------------------------------------------------------------
     // private data
     //----------------------------------------------------------------------
     private static readonly TraceComponent tc =
       Tr.Register(typeof(XmsMapMessageImpl),
                    "XmsClientImpl",
                    "amqmxmsstd.NLS.CWSMQMessages");
    //----------------------------------------------------------------------
    // private data.
   //-----------------------------------------------------------------------
   private ProviderMapMessage   providerMapMessage_ ;
   /// <summary>
   /// Null means the map listing must be rebuilt. Every setter here sets it to null after a
   /// successful change, and ToString fills it in again.
   /// </summary>
   private string                 cachedMapToString_;

  } // class XmsMapMessageImpl

} // namespace IBM.XMS.Client.Impl
