/*
 * Holds a .NET object as a message body by storing its formatter-serialized bytes in an underlying
 * IJsJmsObjectMessage kept in objMsg_. The Object property runs every value through formatter_,
 * which defaults to a BinaryFormatter and can be chosen at construction or replaced through
 * Formatter. GetObject and SetObject move raw bytes with no formatter involved. InstantiateMessage
 * creates and records the underlying message for a connection type, while one constructor instead
 * wraps a message already received in a session.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Provides an ObjectMessage for the .Net Connection
  /// </summary>
	[Obsolete("This class has been deprecated")]
  class ObjectMessage : Message, IObjectMessage, IMessage, IPropertyContext
  {
    /// <summary>
    /// Underlying message whose SerializedObject is the body; it stays null until
    /// InstantiateMessage or the wrapping constructor sets it.
    /// </summary>
    private IJsJmsObjectMessage objMsg_;
    /// <summary>
    /// Used by both directions of the Object property, so bytes written under one formatter are
    /// read back with whatever formatter is current at that time.
    /// </summary>
    private IFormatter formatter_;

    internal ObjectMessage(ConnectionType connType)
      : base( connType)
    {
      if (tc.EntryEnabled)
       Tr.Entry(tc, "ObjectMessage()");
      //By default we are using BinaryFormatter
      formatter_ = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
      if (tc.EntryEnabled)
       Tr.Exit(tc, "ObjectMessage()");
    }

    internal ObjectMessage(ConnectionType connType, IFormatter formatter)
      : base(connType)
    {
      if (tc.EntryEnabled)
       Tr.Entry(tc, "ObjectMessage()");
      formatter_ = formatter;
      if (tc.EntryEnabled)
       Tr.Exit(tc, "ObjectMessage()");
    }

    /// <summary>
    /// Copy constructor: it keeps the source's formatter when the source is also an ObjectMessage
    /// and otherwise uses a BinaryFormatter, then deserializes the source body and serializes it
    /// again into this message.
    /// </summary>
    internal ObjectMessage(IObjectMessage msg)
      : base((IMessage)msg)
    {
      if(tc.EntryEnabled)
       Tr.Entry(tc, "ObjectMessage(IObjectMessage)");
      // Copy new payload.
      formatter_ = (msg is ObjectMessage) ? ((ObjectMessage)msg).formatter_ : new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
      // The setter writes into objMsg_, so the underlying message must already exist at this
      // point; a non-writeable body or an unserializable object fails here.
      Object = msg.Object;
      
      if(tc.EntryEnabled)
       Tr.Exit(tc, "ObjectMessage(IObjectMessage)");
    }

    internal ObjectMessage(IJsJmsObjectMessage msg, Session session)
      : base((IJsJmsMessage)msg, session) 
    {
      if (tc.EntryEnabled)
       Tr.Entry(tc, "ObjectMessage(IJsJmsObjectMessage, Session)");
      // Marks the wrapped message as an object message; the formatter here is always a
      // BinaryFormatter, so the sender's bytes must be readable by it.
      messageClass_ = "XMS_MESSAGE_TYPE_OBJECT";
      objMsg_ = msg;
      formatter_ = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
      if (tc.EntryEnabled)
       Tr.Exit(tc, "ObjectMessage(IJsJmsObjectMessage, Session)");
    }

    
    public Object Object
    {
      get
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "get_Object");
					byte[] buffer = objMsg_.SerializedObject;
          // No stored bytes means no body, so null is returned without calling the formatter.
          if (buffer == null)
            return null;
          MemoryStream s = new MemoryStream(buffer);
          return formatter_.Deserialize(s);
        }
        catch (Exception e)
        {
          // Any failure while reading, including a format the current formatter cannot parse,
          // reaches the caller as MessageFormatException with the original exception as its inner
          // exception.
          throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException),
            "DESERIALIZATION_EXCEPTION_CWSIA0122", new Object[] { e },
            e, this, tc, "XMS_IMPL_59");
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "get_Object");
        }
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "set_Object");
        
        // Checked before serialization, so a body that cannot be written is never altered.
        CheckBodyWriteable("set_Object");
        
        // If the type of value is not serializable, throw an
        // MessageFormatException.
        if (!value.GetType().IsSerializable)
          throw (MessageFormatException)XMSErrUtils.NewException(typeof(MessageFormatException),
                  "SERIALIZATION_EXCEPTION_CWSIA0121", new Object[1], null, this, tc, "XMS_IMPL_60");

        // Serialize the object and set it as the current message body.
        MemoryStream memStream = new MemoryStream();
        formatter_.Serialize(memStream, value);
        objMsg_.SerializedObject = memStream.ToArray();

        if (tc.EntryEnabled)
          Tr.Exit(tc, "set_Object");
      }
    }

    /// <summary>
    /// Replacing this changes how later Object gets and sets work, but it leaves the stored bytes
    /// untouched.
    /// </summary>
    public IFormatter Formatter {
      get
      {
        return this.formatter_;
      }
      set
      {
        formatter_ = value;
      }  
    }

		/// <summary>
		/// Returns the stored serialized bytes as they are, without deserializing them.
		/// </summary>
		public byte[] GetObject()
    {
			return objMsg_.SerializedObject;
    }

    /// <summary>
    /// Stores the array directly as SerializedObject, with no formatter and no writeable check, so
    /// the Object getter later tries to deserialize exactly these bytes.
    /// </summary>
    public void SetObject(byte[] value)
    {
			objMsg_.SerializedObject = value;
    }

    /// <summary>
    /// Creates the factory's object message for connType and records it in objMsg_; a
    /// MessageCreateFailedException is traced and rethrown unchanged, which leaves objMsg_ as it
    /// was.
    /// </summary>
    protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "InstantiateMessage()");

      IJsJmsObjectMessage msg = null;
      try
      {
        msg = GetJmsMessageFactory(connType).CreateJmsObjectMessage();
        messageClass_ = "XMS_MESSAGE_TYPE_OBJECT";
      }
      catch (MessageCreateFailedException me)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateMessage(): Error: " + me.ToString());

        throw;
      }

      objMsg_ = msg;

      if (tc.EntryEnabled)
       Tr.Exit(tc, "InstantiateMessage()");

      return msg;
    }

    
    /// <summary>
    /// Trace object
    /// </summary>
    private static readonly TraceComponent tc =
      Tr.Register( typeof(ObjectMessage), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages" );
  }
}
