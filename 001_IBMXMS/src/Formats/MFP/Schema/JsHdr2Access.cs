/*
 * Maps the fields and cases in the JsHdr2Schema text to integer indexes, and holds one shared
 * JsHdr2Schema instance. Plain fields, including those nested inside cases, take 0 to 55 in the
 * order they appear in the schema string, so forwardRoutingPath's destinationName, meId and
 * busName take 0, 1 and 2. Every brace-delimited alternative field then takes the next numbers, 56
 * to 74, also in text order. The IS_ constants use a separate numbering: each case's position
 * within its own alternative, starting at 0.
 */
namespace IBM.XMS.Formats.MFP.Schema
{
	/// <summary>
	/// Apart from schema, every member is a compile-time constant, so callers get these values
	/// copied in when they are compiled. Renumbering therefore means rebuilding every user.
	/// </summary>
	internal sealed class JsHdr2Access
	{
		public const int FORWARDROUTINGPATH_DESTINATIONNAME = 0;
		public const int FORWARDROUTINGPATH_MEID = 1;
		public const int FORWARDROUTINGPATH_BUSNAME = 2;
		public const int FORWARDROUTINGPATHLOCALONLY = 3;
		public const int REVERSEROUTINGPATH_DESTINATIONNAME = 4;
		public const int REVERSEROUTINGPATH_MEID = 5;
		public const int REVERSEROUTINGPATH_BUSNAME = 6;
		public const int REVERSEROUTINGPATHLOCALONLY = 7;
		public const int PRIORITY = 8;
		public const int RELIABILITY = 9;
		public const int TIMETOLIVE = 10;
		public const int TIMESTAMP = 11;
		public const int MESSAGEWAITTIME = 12;
		public const int REDELIVEREDCOUNT = 13;
		public const int BUS = 14;
		public const int PRODUCERTYPE = 15;
		public const int FLAGS = 16;
		/// <summary>
		/// XAPPID is 56 because the 56 plain fields, 0 to 55, are numbered first. Its cases follow
		/// the text order empty, compact, stringvalue and so get 0, 1 and 2. The fields inside
		/// those cases, compact and stringvalue, are plain fields and take 17 and 18.
		/// </summary>
		public const int XAPPID = 56;
		public const int IS_XAPPID_EMPTY = 0;
		public const int IS_XAPPID_COMPACT = 1;
		public const int IS_XAPPID_STRINGVALUE = 2;
		public const int XAPPID_COMPACT = 17;
		public const int XAPPID_STRINGVALUE = 18;
		public const int ROUTINGDESTINATION = 57;
		public const int IS_ROUTINGDESTINATION_EMPTY = 0;
		public const int IS_ROUTINGDESTINATION_VALUE = 1;
		public const int ROUTINGDESTINATION_VALUE_NAME = 19;
		public const int ROUTINGDESTINATION_VALUE_MEID = 20;
		public const int ROUTINGDESTINATION_VALUE_BUSNAME = 21;
		public const int REQUESTMETRICS = 58;
		public const int IS_REQUESTMETRICS_UNSET = 0;
		public const int IS_REQUESTMETRICS_CORRELATOR = 1;
		public const int REQUESTMETRICS_CORRELATOR_ARM = 22;
		public const int REQUESTMETRICS_CORRELATOR_RM = 23;
		public const int REPORTEXPIRY = 59;
		public const int IS_REPORTEXPIRY_UNSET = 0;
		public const int IS_REPORTEXPIRY_VALUE = 1;
		public const int REPORTEXPIRY_VALUE = 24;
		public const int REPORTCOD = 60;
		public const int IS_REPORTCOD_UNSET = 0;
		public const int IS_REPORTCOD_VALUE = 1;
		public const int REPORTCOD_VALUE = 25;
		public const int REPORTCOA = 61;
		public const int IS_REPORTCOA_UNSET = 0;
		public const int IS_REPORTCOA_VALUE = 1;
		public const int REPORTCOA_VALUE = 26;
		public const int GUARANTEED = 62;
		public const int IS_GUARANTEED_EMPTY = 0;
		public const int IS_GUARANTEED_SET = 1;
		public const int GUARANTEED_SET_SOURCEMEUUID = 27;
		public const int GUARANTEED_SET_TARGETMEUUID = 28;
		public const int GUARANTEED_SET_TARGETDESTDEFUUID = 29;
		public const int GUARANTEED_SET_STREAMUUID = 30;
		public const int GUARANTEED_SET_PROTOCOLTYPE = 31;
		public const int GUARANTEED_SET_PROTOCOLVERSION = 32;
		public const int GUARANTEEDXBUS = 63;
		public const int IS_GUARANTEEDXBUS_EMPTY = 0;
		public const int IS_GUARANTEEDXBUS_SET = 1;
		public const int GUARANTEEDXBUS_SET_LINKNAME = 33;
		public const int GUARANTEEDXBUS_SET_SOURCEBUSUUID = 34;
		public const int GUARANTEEDVALUE = 64;
		public const int IS_GUARANTEEDVALUE_EMPTY = 0;
		public const int IS_GUARANTEEDVALUE_SET = 1;
		public const int GUARANTEEDVALUE_SET_STARTTICK = 35;
		public const int GUARANTEEDVALUE_SET_ENDTICK = 36;
		public const int GUARANTEEDVALUE_SET_VALUETICK = 37;
		public const int GUARANTEEDVALUE_SET_COMPLETEDPREFIX = 38;
		public const int GUARANTEEDVALUE_SET_REQUESTEDONLY = 39;
		public const int GUARANTEEDREMOTEBROWSE = 65;
		public const int IS_GUARANTEEDREMOTEBROWSE_EMPTY = 0;
		public const int IS_GUARANTEEDREMOTEBROWSE_SET = 1;
		public const int GUARANTEEDREMOTEBROWSE_SET_BROWSEID = 40;
		public const int GUARANTEEDREMOTEBROWSE_SET_SEQNUM = 41;
		public const int GUARANTEEDREMOTEGET = 66;
		public const int IS_GUARANTEEDREMOTEGET_EMPTY = 0;
		public const int IS_GUARANTEEDREMOTEGET_SET = 1;
		public const int GUARANTEEDREMOTEGET_SET_WAITTIME = 42;
		public const int GUARANTEEDREMOTEGET_SET_PREVTICK = 43;
		public const int GUARANTEEDREMOTEGET_SET_STARTTICK = 44;
		public const int GUARANTEEDREMOTEGET_SET_VALUETICK = 45;
		public const int EXCEPTION = 67;
		public const int IS_EXCEPTION_EMPTY = 0;
		public const int IS_EXCEPTION_DETAIL = 1;
		public const int EXCEPTION_DETAIL_REASON = 46;
		public const int EXCEPTION_DETAIL_TIMESTAMP = 47;
		public const int EXCEPTION_DETAIL_INSERTS = 48;
		/// <summary>
		/// problemDestination sits inside exception's detail case but is still numbered in text
		/// order among the alternatives: 68 comes after EXCEPTION at 67 and before JMSDELIVERYMODE
		/// at 69. Its data field, 49, likewise follows the inserts field at 48.
		/// </summary>
		public const int EXCEPTION_DETAIL_PROBLEMDESTINATION = 68;
		public const int IS_EXCEPTION_DETAIL_PROBLEMDESTINATION_EMPTY = 0;
		public const int IS_EXCEPTION_DETAIL_PROBLEMDESTINATION_DATA = 1;
		public const int EXCEPTION_DETAIL_PROBLEMDESTINATION_DATA = 49;
		public const int JMSDELIVERYMODE = 69;
		public const int IS_JMSDELIVERYMODE_EMPTY = 0;
		public const int IS_JMSDELIVERYMODE_DATA = 1;
		public const int JMSDELIVERYMODE_DATA = 50;
		public const int JMSEXPIRATION = 70;
		public const int IS_JMSEXPIRATION_EMPTY = 0;
		public const int IS_JMSEXPIRATION_DATA = 1;
		public const int JMSEXPIRATION_DATA = 51;
		public const int JMSDESTINATION = 71;
		public const int IS_JMSDESTINATION_EMPTY = 0;
		public const int IS_JMSDESTINATION_DATA = 1;
		public const int JMSDESTINATION_DATA = 52;
		public const int JMSREPLYTO = 72;
		public const int IS_JMSREPLYTO_EMPTY = 0;
		public const int IS_JMSREPLYTO_DATA = 1;
		public const int JMSREPLYTO_DATA = 53;
		public const int JMSTYPE = 73;
		public const int IS_JMSTYPE_EMPTY = 0;
		public const int IS_JMSTYPE_DATA = 1;
		public const int JMSTYPE_DATA = 54;
		public const int TRANSPORTVERSION = 74;
		public const int IS_TRANSPORTVERSION_EMPTY = 0;
		public const int IS_TRANSPORTVERSION_DATA = 1;
		public const int TRANSPORTVERSION_DATA = 55;

		// PoetSupport static accessor
		public static JsHdr2Schema schema = new JsHdr2Schema();
	}
}
