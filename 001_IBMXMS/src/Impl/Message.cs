using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Impl
{

  /// <summary>
  /// In-memory representation of a JMS message. Message objects are not thread-safe and should not
  /// be accessed from multiple threads without external synchronisation making calls from
  /// multiple threads look like a sequence of calls from a single thread. For a subclass that is
  /// not of object type "SIBusMessage", only native types of properties can 
  /// be stored/read and only the interface methods corespending to those native types can be used.
  /// </summary>
  internal class Message : PropertyContext, IMessage, IPropertyContext {

    // trace component - note the use of non-standard "XmsExternal" group for this internal class
    private static readonly TraceComponent tc = Tr.Register(typeof(Message)
                                                 , "XmsExternal"
                                                 , "amqmxmsstd.NLS.CWSIAXMSMessages");

    /// <summary>
    /// The prefix used for generating an error code from a SIResourceException that was caused
    /// by a message delivery error.
    /// </summary>
    public const String EXCEPTION_ERROR_CODE_PREFIX = "DELIVERY_ERROR_SIRC_";

    /// <summary>
    /// An MFP factory reference to create a WPM JsJmsMessage
    /// </summary>
    private static JsJmsMessageFactory wpmJmsMsgFactory_ = null;
    /// <summary>
    /// An MFP factory reference used to create a WMQI JsJmsMessage
    /// </summary>
    private static JsJmsMessageFactory wmqiJmsMsgFactory_ = null;

    /// <summary>
    /// A factory reference used to create a SIDestinationAddress
    /// </summary>
    private static SIDestinationAddressFactory destAddressFactory_ = null;

    /// <summary>
    /// Indicates whether or not the contents of the message may be altered via the
    /// interface.
    /// </summary>
    private bool bodyReadOnly_ = false;

    /// <summary>
    /// Indicates whether or not the message properties may be altered via the interface.
    /// </summary>
    private bool propertiesReadOnly_ = false;

    /// <summary>
    /// A mapping from IBM defined message properties to their type
    /// </summary>
    private static Hashtable ibmProperties_ = null;

    /// <summary>
    /// A set of property names for property values that are stored locally in the client.
    /// Must be constant when sent over the wire.
    /// </summary>
    private static ISet localStorePropertyNames_ = null;

    // The destination that this message was sent to, or null if the message has just been
    // created and not yet sent.
    private IDestination dest_ = null;

    private IDestination replyTo_ = null;

    // A reference to MFP JsJmsMessage returned by the MFP Factory
    private IJsJmsMessage msg_;

    // Connection type
    private ConnectionType connectionType_;

    // The session that this message was last received on (if it has been received)
    private Session session_ = null;

    private String localJMSMessageID_ = null;

    // Locally (client side) stored message property values.
    // NB. Must be removed before message is serialized for transport to the server.
    private Hashtable locallyStoredPropertyValues_ = null;

    private String cachedToString_ = null;

    protected String messageClass_;

    // synchronization lock
    private Object sessionSyncLock_ = null;

    /// <summary>
    /// A factory reference used to create DestAddresses in proper Message form
    /// </summary>
    private static IMessageDestEncodingUtils encodingUtils_ = null;

    static Message () {
      if (tc.EntryEnabled) Tr.Entry(tc, "static ctor()");
      ibmProperties_ = new Hashtable(21);
      ibmProperties_["JMS_IBM_Format"]                      = typeof(String);
      ibmProperties_["JMS_IBM_MsgType"]                     = typeof(int);
      ibmProperties_["JMS_IBM_Feedback"]                    = typeof(int);
      ibmProperties_["JMS_IBM_PutApplType"]                 = typeof(int);
      ibmProperties_["JMS_IBM_Report_Exception"]            = typeof(int);
      ibmProperties_["JMS_IBM_Report_Expiration"]           = typeof(int);
      ibmProperties_["JMS_IBM_Report_COA"]                  = typeof(int);
      ibmProperties_["JMS_IBM_Report_COD"]                  = typeof(int);
      ibmProperties_["JMS_IBM_Report_PAN"]                  = typeof(int);
      ibmProperties_["JMS_IBM_Report_NAN"]                  = typeof(int);
      ibmProperties_["JMS_IBM_Report_Pass_Msg_ID"]          = typeof(int);
      ibmProperties_["JMS_IBM_Report_Pass_Correl_ID"]       = typeof(int);
      ibmProperties_["JMS_IBM_Report_Discard_Msg"]          = typeof(int);
      ibmProperties_["JMS_IBM_Encoding"]                    = typeof(int);
      ibmProperties_["JMS_IBM_Character_Set"]               = typeof(String);
      ibmProperties_["JMS_IBM_Last_Msg_In_Group"]           = typeof(Boolean);
      ibmProperties_["JMS_IBM_PutDate"]                     = typeof(String);
      ibmProperties_["JMS_IBM_PutTime"]                     = typeof(String);
      ibmProperties_["JMS_IBM_ExceptionReason"]             = typeof(int);
      ibmProperties_["JMS_IBM_ExceptionTimestamp"]          = typeof(long);
      ibmProperties_["JMS_IBM_ExceptionMessage"]            = typeof(String);
      ibmProperties_["JMS_IBM_ExceptionProblemDestination"] = typeof(String);
      ibmProperties_["JMS_IBM_System_MessageID"]            = typeof(String);
      
      localStorePropertyNames_ = new HashSet();
      localStorePropertyNames_.Add("JMS_IBM_ExceptionReason");
      localStorePropertyNames_.Add("JMS_IBM_ExceptionTimestamp");
      localStorePropertyNames_.Add("JMS_IBM_ExceptionMessage");
      localStorePropertyNames_.Add("JMS_IBM_ExceptionProblemDestination");
      localStorePropertyNames_.Add("JMSXDeliveryCount");
      localStorePropertyNames_.Add("JMS_IBM_System_MessageID");

      try {
        // Unspecified matches no case in the switch, so this only obtains the destination address
        // factory. Any failure is swallowed so the type can still load, and the per-type factories
        // are fetched lazily later.
        ObtainMFPFactory(ConnectionType.Unspecified);
      }
      catch(Exception) { }

      if (tc.EntryEnabled) Tr.Exit(tc, "static ctor()");
    }

    /// <summary>
    /// Factory config of the JsJmsMessageFactory.
    /// </summary>
    private static void ObtainMFPFactory(ConnectionType connectionType) {

      // Each factory is fetched at most once and kept in a static field. encodingUtils_ is filled
      // by whichever connection type is seen first and is shared by both types after that.
      try {
        switch(connectionType) {
          case ConnectionType.WPM:
            if (wpmJmsMsgFactory_ == null) {
              //  Obtain an MFP Factory instance from MFP's factory class
              if (tc.DebugEnabled)
                Tr.Debug(tc, "ObtainMFPFactory: Retrieving reference to WPM MFP factory.");
              wpmJmsMsgFactory_ = JsJmsMessageFactory.GetInstance(ConnectionType.WPM);
            }
            if (encodingUtils_ == null) {
              encodingUtils_ = ((XMSFactoryFactoryImpl)XMSFactoryFactoryImpl.GetInstance(ConnectionType.WPM)).DestEncodingUtils;
            }
            break;
          case ConnectionType.WMQI:
            if (wmqiJmsMsgFactory_ == null) {
              //  Obtain an MFP factory instance from MFP's factory class
              if (tc.DebugEnabled)
                Tr.Debug(tc, "ObtainMFPFactory: Retrieving reference to WMQI MFP factory.");
              wmqiJmsMsgFactory_ = JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
            }
            if (encodingUtils_ == null) {
              encodingUtils_ = ((XMSFactoryFactoryImpl)XMSFactoryFactoryImpl.GetInstance(ConnectionType.WMQI)).DestEncodingUtils;
            }
            break;
        }
        if (destAddressFactory_ == null) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "ObtainMFPFactory: Retrieving reference to DestinationAddress factory.");
          destAddressFactory_ = SIDestinationAddressFactory.Instance;
        }
      }
      catch(Exception e) { // Should never happen so no need for message explaining exception
        // Any failure while fetching a factory is rethrown as INITIALIZATION_ERROR_CWSIA0002,
        // wrapping the original exception.
        throw XMSErrUtils.NewException(typeof(XMSException),
                                         "INITIALIZATION_ERROR_CWSIA0002",
                                         new Object[] { e },
                                         e,
                                         null,
                                         tc,
                                         "XMS_IMPL_34");
      }
    }

    /// <summary>
    /// Reference used to access message type 7D00 Jms message helper methods
    /// </summary>
    protected static JsJmsMessageFactory GetJmsMessageFactory(ConnectionType connType) {
      ObtainMFPFactory(connType);
      if(connType == ConnectionType.WPM) {
        return wpmJmsMsgFactory_;
      }
      else if (connType == ConnectionType.WMQI) {
        return wmqiJmsMsgFactory_;
      }
      // Unspecified and any other value return null. InstantiateMessage then fails on the null
      // factory, and the public constructor reports that as MSG_CREATE_FAILED_CWSIA0111.
      return null;
    }

    /// <summary>
    /// Reference used to access SIDestinationAddress helper methods
    /// </summary>
    internal static SIDestinationAddressFactory DestinationAddressFactory {
      get { return destAddressFactory_; }
    }

    // public constructors

    /// <summary>
    /// Creates a new message of the specified connection type.
    /// </summary>
    /// <param name="connType">one of <code>WPM</code>
    ///                             <code>WMQI</code>
    ///                             <code>Unspecified</code></param>
    public Message(ConnectionType connType) {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor() ");
      // The factories must exist before InstantiateMessage runs, because it reads them through
      // GetJmsMessageFactory.
      ObtainMFPFactory(connType);
      connectionType_ = connType;
      IJsJmsMessage jmsMessage = null;
      try {
        jmsMessage = InstantiateMessage(connType);
      }
      catch(Exception e) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ctor(): Exception caught instantiating new message object " + e.ToString());
        throw XMSErrUtils.NewException(typeof(XMSException),
                                         "MSG_CREATE_FAILED_CWSIA0111",
                                         null,
                                         e,
                                         this,
                                         tc,
                                         "XMS_IMPL_35");
      }
      MsgReference = jmsMessage;
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor() ");
    }

    // Internal constructors

    /// <summary>
    /// Construct an XMS message from an existing MFP JmsMessage.
    /// This is for messages received from the messaging engine.
    /// </summary>
    internal Message(IJsJmsMessage newMsg,
                     Session newSess) {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(JsJmsMessage,Session)");
      // Received messages keep the session they arrived on. Acknowledge relies on this session and
      // its sync lock, and the JMSReplyTo lookup uses it for the destination type.
      MsgReference = newMsg;
      session_ = newSess;
      messageClass_ = "XMS_MESSAGE_TYPE_BASE";
      if (newSess != null) {
        sessionSyncLock_ = newSess.SessionSyncLock;
        connectionType_ = ((Connection)newSess.Connection).ConnType;
      }
      else {
        // With no session to ask, the connection type is inferred from the namespace of the
        // wrapped message's class. Classes under IBM.XMS.Formats.MFP.SIB mean WPM, and everything
        // else is treated as WMQI.
        if (newMsg.GetType().FullName.StartsWith("IBM.XMS.Formats.MFP.SIB"))
          connectionType_ = ConnectionType.WPM;
        else
          connectionType_ = ConnectionType.WMQI;        
      }

      // Called again here because this constructor skips the public one. Without it, the encoding
      // utilities used by JMSDestination and JMSReplyTo could still be unset.
      ObtainMFPFactory(connectionType_);
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(JsJmsMessage,Session)");
    }

    /// <summary>
    /// Construct an XMS message from an exisitng MFP JmsMessage of
    /// unidentified type.
    /// </summary>
    internal Message(IMessage msg) : this((msg is Message) ? ((Message)msg).ConnectionType : ConnectionType.WMQI) {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(IMessage)");
      try {
        // Only the correlation ID, reply-to, type and properties are copied here. Destination,
        // priority, expiration and delivery mode keep the defaults of the new message.
        JMSCorrelationID = msg.JMSCorrelationID;
        JMSReplyTo = msg.JMSReplyTo;
        JMSType = msg.JMSType;
        IEnumerator propNames = msg.PropertyNames;
        while (propNames.MoveNext()) {
          String propName = (String)propNames.Current;
          Object propValue = msg.GetObjectProperty(propName);
          try {
            // A property that cannot be set is skipped silently. Examples are a reserved or
            // read-only name, or a value type that is not accepted. The rest of the copy goes
            // ahead.
            SetObjectProperty(propName, propValue);
          }
          catch (Exception) {
          }
        }
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(IMessage)");
      }
    }

    // Properties

    /// <summary>
    /// The underlying connection type of this Message. 
    /// </summary>
    internal ConnectionType ConnectionType {
      get { return connectionType_; }
    }

    /// <summary>
    /// Human-readable String representation of the message, for debug use only.
    /// </summary>
    public override String ToString() {
      if (cachedToString_ == null) {
        try {
          // Placeholder cached before the build starts, so a nested ToString call made while
          // formatting a header gets this marker back instead of starting the build again.
          cachedToString_ = "TO_STRING_IN_PROGRESS";
          StringBuilder buf = new StringBuilder();
          buf.Append("\n  Message class: " + messageClass_);
          buf.Append("\n  Type:          " + JMSType);
          buf.Append("\n  DeliveryMode:  " + JMSDeliveryMode.ToString());
          buf.Append("\n  Expiration:    " + JMSExpiration.ToString());
          buf.Append("\n  Priority:      " + JMSPriority.ToString());
          buf.Append("\n  MessageID:     " + JMSMessageID);
          buf.Append("\n  Timestamp:     " + JMSTimestamp.ToString());
          buf.Append("\n  CorrelationID: " + JMSCorrelationID);
          buf.Append("\n  Destination:   ");
          // A destination that cannot be decoded prints as <ERROR> instead of aborting the whole
          // dump.
          try { buf.Append(JMSDestination); }
          catch(Exception e) {
            if (tc.EntryEnabled) Tr.Debug(tc, "Caught exception: " + e);
            buf.Append("<ERROR>");
          }
          buf.Append("\n  ReplyTo:       ");
          try { buf.Append(JMSReplyTo); }
          catch(Exception e) {
            if (tc.EntryEnabled) Tr.Debug(tc, "Caught exception: " + e);
            buf.Append("<ERROR>");
          }
          buf.Append("\n  Redelivered:   " + JMSRedelivered.ToString());
          // Properties are listed in three passes over one enumerator: JMSX names first, then
          // JMS_IBM names, then all others. The enumerator is Reset between passes.
          IEnumerator names = PropertyNames;
          while (names.MoveNext()) {
            String name = (String)names.Current;
            if (name.StartsWith("JMSX")) {
              buf.Append("\n  " + name + ": " + GetObjectProperty(name));
            }
          }
          names.Reset();
          while (names.MoveNext()) {
            String name = (String)names.Current;
            if (name.StartsWith("JMS_IBM")) {
              buf.Append("\n  " + name + ": " + GetObjectProperty(name));
            }
          }
          names.Reset();
          while (names.MoveNext()) {
            String name = (String)names.Current;
            if (!name.StartsWith("JMSX") &&
                !name.StartsWith("JMS_IBM")) {
              buf.Append("\n  " + name + ": " + GetObjectProperty(name));
            }
          }
          // The text is cached until a setter, ClearBody or ClearProperties sets cachedToString_
          // back to null. Every mutator in this class must clear it, or stale text is returned.
          cachedToString_ = buf.ToString();
        } catch(XMSException) {
        } // Should not happen
      }
      return cachedToString_;
    }

    /// <summary>
    /// Set function for a protected (impl) member.
    /// Cannot directly wrap a property in the PropertyContext class as
    /// set and get are on different types.
    ///
    /// </summary>
    protected void SetDestReference(IDestination d) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetDestReference()");
      dest_ = d;
      if (tc.EntryEnabled) Tr.Exit(tc, "SetDestReference()");
    }

    /// <summary>
    /// Indicates that this is a message property context.
    /// </summary>
    internal override bool IsMessageProperty {
      get { return true; }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override byte GetByteProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetByteProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetByteProperty(): Name = " + name);
      try {
        Object obj = GetObjByName(name);
        // Convert JsJmsMessage numeric types (including String) to requested type
        byte value = ParseByte(obj, name);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetByteProperty(): Returning byte : " + value.ToString());
        return value;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetByteProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetByteProperty(String name, byte value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetByteProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetByteProperty(): name = " + name);
        Tr.Debug(tc, "SetByteProperty(): value = " + value.ToString());
      }
      try {
        // Verify that data types and resources are valid.
        CheckPropertiesWriteable("SetByteProperty");
        CheckPropName(name, "SetByteProperty");
        // Delegate the setting of properties to the Impl object
        msg_.SetNonNullProperty(name, value);
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetByteProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override char GetCharProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetCharProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetCharProperty(): Name = " + name);
      if (tc.EntryEnabled) Tr.Exit(tc, "GetCharProperty()");
      throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                       "INVALID_OBJECT_TYPE_CWSIA0102",
                                       new Object[]{ "Char", name },
                                       null,
                                       this,
                                       tc,
                                       null);
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetCharProperty(String name, char value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetCharProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetCharProperty(): name = " + name);
        Tr.Debug(tc, "SetCharProperty(): value = " + value.ToString());
      }
      try {
        throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                         "INVALID_OBJECT_TYPE_CWSIA0102",
                                         new Object[]{ "Char", name },
                                         null,
                                         this,
                                         tc,
                                         null);
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetCharProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override Double GetDoubleProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetDoubleProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetDoubleProperty(): Name = " + name);
      try {
        Object obj = GetObjByName(name);
        // Convert dynamic data format to requested type
        return ParseDouble(obj, name);
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetDoubleProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetDoubleProperty(String name, double value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetDoubleProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetDoubleProperty(): name = " + name);
        Tr.Debug(tc, "SetDoubleProperty(): value = " + value.ToString());
      }
      try {
        CheckPropertiesWriteable("SetDoubleProperty");
        CheckPropName(name, "SetDoubleProperty");
        msg_.SetNonNullProperty(name, value);
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetDoubleProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override Int32 GetIntProperty(String name) {
      try {
        if (tc.EntryEnabled) Tr.Entry(tc, "GetIntProperty()");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetIntProperty(): Name = " + name);
        Object obj = GetObjByName(name);
        // Convert dynamic data format to requested type
        return ParseInt32(obj, name);
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetIntProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetIntProperty(String name, int value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetIntProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetIntProperty(): name = " + name);
        Tr.Debug(tc, "SetIntProperty(): value = " + value.ToString());
      }
      try {
        CheckPropertiesWriteable("SetIntProperty");
        CheckPropName(name, "SetIntProperty");
        // JMS_IBM_Character_Set was previously incorrectly defined as an int
        // to avoid breaking backwards compatibility we need to check for
        // values being assigned as int and set them to the new definition,
        // String, to avoid issues later
        if ((name != null) && name.Equals("JMS_IBM_Character_Set")) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "SetIntProperty(): Special case for charset, setting as string.");
          SetStringProperty(name, Convert.ToString(value));
        }
        else if (localStorePropertyNames_.Contains(name)) {
          if (locallyStoredPropertyValues_ == null)
            locallyStoredPropertyValues_ = new Hashtable();
          locallyStoredPropertyValues_[name] = value;
        }
        else {
          // Delegate the setting of properties to the Impl object
          if (name.StartsWith("JMS_IBM")) {
            // Report and feedback options are also translated into the message's report fields by
            // ReportMessageConverter. The raw int is then stored as a property as well.
            if (name.StartsWith("JMS_IBM_Report") ||
                name.StartsWith("JMS_IBM_Feedback")) {
              ReportMessageConverter.SetIntegerReportOption(name, value, msg_);
              msg_.SetNonNullProperty(name, value);
            }
            else {
              msg_.SetNonNullProperty(name, value);
            }
          }
          else {
            msg_.SetNonNullProperty(name, value);
          }
        }
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetIntProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override bool GetBooleanProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetBooleanProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetBooleanProperty(): Name = " + name);
      Object obj = GetObjByName(name);
      try {
        // Convert dynamic data format to requested type
        return ParseBoolean(obj, name);
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetBooleanProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetBooleanProperty(String name, bool value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetBooleanProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetBooleanProperty(): name = " + name);
        Tr.Debug(tc, "SetBooleanProperty(): value = " + value.ToString());
      }
      try {
        CheckPropertiesWriteable("SetBooleanProperty");
        CheckPropName(name, "SetBooleanProperty");
        msg_.SetNonNullProperty(name, value);
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetBooleanProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override Object GetObjectProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetObjectProperty(): Name = " + name);
      Object obj = GetObjByName(name);
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetObjectProperty(): Obj = " + (obj == null ? null : obj.ToString()));
      if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()");
      return obj;
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetObjectProperty(String name, Object value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetObjectProperty(): name = " + name);
        Tr.Debug(tc, "SetObjectProperty(): value = " + (value == null ? null : value.ToString()));
      }
      try {
        // Verify that data types and resources are valid.
        CheckPropertiesWriteable("SetObjectProperty");
        CheckPropName(name, value, "SetObjectProperty");
        /* If we can determine that a property is a type we recognise, we remember that fact,
         * which allows us to give a more descriptive error for values we don't recognise.
         * But if the value is of an entirely unknown type, we still have to check whether
         * it is a valid property for this message more thoroughly. In that case, we have
         * to jump past the exception throw and do a secondary check at the end (by which time
         * the value must then be unrecognised).
         */
        bool done = true;
        // A null value matches no case, so done stays true and the call throws
        // INVALID_OBJECT_TYPE_CWSIA0102 with a null type name.
        if (value != null)
          switch(Type.GetTypeCode(value.GetType())) {
            // These are the natively supported types. Char, unsigned integers and Decimal fall to
            // the default case and are rejected.
            case TypeCode.Boolean:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.String:
              // This is one of the natively supported property types, just pass to impl object
              msg_.SetObjectProperty(name, value);
              done = false;
              break;
            case TypeCode.Object:
              /* It may be that the object is actually an instance of one of the supported types,
               * as JMS supports a wider range of object types than its native types.
               */
              if (value is BigInteger || value is BigDecimalHolder) {
                // Store locally, as a reference perhaps stored in a hashtable
                SetObjByName(name, value);
                done = false;
              }
              break;
            default: // more cannot be supported so throw exception
              break;
          }

        // Throw exception for unknown types
        if (done) {
          String val = null;
          if (value != null)
            val = value.GetType().FullName;
          throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                           "INVALID_OBJECT_TYPE_CWSIA0102",
                                           new Object[]{ val, name },
                                           null,
                                           this,
                                           tc,
                                           null);
        }
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override byte[] GetBytesProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetBytesProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetBytesProperty(): Name = " + name);
      if (tc.EntryEnabled) Tr.Exit(tc, "GetBytesProperty()");
      throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                       "INVALID_OBJECT_TYPE_CWSIA0102",
                                       new Object[]{ "byte[]", name },
                                       null,
                                       this,
                                       tc,
                                       null);
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetBytesProperty(String name, byte[] value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetBytesProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetBytesProperty(): name = " + name);
        Tr.Debug(tc, "SetBytesProperty(): value = " + value);
      }
      try {
        throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                         "INVALID_OBJECT_TYPE_CWSIA0102",
                                         new Object[]{ "byte[]", name },
                                         null,
                                         this,
                                         tc,
                                         null);
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetBytesProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override String GetStringProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetStringProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetStringProperty(): Name = " + name);

      try {
        Object obj = GetObjByName(name);
        // Convert dynamic data format to requested type
        String value = ParseString(obj, name);
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetStringProperty(): val = " + value);
        return value;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetStringProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetStringProperty(String name, String value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetStringProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetStringProperty(): name = " + name);
        Tr.Debug(tc, "SetStringProperty(): value = " + value);
      }
      try {
        CheckPropertiesWriteable("SetStringProperty");
        CheckPropName(name, value, "SetStringProperty");
        /* Many properties should be accessable by direct mapping,
         * that is the property name is the same as the name used by the
         * native message.
         * Some properties need to be mapped since the underlying property name is
         * different from that in the interface.
         */
        if (name == "JMSXAppID") {
          msg_.JmsXAppId = value;
        }
        else if ("JMSXUserID" == name) {
          msg_.ApiUserId = value;
        }
        else if (localStorePropertyNames_.Contains(name)) {
          if (locallyStoredPropertyValues_ == null)
            locallyStoredPropertyValues_ = new Hashtable();
          locallyStoredPropertyValues_[name] = value;
        }
        else {
          // Delegate the setting of properties to the Impl object
          msg_.SetObjectProperty(name, value);
        }
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetStringProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override short GetShortProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetShortProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetShortProperty(): Name = " + name);
      try {
        Object obj = GetObjByName(name);
        try {
          // Convert dynamic data format to requested type
          short value = ParseInt16(obj, name);
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetShortProperty(): Returns short : " + value.ToString());
          return value;
        } catch(XMSException e) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetShortProperty(): Exception while parsing object: " + e.ToString());
          throw;
        }
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetShortProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetShortProperty(String name, Int16 value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetShortProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetShortProperty(): name = " + name);
        Tr.Debug(tc, "SetShortProperty(): value = " + value.ToString());
      }
      try {
        CheckPropertiesWriteable("SetShortProperty");
        CheckPropName(name, "SetShortProperty");
        msg_.SetNonNullProperty(name, value);
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetShortProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override float GetFloatProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetFloatProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetFloatProperty(): Name = " + name);
      try {
        Object obj = GetObjByName(name);
        try {
          // Convert dynamic data format to requested type
          float value = ParseSingle(obj, name);
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetFloatProperty(): Returns float : " + value.ToString());
          return value;
        } catch(XMSException e) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetFloatProperty(): Exception while parsing object: " + e.ToString());
          throw;
        }
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetFloatProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetFloatProperty(String name, float value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetFloatProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetFloatProperty(): name = " + name);
        Tr.Debug(tc, "SetFloatProperty(): value = " + value.ToString());
      }
      try {
        CheckPropertiesWriteable("SetFloatProperty");
        CheckPropName(name, "SetFloatProperty");
        // Delegate the setting of properties to the Impl object
        msg_.SetNonNullProperty(name, value);
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetFloatProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override long GetLongProperty(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetLongProperty()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetLongProperty(): Name = " + name);
      try {
        Object obj = GetObjByName(name);
        try {
          // Convert dynamic data format to requested type
          long value = ParseInt64(obj, name);
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetLongProperty(): Returns long : " + value.ToString());
          return value;
        } catch(XMSException e) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetLongProperty(): Exception while parsing object: " + e.ToString());
          throw;
        }
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "GetLongProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IPropertyContext
    /// </summary>
    public override void SetLongProperty(String name, long value) {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetLongProperty()");
      if (tc.DebugEnabled) {
        Tr.Debug(tc, "SetLongProperty(): name = " + name);
        Tr.Debug(tc, "SetLongProperty(): value = " + value.ToString());
      }
      try {
        CheckPropertiesWriteable("SetLongProperty");
        CheckPropName(name, "SetLongProperty");
        if (localStorePropertyNames_.Contains(name)) {
          if (locallyStoredPropertyValues_ == null)
            locallyStoredPropertyValues_ = new Hashtable();
          locallyStoredPropertyValues_[name] = value;
        }
        else {
          // Delegate the setting of properties to the Impl object
          msg_.SetNonNullProperty(name, value);
        }
        cachedToString_ = null;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "SetLongProperty()"); }
    }

    /// <summary>
    /// Inherits documentation from IMessage
    /// </summary>
    public void Acknowledge() {
      if (tc.EntryEnabled) Tr.Entry(tc, "Acknowledge()");
      try {
        // A message that was built locally, and not received, has no session. Acknowledging it is
        // an illegal state.
        if (session_ == null) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "Acknowledge(): Invalid for unconsumed message.");
          throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                           "INVALID_FOR_UNCONSUMED_MSG_CWSIA0110",
                                           new Object[] { "Acknowledge" },
                                           null,
                                           this,
                                           tc,
                                           null);
        }
        session_.CheckNotClosed();
        session_.CheckSynchronousUsage("Acknowledge");
        AcknowledgeMode ackMode = session_.AcknowledgeMode;
        // Only client and dups-ok acknowledge modes need an explicit commit. In every other mode
        // this call does nothing beyond the session checks.
        if (ackMode == AcknowledgeMode.ClientAcknowledge ||
            ackMode == AcknowledgeMode.DupsOkAcknowledge) { // CLIENT_ACKNOWLEDGE or DUPS_OK
          // The commit runs under the session's sync lock, which was copied from the session when
          // the message was received.
          lock(sessionSyncLock_) {
            session_.CommitTransaction();
          }
        } // Else, no acknowledge needed
      }
      finally { if (tc.EntryEnabled) Tr.Exit(tc, "Acknowledge()"); }
    }

    /// <summary>
    /// Impliments IMessage.ClearBody()
    /// </summary>
    public virtual void ClearBody() {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");
      msg_.ClearBody();
      // Clearing the body makes it writable again, even for a received message. The properties
      // stay read-only until ClearProperties runs.
      bodyReadOnly_ = false;
      cachedToString_ = null;
      if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
    }

    /// <summary>
    /// Impliments PropertyContext.PropertyExists()
    /// </summary>
    public override bool PropertyExists(String name) {
      if (tc.EntryEnabled) Tr.Entry(tc, "PropertyExists()");

      // See if property is present in the impl.
      bool exists = msg_.PropertyExists(name);
      // If in the impl not see if it is in local message.
      if (locallyStoredPropertyValues_ != null) {
        // A name counts as present if it is in the underlying message or in the local-store table.
        exists = exists ||
          locallyStoredPropertyValues_.ContainsKey(name);
      } // if (locallyStoredPropertyValues_ != null)

      // If we really do not have it but it is usermessageid
      // just name a value for now, There must be a better way.
      if (name.Equals("JMSXUserID") ) {
        if (msg_.ApiUserId != null) {
          exists = true;
        } // if (msg_ != null)
      } // if (name.Equals("JMSXUserID") )

      if (tc.DebugEnabled)
        Tr.Debug(tc, "PropertyExists(): Property " + name + "exists = " + exists.ToString());
      if (tc.EntryEnabled) Tr.Exit(tc, "PropertyExists()");
      return exists;
    } // PropertyExists()

    /// <summary>
    /// Impliments IMessage.PropertyNames
    /// </summary>
    public IEnumerator PropertyNames {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "PropertyNames.get()");
        // Delegate the getting of properties to the impl object
        ISet set = msg_.PropertyNameSet;
        if (locallyStoredPropertyValues_ != null)
          set.AddAll(locallyStoredPropertyValues_.Keys);
        if (tc.EntryEnabled) Tr.Exit(tc, "PropertyNames.get()");
        return set.GetEnumerator();
      }
    }

    /// <summary>
    /// Impliments IMessage.ClearProperties()
    /// </summary>
    public void ClearProperties() {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearProperties()");
      // Delegate the getting of properties to the impl object
      msg_.ClearProperties();
      // Also lifts the read-only state that received messages carry on their properties.
      propertiesReadOnly_ = false;
      cachedToString_ = null;
      if (locallyStoredPropertyValues_ != null)
        locallyStoredPropertyValues_.Clear();
      if (tc.EntryEnabled) Tr.Exit(tc, "ClearProperties()");
    }

    /// <summary>
    /// Impliments IMessage.JMSTimestamp
    /// </summary>
    public long JMSTimestamp {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSTimestamp.get()");
        long timestamp=0;
        try {
          // Delegate the getting of properties to the impl object

          timestamp = msg_.Timestamp;
        }
        catch (System.NullReferenceException e) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "JMSTimestamp.get(): Caught exception: " + e.ToString());
        }
        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSTimestamp.get(): timestamp = " + timestamp.ToString());
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSTimestamp.get()");
        return timestamp;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSTimestamp.set()");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSTimestamp.set(): New Timestamp = " + value.ToString());
        // Delegate the setting of properties to the impl object
        msg_.Timestamp = value;
        cachedToString_ = null;
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSTimestamp.set()");
      }
    }

    /// <summary>
    /// Convert priority to XMS type of 0-9 with 4 being the default.
    /// Based on the various mappings on information in Chapter 6
    /// of JMS11 spec. Java does not yet support uint type.
    /// </summary>
    public int JMSPriority {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSPriority.get()");
        try {
          // Delegate the getting of properties to the impl object 
          int xmsPriority = msg_.Priority;
          // Normalize the default
          if (xmsPriority == -1)
            xmsPriority = 4;
          if (tc.DebugEnabled)
            Tr.Debug(tc, "JMSPriority.get(): Priorty = " + xmsPriority.ToString());
          return xmsPriority;
        } catch(System.NullReferenceException e) {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "PROPERTY_NOT_SET_CWSIA0101",
                                           new Object[]{ "JMSPriority" },
                                           e,
                                           this,
                                           tc,
                                           null);
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSPriority.get()"); }
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSPriority.set()");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSPriority.set(): value = " + value.ToString());
        try {
          // Set the priority of the message
          msg_.Priority = value;
        }
        catch (System.ArgumentException e) {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "INVALID_VALUE_CWSIA0116",
                                           new Object[]{ "JMSPriority",
                                                         value.ToString() },
                                           e,
                                           this,
                                           tc,
                                           null);
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSPriority.set()");
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSReplyTo
    /// </summary>
    public IDestination JMSReplyTo {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.DebugEnabled) Tr.Entry(tc, "JMSReplyTo.get()");
        try {
          // If the reference has not been cached, create one.
          if (replyTo_ == null) {
            /* If Destination is in JSJmsMessage as an object, it has already been
             * unmarshalled into an object, so just retrieve that.
             * If only on disk as a byte array, unmarshall it into an object and return that.
             * If null is returned, we need to reconstruct it from the individual pieces
             * of the header.
             */
            if (tc.DebugEnabled ) Tr.Debug(tc, "JMSReplyTo.get(): No cached replyTo_ dest.");
            // The reply destination is decoded once and cached in replyTo_. If it resolves to
            // null, nothing is cached, and the lookup runs again on the next get.
            byte[] marshalledDest = msg_.JmsReplyTo;
            Destination localDest = null;
            if (marshalledDest != null) {
              if(tc.DebugEnabled) Tr.Debug(tc, "JMSReplyTo.get(): Retrieved bytes from JmsReplyTo.");
              localDest = (Destination)encodingUtils_.GetDestinationFromMsgRepresentation(marshalledDest);
            }
            else {
              if(tc.DebugEnabled) Tr.Debug(tc, "JMSReplyTo.get(): Null was returned by msg_.JmsReplyTo.");
            }
            if (localDest == null) {
              /* Try to guess destination type based on the last entry in the routing path.
               * If there is a session and we can find the destination type, use
               * that, else guess based on the ReplyDiscriminator which is set by
               * XMS to "topic" for all topic destinations. Default to queue destination.
               */
              IList reverseRouting = msg_.ReverseRoutingPath;
              if (reverseRouting != null && reverseRouting.Count > 0) {
                // The reply destination is taken from the last entry of the reverse routing path.
                int n = reverseRouting.Count - 1;
                ISIDestinationAddress dest = (ISIDestinationAddress)reverseRouting[n];
                // The destination type is asked of the messaging engine only when the message has
                // a session. A lookup failure is logged and falls through to the discriminator
                // guess below.
                if (session_ != null) {
                  try {
                    IDestinationConfiguration configuration =
                    session_.CoreConnection.GetDestinationConfiguration(dest);
                    if (configuration.DestinationType == CoreDestinationType.Queue) {
                      localDest = new Queue(connectionType_);
                    }
                    else {
                      localDest = new Topic(connectionType_);
                    }
                  }
                  catch (SIException e) {
                    if (tc.DebugEnabled ) Tr.Debug(tc, "failed to look up dest type because of " + e);
                    if (tc.DebugEnabled) Tr.Debug(tc, "detail ", e);
                  }
                }
                if (localDest == null) {
                  /* We were not able to look up the destination type from the ME
                   * Guess based on the value of the reply discrim which would have been
                   * set when the reply dest was set in the MFP message.
                   * Default to queue if still not found.
                   */
                  if (tc.DebugEnabled ) Tr.Debug(tc, "Guess reply dest type using reply discriminator");
                  String replyDiscrim = msg_.ReplyDiscriminator;
                  // A null or empty reply discriminator yields a Queue, and any other value yields
                  // a Topic.
                  if (replyDiscrim == null || replyDiscrim == "")
                    localDest = new Queue(connectionType_);
                  else
                    localDest = new Topic(connectionType_);
                }
              }
            }
            // Configure the destination with the information from the Mfp message
            if (localDest != null)
              PopulateReplyToFromHeader(localDest);
            replyTo_ = localDest;
            if (tc.DebugEnabled ) Tr.Debug(tc, "JMSReplyTo.get(): Returning " + replyTo_);
          }
          return replyTo_;
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSReplyTo.get()"); }
      }
      set {
        try {
          if (tc.EntryEnabled) Tr.Entry(tc, "JMSReplyTo.set()");
          if(tc.DebugEnabled) Tr.Debug(tc, "JMSReplyTo.set(): value = " + value);
          /* The Mfp message will contain all of the fields held in the header and may also
           * hold references to the object form of these. When using XMS all access to headers
           * is via the XMS object versions (that is replyTo_ for JMSReplyTo etc.) to ensure
           * that we do not potentially end up with 2 copies out of sync with each other.
           * The reference in the Mfp messsage is updated to hold the new / updated object.
           */
          replyTo_ = value;
          // A reply-to that is not a Destination implementation is kept in replyTo_ only. The
          // reply fields and the encoded bytes in the underlying message are cleared.
          Destination destValue = replyTo_ as Destination;
          if (destValue != null)  {
            // Populate the MFP portion of the message
            ReplyHeader = (Destination)replyTo_;
            // The reply-to is stored with the partial encoding, while JMSDestination uses the full
            // encoding.
            msg_.JmsReplyTo = destValue.PartialEncodeToBytes();
          } else {
            ReplyHeader = null;
            msg_.JmsReplyTo = null;
          }
          cachedToString_ = null;
        } catch (XMSException e) {
          if (tc.DebugEnabled) Tr.Debug(tc, "passing on exception ", e);
          /* If there was a problem with setting for one of the headers then
           * just pass the exception to the caller. If destination is partly constructed
           * on the java side then it will be dealt with when serialized across the wire,
           * (as will any exceptions).*/
          throw;
        } finally {
          if (tc.EntryEnabled) Tr.Exit(tc, "JMSReplyTo.set()");
        }
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSDestination
    /// </summary>
    public IDestination JMSDestination {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDestination.get()");
        // The decoded destination is cached in dest_. A null result is not cached, so the decode
        // is tried again on each get.
        if (dest_ == null) { // If the reference has not been cached, create one.
          /* If Destination is in JSJmsMessage as an object, it has already been
           * unmarshalled into an object, so just retrieve that.
           * If only on disk as a byte array, unmarshall it into an object and
           * return that.
           * If null is returned, we will need to reconstruct it from the individual
           * pieces of the header.
           */
          if (tc.DebugEnabled ) Tr.Debug(tc, "JMSDestination.get(): No cached destination.");
          byte[] marshalledDest = msg_.JmsDestination;
          if (marshalledDest != null) {
            if(tc.DebugEnabled ) Tr.Debug(tc, "JMSDestination.get(): byte[] was retrieved from JmsDestination.");
            dest_ = encodingUtils_.GetDestinationFromMsgRepresentation(marshalledDest);
          } else {
            if (tc.EntryEnabled ) Tr.Debug(tc, "JMSDestination.get(): null was returned by JmsDestination.");
            dest_ = null;
            // no reconstruction of partial dests yet
          }
        }
        if(tc.DebugEnabled ) Tr.Debug(tc, "JMSDestination.get(): Destination = " + dest_);
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDestination.get()");
        return dest_;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDestination.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSDestination.set(): value = " + value);
        /* The Mfp message will contain all of the fields held in the header and may also
         * contain references to the object form of the header. When using XMS all access
         * to headers is done via the XMS object versions (that is dest_ for JMSTimestamp etc.)
         * To ensure that we do not end up with two copies out of sync. The reference in the
         * Mfp messsage is updated to hold the new / updated object.
         */
        SetDestReference(value);
        // A value that is not a Destination implementation also clears the forward routing path,
        // so no stale routing stays behind with the destination removed.
        Destination destValue = dest_ as Destination;
        if (destValue != null)  {
          // Populate the MFP portion of the message
          msg_.JmsDestination = destValue.FullEncodeToBytes();
        } else {
          msg_.UncheckedForwardRoutingPath = null;
          msg_.JmsDestination = null;
        }
        cachedToString_ = null;
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDestination.set()");
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSRedelivered
    /// </summary>
    public bool JMSRedelivered {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        bool value = false;
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSRedelivered.get()");
        try {
          // Delegate the getting of properties to the impl object
          value = msg_.JmsRedelivered;
          if(tc.DebugEnabled) Tr.Debug(tc, "JMSRedelivered.get(): Returning " + value.ToString());
          return value;
        }
        catch (System.NullReferenceException e) {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "PROPERTY_NOT_SET_SIA0101",
                                           new Object[]{ "JMSRedelivered" },
                                           e,
                                           this,
                                           tc,
                                           null);
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSRedelivered.get()"); }
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSRedelivered.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSRedelivered.set(): value = " + value.ToString());
        // XMS does not set the number of times delivered, this is set by the WMQ queue manager
        msg_.RedeliveredCount = (value == true) ? 1 : 0;
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSRedelivered.set()");
        cachedToString_ = null;
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSDeliveryMode
    /// </summary>
    public DeliveryMode JMSDeliveryMode {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDeliveryMode.get()");
        // Delegate the getting of properties to the iMSG object
        PersistenceType xmsDeliveryMode = (PersistenceType)msg_.JmsDeliveryMode;
        DeliveryMode jmsDeliveryMode;
        if (xmsDeliveryMode == PersistenceType.Persistent)
          jmsDeliveryMode = DeliveryMode.Persistent;
        else if (xmsDeliveryMode == PersistenceType.NonPersistent)
          jmsDeliveryMode = DeliveryMode.NonPersistent;
        else if (xmsDeliveryMode == PersistenceType.Unknown) {
          // A message with no persistence set is reported as NonPersistent.
          jmsDeliveryMode = DeliveryMode.NonPersistent;
        }
        else {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "INTERNAL_ERROR_CWSIA0499",
                                           new Object[]{ "JMSDeliveryMode", xmsDeliveryMode },
                                           null,
                                           this,
                                           tc,
                                           "XMS_IMPL_36");
        }
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSDeliveryMode.get(): Delivery mode = " + jmsDeliveryMode.ToString());
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDeliveryMode.get()");
        return jmsDeliveryMode;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDeliveryMode.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSDeliveryMode.get(): New mode = " + value.ToString());
        // WMQI connections reject persistent delivery before the value is stored.
        if(connectionType_ == ConnectionType.WMQI &&
           value == DeliveryMode.Persistent)
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "INVALID_VALUE_CWSIA0116",
                                           new Object[]{ "JMSDeliveryMode", value.ToString("X") },
                                           null,
                                           this,
                                           tc,
                                           null);
        switch(value) {
          case DeliveryMode.NonPersistent:
            msg_.JmsDeliveryMode = Formats.MFP.PersistenceType.NonPersistent;
            break;
          case DeliveryMode.Persistent:
            msg_.JmsDeliveryMode = Formats.MFP.PersistenceType.Persistent;
            break;
          // Any value other than Persistent or NonPersistent is rejected, and the value is shown
          // in hexadecimal.
          default: // Only recognises peristent or non-persistent
            throw XMSErrUtils.NewException(typeof(XMSException),
                                             "INVALID_VALUE_CWSIA0116",
                                             new Object[]{ "JMSDeliveryMode", value.ToString("X") },
                                             null,
                                             this,
                                             tc,
                                             null);
        }
        cachedToString_ = null;
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDeliveryMode.set()");
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSCorrelationID
    /// </summary>
    public String JMSCorrelationID {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationID.get()");
        // Delegate the getting of properties to the impl object
        String val = msg_.CorrelationId;
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSCorrelationID.get(): Correlation Id = " + val);
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationID.get()");
        return val;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationID.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSCorrelationID.set(): value = " + value);
        try {
          // Set the CorrelationId on the MFP
          msg_.CorrelationId = value;
          cachedToString_ = null;
        } catch(ArgumentException iargex) {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "INVALID_VALUE_CWSIA0116",
                                           new Object[]{ "JMSCorrelationID", value },
                                           iargex,
                                           this,
                                           tc,
                                           null);
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationID.set()"); }
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSMessageID
    /// </summary>
    public String JMSMessageID {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSMessageID.get()");
        String messageId = null;
        // A message ID set through this property is held only in the client. It overrides the
        // underlying message's ID until ClearLocalProperties resets it.
        if (localJMSMessageID_ == null) {
          messageId = msg_.ApiMessageId; // Retrieve the JMS Message ID from the MFP Jms Message
        }
        else {
          messageId = localJMSMessageID_;
        }
        if (tc.DebugEnabled) Tr.Debug(tc, "JMSMessageID.get(): MessageID: " + messageId);
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSMessageID.get()");
        return messageId;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSMessageID.set()");
        if (tc.DebugEnabled) Tr.Debug(tc, "JMSMessageID.set(): value = " + value);
        localJMSMessageID_ = value;
        cachedToString_ = null;
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSMessageID.set()");
      }
    }

    /// <summary>
    /// Inherits documentation from IMessage
    /// </summary>
    public byte[] JMSCorrelationIDAsBytes {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationIDAsBytes.get()");
        try {
          // Delegate the getting of properties to the impl object
          return msg_.CorrelationIdAsBytes;
        } catch (System.ArgumentException e) {
          // ArgumentException from the underlying message is turned into
          // EXCEPTION_RECEIVED_CWSIA0115.
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "EXCEPTION_RECEIVED_CWSIA0115",
                                           new Object[] { e, "Message.JMSCorrelationIDAsBytes.get_" },
                                           e,
                                           this,
                                           tc,
                                           "XMS_IMPL_37");
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationIDAsBytes.get()"); }
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationIDAsBytes.set()");
        try {
          // Delegate the getting of properties to the impl object
          msg_.CorrelationIdAsBytes = value;
          cachedToString_ = null;
        } catch (System.ArgumentException e) {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "EXCEPTION_RECEIVED_CWSIA0115",
                                           new Object[] { e, "Message.JMSCorrelationIDAsBytes.set_" },
                                           e,
                                           this,
                                           tc,
                                           null);
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationIDAsBytes.set()"); }
      }
    }

    /// <summary>
    /// Impliments IMessage.JMSType
    /// </summary>
    public String JMSType {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSType.get()");
        // Delegate the getting of properties to the impl object
        String val = msg_.JmsType;
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSType.get(): Type = " + val);
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSType.get()");
        return val;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSType.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSType.set(): value = " + value);
        // Set the JmsType on the MFP
        msg_.JmsType = value;
        cachedToString_ = null;
        if (tc.EntryEnabled) Tr.Debug(tc, "JMSType.set(): Exir.");
      }
    }

    /// <summary>
    /// Inherits documentation from IMessage
    /// </summary>
    public long JMSExpiration {
      ///<summary>
      /// Inherits documentation from IMessage
      ///</summary>
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSExpiration.get()");
        try {
          // Delegate the getting of properties to the impl object
          long val = msg_.JmsExpiration;
          if(tc.DebugEnabled) Tr.Debug(tc, "JMSExpiration.get(): Expiration = " + val.ToString());
          return val;
        }
        catch (System.NullReferenceException e) {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                           "PROPERTY_NOT_SET_CWSIA0101",
                                           new Object[]{ "JMSExpiration" },
                                           e,
                                           this,
                                           tc,
                                           null);
        } finally { if (tc.EntryEnabled) Tr.Exit(tc, "JMSExpiration.get()"); }
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSExpiration.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "JMSExpiration.set(): value = " + value.ToString());
        // Set the JmsExpiration on the MFP
        msg_.JmsExpiration = value;
        cachedToString_ = null;
        if (tc.EntryEnabled) Tr.Exit(tc, "JMSExpiration.set()");
      }
    }

    /// <summary>
    /// Rather than constructing a BytesMessage etc., SetMessageDefaults().
    /// After being constructed was called to set the defaults as defined in JMS 1.0.2.b
    /// </summary>
    protected virtual IJsJmsMessage InstantiateMessage(ConnectionType connType) {
      if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateMessage()");
      IJsJmsMessage msg = null;
      try {
        // Throws on a null factory when connType is Unspecified. Subclasses override this to
        // create the matching typed body.
        msg = GetJmsMessageFactory(connType).CreateJmsMessage(); // Factory config
        messageClass_ = "XMS_MESSAGE_TYPE_BASE";
      } catch(MessageCreateFailedException messageEx) {
        if(tc.DebugEnabled) Tr.Debug(tc, "InstantiateMessage: Caught exception " + messageEx.ToString());
        throw;
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateMessage()");
      return msg;
    }

    /// <summary>
    /// Represents the underlying programming interface to the message.
    /// Protected as subclasses need to set this and will be created
    /// by XMS rather than by the end user.
    /// </summary>
    protected internal virtual IJsJmsMessage MsgReference {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "MsgReference.get()");
        if (tc.EntryEnabled) Tr.Exit(tc, "MsgReference.get()");
        return msg_;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "MsgReference.set()");
        msg_ = value;
        if (tc.EntryEnabled) Tr.Exit(tc, "MsgReference.set()");
      }
    }

    /// <summary>
    /// Values suggested by JMS1.0.2b spec
    /// </summary>
    internal void SetMessageDefaults() {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageDefaults()");

      if (msg_ != null) {
        try {
          // A failure in any one default is logged and ends the sequence. Defaults after the
          // failing one are not applied.
          JMSDeliveryMode = DeliveryMode.NonPersistent;
          JMSPriority = 4;
          JMSExpiration = 0;
          JMSRedelivered = false;
        }
        catch (XMSException xmsEx) {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "SetMessageDefaults(): Caught exception " + xmsEx.ToString());
        }
      } else
        if (tc.DebugEnabled)
          Tr.Debug(tc, "SetMessageDefaults(): msg_ has not been set!");

      if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageDefaults()");
    }

    // Impl-specific methods

    /// <summary>
    /// Invoked by subclasses whenever a contents-altering method is performed.
    /// Checks whether the message contents may be altered and throws an exception if
    /// they may not.
    /// </summary>
    protected void CheckBodyWriteable(String callingMethodName) {
      if (bodyReadOnly_)
        throw XMSErrUtils.NewException(typeof(MessageNotWriteableException),
                                         "READ_ONLY_MESSAGE_BODY_CWSIA0107",
                                         new Object[] { callingMethodName },
                                         null,
                                         this,
                                         tc,
                                         null);
    }

    /// <summary>
    /// Invoked by subclasses whenever a contents-accessing method is performed.
    /// Checks whether the message contents may be accessed and throws an exception if
    /// they may not.
    /// </summary>
    protected void CheckBodyReadable(String callingMethodName) {
      // The body is readable only while it is read-only. A message being built cannot be read
      // until it is received or made read-only.
      if (!bodyReadOnly_)
        throw XMSErrUtils.NewException(typeof(MessageNotReadableException),
                                         "WRITE_ONLY_MESSAGE_BODY_CWSIA0109",
                                         new Object[] { callingMethodName },
                                         null,
                                         this,
                                         tc,
                                         null);
    }

    /// <summary>
    /// Invoked by subclasses whenever a properties-altering method is performed.
    /// Checks whether the message properties may be altered and throws an exception if
    /// they may not.
    /// </summary>
    protected void CheckPropertiesWriteable(String callingMethodName) {
      // Received messages fail here until ClearProperties is called.
      if (propertiesReadOnly_)
        throw XMSErrUtils.NewException(typeof(MessageNotWriteableException),
                                         "READ_ONLY_MESSAGE_PROPERTY_CWSIA0108",
                                         new Object[] { callingMethodName },
                                         null,
                                         this,
                                         tc,
                                         null);
    }

    /// <summary>
    /// Wrapper to the dest_ reference to allow dest_ to
    /// store a destination reference.
    /// </summary>
    protected internal IDestination DestReference {
      set { dest_ = value; }
    }

    /// <summary>
    /// The reliability of the underlying message.
    /// </summary>
    public IBM.XMS.Core.Reliability Reliability {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "Reliability.get()");
        IBM.XMS.Core.Reliability reliability = msg_.Reliability;
        if (tc.DebugEnabled)
          Tr.Debug(tc, "Reliability.get(): " + reliability.ToString());
        if (tc.EntryEnabled) Tr.Exit(tc, "Reliability.get()");
        return reliability;
      }
    }

    /// <summary>
    /// The reply reliability of the underlying message.
    /// </summary>
    public IBM.XMS.Core.Reliability ReplyReliability {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "ReplyReliability.get()");
        IBM.XMS.Core.Reliability reliability = msg_.ReplyReliability;
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ReplyReliability.get(): " + reliability.ToString());
        if (tc.EntryEnabled) Tr.Exit(tc, "ReplyReliability.get()");
        return reliability;
      }
    }

    /// <summary>
    /// Factory methods used to instantiate/overlay a JMS Message
    /// </summary>
    internal static IMessage InboundXMSInstance(IJsJmsMessage newMsg, Session newSess) {
      if (tc.EntryEnabled) Tr.Entry(tc, "InboundXMSInstance()");

      IMessage msg = null;
      // Create impl object class based on body type.
      JmsBodyType bodyType = newMsg.BodyType;
      // Each body type gets its matching wrapper. Null and unknown body types get the base
      // Message, so properties and headers still work.
      switch(bodyType) {
        case JmsBodyType.Bytes:
          msg = new BytesMessage((IJsJmsBytesMessage)newMsg, newSess);
          break;
        case JmsBodyType.Map:
          msg = new MapMessage((IJsJmsMapMessage)newMsg, newSess);
          break;
        case JmsBodyType.Null:
          msg = new Message(newMsg, newSess);
          break;
        case JmsBodyType.Stream:
          msg = new StreamMessage((IJsJmsStreamMessage)newMsg, newSess);
          break;
        case JmsBodyType.Text:
          msg = new TextMessage((IJsJmsTextMessage)newMsg, newSess);
          break;
        default:
          if (tc.DebugEnabled)
            Tr.Debug(tc, "InboundXMSInstance(): Unknown message type " + 
                     bodyType +" = " + 
                     bodyType.ToString("d"));
          msg = new Message(newMsg, newSess);
          break;
      }
      // Inbound messages are always read only
      Message xmsMsg = (Message)msg;
      // Every inbound message starts with both body and properties read-only, whichever wrapper
      // was built.
      xmsMsg.bodyReadOnly_ = true;
      xmsMsg.propertiesReadOnly_ = true;

      if (tc.DebugEnabled)
        Tr.Debug(tc, "InboundXMSInstance(): Body type = " + bodyType);

      if (tc.EntryEnabled) Tr.Exit(tc, "InboundXMSInstance()");
      return msg;
    }

    /// <summary>
    /// Convert an IMessage to a mutable Message by copying it
    /// </summary>
    internal static Message IMessageToXMSMessage(IMessage message) {
      if (tc.EntryEnabled) Tr.Entry(tc, "IMessageToXMSMessage()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "IMessageToXMSMessage(): message = " + message);
      try {
        Message newMessage = null;
        // Bytes, map, text and stream messages keep their typed copies. Other messages are
        // copied as a base Message, so only headers and properties carry over.
        if (message is IBytesMessage) {
          newMessage = new BytesMessage((IBytesMessage)message);
        } else if (message is IMapMessage) {
          newMessage = new MapMessage((IMapMessage)message);
        } else if (message is ITextMessage) {
          newMessage = new TextMessage((ITextMessage)message);
        } else if (message is IStreamMessage) {
          newMessage = new StreamMessage((IStreamMessage)message);
        } else {
          newMessage = new Message(message);
        }
        if (tc.DebugEnabled)
          Tr.Debug(tc, "IMessageToXMSMessage(): Returns : " + newMessage);
        return newMessage;
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "IMessageToXMSMessage()"); }
    }

    /// <summary>
    /// Wrapper to the bodyReadOnly_ boolean to allow subclasses to set
    /// the value.
    /// </summary>
    protected bool BodyReadOnly {
      get {
        return bodyReadOnly_;
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "BodyReadOnly.set()");
        if (tc.DebugEnabled) Tr.Debug(tc, "BodyReadOnly.set(): Changing bodyReadOnly_ to " + value.ToString());
        bodyReadOnly_ = value;
        if (tc.EntryEnabled) Tr.Exit(tc, "BodyReadOnly.set()");
      }
    }

    // Private methods

    /// <summary>
    /// Return a reference to the object if it was locally stored. Otherwise
    /// retrieve from the message.
    /// </summary>
    private Object GetObjByName(String name) {
      Object obj = null;
      // Read requests go through the same name checks as setters. A reserved JMS name therefore
      // fails here even when reading.
      CheckPropName(name, "GetObjByName");

      // The local-store table wins over every other source.
      if (locallyStoredPropertyValues_ != null &&
          locallyStoredPropertyValues_.ContainsKey(name)) {
        obj = locallyStoredPropertyValues_[name];
      }
      else if( name.StartsWith( "JMSX" ) ) {
        if (name == "JMSXDeliveryCount") {
          int deliveryCount = msg_.JmsXDeliveryCount;
          // A delivery count of 0 is reported as absent (null), not as 0.
          if (deliveryCount == 0)
            obj = null;
          else
            obj = deliveryCount;
        }
        else if (name == "JMSXAppID") {
          obj = msg_.JmsXAppId;
        }
        else if ("JMSXUserID" == name) {
          obj = msg_.ApiUserId;
        }
        else {
          // Delegate the other JMSX* properties the impl object.
          obj = msg_.GetObjectProperty(name);
        }
      }
      else if (name.StartsWith("JMS_IBM")) {
        // Report and feedback options are rebuilt from the message's report fields, not read as
        // plain properties.
        if (name.StartsWith("JMS_IBM_Report") ||
                 name.StartsWith("JMS_IBM_Feedback")) {
          obj = ReportMessageConverter.GetReportOption(name, msg_);
        }
        else if (name == "JMS_IBM_ExceptionReason") {
          obj = msg_.ExceptionReason;
        }
        else if (name == "JMS_IBM_ExceptionTimestamp") {
          obj = msg_.ExceptionTimestamp;
        }
        else if (name == "JMS_IBM_ExceptionMessage") {
          obj = msg_.ExceptionMessage;
        }
        else if (name == "JMS_IBM_ExceptionProblemDestination") {
          obj = msg_.ExceptionProblemDestination;
        }
        else if (name == "JMS_IBM_System_MessageID") {
          obj = msg_.SystemMessageId;
        }
        // Delegate the other JMS_IBM properties to the impl object.
        else {
          obj = msg_.GetObjectProperty(name);
          // Search message for JMS_IBM_MsgType
          if (obj == null && name == "JMS_IBM_MsgType") {
            obj = ReportMessageConverter.GetReportOption(name, msg_);
          }
        }
        // Search application properties if not found above
        if (obj == null) {
          obj = msg_.GetObjectProperty(name);
        }
      }
      else {
        // Delegate the other properties to the impl object.
        obj = msg_.GetObjectProperty(name);
      }
      return obj;
    }  // GetObjByName()

    /// <summary>
    /// In addition to standard checks on the validity of a property name, applies JMS-specific
    /// checks, in particular disallowing the setting of properties with names beginning with JMS.
    /// </summary>
    protected void CheckPropName(String name, Object value, String callingMethodName) {
      bool nullName = (name == null);
      // A null name raises ArgumentNullException and an empty name raises ArgumentException. Both
      // use the same message key, with "null" or "\"\"" as the insert.
      if (nullName || name.Equals("")) {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "CheckPropName(): Invalid field name: " + name + " as parameter to " + callingMethodName);
        throw XMSErrUtils.NewException((nullName ? typeof(ArgumentNullException) : typeof(ArgumentException)),
                                         "INVALID_PROPNAME_CWSIA0112",
                                         new Object[] { nullName ? "null" : "\"\"" },
                                         null,
                                         this,
                                         tc,
                                         null);
      }
      CheckSettablePropertyName(name, (value == null) ? typeof(Object) : value.GetType());
    }

    /// <summary>
    /// Method to check the type of a message property is a valid one to set.
    /// </summary>
    private void CheckSettablePropertyName(String propertyName, Type propType) {
      if (tc.EntryEnabled) Tr.Entry(tc, "CheckSettablePropertyName()");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "CheckSettablePropertyName(): Params: " + propertyName + " " + propType.Name);

      try {
        // Ensure the propertyName is specified in Java Syntax
        if (!xmsPropertyNames_.ContainsKey(propertyName)) {
          if(propertyName == null || !IsJavaIdentifierStart(propertyName[0]))
            throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                             "INVALID_PROPNAME_CWSIA0112",
                                             new Object[] { propertyName },
                                             null,
                                             this,
                                             tc,
                                             null);
          for(int pos = 0, len = propertyName.Length; pos < len; pos++)
            if (!IsJavaIdentifierPart(propertyName[pos]))
              throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                               "INVALID_PROPNAME_CWSIA0112",
                                               new Object[] { propertyName },
                                               null,
                                               this,
                                               tc,
                                               null);
        }

        // If the name begins with 'JMS' (except for 'JMSX') then we need to receive
        // types that exposed by the API or it's not valid.
        // Of course, if it is a property that is read only then it is not valid either.
        if( propertyName.StartsWith( "JMS" ) ) {
          if (ibmProperties_.ContainsKey(propertyName)) {
            Type expectedType = (Type)ibmProperties_[propertyName];
            // This is a strict Type equality test, with no widening. For example, a long passed
            // for JMS_IBM_MsgType (registered as int) fails here even though the value would fit.
            if (expectedType != propType)
              throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                               "JMS_IBM_INVALID_TYPE_CWSIA0114",
                                               new Object[] { propertyName,
                                                          expectedType.FullName,
                                                          propType.FullName },
                                               null,
                                               this,
                                               tc,
                                               null);
            // Also check it is a valid propety to set
            IBM.XMS.Util.XmsReadOnlyProps props = new IBM.XMS.Util.XmsReadOnlyProps();
            // The read-only test runs only after the type test passes. A read-only name given the
            // wrong type therefore reports the type error, not the read-only error.
            if (props.isPropertyReadOnly(propertyName))
              throw XMSErrUtils.NewException(typeof(XMSException),
                                               "READ_ONLY_PROPNAME_CWSIA0117",
                                               new Object[] { propertyName },
                                               null,
                                               this,
                                               tc,
                                               null);
          } else if (propertyName.StartsWith("JMSX")) {  // All JMSX have been checked for
            // In version 1.0.0 we verify the name against a list this means still
            // can catch spelling mistakes.
            IEnumerator en = XMSFactoryFactoryImpl.GetInstance(connectionType_).MetaData.JMSXPropertyNames;
            bool isJMSXPropertyName = false;
            while (en.MoveNext()) {
              if (((String)en.Current) == propertyName) {
                isJMSXPropertyName = true;
                break;
              }
            }
            if (!isJMSXPropertyName)
              throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                               "RESERVED_PROPNAME_CWSIA0113",
                                               new Object[] { propertyName },
                                               null,
                                               this,
                                               tc,
                                               null);
          } else {
            // Any JMS-prefixed name that is neither a registered IBM property nor a listed JMSX
            // name is reserved and cannot be set.
            throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                             "RESERVED_PROPNAME_CWSIA0113",
                                             new Object[] { propertyName },
                                             null,
                                             this,
                                             tc,
                                             null);
          }
        } // end if starts with JMS (but not JMSX)
      } finally { if (tc.EntryEnabled) Tr.Exit(tc, "CheckSettablePropertyName()"); }
    }

    /// <summary>
    /// Wrapper to set the ReplyToDestination of the JmsMessage.
    /// </summary>
    private Destination ReplyHeader {
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "ReplyHeader.set()");
        if (tc.DebugEnabled) Tr.Debug(tc, "ReplyHeader.set(): value = " + value);
        try {
          if (value != null) {
            // Now update the MQ representation on the
            // message
            msg_.ReplyDiscriminator = value.DestDiscrim;
            // Set the Java byte array into the message
            IList alist = new ArrayList(1);
            alist.Add(value.ConsumerSIDestinationAddress);
            msg_.UncheckedReverseRoutingPath = alist;
            // The reply priority and time to live are copied from the destination. They are set
            // through unchecked setters, so the range checks of the checked setters do not apply.
            int temp = value.Priority;
            msg_.UncheckedReplyPriority = temp;
            msg_.UncheckedReplyTimeToLive = (long)value.TimeToLive;
          } else {
            // Clearing also empties the reverse routing path, so the JMSReplyTo get will find no
            // path.
            msg_.ClearReplyFields();
            msg_.UncheckedReverseRoutingPath = null;
          }
        }
        finally { if (tc.EntryEnabled) Tr.Exit(tc, "ReplyHeader.set()"); }
      }
    }

    /* Update the reply to reliability value as it appears in the message.
     * Note: That the nonpersistent reliability and persistent reliabilities
     * are passed in as arguemnts (rather than passing the connection and retrieving
     * them in here) to avoid repeated lookups in a JNDI name space. 
     */
    internal void UpdateReplyReliability(IBM.XMS.Core.Reliability nonPerReliability, IBM.XMS.Core.Reliability perReliability) {
      if (replyTo_ != null) {
        Destination destValue = replyTo_ as Destination;
        if (destValue != null) {
          int deliveryMode = destValue.DeliveryMode;
          // The destination's delivery mode picks the reply reliability: 2 uses perReliability, 1
          // uses nonPerReliability, and -2 uses None. Any other value leaves the reliability
          // unchanged.
          if (deliveryMode == 2) {
            msg_.UncheckedReplyReliability = perReliability;
          } else if (deliveryMode == 1) {
            msg_.UncheckedReplyReliability = nonPerReliability;            
          } else if (deliveryMode == -2) {
            msg_.UncheckedReplyReliability = IBM.XMS.Core.Reliability.None;
          }
        }
      }
    }

    /// <summary>
    /// Used to return the reply-to header, ensures that it is populated
    /// and not just a native type. Will populate if it is able to.
    /// </summary>
    private void PopulateReplyToFromHeader(Destination tempReplyTo) {
      if (tc.EntryEnabled) Tr.Entry(tc, "PopulateReplyToFromHeader()");

      try {
        // Fetch the values from the message.
        IList reversePath = msg_.ReverseRoutingPath;
        tempReplyTo.ConfigureDestinationFromRoutingPath(reversePath);
        String replyDiscrim = msg_.ReplyDiscriminator;
        // A null discriminator leaves the destination's own value in place.
        if (replyDiscrim != null)
          tempReplyTo.DestDiscrim = replyDiscrim;
        int replyPriority = msg_.ReplyPriority;
        // -1 marks an unset reply priority or time to live. The destination then keeps its own
        // value.
        if (replyPriority != -1) {
          tempReplyTo.Priority = replyPriority;
        }
        long replyTimeToLive = msg_.ReplyTimeToLive;
        if (replyTimeToLive != -1) {
          tempReplyTo.TimeToLive = replyTimeToLive;
        }
      }
      finally { if (tc.EntryEnabled) Tr.Exit(tc, "PopulateReplyToFromHeader()"); }
    }

    /// <summary>
    /// Determine where to store an property by name value pair,
    /// some names are special cased.
    /// </summary>
    private void SetObjByName(String name,
                              Object value) {
      // The same local-store routing as the typed setters, used here for BigInteger and
      // BigDecimalHolder values.
      if (localStorePropertyNames_.Contains(name)) {
        if (locallyStoredPropertyValues_ == null)
          locallyStoredPropertyValues_ = new Hashtable();
        locallyStoredPropertyValues_[name] = value;
      } else {
        // Delegate the setting of properties to the Impl object
        msg_.SetObjectProperty(name, value);
      }
      cachedToString_ = null;
    }

    internal void ClearLocalProperties() {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearLocalProperties()");

      // Drops the client-side values and the local message ID. Reads then fall back to the
      // underlying message.
      if (locallyStoredPropertyValues_ != null)
        locallyStoredPropertyValues_.Clear();
      localJMSMessageID_ = null;
      cachedToString_ = null;

      if (tc.EntryEnabled) Tr.Exit(tc, "ClearLocalProperties()");
    }
  } // end class Message
} // end namespace IBM.XMS.Impl
