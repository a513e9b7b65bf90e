using System.Resources;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
	/// The MsgFactory class implements the IMessageFactory interface and is 
	/// a singleton pattern to ensure that there is only one instance object at any one time.
    /// </summary>
    internal class MsgFactory : IMessageFactory
    {
		/// <summary>
		/// Returns the Message Factory singleton instance.
		/// </summary>
        /// <returns>
		/// The IMessageFactory instance object.
		/// </returns>
		internal static IMessageFactory Instance
		{
			get
			{
				return instance_;
			}
		}

		/// <summary>
        /// Creates a new instance of the MsgFactory class.
		/// This is a private constructor to ensure only a single instance of the MsgFactory is created.
		/// </summary>
		private MsgFactory()
        {}

		/// <summary>
		/// Creates a XMS IBytesMessage object.
		/// </summary>
		/// <param name="connType">
		/// The type of the owning XMS Connection.
		/// </param>
		/// <returns>
		/// The XMS IBytesMessage object.
		/// </returns>
		public IBytesMessage CreateBytesMessage(ConnectionType connType)
		{
            // EntryEnabled is checked before each trace call so that nothing is traced when
            // tracing is off.
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateBytesMessage");
			// The finally block traces the exit even when the message constructor throws, so entry
			// and exit records stay paired.
			try
			{
				// Each call returns a new message bound to the given connection type; nothing is
				// cached or shared between callers.
				return new BytesMessage(connType);
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateBytesMessage");
			}
		}

		/// <summary>
		/// Creates a XMS IMapMessage object.
		/// </summary>
		/// <param name="connType">
		/// The type of the owning XMS Connection.
		/// </param>
		/// <returns>
		/// The XMS MapMessage object.
		/// </returns>
		public IMapMessage CreateMapMessage(ConnectionType connType)
		{
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateMapMessage");
			try
			{
				return new MapMessage(connType);
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateMapMessage");
			}
		}

		/// <summary>
		/// Creates an XMS IStreamMessage object.
		/// </summary>
		/// <param name="connType">
		/// The type of the owning XMS Connection.
		/// </param>
		/// <returns>
		/// The XMS IStreamMessage object.
		/// </returns>
		public IStreamMessage CreateStreamMessage(ConnectionType connType)
		{
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateStreamMessage");
			try
			{
				return new StreamMessage(connType);
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateStreamMessage");
			}
		}

		/// <summary>
		/// Creates an XMS ITextMessage object.
		/// </summary>
		/// <param name="connType">
		/// The type of the owning XMS Connection.
		/// </param>
		/// <returns>
		/// The XMS ITextMessage object.
		/// </returns>
		public ITextMessage CreateTextMessage(ConnectionType connType)
		{
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateTextMessage");
			try
			{
				return new TextMessage(connType);
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage");
			}
		}

		/// <summary>
		/// Static initializers run in textual order, so tc is registered before instance_ is built;
		/// keep this order if the constructor ever traces, or it would see a null tc.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(MsgFactory), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");
		/// <summary>
		/// Created eagerly during type initialization, so Instance always returns this same object
		/// and needs no lock.
		/// </summary>
		private static readonly MsgFactory instance_ = new MsgFactory();
	}
}
