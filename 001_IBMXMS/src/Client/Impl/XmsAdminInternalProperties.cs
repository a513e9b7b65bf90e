using System;

namespace IBM.XMS.Client.Impl
{

    /// <summary>
    /// This class contains the keys for various Admin properties
    /// </summary>
    /// See the InternalAdminToolProperties classes in XMS, JMS(MQ) & JMS(WMB)
    internal class XmsAdminInternalProperties
    {
        /// <summary>
        /// Full admin property names, distinct from the short keys in MQProperties.
        /// </summary>
        public const String DEST_NAME = "XMSC_DESTINATION_NAME";
        public const String DEST_DISCRIM = "DEST_DISCRIM";
    }

}
