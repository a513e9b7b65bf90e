/*
 * Reads a destination's backout settings and the queue manager's dead-letter queue name through
 * MQOPEN, MQINQ and MQCLOSE, and holds a poison message in one of two forms that it converts
 * between on demand. DestinationAttrs opens a queue by name, or uses the consumer's handle, and
 * inquires the threshold, queue type, backout requeue name and base name; for an alias it repeats
 * the inquiry once on the base queue. QmAttrs opens the queue manager object and reads its
 * dead-letter queue name. PoisonMessage keeps either a parsed WmqMessage or an MQMD with raw
 * buffers, and GetWmqMessage and CalculateMqmdAndBuffers each build one form and drop the other.
 * As a result, byte-level calls (ChainInDLH, Clone, GetReport) and message-level calls
 * (ConvertToBytesMessage, TruncateBody) can be mixed in any order, with all three types reaching
 * the connection, MQ interface and session through the WmqPoison instance they are given.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Messages;
using IBM.XMS.Client.WMQ.Factories;
using System.Text;


namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Backout threshold and names read from one destination by MQINQ; a blank name is stored as
    /// null, and for a first-level alias queue the threshold and requeue name come from its base
    /// queue.
    /// </summary>
    internal class DestinationAttrs
    {
        internal int BOThresh;
        internal string BORQName;
        internal string baseQName;

        /// <summary>
        /// Supplies hconn, the MQ call interface, env, the consumer's handle and the error check
        /// for every MQ call made here.
        /// </summary>
        internal WmqPoison enclosingInstance;

        /// <summary>
        /// Completion and reason codes of the latest MQ call; each MQOPEN, MQINQ and MQCLOSE in the
        /// constructor overwrites them.
        /// </summary>
        internal int compCode = CMQC.MQCC_OK;
        internal int reason = CMQC.MQRC_NONE;

        /// <summary>
        /// Only records the owner; no MQ call is made, so the threshold stays 0 and every name
        /// stays null.
        /// </summary>
        public DestinationAttrs(WmqPoison wmqPoisonInstance)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DestinationAttrs()_ctor");
            enclosingInstance = wmqPoisonInstance;
            if (tc.EntryEnabled) Tr.Exit(tc, "DestinationAttrs()_ctor");
        }
        /// <summary>
        /// depth counts alias hops: callers pass 1, and the base-queue lookup runs only at depth 1,
        /// so at most one base queue is read. A null hObj with isQueue true opens the destination
        /// by name; any other combination inquires through the consumer's handle rather than the
        /// hObj passed in.
        /// </summary>
        public DestinationAttrs(WmqPoison handle, Hobj hObj,
                                String destname,
                                Boolean isQueue, int depth)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DestinationAttrs(String," +
                                              "Boolean,int)_ctor");

            Hobj hobj = hObj;
            enclosingInstance = handle;
            int ccsid = CMQC.MQCCSI_Q_MGR;
            int qType = 0;

            // Selector order fixes where MQINQ writes results: the two integer selectors fill
            // intAttrs[0] (threshold) and intAttrs[1] (queue type), and the two character
            // selectors fill bAttrs bytes 0-47 and 48-95 in turn.
            int[] selectors = new int[4];
            int[] intAttrs  = new int[2];

            int selIndex = 0;
            selectors[selIndex++] = CMQC.MQIA_BACKOUT_THRESHOLD;
            selectors[selIndex++] = CMQC.MQIA_Q_TYPE;
            selectors[selIndex++] = CMQC.MQCA_BACKOUT_REQ_Q_NAME;
            selectors[selIndex++] = CMQC.MQCA_BASE_Q_NAME;

            Phobj Phobj = null;

            // Only this branch opens a handle, and only a handle opened here is closed after the
            // inquiry.
            if (isQueue && hobj == null)
            {
                Phobj = enclosingInstance.env.NewPhobj();

                handle.owner.GetConnection();
                String qmName = "";
                try
                {
                    // The trimmed queue manager name goes into the object descriptor; a failure
                    // while reading it is rethrown as an XMSException carrying the MQ completion
                    // and reason codes.
                    qmName = handle.owner.Hconn.Name.Trim();
                }
                catch (NmqiException e)
                {
                    if (tc.DebugEnabled) Tr.Exception(tc, e);

                    Hashtable inserts1 = new Hashtable();

                    inserts1["XMSC_INSERT_COMP_CODE"] = e.CompCode;
                    inserts1["XMSC_INSERT_REASON"] = e.Reason;

                    XMSException x1 = (XMSException) NLSHelper.
                                               CreateException("XMSCMQ0004", inserts1);

                    if (tc.DebugEnabled) Tr.Exception(tc, x1);
                    if (tc.EntryEnabled) Tr.Exit(tc, "DestinationAttrs()", false, 3);

                    throw x1;
                }

                MQObjectDescriptor od = enclosingInstance.ComputeOD
                                           (destname, qmName);

                // Inquire-only access; FAIL_IF_QUIESCING makes the open fail rather than proceed
                // while the queue manager is quiescing.
                int openoptions = CMQC.MQOO_INQUIRE |
                                  CMQC.MQOO_FAIL_IF_QUIESCING;

                if (tc.DebugEnabled) { 
                  if (enclosingInstance != null && enclosingInstance.hconn != null)Tr.Debug(tc, "Hconn value before MQOPEN in DestinationAttrs = " + enclosingInstance.hconn.Value.ToString()); 
                  if (Phobj != null && Phobj.HOBJ != null) Tr.Debug(tc, "Hobj value before MQOPEN in DestinationAttrs = " + Phobj.HOBJ.Handle.ToString()); 
                }
                enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                                          ref od, openoptions,
                                          Phobj, out compCode, out reason);

                // Checks the open result before the handle it produced is used for the inquiry.
                enclosingInstance.CheckNmqiCallSuccess("MQOPEN",
                                               "XMSWMQ0030",
                                               destname,
                                               compCode, reason,
                                               "XN00S008");
                hobj = Phobj.HOBJ;
            }
            else
            {
                // The consumer's already open handle is inquired instead, and nothing is closed
                // afterwards because Phobj stays null.
                hobj = enclosingInstance.consumersHobj;
            }

            try
            {
                // Two 48-byte slots, one per character selector, laid out back to back in selector
                // order.
                byte[] bAttrs = new byte[48 * 2];
                if (tc.DebugEnabled) { 
                  if (enclosingInstance != null && enclosingInstance.hconn != null)Tr.Debug(tc, "Hconn value before MQINQ in DestinationAttrs = " + enclosingInstance.hconn.Value.ToString()); 
                  if (hobj != null) Tr.Debug(tc, "Hobj value before MQINQ in DestinationAttrs = " + hobj.Handle.ToString()); 
                }
                enclosingInstance.mq.MQINQ(enclosingInstance.hconn,
                                          hobj,
                                          selectors.Length,
                                          selectors,
                                          intAttrs.Length,
                                          intAttrs,
                                          bAttrs.Length,
                                          bAttrs,
                                          out compCode, out reason);

                // In case default queue manager or a queue, which doesn't
                // support this selector, is used.
                if ((reason != CMQC.MQRC_NONE) && 
                         (reason != CMQC.MQRC_SELECTOR_NOT_FOR_TYPE))
                {
                    // A reason of SELECTOR_NOT_FOR_TYPE is let through so a destination lacking
                    // one attribute still yields the others; any other non-zero reason goes to the
                    // error check.
                    enclosingInstance.CheckNmqiCallSuccess("MQINQ",
                                                 "XMSWMQ0030",
                                                 destname,
                                                 compCode, reason,
                                                 "XN00S009");
                }
                // A queue type of alias read here is what later triggers the base-queue lookup.
                qType = intAttrs[1];
                BOThresh = intAttrs[0];
                ccsid = enclosingInstance.hconn.Ccsid;
                // Each 48-byte slot is converted using the connection's settings and trimmed, and
                // an all-blank name becomes null, so later code can test these names against null
                // alone.
                BORQName = NmqiTools.QmgrBytesToString(enclosingInstance.hconn,
                                                                 bAttrs, 0, 48);
                if ( BORQName != null ) 
                {
                   BORQName = BORQName.Trim();
                   if ( BORQName.Length == 0 ) BORQName = null;
                }
                baseQName = NmqiTools.QmgrBytesToString(enclosingInstance.hconn,
                                                                 bAttrs, 48, 48);
                if ( baseQName != null ) 
                {
                   baseQName = baseQName.Trim();
                   if ( baseQName.Length == 0 ) baseQName = null;
                }
              }
              catch (Exception e)
              {
                // Any failure in the inquiry, including an exception raised by the error check, is
                // wrapped as an XMSException with the cause as LinkedException; the alias handling
                // below inspects that link when the nested lookup fails.
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                Hashtable inserts = new Hashtable();
                inserts.Add("XMSC_DESTINATION_NAME", destname);
                inserts.Add("CCSID", ccsid);
                XMSException x = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0033", null, null, null);
                x.LinkedException = e;
                if (tc.EntryEnabled) Tr.Exit(tc, "DestinationAttrs(String," +
                                          "Boolean,int)_ctor via Exception");
                throw x;
            }

            // Closes only a handle opened above; a handle value of -1 is skipped.
            if (isQueue && Phobj != null && Phobj.HOBJ != null && Phobj.HOBJ.Handle != -1)
            {
                if (tc.DebugEnabled) { 
                    if (enclosingInstance != null && enclosingInstance.hconn != null)Tr.Debug(tc, "Hconn value before MQCLOSE in DestinationAttrs = " + enclosingInstance.hconn.Value.ToString()); 
                    if (Phobj != null && Phobj.HOBJ != null) Tr.Debug(tc, "Hobj value before MQCLOSE in DestinationAttrs = " + Phobj.HOBJ.Handle.ToString()); 
                }
                enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn,
                                  Phobj,
                                  CMQC.MQCO_NONE,
                                  out compCode, out reason);

                enclosingInstance.CheckNmqiCallSuccess("MQCLOSE",
                                               "XMSWMQ0030",
                                               destname,
                                               compCode, reason,
                                               "XN00S00A");
            }

            // For an alias queue take the backout settings from its base queue
            if (qType == CMQC.MQQT_ALIAS && baseQName != null && depth == 1)
            {
                try
                {
                    // The nested call passes a null handle, so with isQueue true the base queue is
                    // opened by name, and depth 2 stops any further hop. Example: alias A over
                    // base B with threshold 5 and requeue name R leaves A with BOThresh 5 and
                    // BORQName R.
                    DestinationAttrs baseAttrs = new DestinationAttrs(enclosingInstance, null,
                                                                      baseQName, isQueue, depth + 1);
                    BORQName = baseAttrs.BORQName;
                    BOThresh = baseAttrs.BOThresh;
                }
                catch (XMSException e)
                {
                    // Lack of authority on the base queue is tolerated by setting the threshold to
                    // 0 while keeping the alias's own requeue name; every other failure is
                    // rethrown unchanged.
                    MQException linked = (MQException) e.LinkedException;
                    if (linked != null && linked.Reason == CMQC.MQRC_NOT_AUTHORIZED)
                    {
                        BOThresh = 0;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "DestinationAttrs(String," +
                                 "Boolean,int)_ctor");
        }

        /// <summary>
        /// Null names print as &lt;null&gt; so the text always shows all three fields.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());

            sb.Append(" BOThresh:" + BOThresh.ToString());
            sb.Append(" BORQName:" + (BORQName == null ? "<null>" : BORQName));
            sb.Append(" baseQName:" + (baseQName == null ? "<null>" : baseQName));

            return sb.ToString();
        }

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
    }

    /// <summary>
    /// Dead-letter queue name of the connected queue manager, read once at construction.
    /// </summary>
    internal class QmAttrs
    {
        internal string deadLetterQ;

        internal WmqPoison enclosingInstance;

        internal int compCode = CMQC.MQCC_OK;
        internal int reason = CMQC.MQRC_NONE;

        /// <summary>
        /// Opens the queue manager object itself (object type Q_MGR, no name in the descriptor),
        /// inquires one character attribute, and closes the handle in finally so it is released
        /// whether or not the inquiry threw.
        /// </summary>
        public QmAttrs(WmqPoison wmqPoisonInstance)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "QmAttrs()");
           
            enclosingInstance = wmqPoisonInstance;
            Phobj Phobj = enclosingInstance.env.NewPhobj();

            MQObjectDescriptor od = enclosingInstance.env.NewMQOD();
            od.ObjectType = CMQC.MQOT_Q_MGR;
            int openOptions = CMQC.MQOO_INQUIRE |
                              CMQC.MQOO_FAIL_IF_QUIESCING;

            if (tc.DebugEnabled) { 
              if (enclosingInstance != null && enclosingInstance.hconn != null)Tr.Debug(tc, "Hconn value before MQOPEN in QmAttrs = " + enclosingInstance.hconn.Value.ToString()); 
              if (Phobj != null && Phobj.HOBJ != null) Tr.Debug(tc, "Hobj value before MQOPEN in QmAttrs = " + Phobj.HOBJ.Handle.ToString()); 
            }
            enclosingInstance.mq.MQOPEN(enclosingInstance.hconn, ref od,
                                      openOptions, Phobj,
                                      out compCode, out reason);
            enclosingInstance.CheckNmqiCallSuccess("MQOPEN",
                                                  "XMSWMQ0031", null,
                                                  compCode, reason,
                                                  "XN00S00B");

            int ccsid = CMQC.MQCCSI_UNDEFINED;
            try
            {
              // only use the DLQ at this stage.
              int[] selectors = new int[1];
              int selIndex = 0;

              selectors[selIndex++] = CMQC.MQCA_DEAD_LETTER_Q_NAME;

              byte[] bAttrs = new byte[48];
              if (tc.DebugEnabled) { 
                if (enclosingInstance != null && enclosingInstance.hconn != null)Tr.Debug(tc, "Hconn value before MQINQ in QmAttrs = " + enclosingInstance.hconn.Value.ToString()); 
                if (Phobj != null && Phobj.HOBJ != null) Tr.Debug(tc, "Hobj value before MQINQ in QmAttrs = " + Phobj.HOBJ.Handle.ToString()); 
              }
              // No integer selectors are requested, hence the zero count and null array; the name
              // fills the 48-byte buffer.
              enclosingInstance.mq.MQINQ(enclosingInstance.hconn, Phobj.HOBJ,
                                       selectors.Length, selectors,
                                       0, null,
                                       bAttrs.Length, bAttrs,
                                       out compCode, out reason);
              enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0031",
                                                    null,
                                                    compCode, reason,
                                                    "XN00S00C");

              ccsid = enclosingInstance.hconn.Ccsid;

              // Trimmed only: unlike DestinationAttrs, a blank name stays an empty string rather
              // than becoming null.
              deadLetterQ = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, bAttrs, 0, 48);
              deadLetterQ = deadLetterQ.Trim();
            }
            catch (Exception e)
            {
                // The cause is linked to a new XMSException; the finally block still closes the
                // handle before the exception leaves the constructor.
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                Hashtable inserts = new Hashtable();
                inserts.Add("CCSID", ccsid);
                XMSException x = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0034", null, null, null);
                x.LinkedException = e;
                throw x;
            }
            finally
            {
            if (tc.DebugEnabled) { 
              if (enclosingInstance != null && enclosingInstance.hconn != null)Tr.Debug(tc, "Hconn value before MQCLOSE in QmAttrs = " + enclosingInstance.hconn.Value.ToString()); 
              if (Phobj != null && Phobj.HOBJ != null) Tr.Debug(tc, "Hobj value before MQCLOSE in QmAttrs = " + Phobj.HOBJ.Handle.ToString()); 
            }
                enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, Phobj,
                                   CMQC.MQCO_NONE, out compCode, out reason);
                enclosingInstance.CheckNmqiCallSuccess("MQCLOSE",
                                                  "XMSWMQ0031", null,
                                                  compCode, reason,
                                                  "XN00S00D");

                if (tc.EntryEnabled) Tr.Exit(tc, "QmAttrs()");
            }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());

            sb.Append(" deadLetterQ:" + (deadLetterQ == null ? "<null>" : deadLetterQ));

            return sb.ToString();
        }

        private static readonly TraceComponent tc = Tr.Register(typeof(QmAttrs), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
    }

    /// <summary>
    /// The two message forms are not kept current together: building bytes sets wmqMsg to null, and
    /// parsing the message sets mqmd and buffers to null.
    /// </summary>
    internal class PoisonMessage : WmqPoison, ICloneable
    {
        /// <summary>
        /// Parsed form; null after CalculateMqmdAndBuffers has run.
        /// </summary>
        private WmqMessage wmqMsg;
        /// <summary>
        /// Raw form with its body bytes below; both are null after GetWmqMessage.
        /// </summary>
        private MQMessageDescriptor mqmd;
        private byte[] buffers;

        /// <summary>
        /// Destination stamped on the message when it is turned into bytes; when unset it is
        /// derived from the reply-to fields.
        /// </summary>
        private String targetDestination;

        private WmqPoison enclosingInstance;

        /// <summary>
        /// Returns the field as is, without converting, so it is null while the message is held in
        /// byte form.
        /// </summary>
        public WmqMessage WmqMsg
        {
            get
            {
                return wmqMsg;
            }
        }

        /// <summary>
        /// Leaves enclosingInstance null, so later calls that reach the session, destination or env
        /// through it need one of the other constructors.
        /// </summary>
        public PoisonMessage(WmqMessage msg)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PoisonMessage(WmqMessage)");
            wmqMsg = msg;
            if (tc.EntryEnabled) Tr.Exit(tc, "PoisonMessage(WmqMessage)");
        }
        public PoisonMessage(WmqMessage msg, WmqPoison wmqPoisonInstance)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PoisonMessage(WmqMessage)");
            wmqMsg = msg;
            enclosingInstance = wmqPoisonInstance;
            if (tc.EntryEnabled) Tr.Exit(tc, "PoisonMessage(WmqMessage)");
        }
        /// <summary>
        /// Although given raw bytes, this parses them at once into wmqMsg while keeping mqmd and
        /// buffers, so both forms exist until the first conversion call.
        /// </summary>
        public PoisonMessage(MQMessageDescriptor mqmd, byte[] msgBuffers, WmqPoison wmqPoisonInstance)
        {
            if (tc.EntryEnabled) Tr.Entry(
                tc,
                "PoisonMessage(MQMessageDescriptor,byte[])");
            this.mqmd = mqmd;
            this.buffers = msgBuffers;
            enclosingInstance = wmqPoisonInstance;
            if (wmqMsg == null)
            {
              WmqReceiveMarshal marshal = null;
              byte[] data;

              // The parsing session comes from the owner: reused when the owner is a session, or
              // created as a non-transacted auto-acknowledge session when it is a connection; any
              // other owner only writes an FFST record and the session is left as it was.
              if (enclosingInstance.owner is WmqSession)
              {
                  enclosingInstance.session = (WmqSession)enclosingInstance.owner;
              }
              else if (enclosingInstance.owner is WmqConnection)
              {
                  WmqConnection connection = (WmqConnection)enclosingInstance.owner;
                                  
                  connection.SetIntProperty("XMSC_ACKNOWLEDGE_MODE", 1);
                  connection.SetBooleanProperty("XMSC_TRANSACTED", false);
                  enclosingInstance.session = (WmqSession) connection.CreateSession(connection.xmsPropertyContext,
                                                                                     AcknowledgeMode.AutoAcknowledge);
              }
              else
              {
                  FFDCFilter.WriteFFST("PoisonMessage.ctor(MQMD, byte[],WmqPoison)", "XMS_POISONMESSAGEPROBE1", tc,
                                       new Object[] { mqmd, msgBuffers });
              }

              marshal = new WmqReceiveMarshal(enclosingInstance.session, enclosingInstance.destination);
              data = buffers;
              marshal.ImportMQMDMesageBuffer(mqmd, data, 0, data.Length);
              // The poison flag is raised just for this export and lowered straight after.
              marshal.isPoisonMsg = true;
              wmqMsg = marshal.ExportProviderMessage();
              marshal.isPoisonMsg = false;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "PoisonMessage(MQMessageDescriptor,byte[])");
        }

        /// <summary>
        /// Parses mqmd and buffers into wmqMsg only when no message is held, then drops both, so
        /// any later byte-level call rebuilds them from the message.
        /// </summary>
        public WmqMessage GetWmqMessage()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetWMQMessage()");
            
            if (wmqMsg == null)
            {
                WmqReceiveMarshal marshal = new WmqReceiveMarshal(enclosingInstance.session, enclosingInstance.destination);
                byte[] data = buffers;
                marshal.ImportMQMDMesageBuffer(mqmd, data, 0, data.Length);
                wmqMsg = marshal.ExportProviderMessage();
            }
            // once we got here mqmd and buffers are no longer needed
            mqmd = null;
            buffers = null;
            if (tc.EntryEnabled) Tr.Exit(tc, "GetWMQMessage()");
            return wmqMsg;
        }

        /// <summary>
        /// Takes effect only at the next conversion to bytes, since CalculateMqmdAndBuffers reads
        /// it only while building mqmd and buffers.
        /// </summary>
        public void SetDestination(String dest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetDestination(String)");
            targetDestination = dest;
        }

        /// <summary>
        /// Serialises wmqMsg through a send marshal when either byte form is missing, and clears
        /// wmqMsg in every case afterwards; code that needs the message again goes through
        /// GetWmqMessage.
        /// </summary>
        public void CalculateMqmdAndBuffers()
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "CalculateMqmdAndBuffers()");
          if (buffers == null || mqmd == null)
          {
            sendMarshal = new WmqSendMarshal(enclosingInstance.session);
            sendMarshal.ImportProviderMessage(wmqMsg, enclosingInstance.destination);
            mqmd = sendMarshal.ExportMQMD();
            String replyQ = GetString(mqmd.ReplyToQueueMgr).Trim();
            String replyDest = GetString(mqmd.ReplyToQueue).Trim();
            StringBuilder sb = new StringBuilder("queue://");
            if (replyQ != null) sb.Append(replyQ);
            sb.Append("/");
            sb.Append(replyDest);
            String reply = sb.ToString();
            if (targetDestination == null)
            {
                if ((replyDest != null) && (replyDest.Trim().Length > 0))
                    targetDestination = reply;
                else
                    targetDestination = "x";
            }
            wmqMsg.JMSDestinationAsString = targetDestination;
            // An identifier stored on the WmqPoison instance overrides MsgId: its first three
            // characters are skipped and the rest is read as hex pairs. For example, a suffix 0A1B
            // gives bytes 0x0A and 0x1B, with the remaining MsgId bytes zero. The suffix needs an
            // even digit count of at most twice MsgId's length, and the identifier is cleared
            // after one use.
            if (enclosingInstance.jmsMsgId != null)
            {
                byte[] msgId = new byte[mqmd.MsgId.Length];
                int len = enclosingInstance.jmsMsgId.Length;
                char[] c = enclosingInstance.jmsMsgId.ToCharArray(3, len - 3);
                int index = 0;
                int j = 0;
                while (index < c.Length)
                {
                    String toByte = new String(c, index, 2);
                    msgId[j] = System.Convert.ToByte(toByte, 16);
                    index += 2;
                    j++;
                }
                mqmd.MsgId = msgId;
                enclosingInstance.jmsMsgId = null;
            }
            // Same decoding for the correlation identifier into CorrelId, also used once and then
            // cleared.
            if (enclosingInstance.jmsCorrelId != null)
            {
                byte[] corrId = new byte[mqmd.CorrelId.Length];
                int len = enclosingInstance.jmsCorrelId.Length;
                char[] c = enclosingInstance.jmsCorrelId.ToCharArray(3, len - 3);
                int index = 0;
                int j = 0;
                while (index < c.Length)
                {
                    String toByte = new String(c, index, 2);
                    corrId[j] = System.Convert.ToByte(toByte, 16);
                    index += 2;
                    j++;
                }
                mqmd.CorrelId = corrId;
                enclosingInstance.jmsCorrelId = null;
            }
            // Buffers are exported last, after MsgId and CorrelId have been set in the descriptor.
            buffers = sendMarshal.ExportMessageBuffers();
          }
          // Runs even when bytes already existed, so every caller of this method leaves the
          // instance in byte form.
          wmqMsg = null;

            if (tc.EntryEnabled) Tr.Exit(tc, "CalculateMqmdAndBuffers()");
        }

        /// <summary>
        /// Reading converts to byte form first and so drops wmqMsg; writing replaces the descriptor
        /// without touching the buffers or the message.
        /// </summary>
        public MQMessageDescriptor MQMD
        {
            get
            {
                CalculateMqmdAndBuffers();
                if (tc.DebugEnabled) Tr.Debug(tc, "get_MQMD", mqmd);
                return this.mqmd;
            }
            set
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "set_MQMD", mqmd);
                this.mqmd = value;
            }
        }

        /// <summary>
        /// Converts to byte form before returning the body bytes; the array returned is the
        /// instance's own, not a copy.
        /// </summary>
        internal byte[] GetByteBuffers()
        {
            CalculateMqmdAndBuffers();
            if (tc.DebugEnabled) Tr.Debug(tc, "GetByteBuffers()", buffers);
            return buffers;
        }

        /// <summary>
        /// Parses the message first; a bytes message is kept as is, and any other type is copied
        /// into a new WmqBytesMessage with its properties, headers and body.
        /// </summary>
        internal void ConvertToBytesMessage()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ConvertToBytesMessage()");
            GetWmqMessage();
            if (wmqMsg is WmqBytesMessage)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ConvertToBytesMessage()");
                return;
            }

            WmqBytesMessage bytesMsg = new WmqBytesMessage();
            Duplicate(wmqMsg, bytesMsg);
            wmqMsg = bytesMsg;
            if (tc.EntryEnabled) Tr.Exit(tc, "ConvertToBytesMessage()");
        }
		/// <summary>
		/// Copies user properties, then the JMS header fields, then the body; the body passes
		/// through ExportBody and ImportBody with the source's JMS_IBM_Encoding and
		/// JMS_IBM_Character_Set, so both sides use the same encoding and character set.
		/// </summary>
		internal void Duplicate(WmqMessage src, WmqMessage tgt)
		{
		  if (tc.EntryEnabled) Tr.Entry(tc, "Duplicate(WmqMessage,WmqMessage)");

		  IEnumerator names = src.PropertyNames;
		  while (names.MoveNext())
		  {
			String name = (String) names.Current;
			object propertyValue = src.GetObjectProperty(name);
			tgt.SetObjectProperty(name, propertyValue);
		  }

		  tgt.JMSCorrelationID = src.JMSCorrelationID;
		  tgt.JMSDeliveryMode = src.JMSDeliveryMode;
		  tgt.JMSDestinationAsString = src.JMSDestinationAsString;
		  tgt.JMSExpiration = src.JMSExpiration;
		  tgt.JMSMessageID = src.JMSMessageID;
		  tgt.JMSPriority = src.JMSPriority;
		  tgt.JMSRedelivered = src.JMSRedelivered;
		  tgt.JMSReplyToAsString = src.JMSReplyToAsString;
		  tgt.JMSTimestamp = src.JMSTimestamp;
		  tgt.JMSType = src.JMSType;

		  int properyJMSEncoding       = src.GetIntProperty("JMS_IBM_Encoding");
		  int properyJMSCharacterSet   = src.GetIntProperty("JMS_IBM_Character_Set");
		  byte[] body = src.ExportBody(properyJMSEncoding,properyJMSCharacterSet);
		  tgt.ImportBody(body, 0, -1,properyJMSEncoding,properyJMSCharacterSet);
		  
		  if (tc.EntryEnabled) Tr.Exit(tc, "Duplicate(WmqMessage,WmqMessage)");
		}

        /// <summary>
        /// Prefixes the body bytes with the dead-letter header and sets the descriptor format to
        /// MQDEAD. Example: a 200-byte body and a header of length L give an L+200 byte buffer,
        /// with the header at offset 0 and the body at L.
        /// </summary>
        internal void ChainInDLH(MQDLH dlh)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ChainInDLH(MQDLH)");
            CalculateMqmdAndBuffers();
            mqmd.Format = System.Text.Encoding.ASCII.GetBytes("MQDEAD  ");
            // A low nibble of 1 in the descriptor encoding selects normal (big-endian) integer
            // order, and the five integer header fields are then byte-reversed before WriteStruct.
            // For instance, Version 1 reversed through BitConverter on a little-endian host
            // becomes 16777216. The dlh object is changed in place, so the caller's header keeps
            // the reversed values.
            bool byteswap = ((mqmd.Encoding & 0xF) == 1);
            int ccsid = mqmd.Ccsid;
            byte[] dlhbytes = new byte[dlh.GetLength()];
            if (byteswap)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ChainInDlh byteswap()");
                byte[] tmp = BitConverter.GetBytes(dlh.Version);
                System.Array.Reverse(tmp);
                dlh.Version = BitConverter.ToInt32(tmp, 0);
                tmp = BitConverter.GetBytes(dlh.Reason);
                System.Array.Reverse(tmp);
                dlh.Reason = BitConverter.ToInt32(tmp, 0);
                tmp = BitConverter.GetBytes(dlh.Encoding);
                System.Array.Reverse(tmp);
                dlh.Encoding = BitConverter.ToInt32(tmp, 0);
                tmp = BitConverter.GetBytes(dlh.CodedCharSetId);
                System.Array.Reverse(tmp);
                dlh.CodedCharSetId = BitConverter.ToInt32(tmp, 0);
                tmp = BitConverter.GetBytes(dlh.PutApplType);
                System.Array.Reverse(tmp);
                dlh.PutApplType = BitConverter.ToInt32(tmp, 0);              
            }
            dlh.WriteStruct(dlhbytes, 0);
            byte[] newbuff = new byte[dlh.GetLength() + buffers.Length];
            System.Buffer.BlockCopy(dlhbytes, 0, newbuff, 0, dlh.GetLength());
            System.Buffer.BlockCopy(buffers, 0, newbuff, dlh.GetLength(), buffers.Length);
            buffers = null;
            buffers = newbuff;
            if (tc.EntryEnabled) Tr.Exit(tc, "ChainInDLH(MQDLH)", dlh);
        }

        /// <summary>
        /// Converts to byte form so Report can be read from the descriptor.
        /// </summary>
        internal int GetReport()
        {
            CalculateMqmdAndBuffers();
            int report = (int)mqmd.Report;
            if (tc.DebugEnabled) Tr.Debug(tc, "GetReport()", report);
            return report;
        }


        /// <summary>
        /// Works on the parsed message; a length of 0 empties the body outright.
        /// </summary>
        internal void TruncateBody(int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "TruncateBody(int)");
            GetWmqMessage();
            if (length == 0)
            {
                wmqMsg.ClearBody();
                mqmd = null;
                buffers = null;
            }
            else
            {
              // Need to check if body is bigger than our specified length
              // and if it is we need to read the truncated amount, clear
              // the body of all data then re-insert the truncated amount
              int properyJMSEncoding       = wmqMsg.GetIntProperty("JMS_IBM_Encoding");
              int properyJMSCharacterSet   = wmqMsg.GetIntProperty("JMS_IBM_Character_Set");
              byte[] msgBytes = wmqMsg.ExportBody(properyJMSEncoding,properyJMSCharacterSet);

              // Only a longer body is cut: 10 bytes with length 4 keeps bytes 0-3, while a body of
              // 4 or fewer bytes is left untouched.
              if (msgBytes.Length  > length ) 
              {
                byte[] truncatedBytes = new byte[length];
                System.Buffer.BlockCopy(msgBytes, 0, truncatedBytes, 0, length);                            
                wmqMsg.ClearBody();
                wmqMsg.ImportBody(truncatedBytes, 0, -1, properyJMSEncoding,properyJMSCharacterSet);
              }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "TruncateBody(int)");                
        }

        /// <summary>
        /// Brings this instance to byte form, copies each descriptor field into a fresh MQMD and
        /// gives the clone its own copy of the buffers. Because the new PoisonMessage parses at
        /// construction, the clone holds both forms, while this instance swaps in another copy of
        /// its buffers. On an XMSException an FFST record is written and null is returned.
        /// </summary>
        public object Clone()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Clone()");
            PoisonMessage pm = null;
            try
            {
                CalculateMqmdAndBuffers();

                // Clone the MQMD so that we don't inadvertently change anything while saving to PM
                MQMessageDescriptor msgMqmd = enclosingInstance.env.NewMQMD();
                msgMqmd.AccountingToken = mqmd.AccountingToken;
                msgMqmd.ApplIdentityData = mqmd.ApplIdentityData;
                msgMqmd.ApplOriginData = mqmd.ApplOriginData;
                msgMqmd.BackoutCount = mqmd.BackoutCount;
                msgMqmd.CodedCharacterSetId = mqmd.CodedCharacterSetId;
                msgMqmd.CorrelId = mqmd.CorrelId;
                msgMqmd.Encoding = mqmd.Encoding;
                msgMqmd.Expiry = mqmd.Expiry;
                msgMqmd.Feedback = mqmd.Feedback;
                msgMqmd.Format = mqmd.Format;
                msgMqmd.GroupID = mqmd.GroupID;
                msgMqmd.MsgFlags = mqmd.MsgFlags;
                msgMqmd.MsgId = mqmd.MsgId;
                msgMqmd.MsgSequenceNumber = mqmd.MsgSequenceNumber;
                msgMqmd.MsgType = mqmd.MsgType;
                msgMqmd.Offset = mqmd.Offset;
                msgMqmd.OriginalLength = mqmd.OriginalLength;
                msgMqmd.Persistence = mqmd.Persistence;
                msgMqmd.Priority = mqmd.Priority;
                msgMqmd.PutApplName = mqmd.PutApplName;
                msgMqmd.PutApplType = mqmd.PutApplType;
                msgMqmd.PutDate = mqmd.PutDate;
                msgMqmd.PutTime = mqmd.PutTime;
                msgMqmd.ReplyToQueue = mqmd.ReplyToQueue;
                msgMqmd.ReplyToQueueMgr = mqmd.ReplyToQueueMgr;
                msgMqmd.Report = mqmd.Report;
                msgMqmd.UserID = mqmd.UserID;
                msgMqmd.Version = mqmd.Version;
                
                byte[] msgBuffers = (byte[])buffers.Clone();
                pm = new PoisonMessage(msgMqmd, msgBuffers,
                                                 enclosingInstance);
                msgBuffers = (byte[])buffers.Clone();
                buffers = msgBuffers;
            }
            catch (XMSException e)
            {
                if (tc.EntryEnabled) Tr.Exception(tc, e);
                FfstInfo().Add("exception", e);
                FFDCFilter.WriteFFST("Clone()",
                                      "DUMMY_PROBEID",
                                      null,
                                      null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Clone()");
            }
            return pm;
        }

        /// <summary>
        /// Buffers print as hex; any exception while formatting ends the text with Unknown instead
        /// of propagating.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append(base.ToString());
                sb.Append(" mqmd=" + (mqmd == null ? "<null>" : mqmd.ToString()));
                if (buffers == null)
                {
                    sb.Append("<null>");
                }
                else
                {
                  BinToHex.Convert(this.buffers, 0, buffers.Length, sb);
                }
                sb.Append(" wmqMsg=" + (wmqMsg == null ? "<null>" : wmqMsg.ToString()));
                sb.Append(" targetDestination=" + (targetDestination == null ? "<null>" : targetDestination));
            }
            catch (Exception e)
            {
               sb.Append("Unknown");
               if ( tc.DebugEnabled ) Tr.Exception(tc, e);
            }
            return sb.ToString();
        }

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
    }
}
