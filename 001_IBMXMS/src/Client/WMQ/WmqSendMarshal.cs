using System;
using System.Collections;
using System.Text;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Util;


namespace IBM.XMS.Client.WMQ
{
// Implements all the Send behaviour of WmqMarshal
public class WmqSendMarshal : WmqMarshal

  {

     /// <summary>
     ///  the source of trace for this class is WmqSendMarshal
     ///  The trace file resource bundle is amqmxmsstd.NLS.CWSMQMessages
     /// </summary>
     private static readonly TraceComponent tc = Tr.Register(typeof(WmqSendMarshal), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

     /// <summary>
     /// This contains all the information which will be sent to broker
     /// </summary>
     private byte[] messageDataForSend = new byte[1000];

     /// <summary>
     /// message length
     /// </summary>
     private int msgLength;

     /// <summary>
     /// Write cursor.
     /// </summary>
     private int writeCursor = 0;

     /// <summary>
     /// array containing 16 spaces
     /// </summary>
     private static byte[] SPACES = { (byte)' ',(byte)' ',(byte)' ',(byte)' ',
                    (byte)' ',(byte)' ',(byte)' ',(byte)' ',
                    (byte)' ',(byte)' ',(byte)' ',(byte)' ',
                    (byte)' ',(byte)' ',(byte)' ',(byte)' '  };

     /// <summary>
     /// This is a static, thread safe array for storing MQFMT_STRING
     /// It is safe to have this static because it is only used read only
     /// </summary>
     private static byte[] mqFmtString = new byte[MQC.MQFMT_STRING.Length];

     /// <summary>
     /// This is a static, thread safe array for storing MQFMT_NONE
     /// It is safe to have this static because it is only used read only
     /// </summary>
     private static byte[] mqFmtNone = new byte[MQC.MQFMT_NONE.Length];

     /// <summary>
     /// This is a static, thread safe array for storing MQFMT_RF_HEADER_2
     /// It is safe to have this static because it is only used read only
     /// </summary>
     private static byte[] mqFmtRfHdr2 = new byte[MQC.MQFMT_RF_HEADER_2.Length];

     /// <summary>
     /// This is a cache being held for saving us the cost (time and memory) of creating Encoding objects just before sending
     /// every message. This object is used to save the Encoding object used for previous message to use for this one if
     /// possible
     /// </summary>
     private static Encoding encodingToUse = null;

     /// <summary>
     /// This is a cache being held for saving us the cost (time and memory) of creating Encoding objects just before sending
     /// every message. This object is used to keep track of the ccsid used by the previous message, so that if it is the same
     /// as this message, the saved Encoding object can be used in this message
     /// </summary>
     private static int lastCcsid = 0;

     /// <summary>
     /// Guards encodingToUse and lastCcsid so they are always read and written as a pair.
     /// </summary>
     private static readonly object encodingCacheLock = new object();

     /// <summary>
     /// Cached UTF-8 encoding used for the RFH2 folders
     /// </summary>
     private static Encoding utf8Encoding = null;

     /// <summary>
     /// the fixed portion of the RFH2 header
     /// </summary>
     private byte[] fixedRfh2Portion = new byte[36];

     /*
      * STATIC INITIALIZATION METHOD
      */

     static WmqSendMarshal()
  {
         // all we are doing in static constructor is initializing the byte[]
         // containing MQFMT_XXX . Use GetBytes method to do the init
         WmqMarshal.GetBytes(MQC.MQFMT_STRING, ref mqFmtString);
         WmqMarshal.GetBytes(MQC.MQFMT_NONE, ref mqFmtNone);
         WmqMarshal.GetBytes(MQC.MQFMT_RF_HEADER_2, ref mqFmtRfHdr2);
         utf8Encoding = IBM.XMS.Client.WMQ.Common.WmqCcsid.GetDotnetEncoding(CCSID_UTF8);

  }



     /// <summary>
     /// the encoding used with the last message's RFH2
     /// </summary>
     private int lastMsgRfh2Encoding = 0;

     /// <summary>
     /// the charactre set used with the last message
     /// if using CCMON we need to know what this was to
     /// determine whether we need to recreate the tlvNVPCharSet
     /// tlv.
     /// </summary>
     private int lastMsgRfh2CharSet = 0;

     /// <summary>
     /// the dstnUriParser
     /// </summary>
     WmqDestinationURIParser dstnUriParser = null;

     /// <summary>
     /// the replyToDstnUriParser
     /// </summary>
     WmqDestinationURIParser replyToDstnUriParser = null;

     // this is the last message destination used, in URI format
     /// <summary>
     /// the last message destination
     /// </summary>
     string lastMsgDstn = null;

     /// <summary>
     /// the last message reply to destination
     /// </summary>
     string lastMsgReplyToDstn = null;

     /// <summary>
     /// cached JMS folder destination
     /// </summary>
     private string jmsDstn;

     /// <summary>
     /// cached JMS folder destination buffer
     /// </summary>
     private string jmsDstnBuffer;

     /// <summary>
     /// cached JMS folder reply to
     /// </summary>
     private string jmsReplyTo;

     /// <summary>
     /// cached JMS folder reply to buffer
     /// </summary>
     private string jmsReplyToBuffer;

     /// <summary>
     /// Constructor
     /// </summary>
     /// <param name="session">the session</param>
     public WmqSendMarshal(WmqSession session)
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc,"WmqSendMarshal_ctor()");
         }
         try
   {
             // initalize the store
             this.session = session;
             // A fresh MQMD is created from the session's environment. The connection must exist
             // so that the persistence-from-MD setting can be read.
             env = session.NmqiEnvironment;
             mqmd = env.NewMQMD();

             WmqConnection conn = session.GetConnection();
             if (conn == null)
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "WmqSendMarshal_ctor(), connection null Throwing exception...");
                 }
                 XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new object[] { "connection = <> NULL", "WmqSendMarshal(WmqSession session)" }, null, null, tc, null);
                 throw xe;
             } // connection not null

             persistenceFromMD = conn.GetPersistenceFromMD();

             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "WmqSendMarshal_ctor(), Persistent from MD ", persistenceFromMD);
             }
         }
         finally
   {
             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "WmqSendMarshal_ctor()");
             }
         }

     } // end ctor

     /// <summary>
     /// Gets the message length.
     /// </summary>
     /// <value>The length of the message.</value>
     public int MessageLength
  {
         get
   {
             return this.msgLength;
         }

     }


     // Construct message buffers
     /// <summary>
     /// construct the message buffer for sending
     /// </summary>
     /// <exception cref="XMSException">for all expected problems</exception>
     private void ConstructMessageBuffers()
  {
         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ConstructMessageBuffers()");
         }

         // Used to hold the message body
         byte[] msgBody = null;

         // calculate all the parameters that we need to use to
         // write a message.
         int structEncoding = CalculateMessageBodyEncoding();
         // Encoding and ccsid are worked out before the body is exported, because ExportBody
         // writes the body in that encoding and ccsid.
         int structCcsid = CalculateMessageBodyCcsid();

         bool useRFH2 = IsMQRFH2Required();

         // Now export the message body in the appropriate format
         msgBody = providerMessage.ExportBody(structEncoding, structCcsid);

         // The body is exported before this point so that its length is known when the RFH2 length
         // fields and the buffer size are computed.
         if (useRFH2)
   {
             // now calculte the length of this new data
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ConstructMessageBuffers(). RFH2 required, constructing message with RFH2...");
             }

             // Write the RFH
             if (msgBody == null)
       {
                 // A null body counts as length 0, so the message holds only the header and
                 // folders.
                 WriteMQRFH2(structEncoding, structCcsid, 0);
             } else {
                 WriteMQRFH2(structEncoding, structCcsid, msgBody.Length);
             }

             // WriteMQRFH2 already set this. The format is set again here on the RFH2 path.
             mqmd.Format = mqFmtRfHdr2;
         } // end of require RFH

     else
   {
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ConstructMessageBuffers(), RFH2 not required");
             }

             // just set the encoding
             mqmd.Encoding = structEncoding;
             mqmd.CodedCharacterSetId = structCcsid;

             // Without an RFH2 header, the buffer holds only the body, and a null body gives an
             // empty message.
             msgLength = msgBody == null ? 0 : msgBody.Length;
             this.ReAllocateBuffer(msgLength);

         } // end of not require RFH

     // Write the message body
     if (msgBody != null)
   {
             if (tc.DebugEnabled)
       {

                 Tr.Debug(tc, "ConstructMessageBuffers()", "Message body length", msgBody.Length);
             }
             // The body is appended after any header, at the current write cursor.
             AppendByteArray(msgBody);
         }

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "ConstructMessageBuffers()");
         }
         return;
     }

     // Construct the MQMD
     private void ConstructMQMD()
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ConstructMQMD()");
         }

         mqmd.Encoding = CalculateMessageBodyEncoding();
         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.Encoding", mqmd.Encoding);
         }
         mqmd.CodedCharacterSetId = CCSID_UTF8;
         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.CodedCharacterSetId", mqmd.CodedCharacterSetId);
         }

         mqmd.Priority = providerMessage.JMSPriority;
         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.Priority", mqmd.Priority);
         }

         byte[] correlIdBytes = providerMessage.JMSCorrelationIDAsBytes;
         if (correlIdBytes != null)
   {
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ConstructMQMD(), correlIdBytes not equal to null");
             }
             // A correlation id shorter than 24 bytes is copied in, and the trailing zero bytes of
             // the field are turned into spaces. Longer ids are cut to 24 bytes. The byte form of
             // the id takes precedence over the string form.
             if (correlIdBytes.Length < 24)
       {
                 Buffer.BlockCopy(correlIdBytes, 0, mqmd.CorrelId, 0, correlIdBytes.Length);
                 // blank pad the MQMD.CorrelID
                 BlankPad(mqmd.CorrelId);
             }
             // Truncate silently
             else if (correlIdBytes.Length > 24)
       {
                 Buffer.BlockCopy(correlIdBytes, 0, mqmd.CorrelId, 0, 24);
             }
             // length exactly equal to 24.
             else
       {
                 Buffer.BlockCopy(correlIdBytes, 0, mqmd.CorrelId, 0, 24);
             }
         }
         else
   {
             String correlId = providerMessage.JMSCorrelationID;
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ConstructMQMD(), correlIdBytes are null, using string", correlId);
             }
             if (correlId == null)
       {
                 // With no correlation id, the MQMD field is set to MQCI_NONE.
                 mqmd.CorrelId = MQC.MQCI_NONE;
             } // end correlId == null
             else {
                 // The string form is encoded as UTF-8 and then follows the same pad-or-truncate
                 // rule as the byte form.
                 byte[] tempId = WmqXmsUtils.ComputeBytesFromText(correlId, CCSID_UTF8);
                 if (tempId != null)
           {
                     if (tempId.Length < 24)
             {
                         Buffer.BlockCopy(tempId, 0, mqmd.CorrelId, 0, tempId.Length);
                         // blank pad the MQMD.CorrelID
                         BlankPad(mqmd.CorrelId);
                     }
                     // Truncate silently
                     else if (tempId.Length > 24)
             {
                         Buffer.BlockCopy(tempId, 0, mqmd.CorrelId, 0, 24);
                     }
                     // length exactly equal to 24.
                     else
             {
                         Buffer.BlockCopy(tempId, 0, mqmd.CorrelId, 0, 24);
                     }
                 }
             }
         }
         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.CorrelId", WmqMarshal.GetString(mqmd.CorrelId));
         }

         DeliveryMode deliveryMode = providerMessage.JMSDeliveryMode;
         try
   {
         // Make Persistent
         switch (deliveryMode)
   {
             case DeliveryMode.NonPersistent :
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ConstructMQMD(), mqmd.Persistence set to MQPER_NOT_PERSISTENT");
                 }
                 mqmd.Persistence = MQC.MQPER_NOT_PERSISTENT;
                 break;

             case DeliveryMode.Persistent :
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ConstructMQMD(), mqmd.Persistence set to MQPER_PERSISTENT");
                 }
                 mqmd.Persistence = MQC.MQPER_PERSISTENT;
                 break;

             default :
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ConstructMQMD(), mqmd.Persistence invalid value throwing exception...");
                 }
                 throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123", new Object[] { "deliveryMode", deliveryMode.ToString("X") }, null, this, tc, null);
         }

         // Text, stream and map bodies are sent with the string format, and all other bodies with
         // no format. A JMS_IBM_Format property found later overrides this.
         if (providerMessage is WmqTextMessage || providerMessage is WmqStreamMessage || providerMessage is WmqMapMessage)
   {
             mqmd.Format = mqFmtString;
         }
         else {
             mqmd.Format = mqFmtNone;
         }
         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.Format", WmqMarshal.GetString(mqmd.Format));
         }

         long expiry = providerMessage.JMSExpiration;

         // JMS expiration 0 means the message never expires. Otherwise the MQMD expiry is the
         // remaining lifetime in tenths of a second.
         if (expiry == 0)
   {
             mqmd.Expiry = MQC.MQEI_UNLIMITED;
         }
         else {
             // MQMD expiry is held in tenths of a second
             long exp = expiry - providerMessage.JMSTimestamp;
             // JMS times are in milliseconds, so dividing by 100 gives tenths of a second.
             // Example: expiration minus timestamp of 5000 ms gives an expiry of 50.
             exp = exp / 100;
             // A lifetime that is already used up, or under 100 ms, becomes 1 rather than 0 or a
             // negative value. That keeps it finite instead of unlimited.
             if (exp < 1)
       {
                 mqmd.Expiry = 1;
             }
             else if (exp < Int32.MaxValue)
       {
                 mqmd.Expiry = (int)exp;
             } // end messageExressOverstepsInt32

     else
       {
                 // A lifetime too large for an int is sent as unlimited rather than truncated.
                 mqmd.Expiry = MQC.MQEI_UNLIMITED;
             } // message expiry overflows Int32
         }
         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.Expiry", mqmd.Expiry);
         }

         // we are adding ReplyTo processing, reset parser if it has changed from the last inbound one
         string replyToDstn = providerMessage.JMSReplyToAsString;
         if (replyToDstn != null)
   {
             // The reply-to URI is parsed again only when it changed since the last message.
             // Otherwise the cached parser is reused.
             if (lastMsgReplyToDstn != replyToDstn)
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ConstructMQMD(), replyToDstn changed from last message, setting to new value");
                 }
                 replyToDstnUriParser = null;
                 replyToDstnUriParser = new WmqDestinationURIParser(replyToDstn);
                 lastMsgReplyToDstn = replyToDstn;
             }
             // otherwise we are fine!

             // queue domain
             if (replyToDstnUriParser.Domain == 1)
       {
                 // set the destination name
                 string replyToQ = replyToDstnUriParser.DestinationName;
                 if (replyToQ != null)
           {
                     byte[] b = mqmd.ReplyToQueue;
                     WmqMarshal.GetBytes(replyToQ, ref b);
                     mqmd.ReplyToQueue = b;
                     if (tc.DebugEnabled)
             {
                         Tr.Debug(tc, "ConstructMQMD(), mqmd.ReplyToQueue", WmqMarshal.GetString(mqmd.ReplyToQueue));
                     }
                 }
                 string replyToQm = replyToDstnUriParser.QmName;
                 if (replyToQm != null)
           {
                     byte[] q = mqmd.ReplyToQueueMgr;
                     WmqMarshal.GetBytes(replyToQm, ref q);
                     mqmd.ReplyToQueueMgr = q;
                     if (tc.DebugEnabled)
             {
                         Tr.Debug(tc, "ConstructMQMD(), mqmd.ReplyToQueueMgr", WmqMarshal.GetString(mqmd.ReplyToQueueMgr));
                     }
                 }
                 mqmd.MsgType = MQC.MQMT_REQUEST;
             }
         } // end destination != null
     else
   { // no replyTo
             // Without a reply-to, the message is a datagram. A JMS_IBM_MsgType property can still
             // override this in the loop below.
             mqmd.MsgType = MQC.MQMT_DATAGRAM;
         }

         if (tc.DebugEnabled)
   {
             Tr.Debug(tc, "ConstructMQMD(), mqmd.MsgType", mqmd.MsgType);
         }

         // Now get a property name enumerator, and iterate through the named properties looking
         // for propertynames that might determine message type or MQMD values
         IEnumerator pnames = providerMessage.PropertyNames;

         // calculate whether destination is a queue
         string str1 = providerMessage.JMSDestinationAsString;

         // calculate whether the destination is a queue
         bool destIsQueue = false;
         // The destination parser is cached in the same way and rebuilt only when the destination
         // URI changes.
         if (lastMsgDstn != str1)
   {
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ConstructMQMD(): Jms destination changed from last sent msg. setting new value");
             }
             dstnUriParser = null;
             dstnUriParser = new WmqDestinationURIParser(str1);
             lastMsgDstn = str1;
         }

         if (dstnUriParser != null)
   {
             // queue domain
             destIsQueue = dstnUriParser.Domain == 1;
         }
         string string1 = null;

         // loop through the named properties
         // while there are are named property key vaues left, process remaining keyvalue.
         while (pnames.MoveNext())
   {
             string1 = (string)pnames.Current;
             // has been optimised to reduce string comparison
             if (string1.StartsWith("JMS"))
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ConstructMQMD(): processing propery", string1);
                 }
                 // Group id and sequence apply only when the destination is a queue. Setting
                 // either one marks the message as in a group and raises the MQMD to version 2,
                 // which carries the group fields.
                 if (destination.IsQueue && string1.Equals("JMSXGroupID"))
           {
                     String jmsxGroupId = providerMessage.GetStringProperty("JMSXGroupID");
                     if (jmsxGroupId != null)
             {
                         byte[] tmp = null;
                         // An "ID:" value is taken as an id in string form. Anything else is
                         // encoded as UTF-8. Both then follow the same 24-byte pad-or-truncate
                         // rule.
                         if (jmsxGroupId.StartsWith("ID:"))
                         {
                             tmp = WmqXmsUtils.StringToId(jmsxGroupId);
                             if (tmp != null)
                             {
                                 if (tmp.Length > 24)
                                 {
                                     Buffer.BlockCopy(tmp, 0, mqmd.GroupID, 0, 24);
                                 }
                                 else if (tmp.Length < 24)
                                 {
                                     Buffer.BlockCopy(tmp, 0, mqmd.GroupID, 0, tmp.Length);
                                     // blank pad the MQMD.GroupID
                                     BlankPad(mqmd.GroupID);
                                 }
                                 else
                                 {
                                     mqmd.GroupID = tmp;
                                 }
                             }
                         }
                         else
                         {
                             tmp = WmqXmsUtils.ComputeBytesFromText(jmsxGroupId, CCSID_UTF8);
                             if (tmp != null)
                             {
                                 if (tmp.Length > 24)
                                 {
                                     Buffer.BlockCopy(tmp, 0, mqmd.GroupID, 0, 24);
                                 }
                                 else if (tmp.Length < 24)
                                 {
                                     Buffer.BlockCopy(tmp, 0, mqmd.GroupID, 0, tmp.Length);
                                     // blank pad the MQMD.GroupID
                                     BlankPad(mqmd.GroupID);
                                 }
                                 else
                                 {
                                     mqmd.GroupID = tmp;
                                 }
                             }
                         }
                         if (tc.DebugEnabled)
                         {
                             Tr.Debug(tc, "ConstructMQMD(): mqmd.GroupID", WmqMarshal.GetString(mqmd.GroupID));
                         }
                         mqmd.MsgFlags |= MQC.MQMF_MSG_IN_GROUP;
                         mqmd.Version = MQC.MQMD_VERSION_2;
                     }
                     else
             {
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD()", "Ignoring null jmsxGroupId", jmsxGroupId);
                         }
                     } // null groupid ignored
             } // end GROUP_ID_PROPERTY
         else if (destination.IsQueue && string1.Equals("JMSXGroupSeq"))
           {
                     int seqNumber = providerMessage.GetIntProperty("JMSXGroupSeq");
                     // A sequence number of zero or less is ignored rather than written into the
                     // MQMD.
                     if (seqNumber > 0)
             {
                         mqmd.MsgSequenceNumber = seqNumber;
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD(): mqmd.MsgSequenceNumber", mqmd.MsgSequenceNumber);
                         }
                         mqmd.MsgFlags |= MQC.MQMF_MSG_IN_GROUP;
                         mqmd.Version = MQC.MQMD_VERSION_2;
                     }
                     else
             {
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD()Ignoring invalid seqNumber", seqNumber);
                         }
                     }
                 } // end seq number

         // format
         else if (string1.StartsWith("JMS_IBM_"))
           { // perf
                     if (string1.Equals("JMS_IBM_Format"))
             {
                         string format = providerMessage.GetStringProperty("JMS_IBM_Format");
                         byte[] b = mqmd.Format;
                         WmqMarshal.GetBytes(format, ref b);
                         mqmd.Format = b;
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD(): JMS_IBM_FORMAT set. Resetting mqmd.Format to ", WmqMarshal.GetString(mqmd.Format));
                         }
                     }
                     else if (string1.Equals("JMS_IBM_MsgType"))
             {
                         int msgType = providerMessage.GetIntProperty("JMS_IBM_MsgType");
                         mqmd.MsgType = msgType;
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD(): JMS_IBM_MSGTYPE set. Resetting mqmd.MsgType to ", mqmd.MsgType);
                         }
                     }
                     else if (string1.Equals("JMS_IBM_Feedback"))
             {
                         mqmd.Feedback = providerMessage.GetIntProperty("JMS_IBM_Feedback");
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD(): JMS_IBM_FEEDBACK set. Resetting mqmd.Feedback to ", mqmd.Feedback);
                         }
                     }
                     else if (destIsQueue && string1.Equals("JMS_IBM_Last_Msg_In_Group"))
             {
                         // add at end of group
                         if (providerMessage.GetBooleanProperty("JMS_IBM_Last_Msg_In_Group"))
                         {
                             mqmd.MsgFlags |= MQC.MQMF_LAST_MSG_IN_GROUP;
                             if (tc.DebugEnabled)
                             {
                                 Tr.Debug(tc, "ConstructMQMD(): JMS_IBM_LAST_MSG_IN_GROUP set. Adding " +
                                     " MQMF_LAST_MSG_IN_GROUP to mqmd.MsgFlags", mqmd.MsgFlags);
                             }
                         }
                     }
                     else if (string1.StartsWith("JMS_IBM_Report"))
             {
                         if (tc.DebugEnabled)
             {
                             Tr.Debug(tc, "ConstructMQMD(): JMS_IBM_Report set. Updating report options...");
                         }
                         // Each call tests its own property name, so only the matching report
                         // option is applied here.
                         UpdateMQMDReport(string1, "JMS_IBM_Report_Exception", MQC.MQRO_EXCEPTION_WITH_FULL_DATA);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_Expiration", MQC.MQRO_EXPIRATION_WITH_FULL_DATA);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_COA", MQC.MQRO_COA_WITH_FULL_DATA);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_COD", MQC.MQRO_COD_WITH_FULL_DATA);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_PAN", MQC.MQRO_PAN);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_NAN", MQC.MQRO_NAN);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_Pass_Msg_ID", MQC.MQRO_PASS_MSG_ID);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_Pass_Correl_ID", MQC.MQRO_PASS_CORREL_ID);
                         UpdateMQMDReport(string1, "JMS_IBM_Report_Discard_Msg", MQC.MQRO_DISCARD_MSG);
                     }
                 } // perf JMS_IBM
             } // profiling JMS
         } // end of while
     }
         finally
   {

             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "ConstructMQMD()");
             }
         }
     } // end construct MQMD


     //-----------------------------------------------------------------------------
     // Get the buffers to send
     // This has to be called before getting MQMD to send
     //-----------------------------------------------------------------------------

     /// <summary>
     /// Exports the message buffers.
     /// </summary>
     /// <returns></returns>
     public byte[] ExportMessageBuffers()
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ExportMessageBuffers()");
         }

         // If we are not imported, return NULL
         if (!imported)
   {
             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "ExportMessageBuffers(), returning null");
             }
             return null;
         }

         // check to see if the MQMD has been constructed, could have been constructed if
         // messageID was needed.
         if (mqmd == null)
   {
             ConstructMQMD();
         }

         // construct the message
         ConstructMessageBuffers();


         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "ExportMessageBuffers()");
         }
         return messageDataForSend;

     }

     //-----------------------------------------------------------------------------
     // Message MQMD, to be sent along with the message
     //-----------------------------------------------------------------------------
     /// <summary>
     /// Exports the MQMD.
     /// </summary>
     /// <returns></returns>
     public MQMessageDescriptor ExportMQMD()
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ExportMQMD()");
         }

         // If we are not imported, return NULL
         if (!imported)
   {
             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "ExportMQMD(), returning null");
             }
             return null;
         }


         // reset the redelivery state of the message
         providerMessage.JMSRedelivered = false;
         // Redelivery state from an earlier receive must not travel with a resent message, so it
         // is cleared before the MQMD is built.
         providerMessage.SetIntProperty("JMSXDeliveryCount", 0);

         // Construct the MQMD
         ConstructMQMD();

         // update MQMD to match destination settings
         UpdateMQMD();

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "ExportMQMD()");
         }
         return mqmd;
     }

     //-----------------------------------------------------------------------------
     // Import XMS message to be converted to MQMD and message buffers
     //-----------------------------------------------------------------------------
     /// <param name="destination"></param>
     /// <param name="message"></param>
     /// <summary>
     /// Imports the provider message.
     /// </summary>
     public void ImportProviderMessage(WmqMessage message, WmqDestination destination)
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ImportProviderMessage()");
         }


         try
   {
             if (session == null)
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ImportProviderMessage(), session is null, throwing exception");
                 }
                 throw XMSErrUtils.NewException(typeof(XMSException), "SESSION_NULL_OBJECT_CWSMQ0285", new Object[] { "WmqSession = <NULL>", "ImportProviderMessage(WmqSession, WmqMessage, WmqDestination)" }, null, null, tc, null);
             }


             if (destination == null)
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ImportProviderMessage(), destination is null, throwing exception");
                 }
                 throw XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new Object[] { "WmqDestination = <> NULL", "ImportProviderMessage(WmqSession, WmqMessage, WmqDestination)" }, null, null, tc, null);
             }

             // reset send
             ResetSendState();

             // now import
             imported = true;
             providerMessage = message;
             this.destination = destination;


             // set the delivery mode and correlID
             if (destination.mqmdWriteEnabled_)
       {
                 // JMS delivery mode must be set from existing MQMD property.
                 if (message.PropertyExists("JMS_IBM_MQMD_Persistence"))
           {
                     switch (message.GetIntProperty("JMS_IBM_MQMD_Persistence"))
             {
                         case MQC.MQPER_NOT_PERSISTENT :
                             providerMessage.JMSDeliveryMode = DeliveryMode.NonPersistent;
                             break;

                         case MQC.MQPER_PERSISTENT :
                             providerMessage.JMSDeliveryMode = DeliveryMode.Persistent;
                             break;

                         default :
                             providerMessage.JMSDeliveryMode = DeliveryMode.NonPersistent;
                             break;
                     }

                     if (tc.DebugEnabled)
           {
                         Tr.Debug(tc, "ImportProviderMessage(), providerMessage.JMSDeliveryMode ", providerMessage.JMSDeliveryMode);
                     }
                 } // MQMD.Persistence exists

         // Set correlId
         if (message.PropertyExists("JMS_IBM_MQMD_CorrelId"))
           {
                     Object str = message.GetObjectProperty("JMS_IBM_MQMD_CorrelId");
                     String correl_id = WmqXmsUtils.IdToString((byte[])str);
                     providerMessage.JMSCorrelationID = correl_id;
                     if (tc.DebugEnabled)
           {
                         Tr.Debug(tc, "ImportProviderMessage(), providerMessage.JMSCorrelationID ", providerMessage.JMSCorrelationID);
                     }
                 }
             } // Import MQMD based on destination settings

         if (env == null)
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "ImportProviderMessage(), env is set to null, throwing exception");
                 }
                 throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "NmqiEnvironment = <> NULL", "ImportProviderMessage(WmqSession, WmqMessage, WmqDestination)" }, null, null, tc, null);
             }
         }
         finally
   {
             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "ImportProviderMessage()");
             }
         }
     }

     //-----------------------------------------------------------------------------
     // reset successful state
     //-----------------------------------------------------------------------------
     /// <summary>
     /// Resets the send state.
     /// </summary>
     public void ResetSendState()
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ResetSendState()");
         }

         // Reset write cursor
         this.writeCursor = 0;

         // Reset other state
         ResetState();

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "ResetSendState()");
         }

     }

     //-----------------------------------------------------------------------------
     // Update the MQMD based on the destination settings
     //-----------------------------------------------------------------------------
     /// <summary>
     /// Updates the MQMD from the destination settings.
     /// </summary>
     private void UpdateMQMD()
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "UpdateMQMD()");
         }

         // if destination priority is unspecified, use the queue default
         if (destination.priority_ == -1)
   {
             providerMessage.JMSPriority = 4;
             mqmd.Priority = MQC.MQPRI_PRIORITY_AS_Q_DEF;
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "UpdateMQMD(), Overwriting mqmd.Priority ", mqmd.Priority);
             }
         }

     // persist normalization
     switch (destination.deliveryMode_)
   {
             // delivery mode none
             case -1 :
                 providerMessage.JMSDeliveryMode = DeliveryMode.DELIVERY_MODE_NONE;
                 mqmd.Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "UpdateMQMD(), Overwriting mqmd.Persistence to MQPER_PERSISTENCE_AS_Q_DEF ");
                 }
                 break;

             // non persistent high
             case 3 :
                 // Whether non-persistent-high is allowed is worked out once per destination and
                 // stored on it. It is false when persistence comes from the MD, when the target
                 // client is MQ, or when the class check fails.
                 if (!destination.IsNPHighCheckDone())
         {

                     WmqConnection conn = session.GetConnection();
                     if (conn == null)
             {
                         if (tc.EntryEnabled)
             {
                             Tr.Exit(tc, "UpdateMQMD().1");
                         }
                         throw XMSErrUtils.NewException(typeof(XMSException), "CONNECTION_NULL_OBJECT_CWSMQ0071", null, null, this, tc, null);
                     }
                     bool persistenceFromMD = conn.GetPersistenceFromMD();
                     // MQ target client
                     bool isClient = destination.targetClient_ == 1;
                     if (!persistenceFromMD && !isClient && WmqXmsUtils.IsNPMClassHigh(session, destination))
           {
                         destination.NPHighSupported = true;
                     }
                     else {
                         destination.NPHighSupported = false;
                     }
                 }

         // if NP high is supported, write as messge as non-persistent
         if (destination.NPHighSupported)
           {
                     mqmd.Persistence = MQC.MQPER_NOT_PERSISTENT;
                     if (tc.DebugEnabled)
           {
                         Tr.Debug(tc, "UpdateMQMD(), Overwriting mqmd.Persistence to MQPER_NOT_PERSISTENT ");
                     }
                 }
                 break;

             // delivery modes that leave the MQMD as it is
             case -2 :
             case 1 :
             case 2 :
                 break;

             default :
                 if (tc.EntryEnabled)
         {
                     Tr.Exit(tc, "UpdateMQMD().2");
                 }
                 //unknown persistence from destination creation
                 throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[] { "persistence", destination.deliveryMode_ }, null, null);
         }

         // expiry - presently ignored

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "UpdateMQMD()");
         }

         // nothing more to do
         return;
     }

     //-----------------------------------------------------------------------------
     // Update the MQMD Report property if set in the XMS message
     //-----------------------------------------------------------------------------
     /// <summary>
     /// Updates the MQMD report.
     /// </summary>
     /// <param name="namedProperty">The named property.</param>
     /// <param name="reportProperty">The report property.</param>
     /// <param name="mask">The mask.</param>
     private void UpdateMQMDReport(String namedProperty, String reportProperty, int mask)
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "UpdateMQMDReport(String,String,int)", namedProperty, reportProperty, mask);
         }

         if (namedProperty.Equals(reportProperty))
   {
             int reportOptions = mqmd.Report;
             int newOption = providerMessage.GetIntProperty(reportProperty);
             // Only the bits within the mask are taken from the property and ORed in. Existing
             // report options are never cleared. Example: a COA value that also carries unrelated
             // bits adds only the COA-with-full-data bits.
             int replacedReportOption = reportOptions | (newOption & mask);
             mqmd.Report = replacedReportOption;

         }

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "UpdateMQMDReport(String,String,int)");
         }

     }

     /// <summary>
     /// Update the XMS message from an MQMD which has been used to retrieve it form the queue
     /// manager. This method is required when we provide the MQMD retrieval on Get as an XMS object
     /// </summary>
     /// <param name="newMQMD"></param>
     /// <returns></returns>
     /// <exception cref="XMSException"></exception>
     public WmqMessage UpdateProviderMessageFromMQMD(MQMessageDescriptor newMQMD)
  {
         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "UpdateProviderMessageFromMQMD(MQMD)");
         }
         if (newMQMD == null)
   {
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "UpdateProviderMessageFromMQMD(), newMQMD is null, throwing exception");
             }
             throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "MQMD = <> NULL", "UpdateProviderMessageFromMQMD(MQMessageDescriptor)" }, null, null, tc, null);
         }
         mqmd = newMQMD;
         base.UpdateProviderMessageFromMQMD();
         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "UpdateProviderMessageFromMQMD(MQMD)");
         }
         return providerMessage;
     }


     /// <summary>
     /// Should call this is providerMessage is non-null
     /// </summary>
     /// <returns></returns>
     private bool IsMQRFH2Required()
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "IsMQRFH2Required()");
         }
         bool returnValue = true;

         // The RFH2 header is used for JMS bodies, and for unspecified bodies with a JMS target
         // client. It is left out for MQ bodies or an MQ target client. Any other value throws.
         switch (destination.messageBody_)
   {

             // message body unspecified
             case 2 :
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "IsMQRFH2Required(), WMQ_MESSAGE_BODY_UNSPECIFIED");
                 }
                 int targetClient = destination.targetClient_;
                 // JMS target client
                 if (targetClient == 0)
           {
                     returnValue = true;
                 }

         // MQ target client
         else if (targetClient == 1)
           {
                     returnValue = false;
                     break;
                 }

         else
           {
                     if (tc.EntryEnabled)
             {
                         Tr.Exit(tc, "IsMQRFH2Required().1");
                     }
                     throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[] { "targetClient", targetClient }, null, null);
                 }
                 break;

             // JMS message body
             case 0 :
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "IsMQRFH2Required(), WMQ_MESSAGE_BODY_JMS");
                 }
                 returnValue = true;
                 break;

             // MQ message body
             case 1 :
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "IsMQRFH2Required(), WMQ_MESSAGE_BODY_MQ");
                 }
                 returnValue = false;
                 break;

             default :
                 if (tc.EntryEnabled)
         {
                     Tr.Exit(tc, "IsMQRFH2Required().2");
                 }
                 throw XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[] { "messageBody", destination.messageBody_ }, null, null);
         }

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "IsMQRFH2Required()", returnValue);
         }
         return returnValue;
     }

     // Write the MQRFH2
     /// <summary>
     /// Writes the MQRFH2.
     /// </summary>
     /// <param name="messageBodyEncoding">The message body encoding.</param>
     /// <param name="messageBodyCcsid">The message body ccsid.</param>
     /// <param name="bodyLength">Length of the body.</param>
     private void WriteMQRFH2(int messageBodyEncoding, int messageBodyCcsid, int bodyLength)
  {
         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "WriteMQRFH2(int,int, bodyLength)", messageBodyEncoding, messageBodyCcsid, bodyLength);
         }

         try
   {
             // This local shadows the static encodingToUse cache. Folder text is always encoded as
             // UTF-8, matching the NameValueCCSID written into the header.
             Encoding encodingToUse = utf8Encoding;
             ArrayList al = new ArrayList(4);

             int pad;
             int mod;
       // settable defaults
          int modulo = 4;
             int msrt = 0;

             // build the folders, putting them into a Byte array and adding them to an arrayList
             // so that we can loop round them later

             // Put in MCD folder directly
             string mcdFolder = providerMessage.GetMcdFolder();
             if (mcdFolder != null)
             {
                 byte[] mcdBytes = encodingToUse.GetBytes(mcdFolder);
                 al.Add(mcdBytes);
                 // account for length of mcd folder
                 pad = mcdBytes.Length;
                 // Rounds the folder up to a multiple of 4. C# remainder keeps the sign of the
                 // dividend, so an empty folder gives (-1 % 4) = -1, mod 4 and pad 4. Lengths 9
                 // through 12 all become 12.
                 mod = ((pad - 1) % modulo);
                 mod = 3 - mod;
                 pad += mod;
                 // The extra modulo (4) counts the length int written in front of each folder.
                 // This has to match the per-folder writes in the append loop below, or
                 // StrucLength and the buffer size will disagree with the bytes written.
                 msrt += (pad + modulo);
             }

             // JMS folder
             string jmsFolder = providerMessage.GetJmsFolder(persistenceFromMD, ref jmsDstn, ref jmsDstnBuffer, ref jmsReplyTo, ref jmsReplyToBuffer);
             if (jmsFolder != null)
             {
                 byte[] jmsBytes = encodingToUse.GetBytes(jmsFolder);
                 al.Add(jmsBytes);

                 // account for length of jms folder
                 pad = jmsBytes.Length;
                 mod = ((pad - 1) % modulo);
                 mod = 3 - mod;
                 pad += mod;
                 msrt += (pad + modulo);
             }

             // MQ EXT folder
             string mqExtFolder = providerMessage.GetMQExtFolder();
             if (mqExtFolder != null)
             {
                 byte[] mqextBytes = encodingToUse.GetBytes(mqExtFolder);
                 al.Add(mqextBytes);
                 // account for length of mqext folder
                 pad = mqextBytes.Length;
                 mod = ((pad - 1) % modulo);
                 mod = 3 - mod;
                 pad += mod;
                 msrt += (pad + modulo);
             }

             // usr folder
             string userFolder = providerMessage.GetUsrFolder();
             if (userFolder != null)
             {
                 byte[] usrBytes = encodingToUse.GetBytes(userFolder);
                 al.Add(usrBytes);
                 // account for length of usr folder
                 pad = usrBytes.Length;
                 mod = ((pad - 1) % modulo);
                 mod = 3 - mod;
                 pad += mod;
                 msrt += (pad + modulo);
             }

             // remember rfh2Length includes the length of the fixed header portion of the MQRFH2
             int rfh2Length = msrt + 36;

      // have now constructed array contianing all rfh2 folders and calc'd length

      if (tc.DebugEnabled)
      {

                 Tr.Debug(tc, "WriteMQRFH2(), RFH2 folder length", rfh2Length);
             }


             int thisMsgRfh2Encoding = messageBodyEncoding;
             int thisMsgRfh2CharSet = messageBodyCcsid;

             // The total size is the 36-byte fixed part, plus the padded folders with their length
             // prefixes, plus the body. Example: one 10-byte folder and a 100-byte body give 36 +
             // 16 + 100 = 152.
             msgLength = 36 + msrt + bodyLength;
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "WriteMQRFH2(), Total message length, including RFH2 folder", msgLength);
             }
             // The buffer is sized before anything is appended because ReAllocateBuffer replaces
             // the array without copying it.
             ReAllocateBuffer(msgLength);

             // now we have rfh2 foldersize we can determine the overall message length
             int offset = 0;
             // The 36-byte fixed portion is kept between messages. It is rebuilt in full only when
             // the encoding changes, because the encoding decides the byte order of every int in
             // it. Otherwise only StrucLength, CodedCharSetId and Format are patched in place.
             if (lastMsgRfh2Encoding != thisMsgRfh2Encoding)
       {
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "WriteMQRFH2(), Last message RFH2 encoding is different from current encoding lastMsgRfh2Encoding and structRFH2Encoding are", lastMsgRfh2Encoding, thisMsgRfh2Encoding);
                 }

                 lastMsgRfh2Encoding = thisMsgRfh2Encoding;

                 // put header struct ID
                 InsertStrIntoByteArray("RFH ", MQC.MQ_STRUC_ID_LENGTH, fixedRfh2Portion, 0, CCSID_UTF8, thisMsgRfh2Encoding);
                 // Layout: StrucId at 0, Version at 4, StrucLength at 8, Encoding at 12,
                 // CodedCharSetId at 16, Format at 20 (8 bytes), Flags at 28, NameValueCCSID at
                 // 32, ending at 36. The fixed offsets in the else branch depend on this layout.
                 offset = MQC.MQ_STRUC_ID_LENGTH;
                 // put version of header
                 InsertIntIntoByteArray(MQC.MQRFH_VERSION_2, fixedRfh2Portion, offset, thisMsgRfh2Encoding);
                 offset += 4;

                 // put rfh2Length
                 InsertIntIntoByteArray(rfh2Length, fixedRfh2Portion, offset, thisMsgRfh2Encoding);
                 offset += 4;

                 // put encoding
                 InsertIntIntoByteArray(thisMsgRfh2Encoding, fixedRfh2Portion, offset, thisMsgRfh2Encoding);
                 offset += 4;

                 // put structCcsid, always: the new encoding changes its byte order
                 InsertIntIntoByteArray(thisMsgRfh2CharSet, fixedRfh2Portion, offset, thisMsgRfh2Encoding);
                 lastMsgRfh2CharSet = thisMsgRfh2CharSet;

                 offset += 4;

                 // for rfh2 we need to update the format
                 System.Buffer.BlockCopy(mqmd.Format, 0, fixedRfh2Portion, offset, MQC.MQ_FORMAT_LENGTH);
                 offset += MQC.MQ_FORMAT_LENGTH;

                 // set flags to 0,aswell
                 InsertIntIntoByteArray(0, fixedRfh2Portion, offset, thisMsgRfh2Encoding);
                 offset += 4;


                 // Now add the CCSID of the encoded character data in the folders,
                 // which is UTF-8 (ccsid = 1208)

                 InsertIntIntoByteArray(CCSID_UTF8, fixedRfh2Portion, offset, thisMsgRfh2Encoding);
                 offset += 4;
             }
             else
       { // if encodings are same
                 if (tc.DebugEnabled)
         {
                     Tr.Debug(tc, "WriteMQRFH2(), Last message RFH2 encoding is same as current encoding. lastMsgRfh2Encoding and structRFH2Encoding are", lastMsgRfh2Encoding, thisMsgRfh2Encoding);
                 }

                 // from docs: Offset 8 (4 bytes): StrucLength Decimal representation of
                 // the length of this structure, plus the length of all the name/value
                 // pairs following it.

                 InsertIntIntoByteArray(rfh2Length, fixedRfh2Portion, 8, thisMsgRfh2Encoding);

                 if (thisMsgRfh2CharSet != lastMsgRfh2CharSet)
         {
                     if (tc.DebugEnabled)
           {
                         Tr.Debug(tc, "WriteMQRFH2(), Last message RFH2 charset is diferent than current char set. structRFH2CharSet and lastMsgRfh2CharSet are", thisMsgRfh2CharSet, lastMsgRfh2CharSet);
                     }
                     // Offset 16 is CodedCharSetId. It is patched only when the charset changed
                     // since the last message.
                     InsertIntIntoByteArray(thisMsgRfh2CharSet, fixedRfh2Portion, 16, thisMsgRfh2Encoding);
                     lastMsgRfh2CharSet = thisMsgRfh2CharSet;
         }

                 // for rfh2 need to set new format
                 System.Buffer.BlockCopy(mqmd.Format, 0, fixedRfh2Portion, 20, MQC.MQ_FORMAT_LENGTH);

             }

             // actually write the headers, and then the folders
             this.AppendByteArray(fixedRfh2Portion);

             // append the RFH2 folers
             foreach (byte[] barray in al)
       {
                 // Each folder is written as a 4-byte length, then the folder bytes, then spaces
                 // up to the next multiple of 4. Example: a 10-byte folder gets mod 2 and pad 12,
                 // so it emits the int 12, the 10 bytes and 2 spaces. The length prefix uses the
                 // body encoding, the same encoding the fixed portion was built with.
                 mod = ((barray.Length - 1) % modulo);
                 mod = 3 - mod;
                 pad = (barray.Length + mod);
                 this.AppendInt(pad, messageBodyEncoding);
                 this.AppendByteArray(barray);
                 // At most 4 bytes are taken from the 16-byte SPACES array, so its size is never
                 // the limit here.
                 this.AppendByteArray(SPACES, 0, mod);
             } // end for
             // for rfh2 need to set new format and encoding
             mqmd.Format = mqFmtRfHdr2;
             mqmd.CodedCharacterSetId = CCSID_UTF8;
         }
         catch (Exception ex)
   {

             Hashtable hm = new Hashtable();

             hm["messageBodyEncoding"] = messageBodyEncoding;
             hm["messageBodyCcsid"] = messageBodyCcsid;
             hm["MQMD"] = mqmd != null ? mqmd.ToString() : "mqmd is null";
             hm["WmqMessage"] = providerMessage != null ? providerMessage.ToString() : "providerMessage is null";
             hm["WMQDestination"] = destination != null ? destination.ToURI() : "destination is null";

             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "WriteRFH2() : Unexpected Exception.");
                 Tr.Debug(tc, "EXCEPTION_RECEIVED_CWSMQ0006", hm);
                 Tr.Exception(tc, ex);
             } // end debugenabled
     // This rethrows the original exception unchanged. The hashtable above is used only for trace.
     throw;
         }
         finally
   {

             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "WriteMQRFH2(int,int,int)");
             } // end entrye all enabled

         } // end try / catch / finally
     } // end of write RFH2


     /// <summary>
     /// Just mgmt of the messageDataForSend.
     /// </summary>
     /// <param name="thisMsgLength">Length of this MSG.</param>
     private void ReAllocateBuffer(int thisMsgLength)
  {

         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "ReAllocateBuffer(thisMsgLength)", thisMsgLength);
         }

         // The buffer grows to the exact size when a message does not fit. It is also replaced
         // with a smaller exact-size array when the message is more than 5000 bytes shorter than
         // the current buffer. Example: a 20000-byte buffer followed by a 10000-byte message gives
         // a new 10000-byte array. A 1000-byte buffer followed by a 200-byte message keeps the old
         // one.
         if (thisMsgLength > messageDataForSend.Length)
   {
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ReAllocateBuffer(thisMsgLength), Message is larger than existing message buffer. Recreating new buffer of length", thisMsgLength);
             }
             messageDataForSend = null;
             // Old contents are not carried over, and writeCursor is not touched here. Callers
             // reset the cursor through ResetSendState and call this method before appending.
             messageDataForSend = new byte[thisMsgLength];
         }

     else if (thisMsgLength < (messageDataForSend.Length - 5000))
   {
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "ReAllocateBuffer(thisMsgLength), Message variation is more than 5KB. Recreating new buffer", thisMsgLength);
             }
             messageDataForSend = null;
             messageDataForSend = new byte[thisMsgLength];
         }
     if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "ReAllocateBuffer(thisMsgLength)");
         }
     }

     /// <summary>
     /// method gets CCSID value to use when putting to input
     /// queue with no escaping of RFH2 headers
     /// </summary>
     /// <returns></returns>
     private int GetQueueManagerCcsid()
  {
         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "GetQueueManagerCcsid()");
         }

         int ccsidToGet = 0;
         Hconn hconn = null;
         try
   {
             hconn = session.Hconn;
             // A missing connection handle is reported as a null-argument error. NmqiException is
             // wrapped in an XMSException with a linked MQException that carries its completion
             // and reason codes.
             if (hconn != null)
       {
                 ccsidToGet = hconn.Ccsid;
             }
             else {
                 throw XMSErrUtils.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282", new Object[] { "HCONN = <> NULL", "GetQueueManagerCcsid()" }, null, null, tc, null);
             }
         }
         catch (NmqiException me)
   {
             if (tc.DebugEnabled)
       {
                 Tr.Exception(tc, me);
             }
             XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
         "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { "HCONN", hconn }, me, null);
             MQException mqe = new MQException(me.CompCode, me.Reason, me);
             xe.LinkedException = mqe;
             throw xe;
         }
         finally
   {
             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "GetQueueManagerCcsid()", ccsidToGet);
             }
         }
         return ccsidToGet;
     }

     /// <summary>
     /// work out the CCSID to use
     /// first check message properties
     /// then destination, whcih may have been derived from connection characteristics
     /// </summary>
     /// <returns></returns>
     private int CalculateMessageBodyCcsid()
  {
         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "CalculateMessageBodyCcsid()");
         }
         int cs = 0;

         try
   {
             // header is up to date with settings coming from factory, connection, JNDI ext, desitnation then message properties
             // go with these settings
             if (providerMessage.Properties.ContainsKey("JMS_IBM_Character_Set"))
             {
                 string tmp =
                 providerMessage.ParseString(providerMessage.Properties["JMS_IBM_Character_Set"], "JMS_IBM_Character_Set");

                 if (tc.DebugEnabled)
           {
                     Tr.Debug(tc, "CalculateMessageBodyCcsid() - using message ccsid", cs);
                 }
                 try
           {
                     // The property value is parsed as a number and mapped to an MQ ccsid.
                     // OverflowException is an ArithmeticException, so overflow is treated like a
                     // bad format: cs stays 0 and the check below throws.
                     cs = WmqCcsid.GetMqCcsid(Int32.Parse(tmp.Trim()));
                 }
                 catch (Exception ntex) when (ntex is FormatException || ntex is ArithmeticException)
           {
                     if (tc.EntryEnabled)
             {
                         Tr.Exception(tc, ntex);
                     }
                     if (tc.DebugEnabled)
             {
                         Tr.Debug(tc, "CalculateMessageBodyCcsid() - Character set name unrecognised - got a number format exception when attemtping to interpret as a ccsid,returning default", null);
                     }
                 }
             }
             else
       {
                 cs = destination.ccsid_;
                 if (tc.DebugEnabled)
           {
                     Tr.Debug(tc, "CalculateMessageBodyCcsid() - using destination ccsid", cs);
                 }
             }
             // 0 means unspecified
             if (cs == 0 || cs < 0)
       {
                 XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[] { "JMS_IBM_Character_Set", cs }, null, null);
                 if (tc.DebugEnabled)
           {
                     Tr.Debug(tc, "CalculateMessageBodyCcsid(), Invalid ccsid. Throwing exception...");
                     Tr.Exception(tc, xe);
                 }
                 throw xe;
             }
         }
         finally
   {
             if (tc.EntryEnabled)
       {
                 Tr.Exit(tc, "CalculateMessageBodyCcsid()", cs);
             }
         }
         return cs;
     } // end CalculateMessageBodyCcsid


     /// <summary>
     /// method to calculate encoding to be used for the message body
     /// </summary>
     /// <returns></returns>
     /// <exception cref="XMSException"></exception>
     private int CalculateMessageBodyEncoding()
  {
         if (tc.EntryEnabled)
   {
             Tr.Entry(tc, "CalculateMessageBodyEncoding()");
         }

         int encoding = 0;
         // the encoding is the JMS_IBM_Encoding property or destination encoding

         if (providerMessage.Properties.ContainsKey("JMS_IBM_Encoding"))
         {
             encoding = providerMessage.ParseInt32(providerMessage.Properties["JMS_IBM_Encoding"], "JMS_IBM_Encoding");
             if (tc.DebugEnabled)
             {
                 Tr.Debug(tc, "CalculateMessageBodyEncoding(), JMS_IBM_ENCODING set on message. encoding value ", encoding);
             }
         }
         else { // get from destination options
             if (tc.DebugEnabled)
       {
                 Tr.Debug(tc, "CalculateMessageBodyEncoding(), using destination encoding", destination.encoding_);
             }
             encoding = destination.encoding_;
             // A destination encoding of 0 means unspecified, and 546 is used in its place. An
             // encoding set as a message property is used as given.
             if (encoding == 0)
       {
                 encoding = 546;
             }
         }

         if (tc.EntryEnabled)
   {
             Tr.Exit(tc, "CalculateMessageBodyEncoding()", encoding);
         }
         return encoding;
     } // end calc encoding


     /// <summary>
     /// Adpter method - use add to add info as a HashMap is required in other languages
     /// </summary>
     /// <param name="e">nmqiexcepiton</param>
     /// <param name="info">hashtable</param>
     private void AddInfo(NmqiException e, Hashtable info)
  {
         info.Add("COMPCODE", e.CompCode);
         info.Add("REASON", e.Reason);
         string message = e.Message;
         if (message != null)
   {
             info.Add("MSGEXPLANATION", message);
         }
     }

     internal static void InsertStrIntoByteArray(string src, int dstLen, byte[] dst, int offset, int ccsid, int enc)
  {
         // encodingToUse and lastCcsid are static, so this cache is shared by every instance. The
         // Encoding object is looked up again only when the ccsid changes from the previous call.
         Encoding encoding;
         // caching of encoding object
         lock (encodingCacheLock)
   {
             encoding = encodingToUse;
             if (lastCcsid != ccsid)
      {
                 encoding = WmqCcsid.GetDotnetEncoding(ccsid);
                 encodingToUse = encoding;
                 lastCcsid = ccsid;
             }
         }

         // fall-back if encoding can't be found.
         if (encoding == null)
   {
             // When no .NET encoding exists for the ccsid, the field is written as UTF-8.
             encoding = System.Text.Encoding.UTF8;
         }

         // need to use ccsid for this field
         int actualDataLen = 0;
         byte[] b = null;
         if (src != null)
   {
             b = encoding.GetBytes(src);
             // The field width is not applied to this copy.
             System.Buffer.BlockCopy(b, 0, dst, offset, b.Length);
             actualDataLen = b.Length;
         }
         else {
             actualDataLen = 0;
         }
         // The rest of the fixed-width field is filled with the encoded space character. If src
         // encodes to more than dstLen bytes, the copy above writes past the field.
         if (dstLen > actualDataLen)
   {
             // pad the rest of the field with spaces
             byte[] spaceArray = encoding.GetBytes(" ");
             for (int loop = actualDataLen; loop < dstLen; loop++)
       {
                 dst[offset + loop] = spaceArray[0];
             }
         }
     }

     internal static void InsertIntIntoByteArray(int i, byte[] array, int off, int encoding)
  {
         // Only the integer bits of the encoding matter. Reversed or undefined means little-endian
         // as BitConverter produces it, and normal means big-endian. Any other value leaves the
         // four bytes untouched without reporting an error.
         switch (encoding & MQC.MQENC_INTEGER_MASK)
   {
             case MQC.MQENC_INTEGER_UNDEFINED :
             case MQC.MQENC_INTEGER_REVERSED :
                 byte[] b = BitConverter.GetBytes(i);
                 array[off++] = b[0];
                 array[off++] = b[1];
                 array[off++] = b[2];
                 array[off++] = b[3];
                 break;
             case MQC.MQENC_INTEGER_NORMAL :
                 b = BitConverter.GetBytes(i);
                 Array.Reverse(b);
                 array[off++] = b[0];
                 array[off++] = b[1];
                 array[off++] = b[2];
                 array[off++] = b[3];
                 break;
             default :
                 break;
         }
     }

     /// <summary>
     /// Appends the byte array.
     /// </summary>
     /// <param name="content">The content.</param>
     private void AppendByteArray(byte[] content)
  {
         if (messageDataForSend == null)
   {
             return;
         }
         // Content is copied at writeCursor and the cursor advances, so the call order fixes the
         // layout: fixed header, then folders, then body.
         System.Buffer.BlockCopy(content, 0, messageDataForSend, this.writeCursor, content.Length);
         this.writeCursor += content.Length;
     }

     /// <summary>
     /// Appends an int to the current packet.
     /// The endianess is set appropriately as specified in the message header.
     /// </summary>
     /// <param name="v">parameter to append</param>
     /// <param name="enc">endianess</param>
     private void AppendInt(int v, int enc)
  {
         byte[] bytes = null;
         // Unlike InsertIntIntoByteArray, this method throws on an unsupported integer encoding.
         // It links an MQException with reason 6106 and includes the environment's last exception
         // when there is one.
         int masked = enc & MQC.MQENC_INTEGER_MASK;
         switch (masked)
   {
             case MQC.MQENC_INTEGER_UNDEFINED :
             case MQC.MQENC_INTEGER_REVERSED :
                 bytes = BitConverter.GetBytes(v);
                 AppendByteArray(bytes);
                 return;

             case MQC.MQENC_INTEGER_NORMAL :
                 bytes = BitConverter.GetBytes(v);
                 Array.Reverse(bytes);
                 AppendByteArray(bytes);
                 return;

             default :
                 // unsupported MQENC value found when appending int
                 string s1 = "Unsupported encoding: " + (enc & MQC.MQENC_INTEGER_MASK);

                 if (tc.DebugEnabled)
           {
                     Tr.Debug(tc, s1);
                 }

                 // be informative, reason 6106 is an encoding error
                 MQException e = null;
                 if (env.LastException != null)
           {
                     e = new MQException(MQC.MQCC_FAILED, 6106, env.LastException);
                 }
                 else {
                     e = new MQException(MQC.MQCC_FAILED, 6106);
                 }
                 XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[] { "encoding", enc }, null, null);
                 xe.LinkedException = e;
                 throw xe;
         }
     }


     // INTERNAL METHODS
     /// <summary>
     /// Appends the byte array.
     /// </summary>
     /// <param name="content">The content.</param>
     /// <param name="offset">The offset.</param>
     /// <param name="length">The length.</param>
     private void AppendByteArray(byte[] content, int offset, int length)
  {
         System.Buffer.BlockCopy(content, offset, this.messageDataForSend, this.writeCursor + offset, length);
         this.writeCursor += length;
     }

     /// <summary>
     /// Blanks the pad.
     /// </summary>
     /// <param name="value">The value.</param>
     protected void BlankPad(byte[] value)
  {
         // Starting from the last zero byte, zeros are turned into spaces while walking backwards,
         // stopping at the first non-zero byte. Only the trailing run of zeros is padded. Zero
         // bytes that end the copied id itself are also turned into spaces.
         int index = Array.LastIndexOf(value, (byte)0);
         while (index > -1)
   {
             if (value[index] != (byte)0)
       {
                 break;
             }
             value[index--] = (byte)' ';
         }
     }

} // end class WmqSendMarshal

}
