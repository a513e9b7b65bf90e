using System;

using IBM.XMS.Util;


namespace IBM.XMS.Formats.MFP.SIB.TRM
{
    /// <summary>
    /// Factory for the TRM first contact messages. The implementation class
    /// is loaded by name when this class is first used.
    /// </summary>
    public abstract class TrmMessageFactory
    {
        /// <summary>
        /// This trace field is declared before instance_, so it is initialized before the static
        /// constructor uses it.
        /// </summary>
        private static readonly TraceComponent tc =
            Tr.Register(typeof(TrmMessageFactory),
                               "XmsFormats",
                               "amqmxmsstd.NLS.CWSIFMessages");

        /// <summary>
        /// Set once by the static constructor. It stays null if creating the implementation failed.
        /// </summary>
        private static TrmMessageFactory instance_ = null;
        /// <summary>
        /// Holds the failure, so every use of Instance can report it again.
        /// </summary>
        private static Exception createException_ = null;

        /// <summary>
        /// Create the single instance of the implementation class. Any failure
        /// is kept and rethrown when the instance is asked for.
        /// </summary>
        static TrmMessageFactory()
        {
            // Entry trace for the one-time creation of the factory.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "static TrmMessageFactory");
            }

            // The implementation is found by its full type name when this class is first used.
            // Renaming or moving that class makes creation fail here.
            try
            {
                // Type.GetType returns null if the name is not found, and CreateInstance then
                // throws, which is caught below.
                instance_ = (TrmMessageFactory)Activator.CreateInstance(Type.GetType("IBM.XMS.Formats.MFP.SIB.TrmMessageFactoryImpl"));
            }
            catch (Exception e)
            {
                // The failure is recorded for diagnostics instead of being thrown from the static
                // constructor, so the type stays usable.
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.TrmMessageFactory.TrmMessageFactory", "XMS_MFP_4");
                // Logs the creation error.
                Tr.Error(tc, "UNABLE_TO_CREATE_TRMFACTORY_CWSIF0021", new object[] { e });
                // Kept so that Instance can throw the same error later.
                createException_ = e;
            }

            // The exit trace runs on both paths.
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "static TrmMessageFactory");
            }
        }

        /// <summary>
        /// Constructor for the implementation class.
        /// </summary>
        protected TrmMessageFactory()
        {
        }

        /// <summary>
        /// Gets the single instance of the factory.
        /// </summary>
        /// <exception cref="Exception">The exception caught when the instance was created.</exception>
        public static TrmMessageFactory Instance
        {
            // The instance is fixed after static initialization, so reading it needs no lock.
            get
            {
                // On success, the same object is returned every time.
                if (instance_ != null)
                {
                    // Returns the single factory instance.
                    return instance_;
                }
                // On failure, the same caught exception object is thrown again on each call, so
                // its stack trace is replaced each time.
                throw createException_;
            }
        }

        /// <summary>
        /// Create a new Client Bootstrap Request message.
        /// </summary>
        public abstract ITrmClientBootstrapRequest CreateNewTrmClientBootstrapRequest();

        /// <summary>
        /// Create a new Client Bootstrap Reply message.
        /// </summary>
        public abstract ITrmClientBootstrapReply CreateNewTrmClientBootstrapReply();

        /// <summary>
        /// Create a new Client Attach Request message.
        /// </summary>
        public abstract ITrmClientAttachRequest CreateNewTrmClientAttachRequest();

        /// <summary>
        /// Create a new Client Attach Request 2 message.
        /// </summary>
        public abstract ITrmClientAttachRequest2 CreateNewTrmClientAttachRequest2();

        /// <summary>
        /// Create a new Client Attach Reply message.
        /// </summary>
        public abstract ITrmClientAttachReply CreateNewTrmClientAttachReply();

        /// <summary>
        /// Create a new ITrmFirstContactMessage of unknown type from a sequence
        /// of bytes.
        /// </summary>
        public abstract ITrmFirstContactMessage CreateInboundTrmFirstContactMessage(byte[] rawMessage, int offset, int length);
    }
}
