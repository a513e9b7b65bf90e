namespace IBM.XMS.Core
{
    using IBM.XMS.Util;
    using System;
    using IBM.XMS;

    /// <summary>
    /// Mechanism for create destination address instances.
    /// </summary>
    public abstract class SIDestinationAddressFactory
    {

        /// <summary>
        /// RAS tracing variable
        /// </summary>
        private static readonly IBM.XMS.Util.TraceComponent
        tc = Tr.Register(
          typeof(SIDestinationAddressFactory),
          "XmsCore",
          "amqmxmsstd.NLS.CWSIRMessages");

        /// <summary>The single instance of this class</summary>
        private static SIDestinationAddressFactory instance_ = null;

        /// <summary>Exception caught whilst loading the message factory</summary>
        private static Exception createException_ = null;

        /// <summary>
        /// Static constructor - used to load the class which creates the instance
        /// of this class.
        /// </summary>
        static SIDestinationAddressFactory()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "static SIDestinationAddressFactory");

            instance_ = null;
            createException_ = null;
            try
            {
                // The implementation is loaded by name at type initialisation; on failure the
                // exception is kept for Instance.
                instance_ = (SIDestinationAddressFactory)(Activator.CreateInstance(IBM.XMS.Util.XMSClasses.GetType("IBM.XMS.Formats.MFP", "IBM.XMS.Formats.MFP.JsDestinationAddressFactoryImpl")));
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Unable to create destination address factory", new Object[] { e });
                createException_ = e;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "static SIDestinationAddressFactory");
        }

        /// <summary>
        /// Return an instance of this class.
        /// </summary>
        /// <exception>
        /// The exception caught while creating the instance, if the
        /// SIDestinationAddressFactory could not be created.
        /// </exception>
        public static SIDestinationAddressFactory Instance
        {

            get
            {
                if (instance_ == null)
                {
                    // Rethrows the stored creation exception on every access once creation has
                    // failed.
                    throw createException_;
                }
                else
                {
                    return instance_;
                }
            }
        }

        /// <summary>
        /// Methods used to create an address.
        /// </summary>
        public abstract ISIDestinationAddress CreateSIDestinationAddress(string destinationName, bool localOnly);

        /// <summary>
        /// Creates an address for a destination on the named bus.
        /// </summary>
        public abstract ISIDestinationAddress CreateSIDestinationAddress(string destinationName, string busName);
    }
}
