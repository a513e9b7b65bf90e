/*
 * Converts between the JMS_IBM_MQMD_* properties of a provider message and MQ message descriptor
 * fields, and writes map-message entries as XML-like elements. On send, the
 * OverrideHeaderFromMQMDProps overloads copy each property present on the message onto either a
 * raw MQMessageDescriptor or an MQMessage, raising the version from 1 to 2 when a group or segment
 * field is set. On receive, the SetMQMDPropsFromHeader overloads copy every descriptor field back
 * as a property. Each direction acts only when the destination's MQMD write or read flag is on.
 * WriteTriplet builds one element per name and value and calls EscapeXMLChars for text, which
 * calls IntToHex to write characters beyond 16 bits as numeric references.
 */
using System;
using System.Text;
using System.Globalization;

using IBM.XMS.Client.WMQ.Common;

using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.WMQ;

namespace IBM.XMS.Client.WMQ.Messages
{
	/// <summary>
	/// Holds only static helpers; being abstract, it cannot be instantiated.
	/// </summary>
	public abstract class WmqMarshalUtils
	{
		/// <summary>
		/// Each data-type suffix starts with a space and ends with '&gt;', so WriteTriplet appends
		/// it straight after the element name and it closes the start tag; for example the int
		/// suffix turns "&lt;count" into "&lt;count dt='i4'&gt;".
		/// </summary>
		private const String DATATYPE_CHAR = " dt='char'>";
		private const String DATATYPE_STRING = " dt='string'>";
		private const String DATATYPE_BOOL = " dt='boolean'>";
		private const String DATATYPE_BYTEARRAY = " dt='bin.hex'>";
		private const String DATATYPE_BYTE = " dt='i1'>";
		private const String DATATYPE_SHORT = " dt='i2'>";
		private const String DATATYPE_INT = " dt='i4'>";
		private const String DATATYPE_LONG = " dt='i8'>";
		private const String DATATYPE_FLOAT = " dt='r4'>";
		private const String DATATYPE_DOUBLE = " dt='r8'>";
		/// <summary>
		/// Written in place of a data type when the value is null, giving an empty element such as
		/// "&lt;key xsi:nil='true'&gt;&lt;/key&gt;".
		/// </summary>
		private const String DATA_NULL_VALUE = " xsi:nil='true'>";
		/// <summary>
		/// Replacements that EscapeXMLChars emits for the five characters that are markup in XML
		/// text and attribute values.
		/// </summary>
		private const String ESC_SEQUENCE_LT = "&lt;";
		private const String ESC_SEQUENCE_GT = "&gt;";
		private const String ESC_SEQUENCE_AMP = "&amp;";
	   	private const String ESC_SEQUENCE_QUOT = "&quot;";
    	private const String ESC_SEQUENCE_APOS = "&apos;";

		
		
		//---------------------------------------------------------------------------
        // functions which marshal Jms provider message header properties
        //--------------------------------------------------------------------------- 
        
        
    	
		private static readonly IBM.XMS.Util.TraceComponent tc = IBM.XMS.Util.Tr.Register(typeof(WmqMarshalUtils), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");


		// Locale strings used.
		private static CultureInfo dateTimeCulture = new CultureInfo("en-US");

		

 
		// move to header
		internal static void OverrideHeaderFromMQMDProps(ProviderDestination destination,
                                                       ProviderMessage message,
                                                       IBM.WMQ.MQMessageDescriptor mqmd)
		{
			// Copies onto a raw descriptor each JMS_IBM_MQMD_* property the message carries,
			// leaving fields with no matching property at their current values. The cast below
			// throws InvalidCastException if destination is not a WmqDestination.
			if (tc.EntryEnabled) Tr.Entry(tc, "OverrideHeaderFromMQMDProps()");
			
			// The destination's write flag gates every override; when it is off the descriptor is
			// left untouched.
			if (((WmqDestination)destination).mqmdWriteEnabled_)
			{
				// Set when any field that exists only in version 2 of the descriptor (group id,
				// sequence number, offset, flags, original length) is written, so the version can
				// be raised at the end.
				bool extendedMQMDProperty = false;
				
				if (message.PropertyExists("JMS_IBM_MQMD_Report"))
				{
					int report = message.GetIntProperty("JMS_IBM_MQMD_Report");
					mqmd.Report = report;
				}
				
				if (message.PropertyExists("JMS_IBM_MQMD_MsgType"))
				{
					int msgType = message.GetIntProperty("JMS_IBM_MQMD_MsgType");
					mqmd.MsgType = msgType;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Expiry"))
				{
					int expiry = message.GetIntProperty("JMS_IBM_MQMD_Expiry");
					mqmd.Expiry = expiry;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Feedback"))
				{
					int feedback = message.GetIntProperty("JMS_IBM_MQMD_Feedback");
					mqmd.Feedback = feedback;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Encoding"))
				{
					int encoding = message.GetIntProperty("JMS_IBM_MQMD_Encoding");
					mqmd.Encoding = encoding;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_CodedCharSetId"))
				{
					int ccsid = message.GetIntProperty("JMS_IBM_MQMD_CodedCharSetId");
					mqmd.CodedCharacterSetId = ccsid;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Format"))
				{
					String format = message.GetStringProperty("JMS_IBM_MQMD_Format");
					// String fields are encoded into byte arrays: the descriptor's current array
					// is passed by reference to WmqMarshal.GetBytes and whatever array comes back
					// is assigned to the field again.
					byte[] formatBytes = mqmd.Format;
					WmqMarshal.GetBytes(format, ref formatBytes);
					mqmd.Format = formatBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Priority"))
				{
					int priority = message.GetIntProperty("JMS_IBM_MQMD_Priority");
					mqmd.Priority = priority;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Persistence"))
				{
					int persistence = message.GetIntProperty("JMS_IBM_MQMD_Persistence");
					mqmd.Persistence = persistence;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_MsgId"))
				{
					Object msgId = message.GetObjectProperty("JMS_IBM_MQMD_MsgId");
					// Identifier fields must hold a byte[]; ObjectAsByteArray throws an
					// XMSException for any other type, including null, which ends the override
					// partway with the earlier fields already changed.
					mqmd.MsgId = ObjectAsByteArray("JMS_IBM_MQMD_MsgId", msgId);
				}

				if (message.PropertyExists("JMS_IBM_MQMD_CorrelId"))
				{
					Object correlId = message.GetObjectProperty("JMS_IBM_MQMD_CorrelId");
					mqmd.CorrelId = ObjectAsByteArray("JMS_IBM_MQMD_CorrelId", correlId);
				}

				if (message.PropertyExists("JMS_IBM_MQMD_ReplyToQ"))
				{
					String replyToQ = message.GetStringProperty("JMS_IBM_MQMD_ReplyToQ");
					byte[] replyToQBytes = mqmd.ReplyToQueue;
					WmqMarshal.GetBytes(replyToQ, ref replyToQBytes);
					mqmd.ReplyToQueue = replyToQBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_ReplyToQMgr"))
				{
					String replyToQMgr = message.GetStringProperty("JMS_IBM_MQMD_ReplyToQMgr");
					byte[] replyToQMgrBytes = mqmd.ReplyToQueueMgr;
					WmqMarshal.GetBytes(replyToQMgr, ref replyToQMgrBytes);
					mqmd.ReplyToQueueMgr = replyToQMgrBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_UserIdentifier"))
				{
					String userIdentifier = message.GetStringProperty("JMS_IBM_MQMD_UserIdentifier");
					byte[] userIdBytes = mqmd.UserID;
					WmqMarshal.GetBytes(userIdentifier, ref userIdBytes);
					mqmd.UserID = userIdBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_AccountingToken"))
				{
					Object accountingTokenObject = message.GetObjectProperty("JMS_IBM_MQMD_AccountingToken");
					byte[] accountingToken = ObjectAsByteArray("JMS_IBM_MQMD_AccountingToken", accountingTokenObject);
					mqmd.AccountingToken = accountingToken;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_ApplIdentityData"))
				{
					String applIdentityData = message.GetStringProperty("JMS_IBM_MQMD_ApplIdentityData");
					byte[] applIdentityDataBytes = mqmd.ApplIdentityData;
					WmqMarshal.GetBytes(applIdentityData, ref applIdentityDataBytes);
					mqmd.ApplIdentityData = applIdentityDataBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutApplType"))
				{
					int putApplType = message.GetIntProperty("JMS_IBM_MQMD_PutApplType");
					mqmd.PutApplType = putApplType;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutApplName"))
				{
					String putApplName = message.GetStringProperty("JMS_IBM_MQMD_PutApplName");
					byte[] putApplNameBytes = mqmd.PutApplName;
					WmqMarshal.GetBytes(putApplName, ref putApplNameBytes);
					mqmd.PutApplName = putApplNameBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutDate"))
				{
					String putDate = message.GetStringProperty("JMS_IBM_MQMD_PutDate");
					byte[] putDateBytes = mqmd.PutDate;
					WmqMarshal.GetBytes(putDate, ref putDateBytes);
					mqmd.PutDate = putDateBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutTime"))
				{
					String putTime = message.GetStringProperty("JMS_IBM_MQMD_PutTime");
					byte[] putTimeBytes = mqmd.PutTime;
					WmqMarshal.GetBytes(putTime, ref putTimeBytes);
					mqmd.PutTime = putTimeBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_ApplOriginData"))
				{
					String applOriginData = message.GetStringProperty("JMS_IBM_MQMD_ApplOriginData");
					byte[] applOriginDataBytes = mqmd.ApplOriginData;
					WmqMarshal.GetBytes(applOriginData, ref applOriginDataBytes);
					mqmd.ApplOriginData = applOriginDataBytes;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_GroupId"))
				{
					Object groupId = message.GetObjectProperty("JMS_IBM_MQMD_GroupId");
					byte[] groupIdBytes = ObjectAsByteArray("JMS_IBM_MQMD_GroupId", groupId);
					mqmd.GroupID = groupIdBytes;
					// Group and segment fields mark the descriptor as needing version 2.
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_MsgSeqNumber"))
				{
					int msgSeqNumber = message.GetIntProperty("JMS_IBM_MQMD_MsgSeqNumber");
					mqmd.MsgSequenceNumber = msgSeqNumber;
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Offset"))
				{
					int offset = message.GetIntProperty("JMS_IBM_MQMD_Offset");
					mqmd.Offset = offset;
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_MsgFlags"))
				{
					int msgFlags = message.GetIntProperty("JMS_IBM_MQMD_MsgFlags");
					mqmd.MsgFlags = msgFlags;
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_OriginalLength"))
				{
					int originalLength = message.GetIntProperty("JMS_IBM_MQMD_OriginalLength");
					mqmd.OriginalLength = originalLength;
					extendedMQMDProperty = true;
				}

				// Only a version 1 descriptor is raised; one already above 1, or one with no
				// extended field set, keeps its version. Example: Offset set on a version 1
				// descriptor ends with Version 2.
				if (mqmd.Version == 1 && extendedMQMDProperty == true)
				{
					mqmd.Version = 2;
				}

			}
			if (tc.EntryEnabled) Tr.Exit(tc, "OverrideHeaderFromMQMDProps()");
		}

		#region [MQDotnet] OverrideHeaderFromMQMDProps
		//this method is used to propegate JMS_IBM_MQMD* properties set on an ProviderMessage over that message 
		//now being sent by MQDotnet, overriding what the base message property values are. This code now basically duplicates 
		//above method with same name
		public static void OverrideHeaderFromMQMDProps(ProviderDestination destination,
                                                   ProviderMessage message,
                                                   IBM.WMQ.MQMessage mqMsg)
		{
			// Same override for an MQMessage, whose text properties take strings, so no
			// WmqMarshal.GetBytes encoding is done here.
			if (tc.EntryEnabled) Tr.Entry(tc, "OverrideHeaderFromMQMDProps(ProviderDestination, ProviderMessage, MQMessage)");

			//on message puts the headers get built from jms message header values, only need do this for specified values .. if(mqmdWriteEnabled)
			if (((WmqDestination)destination).mqmdWriteEnabled_)
			{
				bool extendedMQMDProperty = false;

				//service details
				if (message.PropertyExists("JMS_IBM_MQMD_Report"))
				{
					int report = message.GetIntProperty("JMS_IBM_MQMD_Report");
					mqMsg.Report = report;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_MsgType"))
				{
					int msgType = message.GetIntProperty("JMS_IBM_MQMD_MsgType");
					mqMsg.MessageType = msgType;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Expiry"))
				{
					int expiry = message.GetIntProperty("JMS_IBM_MQMD_Expiry");
					mqMsg.Expiry = expiry;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Feedback"))
				{
					int feedback = message.GetIntProperty("JMS_IBM_MQMD_Feedback");
					mqMsg.Feedback = feedback;
				}

				//encoding and character set
				if (message.PropertyExists("JMS_IBM_MQMD_Encoding"))
				{
					int encoding = message.GetIntProperty("JMS_IBM_MQMD_Encoding");
					mqMsg.Encoding = encoding;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_CodedCharSetId"))
				{
					int ccsid = message.GetIntProperty("JMS_IBM_MQMD_CodedCharSetId");
					mqMsg.CharacterSet = ccsid;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Format"))
				{
					string format = message.GetStringProperty("JMS_IBM_MQMD_Format");
					// Format, queue names, user id and application data are assigned as strings,
					// unlike the descriptor overload, which encodes them into the existing byte
					// arrays.
					mqMsg.Format = format;
				}

				//priority and persistence
				if (message.PropertyExists("JMS_IBM_MQMD_Priority"))
				{
					int priority = message.GetIntProperty("JMS_IBM_MQMD_Priority");
					mqMsg.Priority = priority;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Persistence"))
				{
					int persistence = message.GetIntProperty("JMS_IBM_MQMD_Persistence");
					mqMsg.Persistence = persistence;
				}

				//identifiers
				if (message.PropertyExists("JMS_IBM_MQMD_MsgId"))
				{
					Object msgId = message.GetObjectProperty("JMS_IBM_MQMD_MsgId");
					mqMsg.MessageId = ObjectAsByteArray("JMS_IBM_MQMD_MsgId", msgId);
				}

				if (message.PropertyExists("JMS_IBM_MQMD_CorrelId"))
				{
					Object correlId = message.GetObjectProperty("JMS_IBM_MQMD_CorrelId");
					mqMsg.CorrelationId = ObjectAsByteArray("JMS_IBM_MQMD_CorrelId", correlId);
				}

				//reply to q details (for reply messages)
				if (message.PropertyExists("JMS_IBM_MQMD_ReplyToQ"))
				{
					String replyToQ = message.GetStringProperty("JMS_IBM_MQMD_ReplyToQ");
					mqMsg.ReplyToQueueName = replyToQ;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_ReplyToQMgr"))
				{
					String replyToQMgr = message.GetStringProperty("JMS_IBM_MQMD_ReplyToQMgr");
					mqMsg.ReplyToQueueManagerName = replyToQMgr;
				}

				//userid and token
				if (message.PropertyExists("JMS_IBM_MQMD_UserIdentifier"))
				{
					String userIdentifier = message.GetStringProperty("JMS_IBM_MQMD_UserIdentifier");
					mqMsg.UserId = userIdentifier;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_AccountingToken"))
				{
					// The accounting token is read with GetStringProperty here, while the
					// descriptor overload requires it to be a byte[].
					String accountingToken = message.GetStringProperty("JMS_IBM_MQMD_AccountingToken");
					mqMsg.AccountingToken = accountingToken;
				}

				//application info
				if (message.PropertyExists("JMS_IBM_MQMD_ApplIdentityData"))
				{
					String applIdentityData = message.GetStringProperty("JMS_IBM_MQMD_ApplIdentityData");
					mqMsg.ApplicationIdData = applIdentityData;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutApplType"))
				{
					int putApplType = message.GetIntProperty("JMS_IBM_MQMD_PutApplType");
					mqMsg.PutApplicationType = putApplType;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutApplName"))
				{
					String putApplName = message.GetStringProperty("JMS_IBM_MQMD_PutApplName");
					mqMsg.PutApplicationName = putApplName;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_PutDate"))
				{
					//MQDotnet same for putdate and put time, easier to send both on message put than build sep apis 
					if (message.PropertyExists("JMS_IBM_MQMD_PutTime"))
					{
						// Date and time are joined and parsed together because MQMessage keeps
						// them as one PutDateTime; the date must be eight digits yyyyMMdd and the
						// time eight digits HHmmss plus hundredths, or ParseExact throws a
						// FormatException. Example: time "13450250" parses as 13:45:02.50.
						String PutDateTime = message.GetStringProperty("JMS_IBM_MQMD_PutDate") + message.GetStringProperty("JMS_IBM_MQMD_PutTime");
						mqMsg.PutDateTime = DateTime.ParseExact(PutDateTime, "yyyyMMddHHmmssff", dateTimeCulture);
					}
					else
					{
						//no put time given, so the time of day is sent as zeroes
						String PutDateTime = message.GetStringProperty("JMS_IBM_MQMD_PutDate") + "00000000";
						// Eight zeros fill HHmmssff so the same sixteen-character format parses,
						// giving midnight of the given date.
						mqMsg.PutDateTime = DateTime.ParseExact(PutDateTime, "yyyyMMddHHmmssff", dateTimeCulture);
					}


				}

				if (message.PropertyExists("JMS_IBM_MQMD_ApplOriginData"))
				{
					String applOriginData = message.GetStringProperty("JMS_IBM_MQMD_ApplOriginData");
					mqMsg.ApplicationOriginData = applOriginData;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_GroupId"))
				{
					Object groupId = message.GetObjectProperty("JMS_IBM_MQMD_GroupId");
					mqMsg.GroupId = ObjectAsByteArray("JMS_IBM_MQMD_GroupId", groupId);
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_MsgSeqNumber"))
				{
					int msgSeqNumber = message.GetIntProperty("JMS_IBM_MQMD_MsgSeqNumber");
					mqMsg.MessageSequenceNumber = msgSeqNumber;
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_Offset"))
				{
					int offset = message.GetIntProperty("JMS_IBM_MQMD_Offset");
					mqMsg.Offset = offset;
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_MsgFlags"))
				{
					int msgFlags = message.GetIntProperty("JMS_IBM_MQMD_MsgFlags");
					mqMsg.MessageFlags = msgFlags;
					extendedMQMDProperty = true;
				}

				if (message.PropertyExists("JMS_IBM_MQMD_OriginalLength"))
				{
					int originalLength = message.GetIntProperty("JMS_IBM_MQMD_OriginalLength");
					mqMsg.OriginalLength = originalLength;
					extendedMQMDProperty = true;
				}

				// Same version rule as the descriptor overload: raised from 1 to 2 only when an
				// extended field was set.
				if (mqMsg.Version == 1 && extendedMQMDProperty == true)
				{
					mqMsg.Version = 2;
				}
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "OverrideHeaderFromMQMDProps(ProviderDestination, ProviderMessage, MQMessage)");
		}

		#endregion

				
		// get from header
		internal static void SetMQMDPropsFromHeader(ProviderDestination destination,
                                                       ProviderMessage message,
                                                       IBM.WMQ.MQMessageDescriptor mqmd)
		
		{
			// Copies every descriptor field onto the message as a JMS_IBM_MQMD_* property; unlike
			// the override, no field is skipped, whatever its value.
			if (tc.EntryEnabled) Tr.Entry(tc, "SetMQMDPropsFromHeader()");
			
			// The destination's read flag gates the whole copy; when it is off this method sets
			// none of these properties.
			if (((WmqDestination)destination).mqmdReadEnabled_)
			{
				int report = mqmd.Report;
				message.SetIntProperty("JMS_IBM_MQMD_Report", report);

				int msgType = mqmd.MsgType;
				message.SetIntProperty("JMS_IBM_MQMD_MsgType", msgType);

				int expiry = mqmd.Expiry;
				message.SetIntProperty("JMS_IBM_MQMD_Expiry", expiry);

				int feedback = mqmd.Feedback;
				message.SetIntProperty("JMS_IBM_MQMD_Feedback", feedback);

				int encoding = mqmd.Encoding;
				message.SetIntProperty("JMS_IBM_MQMD_Encoding", encoding);

				int ccsid = mqmd.CodedCharacterSetId;
				message.SetIntProperty("JMS_IBM_MQMD_CodedCharSetId", ccsid);

				// Fixed-length text fields are turned back into strings with WmqMarshal.GetString;
				// integer fields are copied as they are.
				String format = WmqMarshal.GetString(mqmd.Format);
				message.SetStringProperty("JMS_IBM_MQMD_Format", format);

				int priority = mqmd.Priority;
				message.SetIntProperty("JMS_IBM_MQMD_Priority", priority);

				int persistence = mqmd.Persistence;
				message.SetIntProperty("JMS_IBM_MQMD_Persistence", persistence);

				byte[] msgId = mqmd.MsgId;
				// The descriptor's own array is handed to the message; no copy is made here.
				message.SetObjectProperty("JMS_IBM_MQMD_MsgId", msgId);

				byte[] correlId = mqmd.CorrelId;
				message.SetObjectProperty("JMS_IBM_MQMD_CorrelId", correlId);

				// BackoutCount is read here, but neither override method writes it back.
				int backoutCount = mqmd.BackoutCount;
				message.SetIntProperty("JMS_IBM_MQMD_BackoutCount", backoutCount);

				String replyToQ = WmqMarshal.GetString(mqmd.ReplyToQueue);
				message.SetStringProperty("JMS_IBM_MQMD_ReplyToQ", replyToQ);

				String replyToQMgr = WmqMarshal.GetString(mqmd.ReplyToQueueMgr);
				message.SetStringProperty("JMS_IBM_MQMD_ReplyToQMgr", replyToQMgr);

				String userIdentifier = WmqMarshal.GetString(mqmd.UserID);
				message.SetStringProperty("JMS_IBM_MQMD_UserIdentifier", userIdentifier);

				byte[] accountingToken = mqmd.AccountingToken;
				message.SetObjectProperty("JMS_IBM_MQMD_AccountingToken", accountingToken);

				String applIdentityData = WmqMarshal.GetString(mqmd.ApplIdentityData);
				message.SetStringProperty("JMS_IBM_MQMD_ApplIdentityData", applIdentityData);

				int putApplType = mqmd.PutApplType;
				message.SetIntProperty("JMS_IBM_MQMD_PutApplType", putApplType);

				String putApplName = WmqMarshal.GetString(mqmd.PutApplName);
				message.SetStringProperty("JMS_IBM_MQMD_PutApplName", putApplName);

				String putDate = WmqMarshal.GetString(mqmd.PutDate);
				message.SetStringProperty("JMS_IBM_MQMD_PutDate", putDate);

				String putTime = WmqMarshal.GetString(mqmd.PutTime);
				message.SetStringProperty("JMS_IBM_MQMD_PutTime", putTime);

				String applOriginData = WmqMarshal.GetString(mqmd.ApplOriginData);
				message.SetStringProperty("JMS_IBM_MQMD_ApplOriginData", applOriginData);

				byte[] groupId = mqmd.GroupID;
				message.SetObjectProperty("JMS_IBM_MQMD_GroupId", groupId);

				int msgSeqNumber = mqmd.MsgSequenceNumber;
				message.SetIntProperty("JMS_IBM_MQMD_MsgSeqNumber", msgSeqNumber);

				int offset = mqmd.Offset;
				message.SetIntProperty("JMS_IBM_MQMD_Offset", offset);

				int msgFlags = mqmd.MsgFlags;
				message.SetIntProperty("JMS_IBM_MQMD_MsgFlags", msgFlags);

				int originalLength = mqmd.OriginalLength;
				message.SetIntProperty("JMS_IBM_MQMD_OriginalLength", originalLength);

			}
			if (tc.EntryEnabled) Tr.Exit(tc, "SetMQMDPropsFromHeader()");
		}

		#region [MQDotnet] SetMQMDPropsFromHeader
		public static void SetMQMDPropsFromHeader(ProviderDestination destination,
                                                  ProviderMessage message,
                                                  IBM.WMQ.MQMessage mqMsg)
		{
			// MQMessage counterpart of the descriptor reader, setting the same property names from
			// the MQMessage accessors.
			if (tc.EntryEnabled) Tr.Entry(tc, "SetMQMDPropsFromHeader(ProviderDestination, ProviderMessage, MQMessage)");

			if (((WmqDestination)destination).mqmdReadEnabled_)
			{
				//service details
				message.SetIntProperty("JMS_IBM_MQMD_Report", mqMsg.Report);
				message.SetIntProperty("JMS_IBM_MQMD_MsgType", mqMsg.MessageType);
				message.SetIntProperty("JMS_IBM_MQMD_Expiry", mqMsg.Expiry);
				message.SetIntProperty("JMS_IBM_MQMD_Feedback", mqMsg.Feedback);

				//encoding and character set
				message.SetIntProperty("JMS_IBM_MQMD_Encoding", mqMsg.Encoding);
				message.SetIntProperty("JMS_IBM_MQMD_CodedCharSetId", mqMsg.CharacterSet);
				// Format, names and data come from the MQMessage as strings, where the descriptor
				// overload decodes byte arrays with WmqMarshal.GetString.
				message.SetStringProperty("JMS_IBM_MQMD_Format", mqMsg.Format);

				//priority and persistence
				message.SetIntProperty("JMS_IBM_MQMD_Priority", mqMsg.Priority);
				message.SetIntProperty("JMS_IBM_MQMD_Persistence", mqMsg.Persistence);

				//identifiers
				message.SetObjectProperty("JMS_IBM_MQMD_MsgId", mqMsg.MessageId);
				message.SetObjectProperty("JMS_IBM_MQMD_CorrelId", mqMsg.CorrelationId);
				message.SetIntProperty("JMS_IBM_MQMD_BackoutCount", mqMsg.BackoutCount);

				//reply to q details
				message.SetStringProperty("JMS_IBM_MQMD_ReplyToQ", mqMsg.ReplyToQueueName);
				message.SetStringProperty("JMS_IBM_MQMD_ReplyToQMgr", mqMsg.ReplyToQueueManagerName);

				//userid and token
				message.SetStringProperty("JMS_IBM_MQMD_UserIdentifier", mqMsg.UserId);
				// The accounting token is set as a string property here but as a byte[] object
				// property by the descriptor overload.
				message.SetStringProperty("JMS_IBM_MQMD_AccountingToken", mqMsg.AccountingToken);

				//application info
				message.SetStringProperty("JMS_IBM_MQMD_ApplIdentityData", mqMsg.ApplicationIdData);
				message.SetIntProperty("JMS_IBM_MQMD_PutApplType", mqMsg.PutApplicationType);
				message.SetStringProperty("JMS_IBM_MQMD_PutApplName", mqMsg.PutApplicationName);

				//put date and time are split out of the single MQDotnet value
				String putDate = mqMsg.PutDateTime.Date.ToString("yyyyMMdd");
				message.SetStringProperty("JMS_IBM_MQMD_PutDate", putDate);

				// TimeSpan.ToString gives "hh:mm:ss" for whole seconds or "hh:mm:ss.fffffff"
				// otherwise; the offsets 0, 3 and 6 pick hours, minutes and seconds past the
				// colons.
				String timeOfDay = mqMsg.PutDateTime.TimeOfDay.ToString();
				String putTime;
				// With a fraction present the string is at least 11 long, and offset 9 takes the
				// first two fraction digits as hundredths, truncated. Example: 13:45:02.5 gives
				// "13:45:02.5000000" and put time "13450250"; 13:45:02 gives "13:45:02" and
				// "13450200".
				if (timeOfDay.Length >= 11)
				{
					putTime = timeOfDay.Substring(0, 2) + timeOfDay.Substring(3, 2) + timeOfDay.Substring(6, 2) + timeOfDay.Substring(9, 2);
				}
				else
				{
					putTime = timeOfDay.Substring(0, 2) + timeOfDay.Substring(3, 2) + timeOfDay.Substring(6, 2) + "00";
				}
				message.SetStringProperty("JMS_IBM_MQMD_PutTime", putTime);

				message.SetStringProperty("JMS_IBM_MQMD_ApplOriginData", mqMsg.ApplicationOriginData);

				//version 2 fields
				message.SetObjectProperty("JMS_IBM_MQMD_GroupId", mqMsg.GroupId);
				message.SetIntProperty("JMS_IBM_MQMD_MsgSeqNumber", mqMsg.MessageSequenceNumber);
				message.SetIntProperty("JMS_IBM_MQMD_Offset", mqMsg.Offset);
				message.SetIntProperty("JMS_IBM_MQMD_MsgFlags", mqMsg.MessageFlags);
				message.SetIntProperty("JMS_IBM_MQMD_OriginalLength", mqMsg.OriginalLength);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "SetMQMDPropsFromHeader(ProviderDestination, ProviderMessage, MQMessage)");
		}

		#endregion
		

		/// <summary>
		/// Returns obj cast to byte[] (the same array, not a copy) and throws an XMSException
		/// naming the property and value when obj is anything else, including null; the finally
		/// block traces exit on both paths.
		/// </summary>
		private static byte[] ObjectAsByteArray(String propName, Object obj)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ObjectAsByteArray(String, Object ) ");
			byte[] result = null;

			try
			{
				if (obj is byte[])
				{
					result = (byte[])obj;
				}
				else
				{
					throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { propName, obj }, null, null);
				}
			}

			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ObjectAsByteArray(String, Object )");
			}
			return result;
		}		

		
		
		//---------------------------------------------------------------------------
        // functions which marshal Jms map message body and properties
        //--------------------------------------------------------------------------- 
        internal static void WriteTriplet(StringBuilder output,
                                          String name,
                                          Object value)
		{
			// Old-style overload: the element is named after the entry itself.
			WriteTriplet(output, name, value, false);
		}
		
		/// <summary>
		/// Appends one entry as an element: old style uses the name as the tag, new style uses an
		/// elt tag with a name attribute. The data-type suffix is chosen from the runtime type,
		/// strings get none, and the value goes between start and end tags. Example: name "age"
		/// with 42 gives "&lt;age dt='i4'&gt;42&lt;/age&gt;" or, new style, "&lt;elt name="age"
		/// dt='i4'&gt;42&lt;/elt&gt;".
		/// </summary>
		internal static void WriteTriplet(StringBuilder output,
                                          String name,
                                          Object value,
										  bool newStyle)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteTriplet()");

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteTriplet() : Property name = " + name);
				Tr.Debug(tc, "WriteTriplet() : New map message style = " + newStyle);
			} 
		
			// The null check comes before anything is written; failures after this point can leave
			// a partial element in output.
			if (output == null)
			{
				throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "output", "WriteTriplet(StringBuilder, string, Object, bool)" }, null, null, tc);
			}
			output.Append("<");

			if (newStyle)
			{
				// Only values pass through EscapeXMLChars; the name is appended as given.
				output.Append("elt name=\"" + name + "\"");
			}
			else
			{
				output.Append(name);
			}

			// Strings get a bare '>' with no dt attribute.
			if (value is String)
			{
				output.Append(">");
				WmqMarshalUtils.EscapeXMLChars(output, (String)value);
			}
			else if (value is Int32)
			{
				output.Append(DATATYPE_INT);
				output.Append((int)value);
			}
			else if (value is Int16)
			{
				output.Append(DATATYPE_SHORT);
				output.Append((short)value);
			}
			else if (value is byte)
			{
				output.Append(DATATYPE_BYTE);
				// The byte is reinterpreted as signed before writing, so 200 is written as -56
				// while 127 stays 127.
				output.Append((sbyte)(byte)value);
			}
			else if (value is Int64)
			{
				output.Append(DATATYPE_LONG);
				output.Append((long)value);
			}
			else if (value is float)
			{
				output.Append(DATATYPE_FLOAT);
				// Round-trip form in the invariant culture, so the receiver parses the same value.
				output.Append(((Single)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double)
			{
				output.Append(DATATYPE_DOUBLE);
				output.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is byte[])
			{
				output.Append(DATATYPE_BYTEARRAY);
				try
				{
					// Hex digits for every byte of the array are appended directly to output.
					IBM.XMS.Util.BinToHex.Convert((byte[])value, 0, ((Array)value).Length, output);
				}
				catch (Exception e)
				{
			// The opening tag and data-type suffix are already in output when the exception is
			// rethrown with its original stack.
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "WriteTriplet() : Failed to convert byte[] to hex string, byte[] = " + value);
				Tr.Exception(tc, e);
			}
					throw;

				}
			}
			else if (value is bool)
			{
				output.Append(DATATYPE_BOOL);
				// Booleans are written as 1 or 0, not true or false.
				output.Append(((bool)value) ? "1" : "0");
			}
			else if (value is char)
			{
				output.Append(DATATYPE_CHAR);
				// A char is escaped like a string because it may itself be markup, so '<' becomes
				// "&lt;".
				WmqMarshalUtils.EscapeXMLChars(output, value.ToString());
			}
			else if (value == null)
			{
				// Null is tested after all type checks because 'is' never matches null; the
				// element ends up empty.
				output.Append(DATA_NULL_VALUE);
			}
			else
			{
				output.Append(">");
				// Any other type is written through its ToString and escaped, with no dt
				// attribute.
				WmqMarshalUtils.EscapeXMLChars(output, "" + value);
			}

			// The end tag mirrors the start tag: elt for new style, the name for old style.
			output.Append("</");

			if (newStyle)
			{
				output.Append("elt");
			}
			else
			{
				output.Append(name);
			}
			output.Append(">");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "WriteTriplet() : Wrote triplet.");
			
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteTriplet()");
		}
		

		/* Appends the provided input string to the provided output StringBuilder. 
        *  Ampersand, single and double quotation marks, less-than, and greater-than characters preceded
        *  are replaced by their format-safe equivalents as specified in
        *  Extensible Markup Language (XML) 1.0 (Second Edition) (http://www.w3.org/TR/REC-xml/),
        *  section 2.4: Character Data and Markup.
        */
		internal static void EscapeXMLChars(StringBuilder output,
                                            String input)
		{
			// Throws for a null output or input. Walks input one UTF-16 unit at a time, replacing
			// the five markup characters, turning a surrogate pair into one hexadecimal character
			// reference and copying everything else, including a low surrogate with no high
			// surrogate before it.
			if (tc.EntryEnabled) Tr.Entry(tc, "EscapeXMLChars()");
			
			if (tc.DebugEnabled)
				Tr.Debug(tc, "EscapeXMLChars() : Input string = " + input);
			
			try
			{
				if (output == null)
				{
					throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "output", "EscapeXMLChars(StringBuilder, string)" }, null, null, tc);
				}
				if (input == null)
				{
					throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "input", "EscapeXMLChars(StringBuilder, string)" }, null, null, tc);
				}

				char[] inputChars = input.ToCharArray();

				for (int i = 0; i < inputChars.Length; i++)
				{
					char c = inputChars[i];

					if ('<' == c)
						output.Append(ESC_SEQUENCE_LT);
					else if ('>' == c)
						output.Append(ESC_SEQUENCE_GT);
					else if ('&' == c)
						output.Append(ESC_SEQUENCE_AMP);
					else if ('\"' == c)
						output.Append(ESC_SEQUENCE_QUOT);
					else if ('\'' == c)
						output.Append(ESC_SEQUENCE_APOS);
					else if ((0xD800 <= c) && (c < 0xDC00))
					{
						// Reached for a high surrogate (0xD800 to 0xDBFF), which must be followed
						// by a low surrogate (0xDC00 to 0xDFFF).
						int lowSurrogate;
						char[] chars;

						// A high surrogate as the last unit throws, reporting its hex value
						// followed by " ?".
						if ((i + 1) >= inputChars.Length)
						{
							String inputStr = WmqMarshalUtils.IntToHex(c) + " ?";
							throw XMSErrUtils.NewException(typeof(XMSException), "UTF16_CONV_PARTIAL_CWSMQ0290", new Object[] { inputStr }, null, null, tc);
						}

						// The index moves onto the low surrogate here, so the for loop's own
						// increment steps past the pair.
						i++;
						lowSurrogate = inputChars[i];

						// Any following unit outside the low-surrogate range throws, reporting
						// both units in hex.
						if ((0xDC00 > lowSurrogate) || (lowSurrogate >= 0xE000))
						{
							String inputStr = WmqMarshalUtils.IntToHex(c) + " " + WmqMarshalUtils.IntToHex(lowSurrogate);
							throw XMSErrUtils.NewException(typeof(XMSException), "UTF16_CONV_CWSMQ0291", new Object[] { inputStr }, null, null, tc);
						}

						// Get the 21-bit character value out of the surrogate pair
						lowSurrogate = (((c - 0xD800) << 10) + (lowSurrogate - 0xDC00) + 0x10000);

						// Write the typical 2 byte UCS-2 character escape sequence
						// just with more than 4 hex characters
						output.Append("&#x");
						// Example: the pair 0xD83D 0xDE00 gives (0x3D << 10) + 0x200 + 0x10000 =
						// 0x1F600, written as "&#x", the hex digits of 0x1F600 and ";".
						output.Append(WmqMarshalUtils.IntToHex(lowSurrogate));
						output.Append(";");
					}
					else
					{
						// All other characters, control characters included, are appended
						// unchanged.
						output.Append(c);
					}
				} // for loop
			} // try
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "EscapeXMLChars()");
			}
		}		

		/* Parses provided integer as an unsigned, 32-bit number and encodes it in a
        * big-endian hexadecimal string with all leading 0's removed. 
        */
		internal static String IntToHex(int number)
		{
			// Splits the number into four bytes, most significant first, hex-encodes them with
			// BinToHex and drops leading '0' characters. A negative number keeps a nonzero top
			// byte, so none of its digits are dropped; zero leaves only '0' characters and yields
			// an empty string.
			if (tc.EntryEnabled) Tr.Entry(tc, "IntToHex()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "IntToHex() : Number as int = " + number);

			String result;
			byte[] numberAsArray = new byte[4];

			// Each shift followed by a byte cast keeps just that 8-bit slice, so the sign fill of
			// >> on negative numbers does not matter.
			numberAsArray[0] = (byte)(number >> 24);
			numberAsArray[1] = (byte)(number >> 16);
			numberAsArray[2] = (byte)(number >> 8);
			numberAsArray[3] = (byte)(number);

			StringBuilder hexSb = new StringBuilder();
			StringBuilder cleanedhexSb = new StringBuilder();

			IBM.XMS.Util.BinToHex.Convert(numberAsArray, 0, numberAsArray.Length, hexSb);

			if (tc.DebugEnabled && (hexSb != null))
				Tr.Debug(tc, "IntToHex() : Number as big-endian hex string = " + hexSb);

			// Becomes true at the first non-'0' character and stays true, so zeros after it are
			// kept. Example: an encoded "0001F600" yields "1F600" and "00100000" yields "100000".
			bool addCharacters = false;

			foreach (char c in hexSb.ToString().ToCharArray())
			{
				if (addCharacters || (c != '0'))
				{
					addCharacters = true;
					cleanedhexSb.Append(c);
				}
			}
			result = cleanedhexSb.ToString();

			if (tc.DebugEnabled)
				Tr.Debug(tc, "IntToHex() : Number as big-endian hex string, no leading zeros = " + result);

			if (tc.EntryEnabled) Tr.Exit(tc, "IntToHex()");
			
			return result;
		}
	}
}
