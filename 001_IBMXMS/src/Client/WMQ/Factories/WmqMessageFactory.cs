#nullable disable
//-----------------------------------------------
// WmqMessageFactory - Main factory for creating messages
//
// Component: XmsFactories
//-----------------------------------------------
using System;

using IBM.XMS;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Factories
{
	/// <summary>
	/// Main factory which instantiates all messages.
	/// </summary>
	/// 

	internal class WmqMessageFactory : ProviderMessageFactory
	{
		// Trace component
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageFactory),
							"XmsFactories",
							"amqmxmsstd.NLS.CWSMQMessages");

		/// <summary>
		/// Factory method for WmqBytesMessage. 
		/// </summary>
		/// <param name="session">Calling IBM provider session object</param>
		/// <returns>IBM.XMS.BytesMessage</returns>
		/// 
		public ProviderBytesMessage CreateBytesMessage(ProviderSession session)
		{
			// Entry and exit tracing is written only when the trace component has entry tracing
			// switched on.
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateBytesMessage(ProviderSession)");

			// The session argument is not used; every bytes message is created the same way.
			ProviderBytesMessage retMsg = new WmqBytesMessage();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CreateBytesMessage(ProviderSession)", 1);

			return retMsg;
		}

		/// <summary>
		/// Factory method for WmqMapMessage. 
		/// </summary>
		/// <param name="session">Calling IBM provider session object</param>
		/// <returns>WmqMapMessage</returns>
		/// 
		public virtual ProviderMapMessage CreateMapMessage(ProviderSession session)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateMapMessage(ProviderSession)");

			ProviderMapMessage retMsg = new WmqMapMessage();

			// The session's map-name-style flag is copied onto the new map message at creation, so
			// later changes to the session property do not affect messages already created.
			bool mapNameStyle = session.GetBooleanProperty("XMSC_WMQ_MAP_NAME_STYLE");

			((WmqMapMessage)retMsg).SetMapNameStyle(mapNameStyle);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CreateMapMessage(ProviderSession)", 1);

			return retMsg;

		}

		/// <summary>
		/// Factory method for WmqMessage. 
		/// </summary>
		/// <param name="session">Calling IBM provider session object</param>
		/// <returns>WmqMessage</returns>
		/// 
		public virtual ProviderMessage CreateMessage(ProviderSession session)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateMessage(ProviderSession)");

			// A plain message is built as WmqNullMessage, the body-less message type.
			ProviderMessage retMsg = new WmqNullMessage();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CreateMessage(ProviderSession)", 1);

			return retMsg;
		}

		/// <summary>
		/// Factory method for WmqXmsObjectMessage. 
		/// </summary>
		/// <param name="session">Calling IBM provider session object</param>
		/// <returns>WmqObjectMessage</returns>
		/// 
		public virtual ProviderObjectMessage CreateObjectMessage(
																ProviderSession session)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateObjectMessage(ProviderSession)");

			ProviderObjectMessage retMsg = new WmqObjectMessage();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CreateObjectMessage(ProviderSession)", 1);

			return retMsg;

		}

		/// <summary>
		/// Factory method for DWmqStreamMessage. 
		/// </summary>
		/// <param name="session">Calling IBM provider session object</param>
		/// <returns>WmqStreamMessage</returns>
		/// 
		public virtual ProviderStreamMessage CreateStreamMessage(
													  ProviderSession session)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateStreamMessage(ProviderSession)");

			ProviderStreamMessage retMsg = new WmqStreamMessage();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CreateStreamMessage(ProviderSession)", 1);

			return retMsg;

		}

		/// <summary>
		/// Factory method for WmqTextMessage. 
		/// </summary>
		/// <param name="session">Calling IBM provider session object</param>
		/// <returns>WmqTextMessage</returns>
		/// 
		public virtual ProviderTextMessage CreateTextMessage(
															ProviderSession session)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateTextMessage(ProviderSession)");

			ProviderTextMessage retMsg = new WmqTextMessage();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CreateTextMessage(ProviderSession)", 1);

			return retMsg;
		}

		/// <summary>
		/// Converts a message to a different message datatype using the datatype set 
		/// in the sessionConfiguation
		/// </summary>
		/// <param name="message">The message requiring conversion</param>
		/// <param name="session">The session containing the needed sessionconfiguration</param>
		/// <returns>A (possibly new) ProviderMessage object of the required type with the data from the original message </returns>

		public virtual ProviderMessage ConvertMessageUsingSession(ProviderMessage message, ProviderSession session)

		{
			// Every call throws, so callers get no converted message from this factory.
			throw new Exception("Method not implemented");
		}
	}
}
