using System;

using IBM.XMS.Util;





namespace IBM.XMS.Formats.MFP.SIB
{
	/// <summary>
	/// This uses the JMF implementation of TrmFirstContactMessage.
	/// It is merely a wrapper for that class and has no functionality of it's
	/// own.
	/// It provides extra access methods for the fields in the payload.
	/// </summary>
	internal class TrmFirstContactMessageImpl
		: MessageImpl, TRM.ITrmFirstContactMessage
	{
		//----------------------------------------------------------------------
		// Static fields and methods that apply to the Class itself
		//----------------------------------------------------------------------


        private static readonly Util.TraceComponent tc = 
            Util.Tr.Register(typeof(TrmFirstContactMessageImpl),
                               "XmsFormats",
                               "amqmxmsstd.NLS.CWSIFMessages");


		/// <summary>
		/// Registers the first contact schema when the class is first used.
		/// </summary>
		static TrmFirstContactMessageImpl()
		{
			// The schema must be registered before any JsMsgObject is built from it. This static
			// constructor runs before the first instance or static use.
			try {

                // Need to do this in case the FAP classes are loaded first
                SIB.SchemaManager.Init();

				// register the JMF schema
				JMF.JMFRegistryFactory.Instance.Register(XMS.Formats.MFP.Schema.TrmFirstContactAccess.schema);

			} catch (Exception e) {
				// ignore exceptions as the schema may have beend loaded
				// elsewhere !!!
				if (tc.DebugEnabled)
				{
					// Registration errors are only logged. If the schema really failed to load,
					// the error shows up later when a JsMsgObject is built.
					Tr.Debug(tc, "static ctor(): Eating exception caught registering schema : " + e.ToString());
				}
			}
	   }

		//----------------------------------------------------------------------
		// Constructors
		//----------------------------------------------------------------------

		/// <summary>
		/// Create a TrmFirstContactMessageImpl from an empty JmsJMO.
		/// </summary>
		internal TrmFirstContactMessageImpl()
		{
           	// Runs before the subclass constructor body, so the new jmo exists by the time
           	// SetMessageType is called.
           	if (tc.EntryEnabled)
           	{
				Tr.Entry(tc, "ctor() ");
		    }
			// need to create a new JsMessageObject.
			Jmo = new XMS.Formats.MFP.SIB.JsMsgObject(XMS.Formats.MFP.Schema.TrmFirstContactAccess.schema);

			// Selects choice 0 in variant 83 of the new message so the empty jmo starts with a
			// defined variant. Inbound messages skip this step and keep their decoded choice.
			jmo_.SetChoiceField(83, 0);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor() ");
            }
		}

		/// <summary>
		/// This constructor is used by the MessageFactoryImpl class to create an 
		/// instance of this class to wrap a JsMsgObject created from an incoming
		/// message. It can not be used to wrap an empty Jmo for population.
		/// </summary>
		/// <param name="inJmo">The inbound JmsMsgObject</param>
		internal TrmFirstContactMessageImpl(JsMsgObject inJmo)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "ctor() ");
			}

            // The decoded jmo is shared, not copied. Every wrapper made from it by the MakeInbound
            // methods sees the same fields.
            Jmo = inJmo;

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "ctor() ");
			}
		}

		/// <summary>
		/// Set the message type in the message header (not the payload Jmo)
		/// </summary>
		/// <param name="msgType">The TrmFirstContactMessageType enum value.</param>
		protected void SetMessageType(MFP.SIB.TRM.TrmFirstContactMessageType msgType)
		{
			// Slot 0 holds the type. Readers use it to choose which MakeInbound method applies.
			jmo_.SetIntField(0, (int) msgType);

		}

        #region Public API

        /// <summary>
        /// Gets the message type.
        /// </summary>
        public TRM.TrmFirstContactMessageType MessageType
        {
            // The value is cast straight to the enum with no range check, so an unknown number
            // gives an undefined enum value.
            get { return (TRM.TrmFirstContactMessageType)jmo_.GetIntField(0); }
        }

	    /// <summary>
	    /// Each MakeInbound method wraps the same jmo without checking MessageType. The caller must
	    /// pick the method that matches the type.
	    /// </summary>
	    public TRM.ITrmClientBootstrapRequest MakeInboundTrmClientBootstrapRequest()
		{
			return new TrmClientBootstrapRequestImpl(jmo_);
		}

		/// <summary>
		/// Uses the inbound constructor, so FailureReason is not reset to an empty list and keeps
		/// whatever the decoded message holds.
		/// </summary>
		public TRM.ITrmClientBootstrapReply MakeInboundTrmClientBootstrapReply()
		{
			return new TrmClientBootstrapReplyImpl(jmo_);
		}

        /// <summary>
        /// Makes an attach request view over the same decoded data.
        /// </summary>
        public TRM.ITrmClientAttachRequest MakeInboundTrmClientAttachRequest()
        {
            return new TrmClientAttachRequestImpl(jmo_);
        }

		/// <summary>
		/// Makes an attach request 2 view over the same decoded data.
		/// </summary>
		public TRM.ITrmClientAttachRequest2 MakeInboundTrmClientAttachRequest2()
		{
			return new TrmClientAttachRequest2Impl(jmo_);
		}

        /// <summary>
        /// Makes an attach reply view over the same decoded data.
        /// </summary>
        public TRM.ITrmClientAttachReply MakeInboundTrmClientAttachReply()
        {
            return new TrmClientAttachReplyImpl(jmo_);
        }
		
		/// <summary>
		/// Only the first buffer returned by the jmo's Encode is used, as the encoded message.
		/// </summary>
		public Byte[] Encode(Object connection)
		{

			// The cast to Byte[] throws if the first element is not a byte array.
			return (Byte[]) jmo_.Encode(connection)[0];
		}

		#endregion
	}
}
//EOF 
