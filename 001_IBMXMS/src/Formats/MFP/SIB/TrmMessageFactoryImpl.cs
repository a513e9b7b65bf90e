using System;

using IBM.XMS.Util;


namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// Implementation of the TrmMessageFactory
    /// </summary>
	internal sealed class TrmMessageFactoryImpl
		: TRM.TrmMessageFactory
	{
        /// <summary>
        /// The trace component is registered once for the whole factory.
        /// </summary>
        private static readonly Util.TraceComponent tc =
            Util.Tr.Register(typeof(TrmMessageFactoryImpl),
                               "XmsFormats",
                               "amqmxmsstd.NLS.CWSIFMessages");

	    /// <summary>
	    /// Create a new Client Bootstrap Request message.
	    /// </summary>
	    /// <returns>An empty ITrmClientBootstrapRequest.</returns>
	    /// <exception cref="MessageCreateFailedException">If the message can not be
	    /// created (the method used to create it failed).</exception>
		public override TRM.ITrmClientBootstrapRequest CreateNewTrmClientBootstrapRequest()
		{
       		// Entry and exit trace come in pairs. The exit trace sits in the finally block so it
       		// runs on both return and throw.
       		if (tc.EntryEnabled)
       		{
				Tr.Entry(tc, "CreateNewTrmClientBootstrapRequest");
		    }

			// Try to create a new message
			try
			{
				// return the message wrapped by a TrmClientBootstrapRequestImpl object. It will init the
				// base class to set the mandatory values for the message type.
				return new TrmClientBootstrapRequestImpl();

			}
			catch (MessageDecodeFailedException e)
			{
				// Debug trace runs only when debug is enabled, so it adds no cost otherwise.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "TrmClientBootstrapRequestImpl(): Exception caught " + e.ToString());
				}

				// A decode failure while building a new message is rethrown as a create failure.
				// The original exception is kept as the inner exception.
				throw new MessageCreateFailedException(e);

			}
			finally {
           		// Runs whether the message was returned or an exception was thrown.
           		if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateNewTrmClientBootstrapRequest");
				}
			}

		}

	    /// <summary>
	    /// Create a new Client Bootstrap Reply message.
	    /// </summary>
	    /// <returns>An empty ITrmClientBootstrapReply.</returns>
	    /// <exception cref="MessageCreateFailedException">If the message can not be
	    /// created (the method used to create it failed).</exception>
		public override TRM.ITrmClientBootstrapReply CreateNewTrmClientBootstrapReply()
		{
       		// Same pattern as the bootstrap request, for the reply.
       		if (tc.EntryEnabled)
       		{
				Tr.Entry(tc, "CreateNewTrmClientBootstrapReply");
		    }

			// Try to create a new message of the specified type.
			try
			{

                // return the message wrapped by a TrmClientBootstrapReplyImpl object. It will init the
                // base class to set the mandatory values for the message type.
                return new TrmClientBootstrapReplyImpl();

			}
			catch (MessageDecodeFailedException e)
			{
				// Debug trace runs only when debug is enabled.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "TrmClientBootstrapReplyImpl(): Exception caught " + e.ToString());
				}

				// The original failure is kept inside the create exception.
				throw new MessageCreateFailedException(e);

			}
			finally {
           		// The exit trace always runs.
           		if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateNewTrmClientBootstrapReply");
				}
			}

		}


        /// <summary>
	    /// Create a new Client Attach Request message.
	    /// </summary>
	    /// <returns>An empty ITrmClientAttachRequest.</returns>
	    /// <exception cref="MessageCreateFailedException">If the message can not be
	    /// created (the method used to create it failed).</exception>
		public override TRM.ITrmClientAttachRequest CreateNewTrmClientAttachRequest()
		{
       		// Same pattern as the other create methods, for the attach request.
       		if (tc.EntryEnabled)
       		{
				Tr.Entry(tc, "CreateNewTrmClientAttachRequest");
		    }

			// Try to create a new message
			try
			{
				// return the message wrapped by a TrmClientAttachRequestImpl object. 
                // It will init the base class to set the mandatory values for 
                // the message type.
				return new TrmClientAttachRequestImpl();

			}
			catch (MessageDecodeFailedException e)
			{
				// Debug trace runs only when debug is enabled.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "TrmClientClientAttachRequestImpl(): Exception caught " + e.ToString());
				}

				// The decode failure is wrapped as a create failure.
				throw new MessageCreateFailedException(e);

			}
			finally {
           		// The exit trace always runs.
           		if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateNewTrmClientAttachRequest");
				}
			}

		}

	    /// <summary>
		/// Create a new Client Attach Request 2 message.
	    /// </summary>
	    /// <returns>An empty ITrmClientAttachRequest2.</returns>
	    /// <exception cref="MessageCreateFailedException">If the message can not be
	    /// created (the method used to create it failed).</exception>
		public override TRM.ITrmClientAttachRequest2 CreateNewTrmClientAttachRequest2()
		{
			// Same pattern as the other create methods, for the attach request 2.
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "CreateNewTrmClientAttachRequest2");
			}

			// Try to create a new message
			try
			{
				// return the message wrapped by a TrmClientAttachRequest2Impl object. 
				// It will init the base class to set the mandatory values for 
				// the message type.
				return new TrmClientAttachRequest2Impl();

			}
			catch (MessageDecodeFailedException e)
			{
				// Debug trace runs only when debug is enabled.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "TrmClientClientAttachRequest2Impl(): Exception caught " + e.ToString());
				}

				// The decode failure is wrapped as a create failure.
				throw new MessageCreateFailedException(e);

			}
			finally {
				// The exit trace always runs.
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateNewTrmClientAttachRequest2");
				}
			}

		}

        /// <summary>
	    /// Create a new Client Attach Reply message.
	    /// </summary>
	    /// <returns>An empty ITrmClientAttachReply.</returns>
	    /// <exception cref="MessageCreateFailedException">If the message can not be
	    /// created (the method used to create it failed).</exception>
		public override TRM.ITrmClientAttachReply CreateNewTrmClientAttachReply()
		{
       		// Same pattern as the other create methods, for the attach reply.
       		if (tc.EntryEnabled)
       		{
				Tr.Entry(tc, "CreateNewTrmClientAttachReply");
		    }

			// Try to create a new message of the specified type.
			try
			{

                // return the message wrapped by a TrmClientAttachReplyImpl object. 
                // It will init the base class to set the mandatory values for 
                // the message type.
                return new TrmClientAttachReplyImpl();

			}
			catch (MessageDecodeFailedException e)
			{
				// Debug trace runs only when debug is enabled.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "TrmClientClientAttachReplyImpl(): Exception caught " + e.ToString());
				}

				// The decode failure is wrapped as a create failure.
				throw new MessageCreateFailedException(e);

			}
			finally {
           		// The exit trace always runs.
           		if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateNewTrmClientAttachReply");
				}
			}

		}


		/// <summary>
		/// Create a new ITrmFirstContactMessage of unknown type from a sequence 
		/// of bytes.
		/// </summary>
		/// <param name="rawMessage">The sequence of bytes</param>
		/// <param name="offset">The start position of the sequence</param>
		/// <param name="length">The sequence length</param>
		/// <returns>An ITrmFirstContactMessage</returns>
		/// <exception cref="MessageDecodeFailedException">If an invalid message is passed</exception>
	    public override TRM.ITrmFirstContactMessage CreateInboundTrmFirstContactMessage(byte[] rawMessage, int offset, int length)
		{

       		// Unlike the create methods, this one decodes bytes from the wire.
       		if (tc.EntryEnabled)
       		{
				Tr.Entry(tc, "CreateInboundTrmFirstContactMessage");
		    }

			// Stays null only if decoding throws, and in that case the method does not return.
			TRM.ITrmFirstContactMessage trmMessage = null;

			// Try to decode the received message (exceptions may be thrown)
			try
			{

				// decode the message into a JsMsgObject
				JsMsgObject jmo = new JsMsgObject(XMS.Formats.MFP.Schema.TrmFirstContactAccess.schema, rawMessage, offset, length);
				// Wrapped as the general type. The caller reads MessageType and then calls the
				// matching MakeInbound method.
				trmMessage = new TrmFirstContactMessageImpl(jmo);

			}
			catch (Exception e)
			{
				// Debug trace runs only when debug is enabled.
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "CreateInboundTrmFirstContactMessage(): Exception caught " + e.ToString());
				}

				// Decode errors are rethrown as they are, not wrapped, and keep their stack trace.
				throw;

			}
			finally {
           		// The exit trace runs on both success and failure.
           		if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateInboundTrmFirstContactMessage");
				}
			}

			// Reached only after a successful decode.
			return trmMessage;
		}


    }
}
