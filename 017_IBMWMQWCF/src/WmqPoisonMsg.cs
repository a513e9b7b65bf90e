/*
 * Handles a message that could not be processed. SendPoisonMessage reads the destination's backout
 * threshold and backout-requeue queue name through DestinationAttrs, and the queue manager's
 * dead-letter queue name through QmAttrs. It then tries to put the message to the backout-requeue
 * queue. If that put fails, or no requeue name exists, a message that does not ask to be discarded
 * gets an MQDLH header prepended and is put to the dead-letter queue. SendReport may then send an
 * exception report to the reply-to queue. BackoutRequeue, Deadletter and SendReport all open, put
 * to and close queues through Put, and read the destAttrs and qmAttrs fields that
 * SendPoisonMessage sets first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.ServiceModel;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.WMQ.WCF
{
/// <summary>
/// Sends a message to the Poison-message Queue
/// </summary>
internal class WmqPoisonMsg
{
  /// <summary>
  /// sccs string
  /// </summary>
  public const String sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqPoisonMsg.cs";


  /// <summary> Create constants for each class  </summary>
  private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqPoisonMsg));

  /// <summary> Create a unique object ID  </summary>
  protected static String objectId = String.Empty;

  // These strings will be trimmed before use
  private static Char[] TRIM_CHARS = { ' ', '*', '\0' };

  /// <summary>
  /// Backout attributes of the destination being handled. It is replaced on each SendPoisonMessage
  /// call and read by BackoutRequeue and the dead-letter branch.
  /// </summary>
  private DestinationAttrs destAttrs;

  /// <summary>
  /// Holds the dead-letter queue name. It is rebuilt on each SendPoisonMessage call and read by
  /// Deadletter.
  /// </summary>
  private QmAttrs qmAttrs;

  /// <summary>
  /// Supplies NmqiEnv, used to create MQ structures, and WcfNmqi, used for the open, put, inquire
  /// and close calls. Every MQ operation in this class goes through it.
  /// </summary>
  private MQConnectionResource mqConnRsrc;
  /// <summary>
  /// Decides the isQueue flag, whether a topic name is recorded as the dead-letter destination, and
  /// whether Put passes all context.
  /// </summary>
  private WmqUri.DestinationType_ dstType;

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="mqConnRsrc"></param>
  /// <param name="dstType"></param>
  public WmqPoisonMsg(MQConnectionResource mqConnRsrc, WmqUri.DestinationType_ dstType)
  {
    if (trace_.EntryEnabled) trace_.Entry("<init>WmqPoisonMsg(MQConnectionResource,WmqUri.DestinationType_)", mqConnRsrc, dstType);

    // objectId is static, so this assignment replaces the value seen by every WmqPoisonMsg
    // instance.
    objectId = GetType() + "#" + GetHashCode().ToString("X8");      // Format as 8-digit hex
    this.mqConnRsrc = mqConnRsrc;
    this.dstType = dstType;

    if (trace_.EntryEnabled) trace_.Exit("<init>WmqPoisonMsg(MQConnectionResource,WmqUri.DestinationType_)");

  } //constructor


  /// <summary>
  /// Do everything necessary to send a message to the deadletter queue.
  /// </summary>
  /// <param name="msg"></param>
  /// <param name="qmgrName"></param>
  /// <param name="dstnName"></param>
  internal void SendPoisonMessage(MQMessage msg, String qmgrName, String dstnName)
  {
    if (trace_.EntryEnabled) trace_.Entry("SendPoisonMessage(IBM.WMQ.MQMessage,String,String)", msg, qmgrName, dstnName);

    // Only DestinationType_.Queue counts as a queue. DestinationAttrs opens the named queue for
    // inquiry only when this is true.
    bool isQueue = (dstType == WmqUri.DestinationType_.Queue) ? true : false;
    // Depth 1 lets DestinationAttrs follow an alias queue to its base queue one level and no
    // further.
    destAttrs = new DestinationAttrs(mqConnRsrc, qmgrName, dstnName, isQueue, 1);
    // Opening the queue manager and reading its dead-letter queue name happens here, so a failure
    // throws before any requeue is attempted.
    qmAttrs = new QmAttrs(mqConnRsrc);

    // Returns 0 when the message was put to the backout-requeue queue. Otherwise it returns a
    // reason code, which becomes the dead-letter header Reason and the report Feedback.
    int reason = BackoutRequeue(qmgrName, msg, true);

    // if queue manager couldn't backout and requeue the message then it must be deadlettered.
    if (reason != 0)
    {
      // Messages that ask to be discarded are not deadlettered.
      if ((msg.MQMD.Report & MQC.MQRO_DISCARD_MSG) != MQC.MQRO_DISCARD_MSG)
      {
        // This name is recorded as DestQName inside the dead-letter header. The message itself
        // always goes to qmAttrs.deadLetterQ.
        String deadLetterDest = null;
        // With no requeue name, the original destination name is recorded instead.
        // DestinationAttrs turns blank names into null, so the length test only adds a guard.
        if (destAttrs.BORQName == null || destAttrs.BORQName.Length == 0)
        {
          if (dstType == WmqUri.DestinationType_.Topic)
          {
            if (ReferenceEquals(dstnName, null))
            {
              WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "POISON_REPLY_MSG_ERROR_WCFCH0323", new object[] { qmgrName, dstnName, dstType, msg }, this, null, "POISON_REPLY_MSG_ERROR_WCFCH0323");
            }
            deadLetterDest = dstnName;
          }
          else
          {
            deadLetterDest = dstnName;
          }
        }
        else
        {
          // Use the backout requeue name as the destination recorded in the dead-letter header.
          deadLetterDest = destAttrs.BORQName;
        }

        // Prepends the header and puts the message to the dead-letter queue. It throws
        // CommunicationException when no dead-letter queue is configured or the put fails, and
        // then SendReport below is not reached.
        Deadletter(msg, deadLetterDest, qmgrName, reason);
      }

      // This runs whenever backout requeue failed, including when MQRO_DISCARD_MSG was set. A
      // discarded message can therefore still produce an exception report.
      SendReport(msg, reason);
    }

    if (trace_.EntryEnabled) trace_.Exit("SendPoisonMessage(IBM.WMQ.MQMessage,String,String)");
  }


  /// <summary> Put a Message - can throw an MQException </summary>
  private void Put(MQMessage msg, String destname, String qmname, bool newMsgId)
  {
    if (trace_.EntryEnabled) trace_.Entry("Put(MQMessage,String,String,bool)", msg, destname, qmname, newMsgId);

    // ObjectQMgrName is set only for a non-null qmname. BackoutRequeue and Deadletter pass null,
    // so those puts leave the descriptor's default queue manager name.
    MQObjectDescriptor od = mqConnRsrc.NmqiEnv.NewMQOD();
    if (qmname != null)
    {
      od.ObjectQMgrName = qmname;
    }
    od.ObjectType = MQC.MQOT_Q;
    od.ObjectName = destname;

    // MQOO_FAIL_IF_QUIESCING makes the open fail rather than proceed while the queue manager is
    // quiescing. MQOO_PASS_ALL_CONTEXT is added below, because a put with MQPMO_PASS_ALL_CONTEXT
    // needs the matching open option.
    int mode1 = MQC.MQOO_OUTPUT | MQC.MQOO_FAIL_IF_QUIESCING;
    // Context passing is requested only when dstType holds the enum's zero value. The same test
    // governs the put options below.
    if (dstType == 0)
    {
      mode1 |= MQC.MQOO_PASS_ALL_CONTEXT;
    }

    Hobj hobj1 = null;
    try
    {
      hobj1 = mqConnRsrc.WcfNmqi.AccessQueue(ref od, mode1);
    }
    catch (MQException e1)
    {
      if (trace_.EntryEnabled) trace_.catchBlock("Put(MQMessage,String,String,bool)", e1, 1);
      WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { od, mode1 }, this, e1, null);
      if (trace_.EntryEnabled) trace_.throwBlock("Put(MQMessage,String,String,bool)", e1, 1);
      throw e1;
    }

    // The put options start from zero. MQPMO_NEW_MSG_ID makes the queue manager assign a fresh
    // MsgId in place of the one in msg.
    MQPutMessageOptions pmo = mqConnRsrc.NmqiEnv.NewMQPMO();
    int options = 0;
    if (dstType == 0)
    {
      options |= MQC.MQPMO_PASS_ALL_CONTEXT;
    }

    if (newMsgId)
    {
      options |= MQC.MQPMO_NEW_MSG_ID;
    }

    pmo.Options = options;
    pmo.Context = hobj1.Handle;
    try
    {
      mqConnRsrc.WcfNmqi.PutMessage(hobj1, msg, pmo);
    }
    catch (MQException e1)
    {
      if (trace_.EntryEnabled) trace_.catchBlock("Put(MQMessage,String,String,bool)", e1, 2);
      // Only MQCC_FAILED exceptions are acted on. Any other completion code falls through to the
      // close as though the put had completed.
      if (e1.CompCode == MQC.MQCC_FAILED)
      {
        // The two named context errors and the three listed numeric reasons trigger one retry with
        // MQPMO_PASS_ALL_CONTEXT cleared. All other reasons are rethrown unchanged.
        if ((MQC.MQRC_CONTEXT_HANDLE_ERROR == e1.Reason) || (MQC.MQRC_CONTEXT_NOT_AVAILABLE == e1.Reason) ||
            (6102 == e1.Reason) || (6121 == e1.Reason) ||
            (6122 == e1.Reason))
        {
          // Retry without passing the context
          pmo.Options &= ~(MQC.MQPMO_PASS_ALL_CONTEXT);
          // The retry happens once; a second failure is rethrown to the caller.
          try
          {
            mqConnRsrc.WcfNmqi.PutMessage(hobj1, msg, pmo);
          }
          catch (MQException e2)
          {
            if (trace_.EntryEnabled) trace_.catchBlock("Put(MQMessage,String,String,bool)", e2, 3);
            if (trace_.EntryEnabled) trace_.throwBlock("Put(MQMessage,String,String,bool)", e2, 2);
            throw e2;
          }
        }
        else
        {
          if (trace_.EntryEnabled) trace_.throwBlock("Put(MQMessage,String,String,bool)", e1, 2);
          throw e1;
        }
      }
    }

    // now close the destination
    try
    {
      // Closes with options 0 after the put. A close failure is rethrown even though the message
      // has already been put.
      mqConnRsrc.WcfNmqi.MQClose(hobj1, 0);
    }
    catch (MQException e1)
    {
      if (trace_.EntryEnabled) trace_.catchBlock("Put(MQMessage,String,String,bool)", e1, 4);
      if (trace_.EntryEnabled) trace_.throwBlock("Put(MQMessage,String,String,bool)", e1, 3);
      throw e1;
    }

    if (trace_.EntryEnabled) trace_.Exit("Put(MQMessage,String,String,bool)");
  }


  /// <returns> 0 = all success otherwise it is the reason it failed. </returns>
  private int BackoutRequeue(String qmgrName, MQMessage msg, bool newMsgId)
  {
    if (trace_.EntryEnabled) trace_.Entry("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", qmgrName, msg, newMsgId);

    // With no requeue queue, the method returns the fixed code 2362 without attempting a put.
    // SendPoisonMessage treats that code like any other failure and dead-letters the message.
    if (destAttrs.BORQName == null)
    {
      if (trace_.EntryEnabled) trace_.Exit("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", 2362, 1);
      return(2362);
    }

    try
    {
      // Passing false keeps the message's existing MsgId on the requeued copy.
      Put(msg, destAttrs.BORQName, null, false);
    }
    catch (MQException e)
    {
      if (trace_.EntryEnabled) trace_.catchBlock("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", e, 1);
      if (trace_.EntryEnabled) trace_.Exit("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", e.Reason, 2);
      // MQ failures return their own reason code to the caller.
      return(e.Reason);
    }
    catch (Exception e)
    {
      if (trace_.EntryEnabled) trace_.catchBlock("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", e, 2);
      if (trace_.EntryEnabled) trace_.Exit("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", 2362, 3);
      // Any non-MQ exception is reduced to the same 2362 code used for a missing requeue name.
      return(2362);
    }

    if (trace_.EntryEnabled) trace_.Exit("BackoutRequeue(String,IBM.WMQ.MQMessage,bool)", 0, 4);
    return(0);
  }


  private void Deadletter(MQMessage msg, String qname, String qmname, Int32 reason)
  {
    if (trace_.EntryEnabled) trace_.Entry("Deadletter(IBM.WMQ.MQMessage,String,String,int)", msg, qname, qmname, reason);

    // A null or blank dead-letter queue name throws at once, before the message is changed.
    if (qmAttrs.deadLetterQ == null || qmAttrs.deadLetterQ.Length == 0)
    {
      Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { "No Dead letter queue" }, this, null, null);
      if (trace_.EntryEnabled) trace_.throwBlock("Deadletter(IBM.WMQ.MQMessage,String,String,int)", e, 1);
      throw (e);
    }

    try
    {
      // The header must be built before ChainInDLH runs. ChainInDLH overwrites MQMD.Format with
      // "MQDEAD  ", and ComputeDLH copies the original format into the header.
      MQDLH mqdlh = ComputeDLH(msg, qname, qmname, reason);
      ChainInDLH(mqdlh, ref msg, qname, qmname, reason);
      // true asks for a new MsgId on the dead-lettered copy.
      Put(msg, qmAttrs.deadLetterQ, null, true);
    }
    catch (Exception e)
    {
      if (trace_.EntryEnabled) trace_.catchBlock("Deadletter(IBM.WMQ.MQMessage,String,String,int)", e);
      if (trace_.DebugEnabled) trace_.Debug("Exception while putting the Message onto the deadLetter Queue:"+qmAttrs.deadLetterQ);
      // Any failure is wrapped in a WCFCH0307 CommunicationException, including failures while
      // building the header. When this fires after ChainInDLH, msg already carries the prepended
      // header.
      Exception ce = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "SEND_ERROR_WCFCH0307", new object[] { msg, qname, qmname, reason }, this, e, null);
      if (trace_.EntryEnabled) trace_.throwBlock("Deadletter(IBM.WMQ.MQMessage,String,String,int)", ce, 2);
      throw ce;
    }

  }


  private MQDLH ComputeDLH(MQMessage pmsg, String qname, String qmname, int reason1)
  {
    if (trace_.EntryEnabled) trace_.Entry("ComputeDLH(IBM.WMQ.MQMessage,String,String,int)", pmsg, qname, qmname, reason1);

    // The header records the original CCSID, encoding and format, so a reader can interpret the
    // payload that follows the header.
    MQMessageDescriptor mqmdp = pmsg.MQMD;
    MQDLH mqdlh = mqConnRsrc.NmqiEnv.NewMQDLH();

    mqdlh.CodedCharSetId = mqmdp.CodedCharacterSetId;
    mqdlh.Encoding = mqmdp.Encoding;
    // Format bytes are decoded as ASCII, stripped of trailing NULs and padded to 8 characters. For
    // example, "MQSTR" becomes "MQSTR   ".
    mqdlh.Format = GetString(mqmdp.Format).PadRight(8);

    // Names are blank-padded to 48 characters. A null name becomes a single space padded to 48
    // spaces.
    if (qmname != null)
    {
      mqdlh.DestQMgrName = qmname.PadRight(48);
    }
    else
    {
      mqdlh.DestQMgrName = " ".PadRight(48);
    }

    if (qname != null)
    {
      mqdlh.DestQName = qname.PadRight(48);
    }
    else
    {
      mqdlh.DestQName = " ".PadRight(48);
    }

    // The application name is padded to the header's 28-character field.
    mqdlh.PutApplName = "MQ WCF Service".PadRight(28);
    mqdlh.PutApplType = MQC.MQAT_WINDOWS;

    // The put date and time are taken in UTC from a Gregorian calendar, one field at a time, and
    // stored through SetPutDateTime.
    GregorianCalendar cal = new GregorianCalendar();
    int yr1 = cal.GetYear(System.DateTime.UtcNow);
    int mo1 = cal.GetMonth(System.DateTime.UtcNow);
    int dy1 = cal.GetDayOfMonth(System.DateTime.UtcNow);
    int hr1 = cal.GetHour(System.DateTime.UtcNow);
    int mi1 = cal.GetMinute(System.DateTime.UtcNow);
    int se1 = cal.GetSecond(System.DateTime.UtcNow);
    int ms1 = (int)cal.GetMilliseconds(System.DateTime.UtcNow);

    mqdlh.SetPutDateTime(yr1, mo1, dy1, hr1, mi1, se1, ms1);
    // This carries the backout failure reason, or, on the SendReport path,
    // MQRC_UNKNOWN_OBJECT_NAME or the failed reply put's reason.
    mqdlh.Reason = reason1;

    if (trace_.EntryEnabled) trace_.Exit("ComputeDLH(IBM.WMQ.MQMessage,String,String,int)", mqdlh);

    return mqdlh;
  }


  private void ChainInDLH(MQDLH dlh, ref MQMessage pmsg, String qname, String qmname, int reason1)
  {
    if (trace_.EntryEnabled) trace_.Entry("ChainInDLH(MQDLH,ref IBM.WMQ.MQMessage,String,String,int)", dlh, pmsg, qname, qmname, reason1);

    // The 8-character format "MQDEAD  " tells consumers that the body starts with a dead-letter
    // header. The original format survives inside that header.
    pmsg.MQMD.Format = Encoding.ASCII.GetBytes("MQDEAD  ");
    // save values from MQMD as MQDLH get's
    int encoding = pmsg.MQMD.Encoding;
    int ccsid = pmsg.MQMD.Ccsid;

    // serialise the DLH
    byte[] dlhBuff = new byte[dlh.GetLength()];
    // Serialises the header at offset 0 of a buffer sized exactly by GetLength.
    dlh.WriteStruct(dlhBuff, 0);

    // create new buffer for DLH + message, copy DLH into it
    byte[] newBuff = new byte[dlh.GetLength() + pmsg.MessageLength];
    // Rewinds before reading, so the whole body is read whatever the current position is.
    pmsg.Seek(0);
    byte[] oldBuff = pmsg.ReadBytes(pmsg.MessageLength);

    System.Buffer.BlockCopy(dlhBuff, 0, newBuff, 0, dlh.GetLength());
    System.Buffer.BlockCopy(oldBuff, 0, newBuff, dlh.GetLength(), oldBuff.Length);

    // delete and write new message
    pmsg.ClearMessage();
    // The same MQMessage object is rewritten in place, so the caller's message now holds the
    // header plus the old body.
    pmsg.Write(newBuff);

    if (trace_.EntryEnabled) trace_.Exit("ChainInDLH(MQDLH,ref IBM.WMQ.MQMessage,String,String,int)");
  }


  private void SendReport(MQMessage pmsg, int reason1)
  {
    if (trace_.EntryEnabled) trace_.Entry("SendReport(IBM.WMQ.MQMessage,int)", pmsg, reason1);

    // Masking keeps only the exception-report bits. Zero means the sender asked for no exception
    // report.
    int report = pmsg.MQMD.Report;
    int reportType = report & (MQC.MQRO_EXCEPTION_WITH_FULL_DATA | MQC.MQRO_EXCEPTION_WITH_DATA);
    if (reportType == 0)
    {
      // no report to be sent.
      if (trace_.EntryEnabled) trace_.Exit("SendReport(IBM.WMQ.MQMessage,int)", 1);
      return;
    }

    // copy contents of current MQMD
    MQMessageDescriptor mqmd = pmsg.MQMD;

    // obtain a valid MQMD for the report
    MQMessageDescriptor mqmdnew = GenerateReportMQMD(mqmd, reason1);
    // The report goes out with the current body, which already includes the dead-letter header if
    // Deadletter ran earlier. In that case the copied Format is "MQDEAD  ".
    pmsg.MQMD = mqmdnew;

    // Reply-to names are decoded as ASCII, then trimmed of blanks, '*' and NULs, so a blank field
    // becomes an empty string.
    String replyToQMgr = GetString(mqmd.ReplyToQueueMgr).Trim(TRIM_CHARS);
    String replyToQueue = GetString(mqmd.ReplyToQueue).Trim(TRIM_CHARS);

    // If the report queue cannot be determined put msg to the dead letter queue.
    if (replyToQueue == null || replyToQueue.Length == 0)
    {
      // A report that has nowhere to go is dead-lettered with MQRC_UNKNOWN_OBJECT_NAME, and the
      // empty name is recorded as its destination.
      Deadletter(pmsg, replyToQueue, replyToQMgr, MQC.MQRC_UNKNOWN_OBJECT_NAME);
    }
    else
    {
      try
      {
        // A new MsgId is requested unless the sender set MQRO_PASS_MSG_ID. With that option, the
        // MsgId copied by GenerateReportMQMD is kept.
        bool newMsgId = (report & MQC.MQRO_PASS_MSG_ID) != MQC.MQRO_PASS_MSG_ID;

        // For a plain exception report, the body is cleared so the report carries no data. The
        // WITH_DATA and FULL_DATA options keep the whole body here.
        if (reportType == MQC.MQRO_EXCEPTION)
        {
          pmsg.ClearMessage();
        }

        Put(pmsg, replyToQueue, replyToQMgr, newMsgId);
      }
      catch (MQException e)
      {
        if (trace_.EntryEnabled) trace_.catchBlock("SendReport(IBM.WMQ.MQMessage,int)", e);
        // SendPoisonMessage calls SendReport only with a nonzero reason, so a failed reply put is
        // dead-lettered with that put's reason. Non-MQ exceptions are not caught here.
        if (reason1 != 0)
        {
          Deadletter(pmsg, replyToQueue, replyToQMgr, e.Reason);
        }
      }
    }

    if (trace_.EntryEnabled) trace_.Exit("SendReport(IBM.WMQ.MQMessage,int)", 2);
  }


  /// <summary>
  /// Used to trim the strings received from native .NET code (via PCF commands)
  /// </summary>
  /// <param name="value"></param>
  /// <returns></returns>
  internal static String GetString(Byte[] value)
  {
    // Decodes every byte as ASCII and strips only trailing NULs; blanks are kept. For example,
    // bytes 'A','B',0,0 give "AB".
    return Encoding.ASCII.GetString(value, 0, value.Length).TrimEnd('\0');
  }


  /// <summary>
  /// used to pad the strings when sending  to native .NET code (via PCF commands)
  /// </summary>
  /// <param name="value"></param>
  /// <param name="buffer"></param>
  internal static void GetBytes(String value, ref Byte[] buffer)
  {
    // Pads the value with NULs to the buffer length, then encodes exactly buffer.Length
    // characters. "MQ WCF Service" into 28 bytes gives 14 letters followed by 14 NULs, and a
    // longer value is cut to the buffer length.
    Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'), 0, buffer.Length, buffer, 0);
  }


  private MQMessageDescriptor GenerateReportMQMD(MQMessageDescriptor mqmd, int reason1)
  {
    if (trace_.EntryEnabled) trace_.Entry("GenerateReportMQMD(MQMessageDescriptor,int)", mqmd, reason1);

    // A fresh descriptor is used, so only the fields set below carry over from the original
    // message.
    MQMessageDescriptor msgmd = new MQMessageDescriptor();

    msgmd.Version = 2;
    // Report 0 means the report asks for no further reports. Expiry -1 means unlimited, and
    // Feedback carries the failure reason.
    msgmd.Report = 0;
    msgmd.MsgType = MQC.MQMT_REPORT;
    msgmd.Expiry = -1;
    msgmd.Feedback = reason1;
    msgmd.Encoding = mqmd.Encoding;
    msgmd.CodedCharacterSetId = mqmd.CodedCharacterSetId;
    msgmd.Format = mqmd.Format;
    msgmd.Priority = mqmd.Priority;
    msgmd.Persistence = mqmd.Persistence;

    int report = mqmd.Report;
    // With MQRO_PASS_MSG_ID the original MsgId is copied; otherwise it is MQMI_NONE, and Put then
    // asks for a new one.
    if ((report & MQC.MQRO_PASS_MSG_ID) == MQC.MQRO_PASS_MSG_ID)
    {
      msgmd.MsgId = mqmd.MsgId;
    }
    else
    {
      msgmd.MsgId = MQC.MQMI_NONE;
    }
    // Without MQRO_PASS_CORREL_ID, the original MsgId becomes the report's CorrelId, so the sender
    // can match the report to its message.
    if ((report & MQC.MQRO_PASS_CORREL_ID) == MQC.MQRO_PASS_CORREL_ID)
    {
      msgmd.CorrelId = mqmd.CorrelId;
    }
    else
    {
      msgmd.CorrelId = mqmd.MsgId;
    }

    // The report starts with a backout count of zero.
    msgmd.BackoutCount = 0;

    msgmd.PutApplType = MQC.MQAT_WINDOWS;
    Byte[] appl_name = new Byte[28];
    GetBytes("MQ WCF Service", ref appl_name);
    msgmd.PutApplName = appl_name;

    if (trace_.EntryEnabled) trace_.Exit("GenerateReportMQMD(MQMessageDescriptor,int)", msgmd);
    return msgmd;
  } //GenerateReportMQMD

  ///
  /// <summary>
  /// Contains the backout parameters of the destination Queue/Topic.
  /// </summary>
  internal class DestinationAttrs
        {
            /// <summary>
            /// The backout threshold read from the queue. It is set to 0 when the alias base queue
            /// cannot be read for lack of authority.
            /// </summary>
            internal Int32 BOThresh;
            /// <summary>
            /// The backout-requeue queue name. It is null rather than empty when not set, because
            /// blank names are turned into null after trimming.
            /// </summary>
            internal String BORQName;
            /// <summary>
            /// The base queue name of an alias queue, or null when blank.
            /// </summary>
            internal String baseQName;

  /// <summary> sccs string  </summary>
  public const String sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqPoisonMsg.cs";

  /// <summary> Create a unique object ID  </summary>
  protected String objectId = String.Empty;

            /// <summary>
            /// depth is 1 from SendPoisonMessage and 2 in the alias recursion, which limits
            /// base-queue lookups to one level.
            /// </summary>
            public DestinationAttrs(
                MQConnectionResource mqConnRsrc,
                String qmgrName,
                String destname,
                bool isQueue,
                int depth)
            {
              if (trace_.EntryEnabled) trace_.Entry("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", mqConnRsrc, qmgrName, destname, isQueue, depth);

              objectId = GetType() + "#" + GetHashCode().ToString("X8");      // Format as 8-digit hex
              Hobj hObj = null;

                int compCode = MQC.MQCC_OK;
                // Only queues are opened here. For a topic, hObj stays null when the inquiry below
                // is made.
                if (isQueue)
                {
                  MQObjectDescriptor od = mqConnRsrc.NmqiEnv.NewMQOD();
                  if (qmgrName != null)
                  {
                    od.ObjectQMgrName = qmgrName;
                  }
                  od.ObjectType = MQC.MQOT_Q;
                  od.ObjectName = destname;

                  // The first open asks only for inquiry access.
                  int mode1 = MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING;
                  try
                  {
                    hObj = mqConnRsrc.WcfNmqi.AccessQueue(ref od, mode1);
                  }
                  catch (MQException e)
                  {
                    if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 1);
                    if (trace_.DebugEnabled) trace_.Debug("Exception while Opening the queue");
                    Exception ce = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { od, mode1 }, this, e, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", ce, 1);
                    throw e;
                  }
                }

                // Now find the BO properties for that queue
                try
                {
                  // There are two integer selectors (threshold and queue type) and two 48-byte
                  // character selectors. So intAttrs holds 2 values and charAttrs 96 bytes, with
                  // the requeue name in bytes 0–47 and the base name in bytes 48–95.
                  Int32[] selectors1 = { MQC.MQIA_BACKOUT_THRESHOLD, MQC.MQIA_Q_TYPE, MQC.MQCA_BACKOUT_REQ_Q_NAME, MQC.MQCA_BASE_Q_NAME };
                  Int32[] intAttrs = new Int32[2];
                  Byte[] charAttrs = new Byte[96];
                  try
                  {
                    mqConnRsrc.WcfNmqi.Inquire(hObj, selectors1, intAttrs, charAttrs);
                  }
                  catch (MQException e)
                  {
                    if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 2);
                    if (trace_.DebugEnabled) trace_.Debug("Exception while doing MQINQ");
                    WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { hObj, selectors1, intAttrs, charAttrs }, this, e, null);
                    // Reason 0 and MQRC_SELECTOR_NOT_FOR_TYPE are tolerated. Processing then
                    // continues with whatever attribute values were filled in.
                    if (e.Reason != 0 && e.Reason != MQC.MQRC_SELECTOR_NOT_FOR_TYPE)
                    {
                      if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 2);
                      throw e;
                    }
                  }

                  // compCode is reused to hold the queue type, not a completion code.
                  compCode = intAttrs[1];
                  // A cluster queue is closed and reopened with MQOO_INPUT_AS_Q_DEF added, then
                  // inquired again. The first handle is closed before hObj is replaced.
                  if (compCode == MQC.MQQT_CLUSTER)
                  {
                    // Reopen the cluster queue for input
                    try
                    {
                      mqConnRsrc.WcfNmqi.MQClose(hObj, 0);
                    }
                    catch (MQException e)
                    {
                      if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 3);
                      if (trace_.DebugEnabled) trace_.Debug("Exception while Issuing MQClose");
                      WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] { hObj, selectors1, intAttrs, charAttrs }, this, e, null);
                      if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 3);
                      throw e;
                    }

                    hObj = null;
                    MQObjectDescriptor od = mqConnRsrc.NmqiEnv.NewMQOD();
                    if (qmgrName != null)
                    {
                      od.ObjectQMgrName = qmgrName;
                    }
                    od.ObjectType = MQC.MQOT_Q;
                    od.ObjectName = destname;

                    int mode1 = MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING | MQC.MQOO_INPUT_AS_Q_DEF;
                    try
                    {
                      hObj = mqConnRsrc.WcfNmqi.AccessQueue(ref od, mode1);
                    }
                    catch (MQException e)
                    {
                      if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 4);
                      WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { od, mode1 }, this, e, null);
                      if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 4);
                      throw e;
                    }

                    // We need to requery for the BORQName - or it will be a zero length string.
                    try
                    {
                      mqConnRsrc.WcfNmqi.Inquire(hObj, selectors1, intAttrs, charAttrs);
                    }
                    catch (MQException e)
                    {
                      if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 5);
                      if (trace_.DebugEnabled) trace_.Debug("Exception while Cluster queue Inquire-");
                      if (trace_.DebugEnabled) trace_.Debug("CompCode:" + e.CompCode + " ReasonCode:" + e.ReasonCode);
                      WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { od, mode1 }, this, e, null);
                      if (e.Reason != 0 && e.Reason != MQC.MQRC_SELECTOR_NOT_FOR_TYPE)
                      {
                        if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 5);
                        throw e;
                      }
                    }

                    // The queue type is refreshed from the second inquiry.
                    compCode = intAttrs[1];
                  }

                  BOThresh = intAttrs[0];
                  // The requeue name is converted from the first 48 character bytes using the
                  // connected queue manager's conversion.
                  BORQName = NmqiTools.QmgrBytesToString(mqConnRsrc.ConnectedHconn, charAttrs, 0, 48);
                  if (BORQName != null)
                  {
                    // After trimming, an all-blank name becomes null, so callers can test for null
                    // alone.
                    BORQName = BORQName.Trim(TRIM_CHARS);
                    if (BORQName.Length == 0)
                      BORQName = null;
                  }

                  baseQName = NmqiTools.QmgrBytesToString(mqConnRsrc.ConnectedHconn, charAttrs, 48, 48);
                  if (null != baseQName)
                  {
                    baseQName = baseQName.Trim(TRIM_CHARS);
                    if (baseQName.Length == 0)
                      baseQName = null;
                  }
                }
                catch (Exception e)
                {
                  if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 6);
                  if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 6);
                  throw e;
                }

                // The handle is closed only when this constructor opened one.
                if (isQueue && hObj != null)
                {
                  try
                  {
                    mqConnRsrc.WcfNmqi.MQClose(hObj, 0);
                  }
                  catch (MQException e)
                  {
                    if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 7);
                    if (trace_.DebugEnabled) trace_.Debug("Exception while Closing the queue-");
                    if (trace_.DebugEnabled) trace_.Debug("CompCode:" + e.CompCode + " ReasonCode:" + e.ReasonCode);
                    WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] { hObj }, this, e, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 7);
                    throw e;
                  }
                }

                // This is an alias queue - take the backout properties from its base queue
                if (compCode == MQC.MQQT_ALIAS && baseQName != null && depth == 1)
                {
                    try
                  {
                    // The nested call runs with depth 2, so it never recurses further. For alias A
                    // over base B, B's requeue name and threshold are used, and if B is itself an
                    // alias its base is not followed.
                    DestinationAttrs newdest = new DestinationAttrs(mqConnRsrc, qmgrName, baseQName, isQueue, depth + 1);
                    BORQName = newdest.BORQName;
                    BOThresh = newdest.BOThresh;
                  }
                  catch (MQException e)
                  {
                    // Security problems may prevent us doing this - in which case try without it.
                    if (trace_.EntryEnabled) trace_.catchBlock("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)", e, 8);
                    // Lacking authority to the base queue sets the threshold to 0 and keeps the
                    // alias's own requeue name. Every other MQ failure is rethrown with its
                    // original stack.
                    if (e.Reason == MQC.MQRC_NOT_AUTHORIZED)
                    {
                      BOThresh = 0;
                    }
                    else
                      throw;
                  }
                }

                if (trace_.EntryEnabled) trace_.Exit("<init>DestinationAttrs(MQConnectionResource,String,String,Boolean,int)");
            }
        }


  ///
  /// <summary>
  /// Contains queue manager properties. Deadletter queue for instance.
  /// </summary>
  internal class QmAttrs
        {
  /// <summary> sccs string  </summary>
  public const String sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqPoisonMsg.cs";

  /// <summary> Create unique object ID  </summary>
  protected String objectId = String.Empty;

            /// <summary>
            /// The trimmed dead-letter queue name. An unset name yields an empty string, which
            /// makes Deadletter throw.
            /// </summary>
            internal String deadLetterQ;
            internal int compCode;
            internal int reason;

            public QmAttrs(MQConnectionResource mqConnRsrc)
            {
              if (trace_.EntryEnabled) trace_.Entry("<init>QmAttrs(MQConnectionResource)", mqConnRsrc);

              MQObjectDescriptor od = mqConnRsrc.NmqiEnv.NewMQOD();
              // A queue manager descriptor with no name set opens the queue manager the connection
              // is using.
              od.ObjectType = MQC.MQOT_Q_MGR;
              int mode1 = MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING;
              Hobj hObj = null;
              try
              {
                hObj = mqConnRsrc.WcfNmqi.AccessQueue(ref od, mode1);
              }
              catch (MQException e)
              {
                if (trace_.EntryEnabled) trace_.catchBlock("<init>QmAttrs(MQConnectionResource)", e, 1);
                WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { od, mode1 }, this, e, null);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>QmAttrs(MQConnectionResource)", e, 1);
                throw e;
              }

              try
              {
                // There is a single character selector, read into a 48-byte buffer. intAttrs is
                // passed although no integer selector is requested.
                Int32[] selectors = { MQC.MQCA_DEAD_LETTER_Q_NAME };
                Byte[] charAttrs = new Byte[48];
                Int32[] intAttrs = new Int32[1];
                try
                {
                  mqConnRsrc.WcfNmqi.Inquire(hObj, selectors, intAttrs, charAttrs);
                }
                catch (MQException e)
                {
                  if (trace_.EntryEnabled) trace_.catchBlock("<init>QmAttrs(MQConnectionResource)", e, 2);
                  Exception ce = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] { hObj, selectors, intAttrs, charAttrs }, this, e, null);
                  if (trace_.EntryEnabled) trace_.throwBlock("<init>QmAttrs(MQConnectionResource)", ce, 2);
                  throw ce;
                }
                deadLetterQ = NmqiTools.QmgrBytesToString(mqConnRsrc.ConnectedHconn, charAttrs, 0, 48);
                // Trims blanks, '*' and NULs, the same characters as the other name fields.
                deadLetterQ = deadLetterQ.Trim(TRIM_CHARS);
              }
              catch (Exception e)
              {
                if (trace_.EntryEnabled) trace_.catchBlock("<init>QmAttrs(MQConnectionResource)", e, 3);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>QmAttrs(MQConnectionResource)", e, 3);
                throw e;
              }
              finally
              {
                // The close runs whether or not the inquiry succeeded. A close failure thrown from
                // this finally block replaces any exception already in flight.
                try
                {
                  mqConnRsrc.WcfNmqi.MQClose(hObj, 0);
                }
                catch (MQException e)
                {
                  if (trace_.EntryEnabled) trace_.catchBlock("<init>QmAttrs(MQConnectionResource)", e, 4);
                  Exception ce = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] { hObj }, this, e, null);
                  if (trace_.EntryEnabled) trace_.throwBlock("<init>QmAttrs(MQConnectionResource)", ce, 4);
                  throw ce;
                }
              }
            }

            public override string ToString()
            {
              if (trace_.EntryEnabled) trace_.Entry("ToString()");

              // Appends the dead-letter queue name to the base text, or "<null>" when it is null.
              StringBuilder sBuilder = new StringBuilder(base.ToString());
              sBuilder.Append(" deadLetterQ:" + (deadLetterQ == null ? "<null>" : deadLetterQ));
              String toString = sBuilder.ToString();

              if (trace_.EntryEnabled) trace_.Exit("ToString()", toString);
              return toString;
            }
        }
  } //class WmqPoisonMsg
} //namespace
