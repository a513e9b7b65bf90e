/*
 * Index constants for the first-contact messages, plus one shared TrmFirstContactSchema instance.
 * MESSAGETYPE takes 0, and the plain fields of each BODY case follow in case order, so each
 * request or reply case owns a consecutive block between 1 and 82. The BODY alternative then takes
 * 83, and the nested UPDATE1 alternative takes 84. The IS_BODY_ constants number BODY's fourteen
 * cases from 0 to 13, a numbering separate from the field indexes.
 */
namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class TrmFirstContactAccess
	{
		public const int MESSAGETYPE = 0;
		/// <summary>
		/// BODY is 83 because all plain fields, MESSAGETYPE at 0 through the last bridge bootstrap
		/// reply field at 82, are numbered first. UPDATE1, nested inside the client bootstrap
		/// request case, follows at 84.
		/// </summary>
		public const int BODY = 83;
		/// <summary>
		/// IS_BODY_ values give each case's position within BODY, with 0 for empty.
		/// IS_BODY_CLIENTBOOTSTRAPREQUEST and BODY_CLIENTBOOTSTRAPREQUEST_BUSNAME are both 1 but
		/// index different things.
		/// </summary>
		public const int IS_BODY_EMPTY = 0;
		public const int IS_BODY_CLIENTBOOTSTRAPREQUEST = 1;
		public const int IS_BODY_CLIENTBOOTSTRAPREPLY = 2;
		public const int IS_BODY_CLIENTATTACHREQUEST = 3;
		public const int IS_BODY_CLIENTATTACHREQUEST2 = 4;
		public const int IS_BODY_CLIENTATTACHREPLY = 5;
		public const int IS_BODY_MECONNECTREQUEST = 6;
		public const int IS_BODY_MECONNECTREPLY = 7;
		public const int IS_BODY_MELINKREQUEST = 8;
		public const int IS_BODY_MELINKREPLY = 9;
		public const int IS_BODY_MEBRIDGEREQUEST = 10;
		public const int IS_BODY_MEBRIDGEREPLY = 11;
		public const int IS_BODY_MEBRIDGEBOOTSTRAPREQUEST = 12;
		public const int IS_BODY_MEBRIDGEBOOTSTRAPREPLY = 13;
		/// <summary>
		/// The client bootstrap request case owns plain fields 1 to 11: ten of its own, 1 to 10,
		/// plus CONNECTIONMODE at 11 from the nested UPDATE1 alternative. The client bootstrap
		/// reply block then starts at 12.
		/// </summary>
		public const int BODY_CLIENTBOOTSTRAPREQUEST_BUSNAME = 1;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_CREDENTIALTYPE = 2;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_USERID = 3;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_PASSWORD = 4;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_TARGETGROUPNAME = 5;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_TARGETGROUPTYPE = 6;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_TARGETSIGNIFICANCE = 7;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_CONNECTIONPROXIMITY = 8;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_TARGETTRANSPORTCHAIN = 9;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_BOOTSTRAPTRANSPORTCHAIN = 10;
		/// <summary>
		/// UPDATE1 has two cases, EMPTY at 0 and CONNECTIONMODE at 1. The case constant and its
		/// field constant share a name stem, but one is 1 and the other is 11.
		/// </summary>
		public const int BODY_CLIENTBOOTSTRAPREQUEST_UPDATE1 = 84;
		public const int IS_BODY_CLIENTBOOTSTRAPREQUEST_UPDATE1_EMPTY = 0;
		public const int IS_BODY_CLIENTBOOTSTRAPREQUEST_UPDATE1_CONNECTIONMODE = 1;
		public const int BODY_CLIENTBOOTSTRAPREQUEST_UPDATE1_CONNECTIONMODE = 11;
		public const int BODY_CLIENTBOOTSTRAPREPLY_RETURNCODE = 12;
		public const int BODY_CLIENTBOOTSTRAPREPLY_FAILUREREASON = 13;
		public const int BODY_CLIENTBOOTSTRAPREPLY_ENDPOINTDATA = 14;
		public const int BODY_CLIENTBOOTSTRAPREPLY_BUSNAME = 15;
		public const int BODY_CLIENTBOOTSTRAPREPLY_SUBNETNAME = 16;
		public const int BODY_CLIENTBOOTSTRAPREPLY_MESSAGINGENGINENAME = 17;
		public const int BODY_CLIENTATTACHREQUEST_BUSNAME = 18;
		public const int BODY_CLIENTATTACHREQUEST_CREDENTIALTYPE = 19;
		public const int BODY_CLIENTATTACHREQUEST_USERID = 20;
		public const int BODY_CLIENTATTACHREQUEST_PASSWORD = 21;
		public const int BODY_CLIENTATTACHREQUEST_MENAME = 22;
		public const int BODY_CLIENTATTACHREQUEST_SUBNETNAME = 23;
		/// <summary>
		/// The second attach request case has fields 24 to 28, with REQUIREDBUSNAME and MEUUID
		/// where the first case, 18 to 23, has BUSNAME, MENAME and SUBNETNAME.
		/// </summary>
		public const int BODY_CLIENTATTACHREQUEST2_REQUIREDBUSNAME = 24;
		public const int BODY_CLIENTATTACHREQUEST2_CREDENTIALTYPE = 25;
		public const int BODY_CLIENTATTACHREQUEST2_USERID = 26;
		public const int BODY_CLIENTATTACHREQUEST2_PASSWORD = 27;
		public const int BODY_CLIENTATTACHREQUEST2_MEUUID = 28;
		public const int BODY_CLIENTATTACHREPLY_RETURNCODE = 29;
		public const int BODY_CLIENTATTACHREPLY_FAILUREREASON = 30;
		/// <summary>
		/// The ME connect, link and bridge request and reply cases each carry their own MAGICNUMBER
		/// field, giving six separate indexes: 31, 40, 45, 54, 58 and 67. The client and bootstrap
		/// cases have none.
		/// </summary>
		public const int BODY_MECONNECTREQUEST_MAGICNUMBER = 31;
		public const int BODY_MECONNECTREQUEST_REQUIREDBUSNAME = 32;
		public const int BODY_MECONNECTREQUEST_USERID = 33;
		public const int BODY_MECONNECTREQUEST_PASSWORD = 34;
		public const int BODY_MECONNECTREQUEST_REQUIREDMENAME = 35;
		public const int BODY_MECONNECTREQUEST_REQUIREDSUBNETNAME = 36;
		public const int BODY_MECONNECTREQUEST_REQUESTINGMENAME = 37;
		public const int BODY_MECONNECTREQUEST_REQUESTINGMEUUID = 38;
		public const int BODY_MECONNECTREQUEST_SUBNETMESSAGINGENGINES = 39;
		public const int BODY_MECONNECTREPLY_MAGICNUMBER = 40;
		public const int BODY_MECONNECTREPLY_RETURNCODE = 41;
		public const int BODY_MECONNECTREPLY_REPLYINGMEUUID = 42;
		public const int BODY_MECONNECTREPLY_SUBNETMESSAGINGENGINES = 43;
		public const int BODY_MECONNECTREPLY_FAILUREREASON = 44;
		public const int BODY_MELINKREQUEST_MAGICNUMBER = 45;
		public const int BODY_MELINKREQUEST_REQUIREDBUSNAME = 46;
		public const int BODY_MELINKREQUEST_USERID = 47;
		public const int BODY_MELINKREQUEST_PASSWORD = 48;
		public const int BODY_MELINKREQUEST_REQUIREDMENAME = 49;
		public const int BODY_MELINKREQUEST_REQUIREDSUBNETNAME = 50;
		public const int BODY_MELINKREQUEST_REQUESTINGMENAME = 51;
		public const int BODY_MELINKREQUEST_REQUESTINGMEUUID = 52;
		public const int BODY_MELINKREQUEST_REQUESTINGSUBNETNAME = 53;
		public const int BODY_MELINKREPLY_MAGICNUMBER = 54;
		public const int BODY_MELINKREPLY_RETURNCODE = 55;
		public const int BODY_MELINKREPLY_REPLYINGMEUUID = 56;
		public const int BODY_MELINKREPLY_FAILUREREASON = 57;
		public const int BODY_MEBRIDGEREQUEST_MAGICNUMBER = 58;
		public const int BODY_MEBRIDGEREQUEST_REQUIREDBUSNAME = 59;
		public const int BODY_MEBRIDGEREQUEST_USERID = 60;
		public const int BODY_MEBRIDGEREQUEST_PASSWORD = 61;
		public const int BODY_MEBRIDGEREQUEST_REQUIREDMENAME = 62;
		public const int BODY_MEBRIDGEREQUEST_REQUESTINGBUSNAME = 63;
		public const int BODY_MEBRIDGEREQUEST_REQUESTINGMENAME = 64;
		public const int BODY_MEBRIDGEREQUEST_REQUESTINGMEUUID = 65;
		public const int BODY_MEBRIDGEREQUEST_LINKNAME = 66;
		public const int BODY_MEBRIDGEREPLY_MAGICNUMBER = 67;
		public const int BODY_MEBRIDGEREPLY_RETURNCODE = 68;
		public const int BODY_MEBRIDGEREPLY_REPLYINGMEUUID = 69;
		public const int BODY_MEBRIDGEREPLY_FAILUREREASON = 70;
		/// <summary>
		/// The bridge bootstrap cases, 71 to 82, end the plain field numbering. Their reply has the
		/// same field set as the client bootstrap reply, in the same order.
		/// </summary>
		public const int BODY_MEBRIDGEBOOTSTRAPREQUEST_REQUIREDBUSNAME = 71;
		public const int BODY_MEBRIDGEBOOTSTRAPREQUEST_USERID = 72;
		public const int BODY_MEBRIDGEBOOTSTRAPREQUEST_PASSWORD = 73;
		public const int BODY_MEBRIDGEBOOTSTRAPREQUEST_REQUESTINGBUSNAME = 74;
		public const int BODY_MEBRIDGEBOOTSTRAPREQUEST_LINKNAME = 75;
		public const int BODY_MEBRIDGEBOOTSTRAPREQUEST_REQUIREDTRANSPORTCHAIN = 76;
		public const int BODY_MEBRIDGEBOOTSTRAPREPLY_RETURNCODE = 77;
		public const int BODY_MEBRIDGEBOOTSTRAPREPLY_FAILUREREASON = 78;
		public const int BODY_MEBRIDGEBOOTSTRAPREPLY_ENDPOINTDATA = 79;
		public const int BODY_MEBRIDGEBOOTSTRAPREPLY_BUSNAME = 80;
		public const int BODY_MEBRIDGEBOOTSTRAPREPLY_SUBNETNAME = 81;
		public const int BODY_MEBRIDGEBOOTSTRAPREPLY_MESSAGINGENGINENAME = 82;

		// PoetSupport static accessor
		public static TrmFirstContactSchema schema = new TrmFirstContactSchema();
	}
}
