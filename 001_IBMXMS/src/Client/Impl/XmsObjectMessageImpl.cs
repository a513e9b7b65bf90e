/*
 * Wraps a provider object message so that a .NET object can travel as a message body. The object
 * is turned into bytes with an IFormatter, which is a BinaryFormatter unless a constructor
 * supplies another, and the bytes are stored in the provider message's SerializedObject. Each
 * constructor ends holding the provider message as providerObjectMessage_ and marking the message
 * type as object. The Object property and the byte-array methods then read and write only through
 * that field. SetObject wraps the given array in one more layer of serialization, and GetObject
 * unwraps it by deserializing first, while ToString caches the body's type name until SetObject
 * clears it.
 */
using System;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client;
using IBM.XMS.Provider;
using IBM.XMS.Client.Impl;

using System.IO;
using System.Runtime.Serialization;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// This class implements methods required by IObjectMessage
  /// </summary>
	[Obsolete("This class has been deprecated")]
  class XmsObjectMessageImpl : XmsMessageImpl, IObjectMessage, IMessage, IPropertyContext
  {
    /// <summary>
    /// Typed view of the base class's provider message, through which every read and write of the
    /// body goes, so it must be set before Object, GetObject or SetObject are used.
    /// </summary>
    internal ProviderObjectMessage providerObjectMessage_;

    /// <summary>
    /// Type name of the deserialized body as kept by ToString; null means it must be worked out
    /// again, and SetObject resets it so the next ToString reflects the new body.
    /// </summary>
    private string cachedObjectToString_ = null;

    /// <summary>
    /// Readonly, but still replaced by two constructors; whatever formatter wrote the body bytes
    /// must also be able to read them back in the Object getter.
    /// </summary>
    private readonly IFormatter formatter_ = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
    

    public XmsObjectMessageImpl(XmsSessionImpl session)
      : base(session)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsObjectMessageImpl(session)");

      try
      {
        // Narrows ProviderMessage to the object-message type; a provider message of any other kind
        // makes this cast throw InvalidCastException.
        this.providerObjectMessage_ = (ProviderObjectMessage)ProviderMessage;
        this.messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsObjectMessageImpl(session)");
      }
    }

    public XmsObjectMessageImpl(string connectionType)
      : base(connectionType) 
    {
     if (tc.EntryEnabled)
       Tr.Entry(tc, "XmsObjectMessageImpl(connectionType)");
      
      try
      {
        this.providerObjectMessage_ = (ProviderObjectMessage)ProviderMessage;
        this.messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsObjectMessageImpl(connectionType)");
      }
    }

    /// <summary>
    /// Chains to the session constructor, which already sets providerObjectMessage_, and then swaps
    /// in the caller's formatter for all later serialization and deserialization.
    /// </summary>
    public XmsObjectMessageImpl(XmsSessionImpl session, IFormatter formatter)
      :this(session)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsObjectMessageImpl(session,formatter)");

      try
      {
        // Set Message Type
        this.messageType_ = MESSAGETYPE_OBJECT;
        this.formatter_ = formatter;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsObjectMessageImpl(session,formatter)");
      }    
    }
    /// <summary>
    /// Wraps an existing provider object message, so the body is whatever SerializedObject that
    /// message already holds; nothing is serialized here.
    /// </summary>
    public XmsObjectMessageImpl(ProviderObjectMessage newMsg, 
                                XmsSessionImpl newSess, 
                                string connectionTypeName)
      : base(newMsg, newSess, connectionTypeName)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsObjectMessageImpl(newMsg,newSess,connectionTypeName)");

      try
      {
        this.providerObjectMessage_ = newMsg;
        // Set Message Type
        this.messageType_ = MESSAGETYPE_OBJECT;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsObjectMessageImpl(newMsg,newSess,connectionTypeName)");
      }
    }

    /// <summary>
    /// Copy constructor from another MessageImpl (possibly of a different provider)
    /// </summary>
    /// <param name="session">XMS session object</param>
    /// <param name="objectMessage">ObjectMessage from another XMS object</param>
    internal XmsObjectMessageImpl(XmsSessionImpl session, IObjectMessage objectMessage)
      : base(session, objectMessage)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsObjectMessageImpl(session,objectMessage)");
      
      try
      {
        this.providerObjectMessage_ = (ProviderObjectMessage)ProviderMessage;
        // Create a BinaryFormatter
        this.formatter_ = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

        // Set Message Type
        this.messageType_ = XmsMessageImpl.MESSAGETYPE_OBJECT;
        // Copies the body as a byte array: the source's GetObject result is serialized again by
        // this message's BinaryFormatter, so for a non-null result the copy's GetObject gives back
        // an equal array.
        this.SetObject(objectMessage.GetObject());
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsObjectMessageImpl(session,objectMessage)");
      }      
    }

    #region IObjectMessage Members

    /// <summary>
    /// Deserializes the body first. If it is null or a byte array, as SetObject stores it, that
    /// value is returned, so SetObject(new byte[]{1,2}) later gives back {1,2}. For any other body
    /// type, the raw serialized bytes of the provider message are returned instead. Failures from
    /// the Object getter arrive as MessageFormatException and are rethrown unchanged.
    /// </summary>
    public virtual byte[] GetObject()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetObject()");
      
      try
      {
        Object body = this.Object;
        return (body == null || body is byte[]) ? (byte[])body : this.providerObjectMessage_.SerializedObject;
      }
      catch (Exception e)
      {
        // trace the exception
        if (tc.DebugEnabled)
          Tr.Exception(tc, e);
        throw;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetObject()");
      }
    }

    /// <summary>
    /// Fails unless the body is writeable, then passes the array itself to the formatter, even when
    /// it is null, rather than storing it raw, so the stored bytes are formatter output that
    /// GetObject can deserialize back to the array. Any failure, including one from the writeable
    /// check, is rethrown as MessageFormatException.
    /// </summary>
    public virtual void SetObject(byte[] value)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetObject()");

      try
      {
        CheckBodyWriteable("SetObject");

        if (value == null)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "SetObject(): messageBytes_ explicitly being set to null");
        }
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "SetObject(): messageBytes_ being set to non-null byte[] ref with length = " + (value.Length).ToString());
        }
        {
          MemoryStream memStream = new MemoryStream();
          // Serialize the object and set it as the current message body.
          // If serialization fails (only expected failure in Whidbey is on
          // a recursive object graph), throw a MessageFormatException.
          formatter_.Serialize(memStream, (Object)value);
          providerObjectMessage_.SerializedObject = memStream.ToArray();

          // Since we are setting this again, we should remove this
          // from the object cache (so that ToString is accurrate).
          cachedObjectToString_ = null;  
        }

        return;
      }
      catch(Exception e)
      {
        // trace the exception
        if (tc.DebugEnabled)
          Tr.Exception(tc, e);
        throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException),
        "DESERIALIZATION_EXCEPTION_CWSMQ0146", new Object[] { e },
        e, this, tc, "XMSCC0053");      
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetObject(value)");
      }
    }

    
    /// <summary>
    /// The getter deserializes SerializedObject with formatter_ on every call, returns null when no
    /// bytes are stored, and turns any failure into MessageFormatException. The setter requires a
    /// writeable body and a type marked serializable, then replaces the stored bytes.
    /// </summary>
    public Object Object
    {
      get
      {
        Object returnValue = null;

        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Object.get()");

          byte[] messageBytes = this.providerObjectMessage_.SerializedObject;
          if (messageBytes != null)
          {
            MemoryStream memStream = new MemoryStream(messageBytes);
            returnValue = formatter_.Deserialize(memStream);
          }
        }
        catch (Exception e)
        {
          // trace the exception
          if (tc.DebugEnabled)
            Tr.Exception(tc, e);
          throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException),
          "DESERIALIZATION_EXCEPTION_CWSMQ0146", new Object[] { e },
          e, this, tc, "XMSCC0053");
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Object.get()");
        }
        return returnValue;
      }

      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Object.set()");
        
        try
        {
          CheckBodyWriteable("Object.set()");

          // If the type of value is not serializable, throw an
          // MessageFormatException.
          if (!value.GetType().IsSerializable)
            throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException),
                  "SERIALIZATION_EXCEPTION_CWSMQ0145", new Object[1], null, this, tc, "XMSCC0053");

          {
            // Serialize the object and set it as the current message body.
            MemoryStream memStream = new MemoryStream();
            formatter_.Serialize(memStream, value);
            providerObjectMessage_.SerializedObject = memStream.ToArray();
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Object.set()");
        }
      }
    }

    #endregion

    /// <summary>
    /// The result is the base header, a newline, then the body's runtime type name or &lt;null&gt;;
    /// for a body holding a string, that second line reads System.String. The body is deserialized
    /// only while the cache is empty, and a failure there becomes MessageFormatException.
    /// </summary>
    public override String ToString()
    {
      String header = base.ToString();
      String returnValue = null;
      
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ToString()");

      try
      {
        // Cache the ToString of the Body as the formatter will not
        // give a consistant result.
        if (cachedObjectToString_ == null)
        {
          string toStringResult = null;

          Object body = null;
          try
          {
            body = this.Object;
          }
          catch (Exception e)
          {
            // trace the exception
            if (tc.DebugEnabled)
              Tr.Exception(tc, e);
            throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException),
            "SERIALIZATION_EXCEPTION_CWSMQ0145", new Object[1],
            null, this, tc, "XMSCC0053");
          }

          if (toStringResult == null)
          {
            if (body == null)
            {
              toStringResult = "<null>";
            }
            else
            {
              toStringResult = body.GetType().ToString();
            }
          }

          // Store this result.
          cachedObjectToString_ = toStringResult;
        }

        returnValue = header + "\n" + cachedObjectToString_;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ToString()");
      }

      return returnValue;
    }

    /// <summary>
    /// Asks the provider factory for a new object message, passing the session's provider session,
    /// or null when no session is given, and keeps it in providerObjectMessage_ as well as
    /// returning it.
    /// </summary>
    protected override ProviderMessage CreateProviderMessage(XmsSessionImpl session)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateProviderMessage(session)");

      try
      {
        if (session != null)
          this.providerObjectMessage_ = this.providerMessageFactory_.CreateObjectMessage(session.ProviderSession);
        else
          this.providerObjectMessage_ = this.providerMessageFactory_.CreateObjectMessage(null);
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateProviderMessage(session)");
      }
      return providerObjectMessage_;
    }


    #region private member variables
    /// <summary>
    /// Trace component
    /// </summary>
    private static readonly TraceComponent tc =
      Tr.Register(typeof(XmsObjectMessageImpl), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages" );
    #endregion private member variables    
  }
}
