#nullable disable
//-----------------------------------------------
// Message key constants
//
// Component: XmsCommon
//-----------------------------------------------

namespace IBM.XMS.Client.WMQ.Factories
{

	/// <summary>
	/// Symbolic message identifiers
	/// </summary>
	public class XMSFMQ_Messages
	{
		/// <summary>
		/// Symbolic id for NAMESPACE
		/// </summary>
		public const string NAMESPACE = "XMSFMQ";
		/// <summary>
		/// Symbolic id for BAD_XA_CONNECTION_MODE
		/// </summary>
		public const string BAD_XA_CONNECTION_MODE = "XMSFMQ0001";
		/// <summary>
		/// Symbolic id for WRONG_QUEUEMANAGER_VERSION
		/// </summary>
		public const string WRONG_QUEUEMANAGER_VERSION = "XMSFMQ0003";
		/// <summary>
		/// Symbolic id for INVALID_SHARING_CONVERSATIONS_SETTING
		/// </summary>
		public const string INVALID_SHARING_CONVERSATIONS_SETTING = "XMSFMQ0004";
		/// <summary>
		/// Symbolic id for CLIENT_CONNECTION_MODE_NOT_SUPPORTED
		/// </summary>
		public const string CLIENT_CONNECTION_MODE_NOT_SUPPORTED = "XMSFMQ0005";
		/// <summary>
		/// Symbolic id for INVALID_SYSTEM_PROPERTY_VALUE
		/// </summary>
		public const string INVALID_SYSTEM_PROPERTY_VALUE = "XMSFMQ0010";
		/// <summary>
		/// Symbolic id for MQXMS_EXCEPTION_BAD_VALUE
		/// </summary>
		public const string MQXMS_EXCEPTION_BAD_VALUE = "XMSFMQ1006";
		/// <summary>
		/// Symbolic id for MQXMS_E_UNSUPPORTED_TYPE
		/// </summary>
		public const string MQXMS_E_UNSUPPORTED_TYPE = "XMSFMQ1056";
		/// <summary>
		/// Symbolic id for MQXMS_E_MULTICAST_PORT_INVALID
		/// </summary>
		public const string MQXMS_E_MULTICAST_PORT_INVALID = "XMSF1105";
		/// <summary>
		/// Symbolic id for MQXMS_CLIENTID_NO_RESET
		/// </summary>
		public const string MQXMS_CLIENTID_NO_RESET = "XMSFMQ3032";
		/// <summary>
		/// Symbolic id for MQXMS_MSEL_AND_BVER_INCOMPATIBLE
		/// </summary>
		public const string MQXMS_MSEL_AND_BVER_INCOMPATIBLE = "XMSFMQ3036";
		/// <summary>
		/// Symbolic id for MQXMS_PVER_AND_BVER_CONCURRENTLY_SET
		/// </summary>
		public const string MQXMS_PVER_AND_BVER_CONCURRENTLY_SET = "XMSFMQ3037";
		/// <summary>
		/// Symbolic id for MQXMS_DIR_XMS_TCFLERR
		/// </summary>
		public const string MQXMS_DIR_XMS_TCFLERR = "XMSFMQ6115";
		/// <summary>
		/// Symbolic id for MQXMS_DIR_MIN_NOXASUP
		/// </summary>
		public const string MQXMS_DIR_MIN_NOXASUP = "XMSFMQ6311";
		/// <summary>
		/// Symbolic id for MQXMS_NMQI_ERROR
		/// </summary>
		public const string MQXMS_NMQI_ERROR = "XMSFMQ6312";
		/// <summary>
		/// Symbolic id for MQXMS_REAL_TIME_LOG_MSG
		/// </summary>
		public const string MQXMS_REAL_TIME_LOG_MSG = "XMSFMQ1007";
		

		/// <summary>
		/// Constructor
		/// </summary>
		public XMSFMQ_Messages()
		{
			// Intentionally left empty
		}
	}
}
