/*
 * Resolves a core connection factory for a numeric connection type, but every call throws, so
 * callers never get a factory.
 */
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl {
    class ConnectionFactoryFactory {
        private static TraceComponent tc = Tr.Register("ConnectionFactoryFactory", 
           "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        internal static ISICoreConnectionFactory GetFactory(int connectionType) {
            // The exception message carries the requested connection type's number.
            throw new System.PlatformNotSupportedException(connectionType.ToString());
        }    
    }
}
