using System;
using System.Collections;
using System.Globalization;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ;
using System.Collections.Generic;
namespace IBM.XMS.Client.Impl
{
	///
	/// Summary description for XmsMessageImpl.
	///
	internal class XmsMessageImpl: XmsPropertyContextImpl, IMessage
	{
		#region Class Data

        /// <summary>
        /// Shared trace component for all instances. Every trace call below is guarded by
        /// EntryEnabled or DebugEnabled, so the string building for trace text only happens while
        /// tracing is switched on.
        /// </summary>
        private static readonly TraceComponent   tc = Tr.Register(typeof(XmsMessageImpl),
                                                  "XmsClientImpl",
                                                  "amqmxmsstd.NLS.CWSMQMessages");

        // message types

        internal   const String MESSAGETYPE_NONE        = "jms_none";
        /// <summary>
        /// messageType_ holds one of these strings. In this class only MESSAGETYPE_NONE is ever
        /// assigned, by CreateProviderMessage and by the inbound constructor, and ToString prints
        /// the value as the message class.
        /// </summary>
        internal   const String MESSAGETYPE_TEXT        = "jms_text";
        internal   const String MESSAGETYPE_OBJECT      = "jms_object";
        internal   const String MESSAGETYPE_MAP         = "jms_map";
        internal   const String MESSAGETYPE_STREAM      = "jms_stream";
        internal   const String MESSAGETYPE_BYTES       = "jms_bytes";


		#endregion

		#region private and protected data

		/// <summary>
		/// Null when the message was built from a connection type name, or received without a
		/// session. In that case Acknowledge returns at once and ProviderDestToXmsDest treats the
		/// provider version as Int32.MaxValue.
		/// </summary>
		private  XmsSessionImpl theSession_ = null;

        // True if message new message was created on consumption.
		// The value of this flag is used to determine whether to apply Acknowledge etc + MessageRelease
		private bool gotByConsume_ = false;

		/// <summary>
		/// Set from the session when one exists, otherwise looked up from the client factory for
		/// the connection type. ObtainFactories only performs the lookup while this field is still
		/// null.
		/// </summary>
		internal ProviderMessageFactory providerMessageFactory_ = null;

		/// <summary>
		/// Used by ProviderDestToXmsDest to build queue and topic objects when the reported
		/// provider version is above 6.
		/// </summary>
		protected ProviderXmsFactory providerXmsFactory_ = null;

		/// <summary>
		/// False for locally built messages and true after InboundXmsInstance. CheckBodyWriteable
		/// throws while it is true and CheckBodyReadable throws while it is false, so a local
		/// message's body becomes readable only after SetBodyReadyOnly. ClearBody resets it to
		/// false.
		/// </summary>
		private bool bodyReadOnly_ = false;

		/// <summary>
		/// Guards every property setter through CheckPropertiesWriteable. InboundXmsInstance and
		/// the IsPropertyReadOnly setter can raise it, and ClearProperties lowers it. The header
		/// setters above the property methods never consult it.
		/// </summary>
		private bool propertiesReadOnly_ = false;

		/// <summary>
		/// Maps each accepted provider-specific property name to the exact CLR type its value must
		/// have. It is filled once by the static constructor, and CheckPropName and
		/// CheckSettablePropertyName only read it afterwards.
		/// </summary>
		private static Hashtable JMS_IBM_Props_ = null;

	    // Used by toString for caching
		private string cachedToString_ = null;

		protected String messageType_= null;

		/// <summary>
		/// Every header and property call forwards to this object. If CreateProviderMessage throws
		/// in the session constructor, the failure is traced and recorded and this field is left
		/// null.
		/// </summary>
		internal ProviderMessage providerMessage_;
		/// <summary>
		/// Identifies the client factory used by ObtainFactories and by the lazy JMSX name lookup
		/// in CheckSettablePropertyName.
		/// </summary>
		internal String connectionTypeName_ = null;

		/// <summary>
		/// Per-instance cache of the provider's JMSX name enumerator. It is fetched on first need
		/// and rewound before each search, so one enumerator is reused across calls.
		/// </summary>
		private IEnumerator jmsxPropertyNames;

		#endregion

		#region Class methods

		/// <summary>
		/// Fills JMS_IBM_Props_ exactly once per application domain, before any instance or static
		/// member is used. The 50 entries below match the initial capacity of 50. Hashtable.Add
		/// throws on a duplicate key, so adding a name twice would make the type initializer fail
		/// and leave the class unusable.
		/// </summary>
		static XmsMessageImpl()
		{
			if (tc.EntryEnabled)
				Tr.Entry( tc, "XmsMessageImpl_static-ctor()");
			try
			{
                JMS_IBM_Props_ = new Hashtable(50);
				JMS_IBM_Props_.Add ( "JMS_IBM_Format",              typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MsgType",             typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Feedback",            typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_PutApplType",         typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_Exception",    typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_Expiration",   typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_COA",          typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_COD",          typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_PAN",          typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_NAN",          typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_Pass_Msg_ID",  typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_Pass_Correl_ID",typeof(Int32) );
				JMS_IBM_Props_.Add ( "JMS_IBM_Report_Discard_Msg",  typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_Encoding",            typeof(Int32)  );
				// Typed as String, which is why SetIntProperty converts an int for this name to
				// text: an int such as 500 is stored as the string "500".
				JMS_IBM_Props_.Add ( "JMS_IBM_Character_Set",       typeof(String) );
				// The type check compares exact types, so only SetBooleanProperty, or
				// SetObjectProperty with a bool, can set this name.
				JMS_IBM_Props_.Add ( "JMS_IBM_Last_Msg_In_Group",   typeof(Boolean) );
				JMS_IBM_Props_.Add ( "JMS_IBM_PutDate",             typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_PutTime",             typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_ConnectionID",        typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_ArmCorrelator",       typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_RMCorrelator",        typeof(String) );
				// GetStringProperty and SetStringProperty redirect this name to
				// JMS_IBM_ArmCorrelator, so the value is actually stored and read under that key.
				JMS_IBM_Props_.Add ( "JMS_TOG_ARM_Correlator",      typeof(String) ); // Synonymous with JMS_IBM_ArmCorrelator for .Net runtime
				JMS_IBM_Props_.Add ( "JMS_IBM_Retain",              typeof(Int32)  );

				// The four byte[] entries in this block are exactly the names for which
				// SetObjectProperty accepts a byte[] value.
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Report",          typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_MsgType",        typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Expiry",         typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Feedback",       typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Encoding",       typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_CodedCharSetId", typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Format",         typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Priority",       typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Persistence",    typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_MsgId",          typeof(byte[]) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_CorrelId",       typeof(byte[]) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_BackoutCount",   typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_ReplyToQ",       typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_ReplyToQMgr",    typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_UserIdentifier", typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_AccountingToken",typeof(byte[]) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_ApplIdentityData",typeof(String));
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_PutApplType",    typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_PutApplName",    typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_PutDate",        typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_PutTime",        typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_ApplOriginData", typeof(String) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_GroupId",        typeof(byte[]) );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_MsgSeqNumber",   typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_Offset",         typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_MsgFlags",       typeof(Int32)  );
				JMS_IBM_Props_.Add ( "JMS_IBM_MQMD_OriginalLength", typeof(Int32)  );

			} // try
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit( tc, "XmsMessageImpl_static-ctor()");
			} // finally
		} // XmsMessageImpl

		#endregion

		#region Class Constructors

        /// <summary>
        /// The factories are copied from the session before CreateProviderMessage runs, because
        /// that method reads providerMessageFactory_. A failure to create the provider message is
        /// traced and reported but not rethrown, so the object is still constructed.
        /// </summary>
        public XmsMessageImpl(XmsSessionImpl session): base()
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsMessageImpl_ctor(XmsSession)");

			try
			{
                // Rejecting a null session here comes before any session member is touched below.
                if (session == null)
                    throw XMSErrUtils.NewException(typeof(XMSException), "SESSION_CLOSED_CWSMQ0060", new Object[0], null, this, tc, null);

				providerMessageFactory_ = session.MessageFactory;
				providerXmsFactory_ = session.XmsFactory;

				theSession_ = session;
				gotByConsume_ = false;
				ProviderMessage providerMessage = null;

				// Factories are provider specific, so need to switch on providertype.

				try
				{
					// CreateProviderMessage is virtual, so a subclass override runs here, inside
					// the base constructor and before the subclass constructor body has run. An
					// override therefore cannot rely on fields that the subclass constructor sets.
					providerMessage = CreateProviderMessage(session);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
                        Tr.Exception(tc, e);

                    // The failure is recorded and construction continues, leaving providerMessage_
                    // null.
                    FFDCFilter.WriteFFST("XmsMessageImpl_ctor()", "XJ001002", this, e);
				} // try .. catch

				providerMessage_ = providerMessage;
				connectionTypeName_ = session.ConnectionTypeName;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "XmsMessageImpl_ctor(XmsSession)");
			} // finally
        }


        /// <summary>
        /// Used when there is no session. Both factories come from the client factory registered
        /// for connectionTypeName. Unlike the session constructor, a failure to create the provider
        /// message is rethrown, wrapped in an XMSException.
        /// </summary>
        public XmsMessageImpl(String connectionTypeName)
            : base()
		{

			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsMessageImpl_ctor(connectionTypeName)");
        {
				// Factories are provider specific, so need to switch on providertype.
				providerMessageFactory_  = ((XmsFactoryFactoryImpl) XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName)).ProviderMessageFactory;
				providerXmsFactory_      = ((XmsFactoryFactoryImpl) XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName)).ProviderFactoryFactory.XmsFactory;

				theSession_ = null;
				gotByConsume_ = false;
				ProviderMessage providerMessage = null;

					try
					{
						// With no session, CreateProviderMessage asks the factory for a message
						// with a null provider session.
						providerMessage = CreateProviderMessage(null);
					}
					catch (Exception e)
					{
						if (tc.DebugEnabled)
                            Tr.Exception(tc, e);

                        // The original exception is passed both as an insert and as the inner
                        // exception of the XMSException.
                        throw XMSErrUtils.NewException(typeof(XMSException), "XJ001002", new Object[] { "Exception", e }, e);
                    }
					finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "XmsMessageImpl_ctor(connectionTypeName)");
					} // finally

				providerMessage_ = providerMessage;
					connectionTypeName_ = connectionTypeName;
		}
		} // XmsMessageImpl_ctor()


		/// <summary>
		/// Wraps a provider message that already exists, as InboundXmsInstance does for received
		/// messages. It does not set the read-only flags itself; InboundXmsInstance sets them after
		/// construction.
		/// </summary>
		public XmsMessageImpl(ProviderMessage providerMessage,
							  XmsSessionImpl   newSess,
							  String           connectionTypeName)
            : base()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "XmsMessageImpl_ctor(ProviderMessage,XmsSessionImpl,String)");

			connectionTypeName_ = connectionTypeName;

			if (newSess != null)
			{
				// Since we have a session use it to obtain the factories.
				providerMessageFactory_ = newSess.MessageFactory;
				providerXmsFactory_     = newSess.XmsFactory;
			}
			else
			{
				// Without a session, the factories come from the connection type; ObtainFactories
				// throws an XMSException if that lookup fails.
				ObtainFactories(connectionTypeName_);
			} // if ()

			this.providerMessage_ = providerMessage;
			this.theSession_ = newSess;
			// Marking the message as consumed makes Acknowledge commit even when the session is
			// not in client-acknowledge mode.
			gotByConsume_ = true;
			this.messageType_ = MESSAGETYPE_NONE;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "XmsMessageImpl_ctor(ProviderMessage,XmsSessionImpl,String)");
		} // XmsMessageImpl_ctor()


		/// <summary>
		/// Chains to the session constructor, so a fresh provider message is created first; then
		/// correlation ID, type, reply-to and all properties are copied from the foreign message.
		/// The header setters bypass the property read-only check, while each property goes through
		/// the full SetObjectProperty validation.
		/// </summary>
		internal XmsMessageImpl(XmsSessionImpl session, IMessage message)
			: this(session)
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "XmsMessageImpl_ctor(XmsSessionImpl,IMessage)");

			try
			{
				// Set Headers - done directly, as properties may be read-only
					JMSCorrelationID = message.JMSCorrelationID;
					// Message ID, Timestamp, Dest, DeliveryMode, Priority, Expiry set by send/publish
					// Timestamp & Redelivered set by Consumer
					JMSType = message.JMSType;

					theSession_ = session;
					gotByConsume_ = false;

					// A destination of this implementation is rebuilt through CreateDestination so
					// its attributes are copied. Any other IDestination is handed to the
					// JMSReplyTo setter, which rebuilds it from its name alone.
					IDestination tempDest = message.JMSReplyTo;
					if (tempDest is XmsDestinationImpl)
						tempDest = CreateDestination((XmsDestinationImpl)tempDest);
					JMSReplyTo = tempDest;

					// Set Properties
					System.Collections.IEnumerator props = message.PropertyNames;

					// A property that fails validation is traced and skipped so the copy
					// continues. For example, an Int64 value under JMS_IBM_Feedback fails the
					// exact Int32 type check and is dropped.
					while (props != null && props.MoveNext())
					{
						String propName = (String)props.Current;
						Object propValue = message.GetObjectProperty(propName);
						try
						{
							SetObjectProperty(propName, propValue);
						}
						catch (Exception e)
						{
							if (tc.DebugEnabled)
                                Tr.Exception(tc, e);
                        }
				} // while()
			}
			finally
				{
					if (tc.EntryEnabled)
					Tr.Exit(tc, "XmsMessageImpl_ctor(XmsSession,IMessage)");
				} // finally
		} // XmsMessageImpl_ctor()


        #endregion

        #region Public Methods

        /// <summary>
        /// The header accessors from here to JMSPriority, except JMSReplyTo and JMSDestination,
        /// pass values straight to providerMessage_ without any validation or read-only check.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public string JMSMessageID
        {
            get
            {
                return providerMessage_.JMSMessageID;
            }
            set
            {
                providerMessage_.JMSMessageID = value;
            }
        }

        [CLSCompliantAttribute(false)]
        public long JMSTimestamp
        {
            get
            {
                return providerMessage_.JMSTimestamp;
            }
            set
            {
                providerMessage_.JMSTimestamp = value;
            }
        }

        [CLSCompliantAttribute(false)]
        public byte[] JMSCorrelationIDAsBytes
        {
            get
            {
                return providerMessage_.JMSCorrelationIDAsBytes;
            }
            set
            {
                providerMessage_.JMSCorrelationIDAsBytes = value;
            }
        }

        [CLSCompliantAttribute(false)]
        public string JMSCorrelationID
        {
            get
            {
                return providerMessage_.JMSCorrelationID;
            }
            set
            {
                providerMessage_.JMSCorrelationID = value;
            } // set
        } // JMSCorrelationID


        /// <summary>
        /// Stored on the provider message as a URI string and converted back on every get, so each
        /// read returns a new destination object. A null or empty string reads as null.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public IDestination JMSReplyTo
        {
            get
            {
                IDestination dest = null;
                string strDest = providerMessage_.JMSReplyToAsString;
                if (strDest != null && strDest.Length > 0)
                {
                    dest = ProviderDestToXmsDest(strDest);
                }
                return dest;
            }
            set
            {

                // Null clears the stored string. A destination of this implementation contributes
                // its provider destination's URI. Any other IDestination is rebuilt from its Name
                // only, so attributes it carries beyond the name are not kept.
                if (value == null)
                {
                    providerMessage_.JMSReplyToAsString = null;
                }
                else if (value is XmsDestinationImpl)
                {
                    XmsDestinationImpl dest = (XmsDestinationImpl)value;
                    providerMessage_.JMSReplyToAsString = dest.GetProviderDestination().ToURI();
                }
                else if (value != null)
                {
                    //value is given by the client, so compile it into a new
                    // XMSImpl object

                    var replyDest = new XmsDestinationImpl(value.Name);
                    providerMessage_.JMSReplyToAsString = replyDest.GetProviderDestination().ToURI();
                }
                else
                {
                    throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "XMSCC0003", new Object[] { value }, null, null, tc);
                }
            } // set
        } // JMSReplyTo

        /// <summary>
        /// Same storage and conversion scheme as JMSReplyTo: a URI string on the provider message,
        /// rebuilt into a new destination object on each get.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public IDestination JMSDestination
        {
            get
            {
                IDestination dest = null;
                string strDest = providerMessage_.JMSDestinationAsString;
                if (strDest != null && strDest.Length > 0)
                {
                    dest = ProviderDestToXmsDest(strDest);
                }
                return dest;
            }
            set
            {
                // The three branches mirror the JMSReplyTo setter: null clears, a destination of
                // this implementation gives its URI, and any other destination is rebuilt from its
                // Name.
                if (value == null)
                {
                    providerMessage_.JMSDestinationAsString = null;
                }
                else if (value is XmsDestinationImpl)
                {
                    XmsDestinationImpl dest = (XmsDestinationImpl)value;
                    providerMessage_.JMSDestinationAsString = dest.GetProviderDestination().ToURI();
                }
                else if (value != null)
                {
                    //value is given by the client, so compile it into a new
                    // XMSImpl object

                    var newDest = new XmsDestinationImpl(value.Name);
                    providerMessage_.JMSDestinationAsString = newDest.GetProviderDestination().ToURI();
                }
                else
                {
                    throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "XMSCC0003", new Object[] { value }, null, null, tc);
                }
            } // set
        } // JMSDestination

        [CLSCompliantAttribute(false)]
        public DeliveryMode JMSDeliveryMode
        {
            get
            {
                return providerMessage_.JMSDeliveryMode;
            }
            set
            {
                providerMessage_.JMSDeliveryMode = value;
            }
        }


        [CLSCompliantAttribute(false)]
        public bool JMSRedelivered
        {
            get
            {
                return providerMessage_.JMSRedelivered;
            }
            set
            {
                providerMessage_.JMSRedelivered = value;
            }
        }

        [CLSCompliantAttribute(false)]
        public string JMSType
        {
            get
            {
                return providerMessage_.JMSType;
            }
            set
            {
                providerMessage_.JMSType = value;
            }
        }


        [CLSCompliantAttribute(false)]
        public long JMSExpiration
        {
            get
            {
                return providerMessage_.JMSExpiration;
            }
            set
            {
                providerMessage_.JMSExpiration = value;
            }
        }

        [CLSCompliantAttribute(false)]
        public int JMSPriority
        {
            get
            {
                return providerMessage_.JMSPriority;
            }
            set
            {
                providerMessage_.JMSPriority = value;
            }
        }

        /// <summary>
        /// Clears the provider's properties and makes them writable again. The body and its
        /// read-only flag are left as they are.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public void ClearProperties()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ClearProperties()");

            try
            {
                providerMessage_.ClearProperties();
                propertiesReadOnly_ = false;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ClearProperties()");
            }
        } // ClearProperties()


        /// <summary>
        /// Lets other internal code read or force the property read-only state without clearing
        /// anything.
        /// </summary>
        internal bool IsPropertyReadOnly
        {
            get
            {
                return propertiesReadOnly_;
            }
            set
            {
                propertiesReadOnly_ = value;
            }
        }

        /// <summary>
        /// The answer comes entirely from the provider message; no alias such as the ARM correlator
        /// name is applied here.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override bool PropertyExists(String name)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "PropertyExists(String)");

            bool status = providerMessage_.PropertyExists(name);

            if (tc.DebugEnabled) Tr.Debug(tc, "PropertyExists(String name), Values = " + status);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "PropertyExists(String)");

            return status;
        }

        /// <summary>
        /// Does nothing without a session or in a transacted session. It first checks that the
        /// session is open and that the call is allowed in the current usage mode. In
        /// client-acknowledge mode, or for a consumed message, it calls the session's
        /// CommitTransaction rather than acting on this message alone.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public void Acknowledge()
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Acknowledge()");
			try
			{
                if (theSession_ == null)
                    return;

				theSession_.CheckNotClosed();
				theSession_.CheckSynchronousUsage("Acknowledge");

				// If session is transacted, ignore the operation
                if (theSession_.Transacted)
                    return;

                // A commit is only needed in client-ack mode, or when the message
				// was obtained by a consumer; in all other cases there is no need
				// to explicitly ack individual messages so we can just ignore this call.
				if ((theSession_.AcknowledgeMode == AcknowledgeMode.ClientAcknowledge)
					|| gotByConsume_)
				{
					// Holding the session sync lock keeps the commit from interleaving with other
					// code that takes the same lock.
					lock (theSession_.SessionSyncLock)
					{
						theSession_.CommitTransaction();
					}
				} // if
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Acknowledge()");
			} //finally
        }

        /// <summary>
        /// Virtual so subclasses can also empty their own body state. Resetting the flag makes the
        /// body writable again, so CheckBodyWriteable stops throwing.
        /// </summary>
        [CLSCompliantAttribute(false)]
		public virtual void ClearBody()
		{ // IMessage
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ClearBody()");

			try
			{
                providerMessage_.ClearBody();
				bodyReadOnly_ = false;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ClearBody()");
			}
		} // ClearBody()


        /// <summary>
        /// The typed getters share one pattern. The raw value comes from GetObjectProperty, and a
        /// null value raises XMSCC0084 unless IsDefaultProperty(name) is true; otherwise the value,
        /// null included, goes to the matching inherited Parse method for conversion.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override bool GetBooleanProperty(String name)
        {
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetBooleanProperty(String)");

		    bool result = false;
		    try
            { 
			    Object value = GetObjectProperty(name);
			    if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                // ParseBoolean also receives the property name, so conversion errors can report
                // which property failed.
                result = ParseBoolean(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetBooleanProperty(String)");
            }
		    return result;
		}

    	[CLSCompliantAttribute(false)]
        public override byte GetByteProperty(String name)
        {

            // Same fetch-check-parse pattern as GetBooleanProperty, with ParseByte doing the
            // conversion.
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetByteProperty(String)");

		    byte result;
		    try
            { 
			    Object value = GetObjectProperty(name);
			    if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                result = ParseByte(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetByteProperty(String)");
            }
            return result;
		}

    	[CLSCompliantAttribute(false)]
        public override short GetShortProperty(String name)
        {
            // Same fetch-check-parse pattern, converting with ParseInt16.
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetShortProperty(String)");

		    short result;
		    try
            { 
			    Object value = GetObjectProperty(name);
			    if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                result = ParseInt16(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetShortProperty(String)");
            }
            return result;

		}

    	[CLSCompliantAttribute(false)]
        public override int GetIntProperty(String name)
        {
            // Same fetch-check-parse pattern, converting with ParseInt32.
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetIntProperty(String)");

		    int result;
		    try
            { 
			    Object value = GetObjectProperty(name);
			    if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                result = ParseInt32(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetIntProperty(String)");
            }
            return result;
		}

        [CLSCompliantAttribute(false)]
        public override long GetLongProperty(String name)
        {
            // Same fetch-check-parse pattern, converting with ParseInt64.
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetLongProperty(String)");

            long result;

			try
            { 
			    Object value = GetObjectProperty(name);
			    if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                result = ParseInt64(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetLongProperty(String)");
            }
            return result;
		}

        [CLSCompliantAttribute(false)]
        public override float GetFloatProperty(String name)
        {
            // Same fetch-check-parse pattern, converting with ParseSingle.
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetFloatProperty(String)");

		    float result;
		    try
            { 
			    Object value = GetObjectProperty(name);
			    if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                result = ParseSingle(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetFloatProperty(String)");
            }
            return result;
		}

        [CLSCompliantAttribute(false)]
        public override double GetDoubleProperty(String name)
        {
            // Same fetch-check-parse pattern, converting with ParseDouble.
            if (tc.EntryEnabled)
				Tr.Entry(tc, "GetDoubleProperty(String)");

		    double result;
		    try
            { 
				Object value = GetObjectProperty(name);
				if (value == null && (!IsDefaultProperty(name)))
                {
				    throw ExceptionHelper.Create(typeof(NullReferenceException), "XMSCC0084", new Object[] {name}, tc.NLSHelper);
                }
                result = ParseDouble(value, name);
            }
            finally
            {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetDoubleProperty(String)");
            }
		    return result;
		}

        /// <summary>
        /// Unlike the other typed getters there is no null check: a missing property returns null.
        /// A non-string value is converted with ToString, so an Int32 of 5 gives "5" and a byte[]
        /// gives its type name rather than its contents.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override string GetStringProperty(String name)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetStringProperty(name)");

		    string result = null;
		    try
            { 

				Object value = null;
				// Reads under JMS_IBM_ArmCorrelator, the key SetStringProperty writes for this
				// name. Checking name for null first avoids calling Equals on null.
				if ((name != null) &&
				    name.Equals("JMS_TOG_ARM_Correlator"))
				{
					value = GetObjectProperty("JMS_IBM_ArmCorrelator");
				}
				else
				{
					value = GetObjectProperty(name);
				}

				if (value is String || value == null)
				{
					result = (String)value;
				}
				else
				{

                    result = value.ToString();
                }
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetStringProperty(name)");
			} //finally
            return result;
		}

        /// <summary>
        /// A direct lookup on the provider message with no alias handling, so asking for
        /// JMS_TOG_ARM_Correlator here does not redirect to JMS_IBM_ArmCorrelator.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override object GetObjectProperty(String name)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetObjectProperty(name)");

			try
			{
				return providerMessage_.GetObjectProperty(name);
			}
			finally

			{
                if (tc.EntryEnabled)
					Tr.Exit(tc, "GetObjectProperty(name)");
			} //finally
		} // GetObjectProperty()


		// NB : Any sub-classes need to override this method
		[CLSCompliantAttribute(false)]
		public override IEnumerator PropertyNames
		{
			// ToString and the copying constructor both walk this enumerator, so a subclass
			// override changes which properties they see.
			get
			{
				return providerMessage_.PropertyNames;
			}
		}

		/// <summary>
		/// The order of checks matters. Writability is checked first, then CheckPropName throws on
		/// a null or empty name before anything dereferences it, and only then is the name checked
		/// against reserved names using the value's runtime type. A null value is checked as
		/// Object, so SetStringProperty("JMS_IBM_Format", null) fails with a type conversion error
		/// because the table expects String.
		/// </summary>
		private void ValidatePropertyAndName(String property, String name, Object value)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ValidatePropertyAndName(String,String,Object)");

			CheckPropertiesWriteable(property);
			CheckPropName(name, property);
        	CheckSettablePropertyName(name, (value==null?typeof(Object):value.GetType()));

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ValidatePropertyAndName(String,String,Object)");
		} // ValidatePropertyAndName

        /// <summary>
        /// The boxed Boolean's runtime type is checked against the table, so
        /// JMS_IBM_Last_Msg_In_Group is the only table name this setter can write.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetBooleanProperty(String name, Boolean val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetBooleanProperty(name,Boolean)");

			ValidatePropertyAndName("SetBooleanProperty", name, val);

            providerMessage_.SetObjectProperty(name, val);

            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetBooleanProperty(name,Boolean)");
		}

        /// <summary>
        /// No table entry is typed Byte, so any JMS_IBM_ table name given here fails the type
        /// check; other names are stored as a Byte.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetByteProperty(String name, Byte val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetByteProperty(name,Byte)");

			ValidatePropertyAndName("SetByteProperty", name, val );

            providerMessage_.SetObjectProperty(name, val);

            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetByteProperty(name,Byte)");

		} // SetByteProperty

        /// <summary>
        /// No table entry is Int16, so table names are rejected here, as with SetByteProperty.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetShortProperty(String name, Int16 val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetShortProperty(name,Int16)");

			ValidatePropertyAndName("SetShortProperty", name, val);

            providerMessage_.SetObjectProperty(name, val);
            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetShortProperty(name,Int16)");
		} // SetShortProperty

        /// <summary>
        /// The checks run one by one here instead of through ValidatePropertyAndName, so the
        /// character-set name can be diverted before the type check would reject an Int32 for a
        /// String entry.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetIntProperty(String name, Int32 val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetIntProperty(name,In32)");


			// Can not call ValidatePropertyAndName for Int32, because the
			// JMS_IBM_ character set property must be stored through
			// SetStringProperty instead.

			CheckPropertiesWriteable("SetIntProperty");
			CheckPropName(name, "SetIntProperty");

			// CheckPropName has already ruled out a null name, so calling Equals on it is safe.
			if (name.Equals("JMS_IBM_Character_Set"))
			{ // The character set property should be stored as a string value
                // SetStringProperty validates again, and a String then matches the table type for
                // this name.
                SetStringProperty(name, val.ToString());

                if (tc.EntryEnabled)
					Tr.Exit(tc, "SetIntProperty(name,In32)");
                return;
			}

			// For every other name an Int32 must match the table exactly; for example,
			// JMS_IBM_Format, which is typed String, is rejected.
			CheckSettablePropertyName(name, val.GetType());
            providerMessage_.SetObjectProperty(name, val);
            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetIntProperty(name,In32)");
		} // SetIntProperty


        /// <summary>
        /// Int64 appears in no table entry, so table names are rejected here as well.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetLongProperty(String name, Int64 val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetLongProperty(name,Int64)");

			ValidatePropertyAndName("SetLongProperty", name, val);
            providerMessage_.SetObjectProperty(name, val);
            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetLongProperty(name,Int64)");
		} // SetLongProperty

        /// <summary>
        /// Single appears in no table entry, so only names outside the table can be set here.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetFloatProperty(String name, Single val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetFloatProperty(name,Single)");

			ValidatePropertyAndName("SetFloatProperty", name, val);

            providerMessage_.SetObjectProperty(name, val);
            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetFloatProperty(name,Single)");
		} // SetFloatProperty

        /// <summary>
        /// Double appears in no table entry, so only names outside the table can be set here.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetDoubleProperty(String name, Double val)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetDoubleProperty(name,Double)");

			ValidatePropertyAndName("SetDoubleProperty", name, val);

            providerMessage_.SetObjectProperty(name, val);
            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetDoubleProperty(name,Double)");
		} // SetDoubleProperty

        /// <summary>
        /// Validation runs against the name as given, and JMS_TOG_ARM_Correlator is in the table as
        /// String, so it passes. The value is then stored under JMS_IBM_ArmCorrelator, where
        /// GetStringProperty reads it.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetStringProperty(String name, String value)
        {
            if (tc.EntryEnabled)
				Tr.Entry(tc, "SetStringProperty(name, val)");

			ValidatePropertyAndName("SetStringProperty", name, value);

			if (name.Equals("JMS_TOG_ARM_Correlator"))
			{
				providerMessage_.SetObjectProperty("JMS_IBM_ArmCorrelator", value);
			}
			else
			{
                providerMessage_.SetObjectProperty(name, value);
            } // if-else


            if (tc.EntryEnabled)
				Tr.Exit(tc, "SetStringProperty(name, val)");
		} // SetStringProperty


        /// <summary>
        /// Accepts any value type that passes validation, and then enforces the type whitelist
        /// below. char and decimal appear in no table entry, so they can only be stored under names
        /// outside the JMS-reserved space.
        /// </summary>
        [CLSCompliantAttribute(false)]
        public override void SetObjectProperty(String name, Object value)
        {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetObjectProperty(name,value)");

            try
            {

			ValidatePropertyAndName("SetObjectProperty", name, value );

			// Null, the values the typed setters store (bool, byte, short, int, long, float, double,
			// string), char and decimal are stored directly. A byte[] is accepted only for the four
			// MQMD id and token names below. Every other value type ends in XMSCC0039. Validation
			// has already run, so name and read-only errors take priority over this type check.
			if ( ((value == null) || (value is bool) || (value is Decimal) || (value is string) ||
				(value is byte) || (value is short) || (value is int) || (value is long) ||
				(value is float) || (value is double) || (value is char)))
			{
				providerMessage_.SetObjectProperty(name, value);
					return;
				}
			else if (value is byte[])
			{
				// A byte[] under any other name reaches the throw below. For example, a byte[]
				// stored as "payload" passes name validation, since the name does not start with
				// JMS, and then fails here.
				if (name.Equals(("JMS_IBM_MQMD_MsgId")) ||
					name.Equals(("JMS_IBM_MQMD_CorrelId")) ||
					name.Equals(("JMS_IBM_MQMD_AccountingToken")) ||
					name.Equals(("JMS_IBM_MQMD_GroupId")))
				{
					providerMessage_.SetObjectProperty(name, value);
					return;
				} // if
			} // if ()

				throw XMSErrUtils.NewException(typeof(XMSException), "XMSCC0039",
					new Object[] { name, value }, null);

			} // try
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SetObjectProperty(name,obj)");
			} // finally
		} // SetObjectProperty


        #endregion

        #region Methods


		/// <summary>
		/// Internal and virtual access to the wrapped provider message, used by code that works
		/// with the provider layer directly.
		/// </summary>
		internal virtual ProviderMessage ProviderMessage
		{
			get
			{
				return providerMessage_;
			} // get
		} // GetProviderMessage


		internal override bool IsMessageProperty
		{
			get
			{
				return true;
			} // get
		} // ProviderMessage


		/// <summary>
		/// Lets subclasses test the body mode without triggering the exceptions thrown by the Check
		/// methods.
		/// </summary>
		protected bool IsBodyReadOnly
		{
			get
			{
				return bodyReadOnly_;
			} // get
		} // IsBodyReadOnly


		/// <summary>
		/// Exposes the connection type name to subclasses.
		/// </summary>
		protected string GetConnectionTypeName
		{
			get
			{
				return connectionTypeName_;
			} // get
		} // GetConnectionTypeName

		/// <summary>
		/// The text is built once and cached. Nothing in this class clears the cache, so later
		/// header or property changes do not show in the result.
		/// </summary>
		[CLSCompliantAttribute(false)]
		public override String ToString()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ToString()");

			try
			{
			if (cachedToString_ == null)
				try
				{
					// Setting the marker first means a nested ToString call during the build
					// returns the marker instead of starting another build.
					cachedToString_ = "TO_STRING_IN_PROGRESS";

					var buf = new System.Text.StringBuilder(512);

					buf.Append("\n  JMSMessage class: " + messageType_);
					buf.Append("\n  JMSType:          " + this.JMSType);
					buf.Append("\n  JMSDeliveryMode:  " + this.JMSDeliveryMode.ToString());
					buf.Append("\n  JMSExpiration:    " + this.JMSExpiration.ToString());
					buf.Append("\n  JMSPriority:      " + this.JMSPriority.ToString());
					buf.Append("\n  JMSMessageID:     " + this.JMSMessageID);
					buf.Append("\n  JMSTimestamp:     " + this.JMSTimestamp.ToString());
					buf.Append("\n  JMSCorrelationID: " + this.JMSCorrelationID);

					buf.Append("\n  JMSDestination:   ");
					// The destination getters can throw for a malformed stored string, so each is
					// wrapped and prints <ERROR> rather than failing the whole dump.
					try
					{
						if (this.JMSDestination != null)
							buf.Append(this.JMSDestination);
					}
					catch (Exception)
					{
						buf.Append("<ERROR>");
					}

					buf.Append("\n  JMSReplyTo:       ");
					try
					{
						if (this.JMSReplyTo != null)
							buf.Append(this.JMSReplyTo);
					}
					catch (Exception)
					{
						buf.Append("<ERROR>");
					}

					buf.Append("\n  JMSRedelivered:   " + this.JMSRedelivered.ToString());

					// Property names are copied out and sorted with the default string comparison
					// so the output order is stable. Each value is appended through string
					// concatenation, so a null value prints as empty.
					var propertyNames = this.PropertyNames;
				var a = new ArrayList();
				{
						while (propertyNames.MoveNext())
                            a.Add(propertyNames.Current);
				}
				a.Sort();
					IEnumerator enumKeys = a.GetEnumerator();

					while (enumKeys.MoveNext())
					{
						string key = (string)enumKeys.Current;
						buf.Append("\n    " + key + ": " + GetObjectProperty(key));
					}

					// An XMSException raised during the build is caught below, which leaves the
					// marker in the cache.
					this.cachedToString_ = buf.ToString();
				}
				catch (XMSException)
				{
				}

			return cachedToString_;
			} // try
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ToString()");
			} // finally
		}

		/// <summary>
		/// Virtual hook called from the session and connection-type constructors; subclasses
		/// override it to create their own provider message type. The base version marks the
		/// message as untyped and passes the session's provider session, or null, to the factory.
		/// </summary>
		protected virtual ProviderMessage CreateProviderMessage(XmsSessionImpl session)
		{ // ProviderMessage
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateProviderMessage(session)");

			this.messageType_ = MESSAGETYPE_NONE;
			try
			{
			if (session != null)
					// Factories are provider specific, so need to switch on providertype.
                    return providerMessageFactory_.CreateMessage(session.ProviderSession);

				return providerMessageFactory_.CreateMessage(null);
			} // try
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateProviderMessage(session)");
			} // finally
		} // CreateProviderMessage()


		/// <summary>
		/// Subclasses call this before changing the body, naming the calling method for the error
		/// text.
		/// </summary>
		protected void CheckBodyWriteable(String callingMethodName)
		{
			if (bodyReadOnly_)
			{
				throw XMSErrUtils.NewException(typeof(MessageNotWriteableException), "READ_ONLY_MESSAGE_BODY_CWSMQ0144",
					new Object[] { callingMethodName }, null, this, tc );
			} // if
		} // CheckBodyWriteable


		/// <summary>
		/// The body counts as readable only once it has been made read-only, by InboundXmsInstance
		/// or SetBodyReadyOnly. Until then every read is refused with MessageNotReadableException.
		/// </summary>
		protected void CheckBodyReadable(String callingMethodName)
		{
			if (!bodyReadOnly_)
			{
				throw XMSErrUtils.NewException(typeof(MessageNotReadableException), "WRITE_ONLY_MESSAGE_BODY_CWSMQ0107",
					new Object[] { callingMethodName }, null, this, tc );
			} // if

		} // CheckBodyReadable


		/// <summary>
		/// Called first by every property setter, so a read-only message rejects even invalid names
		/// with this error rather than a name error.
		/// </summary>
		private void CheckPropertiesWriteable(String callingMethodName)
		{
			if (propertiesReadOnly_)
			{
				throw XMSErrUtils.NewException(typeof(XMSException), "XMSCC0045",
					new Object[] { callingMethodName }, null, this, tc );
			} // if

		} // CheckPropertiesWriteable


		/// <summary>
		/// Picks the wrapper subclass from the provider message's runtime type, tested in the order
		/// bytes, map, stream, text, object. Anything else gets the base wrapper, including a null
		/// message, since null matches none of the type tests. The result always has its body and
		/// properties read-only.
		/// </summary>
		internal static IMessage InboundXmsInstance(ProviderMessage providerMessage, XmsSessionImpl newSess, string connectionTypeName)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "InboundXmsInstance(providerMessage,newSess,connectionTypeName)");

			XmsMessageImpl returnValue = null;
			try
			{
				if (providerMessage is ProviderBytesMessage)
				{
					returnValue = new XmsBytesMessageImpl((ProviderBytesMessage) providerMessage, newSess, connectionTypeName);
				} // if
				else if (providerMessage is ProviderMapMessage)
				{
					returnValue = new XmsMapMessageImpl((ProviderMapMessage) providerMessage, newSess, connectionTypeName);
				} // if
				else if (providerMessage is ProviderStreamMessage)
				{
					returnValue = new XmsStreamMessageImpl((ProviderStreamMessage) providerMessage, newSess, connectionTypeName);
				} // if
				else if (providerMessage is ProviderTextMessage)
				{
					returnValue = new XmsTextMessageImpl((ProviderTextMessage) providerMessage, newSess, connectionTypeName);
				} // if
				else if (providerMessage is ProviderObjectMessage)
				{
					returnValue = new XmsObjectMessageImpl((ProviderObjectMessage) providerMessage, newSess, connectionTypeName);
				} // if
				else
				{
					returnValue = new XmsMessageImpl(providerMessage, newSess ,connectionTypeName);
				} // if ..else if

				// Mark message as read-only
				returnValue.bodyReadOnly_ = true;
				// Application code can make them writable again only through ClearBody and
				// ClearProperties, which also empty the body or the properties.
				returnValue.propertiesReadOnly_ = true;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "InboundXmsInstance(providerMessage,newSess,connectionTypeName)");
			} // finally
			return returnValue;
		} // InboundXmsInstance()


		/// <summary>
		/// Converts a message from another implementation by testing its interfaces in the order
		/// bytes, map, stream, text. Any other non-null message is copied as a plain message with
		/// headers and properties only, and null gives null.
		/// </summary>
		internal static XmsMessageImpl MessageToXmsMessageImpl(XmsSessionImpl session, IMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "MessageToXmsMessageImpl(session, message)");

			XmsMessageImpl tempDest = null;
			try
			{
				if (message is IBytesMessage)
				{
					tempDest = new XmsBytesMessageImpl(session, (IBytesMessage) message);
				} // if
				else if (message is IMapMessage)
				{
					tempDest = new XmsMapMessageImpl(session, (IMapMessage) message);
				} // if
				else if (message is IStreamMessage)
				{
					tempDest = new XmsStreamMessageImpl(session, (IStreamMessage) message);
				} // if
				else if (message is ITextMessage)
				{
					tempDest = new XmsTextMessageImpl(session, (ITextMessage) message);
				} // if
				else if (message != null)
				{
					tempDest = new XmsMessageImpl(session, message);
				} // if ..else if
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "MessageToXmsMessageImpl(session, message)");
			} // finally

			return tempDest;
		} // MessageToXmsMessageImpl()

		// These next few methods are protected to allow sub-classes to access
		// them

		protected void SetBodyReadyOnly()
		{
			// Subclasses call this to switch the body into read mode, after which
			// CheckBodyReadable passes and CheckBodyWriteable throws.
			this.bodyReadOnly_ = true;
		} // SetBodyReadyOnly()


		/// <summary>
		/// Null or empty names throw first, as ArgumentNullException or ArgumentException. Names in
		/// JMS_IBM_Props_ pass without a syntax check. Every other name must follow identifier
		/// rules: for example, "order_id$2" passes, "9lives" fails on its first character, and
		/// "my-prop" fails at the hyphen.
		/// </summary>
		protected void CheckPropName(String name, String callingMethodName)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckPropName(name,callingMethodName)");

			bool isNullName = (name == null);
			if (isNullName || name.Equals(""))
			{ // name is null or blank but non-null
                if (tc.DebugEnabled) Tr.Debug(tc, "CheckPropName(): Invalid field name: " + name + " as parameter to " + callingMethodName);

                if (tc.EntryEnabled)

					Tr.Exit(tc, "CheckPropName(name,callingMethodName).1");

				// The insert is the literal text null or "" rather than the name, since there is
				// no usable name to show.
				throw XMSErrUtils.NewException(
					isNullName? typeof(ArgumentNullException)
						  : typeof(ArgumentException),
					"INVALID_PROPNAME_CWSMQ0133",
					(isNullName? new Object[] { "null" } // NLS not required
						       : new Object[] { "\"\"" }), // name is blank
					null, this, tc );
			} // if name is null or ""


			// It is OK to set properties with known JMS_IBM prefix which are in
			// our hashtable
			if (JMS_IBM_Props_.ContainsKey(name))
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CheckPropName(name,callingMethodName).2");
				return ;
			}  // if

			// Property names must obey standard Java naming conventions(ie. the same as
			// variable names - must begin with a letter, _ or $ and contain only letters
			// digits, dollars or underscores.

			// Assume letter and $ in iso-8859-1

			if (! IsJavaIdentifierStart(name[0]))
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CheckPropName(name,callingMethodName).3");

				throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_PROPNAME_CWSMQ0133",
					new Object[] { name }, null, this, tc );
			} // if is java identifier start

			// Only characters after the first are checked with the looser part rule, so digits are
			// allowed from the second position onward.
			for (int i = 1; i < name.Length; i++)
			{ // for each letter in the name beyond the first
                if (!IsJavaIdentifierPart(name[i]))
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "CheckPropName(name,callingMethodName).4");

					throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_PROPNAME_CWSMQ0133",
						new Object[] { name }, null, this, tc );
				} // if is java identifier part
			} // for (int i = 1; i < name.length(); i++)

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CheckPropName(name,callingMethodName).0");

            
		} // CheckPropName(no defaults)

	    // This is the equivalent to the java.lang.Character.isJavaIdentifierStart method
	    internal static bool IsJavaIdentifierStart(char c)
		{
	        // Letters, currency symbols and connector punctuation may start a name: '$' and '_'
	        // pass, while a digit such as '7' does not.
	        if (char.IsLetter(c))
				return true;

            UnicodeCategory cat = Char.GetUnicodeCategory(c);
            if ((cat == UnicodeCategory.CurrencySymbol) || (cat == UnicodeCategory.ConnectorPunctuation)) // c == '_' is ConnectorPunctuation
				return true;

			return false;
		}

		// This is the equivalent to the java.lang.Character.isJavaIdentifierPart method
		internal static bool IsJavaIdentifierPart(char c)
		{
	        // Beyond letters, digits, currency symbols and connector punctuation, combining marks,
	        // format characters and the control ranges 0x00-0x08, 0x0E-0x1B and 0x7F-0x9F are
	        // accepted. A tab (0x09) or a space is rejected, while 0x01 is accepted.
	        if (char.IsLetter(c))
				return true;

			UnicodeCategory cat = Char.GetUnicodeCategory(c);
			if (cat == UnicodeCategory.CurrencySymbol) // Really IsCurrencySymbol
				return true;

			if (cat == UnicodeCategory.ConnectorPunctuation) // Really IsConnectorPunctuation
				return true;

			if (cat == UnicodeCategory.DecimalDigitNumber) // Really IsDigit
				return true;

			if (cat == UnicodeCategory.LetterNumber) // Really IsLetterOrDigit
				return true;

			if (cat == UnicodeCategory.SpacingCombiningMark) // Really CombiningSpacingChar
				return true;

			if (cat == UnicodeCategory.NonSpacingMark) // Really Combining
				return true;

			if (c >= '\u0000'  && c <= '\u0008') // Really IsIgnorable
				return true;

			if (c >= '\u000E'  && c <= '\u001B') // Really IsIgnorable
				return true;

			if (c >= '\u007F'  && c <= '\u009F') // Really IsIgnorable
				return true;

			if (cat == UnicodeCategory.Format) // Really IsIgnorable
				return true;

			return false;
		}


        /// <summary>
        /// Names not starting with "JMS" pass unchecked; the StartsWith test is case-sensitive, so
        /// "jmsFoo" is treated as an ordinary name. Table names must match their recorded type
        /// exactly. JMSX names pass if they are among the eight fixed names, are JMSXRcvTimestamp,
        /// or appear in the provider's list, with no type check. Every other JMS-prefixed name is
        /// rejected as reserved.
        /// </summary>
        [CLSCompliantAttribute(false)]
        private void CheckSettablePropertyName(String propertyName, Type propType)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckSettablePropertyName(propertyName, propType)");

			try
			{
                if (propertyName.StartsWith("JMS"))
                {

                    // Table names are checked before the JMSX branch, so the exact-type check
                    // applies whenever a name is in the table.
                    if (JMS_IBM_Props_.ContainsKey(propertyName))
                    {
                        // Make sure that the propType matches what it's known to

                        Type knownType = (Type) JMS_IBM_Props_[propertyName];
                        if (knownType != propType)
                        {

                            throw XMSErrUtils.NewException(typeof(MessageFormatException), "INVALID_TYPE_CONVERSION_CWSMQ0132",
                                new Object[] { propertyName, knownType.FullName , propType.FullName }, null, this, tc );
                        } // if
                    }
                    else if (propertyName.StartsWith("JMSX"))
                    {
                        // This MUST be a JMSXxxx that is in the JMSXPropertyNames set
                        // Either that, or it must be JMSXRcvTimestamp, which has
                        // to be treated specially (l o n g)

						if (!propertyName.Equals("JMSXGroupID") &&
							!propertyName.Equals("JMSXGroupSeq") &&
							!propertyName.Equals("JMSXUserID") &&
							!propertyName.Equals("JMSXAppID") &&
							!propertyName.Equals("JMSXDeliveryCount") &&
							!propertyName.Equals("JMSXState") &&
							!propertyName.Equals("JMSXProducerTXID") &&
							!propertyName.Equals("JMSXConsumerTXID"))
						{
							// not one of the stadard properties - might be JMSXRcvTimestamp?
							if (propertyName.Equals("JMSXRcvTimestamp"))
							{
                                // OK - drop through and allow it to be set
                            }
							else
							{
								// It must be one of the values given in the XMSCC property - check through them all
								bool weLikeThisProperty;

								// Check if we have retrieved the property name set.
								if (jmsxPropertyNames == null)
								{
									// The JMSX name list is fetched from the provider metadata for
									// this connection type when first needed, and the enumerator
									// is kept in the field and rewound before each search.
									ProviderMetaData PMData = ((XmsFactoryFactoryImpl) XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName_)).ProviderMetaData;
                                    // The metadata comes from the client factory for
                                    // connectionTypeName_, so the accepted JMSX names can differ
                                    // between connection types.
                                    jmsxPropertyNames = PMData.JMSXPropertyNames;
                                }

                                weLikeThisProperty = false;
                                // The cached enumerator may have been left mid-list by an earlier
                                // break or at its end, so it must be rewound before each search.
                                jmsxPropertyNames.Reset();

								while (jmsxPropertyNames.MoveNext())
								{
									if (((String)jmsxPropertyNames.Current).Equals(propertyName))
									{
										weLikeThisProperty = true;
										break;
									}
								}

								// See whether we liked it enough to not complain
								if (!weLikeThisProperty)
								{
									throw XMSErrUtils.NewException(typeof(MessageFormatException),
										"RESERVED_PROPNAME_CWSMQ0120",
										new Object[] { propertyName }, null, this, tc );
								} // throw exception
							} // else must be one of the XMSCC property set
						} // else it's not one of the built-in set properties
					} // else if it starts with JMSX
					else
					{
						// Otherwise, if it starts with JMS, it is a reserved property
                        // ... if we get here (ie. it's not a full property definition)
                        // then it's not allowed to be set.

						throw XMSErrUtils.NewException(typeof(MessageFormatException), "RESERVED_PROPNAME_CWSMQ0120",
							new Object[] { propertyName }, null, this, tc );
                    } // if-else-if
                } // if (propertyName.StartsWith("JMS"))
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CheckSettablePropertyName(propertyName, propType)");
        } // finally
		} // CheckSettablePropertyName


		/// <summary>
		/// Rebuilds a queue or temporary queue as a plain queue, and a topic or temporary topic as
		/// a plain topic, by provider destination name, using a fixed connection type name rather
		/// than the message's. Any other destination keeps the original object. Properties are then
		/// copied over one by one; an XMSException on one is traced and that property skipped.
		/// </summary>
		private XmsDestinationImpl CreateDestination(XmsDestinationImpl dest)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateDestination(dest)");

			XmsDestinationImpl tempDest = dest;

			XmsFactoryFactoryImpl xff = (XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory("IBM.XMS.Client.WMQ");
			String strDest = dest.GetProviderDestination().Name;

			try
			{
				if ((dest is XmsQueue) || (dest is XmsTemporaryQueueImpl))
				{
					tempDest = (XmsDestinationImpl)xff.CreateQueue(strDest);

				}
				else if ((dest is XmsTopic) || (dest is XmsTemporaryTopicImpl))
				{
					tempDest = (XmsDestinationImpl)xff.CreateTopic(strDest);
				}

				// For a destination that was not rebuilt, tempDest is the same object as dest, so
				// each property is written back onto itself.
				IEnumerator enum1 = dest.PropertyNames;
				{
					while (enum1.MoveNext())
					{
						String propName = (String)enum1.Current;
						try
						{
							tempDest.SetObjectProperty(propName, dest.GetObjectProperty(propName));
						}
						catch (XMSException e)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, e);
						} //catch
					} //while
				}

			} //try
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateDestination(dest)");
			} // finally

			return tempDest;

		}

		private XmsDestinationImpl ProviderDestToXmsDest(String providerDestString)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ProviderDestToXmsDest(providerDestString)");

			XmsDestinationImpl dest = null;

			try
			{
				if (!providerDestString.ToLower().StartsWith("queue://")
					&& !providerDestString.ToLower().StartsWith("topic://"))
				{ // This is not a valid destination.
					throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180",
						new Object[] { providerDestString }, null, null, tc);
				}// This is not a valid destination.

                // The provider version reported by the session chooses how the destination is
                // built. A message with no session has no version to ask, so it uses its own
                // provider factory, as for a later version.
                int queueMgrVersion = (theSession_ != null) ? theSession_.GetProviderVersion() : Int32.MaxValue;

                if (providerDestString.ToLower().StartsWith("queue://"))
				{
                    // Version 6 or lower goes through the version-6 wrapper, which is given an
                    // implementation type name and the factory method to call. Higher versions,
                    // and messages with no session, use providerXmsFactory_.
                    if (queueMgrVersion <= 6)
                    {
                        // Destination is of form queue://qmgr/q?attrs and the queue manager is not yet
                        // appreciative of queue aliases that resolve to topic strings.
                        dest = (XmsDestinationImpl)
                                XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination(
                                            "IBM.XMS.Client.WMQ.MqV6Impl",
                                            providerDestString, "CreateQueue");


                    }
                    else
                    {
                        dest = (XmsDestinationImpl) providerXmsFactory_.CreateQueue(providerDestString);
                    }
				}
                else {
                    // Same version split as for queues, calling CreateTopic instead.
                    if (queueMgrVersion <= 6)
                    {
                        // Destination is of form topic://... and the queue manager is a version 6
                        // or earlier one.
                        dest = (XmsDestinationImpl)
                                XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination(
                                            "IBM.XMS.Client.WMQ.MqV6Impl",
                                            providerDestString, "CreateTopic");


                    }
                    else
                    {
                        dest = (XmsDestinationImpl) providerXmsFactory_.CreateTopic(providerDestString);
                    }
                }

				dest.SetProviderDestination();
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ProviderDestToXmsDest(providerDestString)");
			}
            return dest;
		}

    //
    // This method is used to obtain the provider factories.

    private ProviderMessageFactory ObtainFactories(String connectionTypeName)
    {
      // Looks up the factories only while providerMessageFactory_ is null. Any failure, including
      // an unknown connection type, is traced and rethrown as an XMSException with the original as
      // inner exception. The message factory is returned whether or not a lookup happened.
      if (tc.EntryEnabled) Tr.Entry(tc, "ObtainFactories(connectionTypeName)");

      if (providerMessageFactory_ == null)
      {
        try
        {
          XmsFactoryFactoryImpl ff = (XmsFactoryFactoryImpl) XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName);
          providerMessageFactory_      = ff.ProviderMessageFactory;
          providerXmsFactory_          = ff.ProviderFactoryFactory.XmsFactory;
        }
        catch (Exception e)
        {
            if (tc.DebugEnabled) Tr.Exception(tc, e);
          throw XMSErrUtils.NewException(typeof(XMSException), "XJ001001", new Object[0], e);
        }
        finally
        {
			if (tc.EntryEnabled) Tr.Exit(tc, "ObtainFactories(connectionTypeName)");
		} // finally
    } // if

		return providerMessageFactory_;
	} // ObtainFactories

    #endregion

  } // class
} // namespace
