/*
 * Reads and writes the dead-letter header at the front of MQ message data. The message constructor
 * reads twelve fields in a fixed order from the message's current position and checks the struct
 * id and version. Any failure while reading, including those checks, is turned into a DLQ_FAILED
 * exception. The two Write methods first copy a message's encoding, character set and format into
 * the header. They then switch the target message to the dead-letter settings and put the header
 * fields in front of the message body. Between construction and Write, the properties set the
 * reason, destination and put details.
 */
using System;
using System.Text;
using System.IO;

using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    // ==========================================================
    // A basic implmentation of the MQ DLH structure, with  
    // the fields we need to manipulate. It has the ability to  
    // Read a DLH from, and Write one to, the MQ messaging data.
    // ==========================================================
    internal class DLH
    {
        /// <summary>
        /// Trace component shared by every method here for entry, exit, debug and exception
        /// tracing.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(DLH), "WMQClient", "amqmxmsstd.NLS.CWSMQMessages");
        
        /// <summary>
        /// Compared exactly with the four decoded bytes, so the trailing space must be present.
        /// </summary>
        private const string MQDLH_STRUC_ID = "DLH ";
        private const int    MQDLH_VERSION_1 = 1;

        private string strucId_;    // MQCHAR4
        private int    version_;    // MQLONG
        private int    reason_;     // MQLONG
        /// <summary>
        /// Set only by the message constructor, to the message the header is read from.
        /// </summary>
        private MQMessage deadMessage_;  // dead letter message to write out.
        private string destQName_;  // MQCHAR48
        private string destQMgrName_; // MQCHAR48
        private int    encoding_;       // MQLONG
        private int    codedCharSetId_; // MQLONG
        private string format_ ;        // MQCHAR8
        private int    putApplType_;    // MQLONG
        private string putApplName_;    // MQCHAR28
        private string putDate_;        // MQCHAR8
        private string putTime_;        // MQCHAR8
        /// <summary>
        /// The character set and encoding of the source message, captured by the message
        /// constructor before any bytes are read.
        /// </summary>
        private int msgCharSet;
        private int msgEncoding;
        
        #region consructors
	
        // -----------------------------------------------------
        // Constructor to create a new, empty DLH
        // -----------------------------------------------------
        internal DLH()
        {
            // The struct id and version are the values the message constructor accepts, so an
            // empty header can be written and read back.
            strucId_          = MQDLH_STRUC_ID;
            version_          = MQDLH_VERSION_1;
            reason_           = 0;
            // The names, date and time are padded to their fixed widths, so WriteDLHFields writes
            // full-width fields even if no property is set.
            destQName_        = WmqV6XMSUtil.PadString(null, 48);
            destQMgrName_     = WmqV6XMSUtil.PadString(null, 48);
            encoding_         = 546;
            codedCharSetId_   = 0;
            // Eight spaces, the full width of the format field.
            format_           = "        ";
            putApplType_      = 0;
            putApplName_      = WmqV6XMSUtil.PadString(null, 28);
            putDate_          = WmqV6XMSUtil.PadString(null, 8);
            putTime_          = WmqV6XMSUtil.PadString(null, 8);
        }

        // -----------------------------------------------------
        // Constructor to create a DLH from an incoming message
        // -----------------------------------------------------
        internal DLH(MQMessage message)
        {
            if ( tc.EntryEnabled ) Tr.Entry(tc, "ctor()");
            try {
                // Stored before the null check, so a null message is recorded and then rejected.
                deadMessage_   = message;

                // The check comes before any read, so a null message gives MSG_IS_NULL and not
                // DLQ_FAILED.
                if (message == null)
                {       
                    Exception e = XMSErrUtils.NewException(typeof(IllegalStateException),
                        "MSG_IS_NULL_CWSMQ0126",
                        new object[] {
                         "DLH Constructor"
                        },
                        null,
                        null,
                        tc,
                        null
                    );
                    if ( tc.DebugEnabled ) Tr.Exception(tc, e);
                    throw e;
                }

                // Captured before the reads move the message cursor.
                msgCharSet = message.CharacterSet;
                msgEncoding = message.Encoding;
                
                try 
                {   
                    byte[] result = new byte[4];
                    // ReadBytes returns its own array, so the one allocated above is replaced; the
                    // count passed in sets the field width.
                    result = message.ReadBytes(4);

                    // One decoder, chosen from the message's CCSID, is used for every character
                    // field; if no .NET encoding maps to that CCSID, UTF-8 is used.
                    var encoding = WmqCcsid.GetDotnetEncoding(message.CharacterSet);
                    if ( encoding == null ) encoding = Encoding.UTF8;
                    
                    strucId_ = encoding.GetString(result);
                    // If the bytes are decoded with the wrong character set, the comparison fails
                    // even when the header is present.
                    if ( !strucId_.Equals(MQDLH_STRUC_ID))
                    {
                        // ThrowInvalidValue always throws, but the catch below turns this into
                        // DLQ_FAILED.
                        ThrowInvalidValue(new object[] {
                            "MQMessage.StrucId",
                            strucId_
                        });
                    }
                
                    version_ = message.ReadInt();
                    // Only version 1 is accepted, so a version 2 header is rejected here before
                    // any further bytes are read.
                    if ( version_ != MQDLH_VERSION_1)
                    {
                        ThrowInvalidValue(new object[] {
                            "MQMessage.Version",
                            version_
                        });
                    }
                
                    reason_          = message.ReadInt();

                    result = new byte[48];
                    result = message.ReadBytes(48);
                    // The 48-byte names are decoded with their trailing padding kept, so the
                    // values hold 48 characters.
                    destQName_       = encoding.GetString(result);

                    result = message.ReadBytes(48);
                    destQMgrName_    = encoding.GetString(result);

                    // These describe the data that follows the header, as Write records them.
                    encoding_        = message.ReadInt();
                    codedCharSetId_  = message.ReadInt();

                    
                    result = new byte[8];
                    result = message.ReadBytes(8);
                    format_  = encoding.GetString(result);

                    putApplType_     = message.ReadInt();
                    
                    result = new byte[28];
                    result = message.ReadBytes(28);
                    putApplName_     = encoding.GetString(result);

                    result = new byte[8];
                    result = message.ReadBytes(8);
                    putDate_         = encoding.GetString(result);

                    result = message.ReadBytes(8);
                    putTime_         = encoding.GetString(result);
                }
                catch (Exception e)
                {
                    // Fields assigned before the failure stay set, but the object is never
                    // returned because ThrowDlqFailed always throws.
                    ThrowDlqFailed(new object[] { "DLH Constructor" }, e);
                }
            } finally {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "ctor()");
            }
        } // end constructor

        // ------------------------------------------------------
        // Dumps the DLH to a byte buffer and places it in the 
        // message. This is for creating a byte buffer for 
        // messages with a byte format (like an mqjms TextMessage).
        // ------------------------------------------------------
        internal void Write(MQMessage message)
        {
            
            try {
                if ( tc.EntryEnabled ) Tr.Entry(tc, "Write()");
              
                // The message's own values are read before they are overwritten below, so the
                // header records the body's real encoding, CCSID and format.
                encoding_       = message.Encoding;     
                codedCharSetId_ = message.CharacterSet; 
                format_         = message.Format;       

                // From here on the message descriptor describes the dead-letter header, not the
                // original body.
                message.Encoding     = 546;
                message.CharacterSet = 0;
                message.Format       = "MQDEAD  ";

                // The whole body is read from its start, wherever the cursor was left.
                int totalLength = message.MessageLength;
                // The allocation is replaced by ReadBytes; only its length matches.
                byte[] oldData = new byte[totalLength];

                // Rewinding makes the read start at offset 0.
                message.Seek(0);
                oldData = message.ReadBytes(totalLength);

                // Rewinding again makes the header start at offset 0; the old body is then written
                // after it, so the message grows by the header length. With one byte per character
                // this is 4+4+4+48+48+4+4+8+4+28+8+8 = 172 bytes.
                message.Seek(0);
                WriteDLHFields(message);

                message.Write(oldData);
          
            }
            catch (Exception e)
            {
                // Any failure, including one from an MQ call, is reported as DLQ_FAILED.
                ThrowDlqFailed(new object[] { "Write()" }, e);
            }
            finally {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "Write()");
            }

        }     

        // ------------------------------------------------------
        // Write the DLH Header fields only in the message.
        // ------------------------------------------------------
        private void WriteDLHFields(MQMessage m)
        {
            // Fields are written in the order the message constructor reads them. strucId_ and
            // format_ are written as they are held, while the four name, date and time strings go
            // through PadString with their widths of 48, 48, 28, 8 and 8.
            m.WriteString        (strucId_ );
            m.WriteInt           (version_ );
            m.WriteInt           (reason_ );
            m.WriteString        (WmqV6XMSUtil.PadString ( destQName_,      48));
            m.WriteString        (WmqV6XMSUtil.PadString ( destQMgrName_,   48));
            m.WriteInt           (encoding_ );
            m.WriteInt           (codedCharSetId_ );
            m.WriteString        (format_ );
            m.WriteInt           (putApplType_ );
            m.WriteString        (WmqV6XMSUtil.PadString ( putApplName_,    28));
            m.WriteString        (WmqV6XMSUtil.PadString ( putDate_,    8));
            m.WriteString        (WmqV6XMSUtil.PadString ( putTime_,    8));
        } 


        // ------------------------------------------------------
        // Create a debug-friendly DLH dump
        // ------------------------------------------------------
        public override string ToString()
        {
            // String fields are quoted so that padding spaces show in the dump.
            StringBuilder sb = new StringBuilder(); 
            sb.Append("StrucId='"     + strucId_ +      "'\n");
            sb.Append("Version="      + version_+       "\n");
            sb.Append("Reason="       + reason_ +       "\n");
            sb.Append("DestQName='"   + destQName_ +    "'\n");
            sb.Append("DestQMgrName='"+ destQMgrName_ + "'\n");
            sb.Append("Encoding="     + encoding_ +     "\n");
            sb.Append("CodedCharSetId="+ codedCharSetId_ +     "\n");
            sb.Append("Format='"      + format_ +       "'\n");
            sb.Append("PutApplType="  + putApplType_ +  "\n");
            sb.Append("PutApplName='" + putApplName_ +  "'\n");
            sb.Append("PutDate='"     + putDate_ +      "'\n");
            sb.Append("PutTime='"     + putTime_ +      "'");
            return sb.ToString();			  
        } 

        /// <summary>
        /// Builds the dead-letter body from a separate message's data: header fields are written to
        /// deadMsg, read back from its start, then written again over it with the original data
        /// appended.
        /// </summary>
        protected void Write(MQMessage deadMsg, WmqMsg msg2)
        {
            // The combined body is built in memory and written back to deadMsg in one call.
            MemoryStream memoryStream = new System.IO.MemoryStream();
            BinaryWriter bw = new BinaryWriter(memoryStream);
            try {
                if ( tc.EntryEnabled ) Tr.Entry(tc, "Write(MQMessage, WmqMsg)");
                 
              
                // The header takes msg2's descriptor values, not those of deadMsg, so it describes
                // the data being wrapped.
                encoding_       = msg2.mqMessage.Encoding;     
                codedCharSetId_ = msg2.mqMessage.CharacterSet; 
                format_         = msg2.mqMessage.Format;       

                // deadMsg is marked as a dead-letter message with the same settings the
                // single-argument Write uses.
                deadMsg.Encoding     = 546;
                deadMsg.CharacterSet = 0;
                deadMsg.Format       = "MQDEAD  ";

                // Copy the message data for writing.
                byte[] oldData = new byte[msg2.messageData.Length];
                // The assignment replaces the new array with a reference to msg2.messageData.
                oldData = msg2.messageData;

                // The header goes in at deadMsg's current position.
                WriteDLHFields(deadMsg);

                // Reads back whatever deadMsg holds from its start, including the header just
                // written.
                deadMsg.Seek(0);
                // The buffer holds the whole of deadMsg and then the original data. If deadMsg was
                // empty before the call, the buffer is the header followed by the data.
                bw.Write(deadMsg.ReadBytes(deadMsg.MessageLength));
                bw.Write(oldData);
                bw.Flush();
                // Rewinding makes the buffer overwrite deadMsg from offset 0, starting with the
                // header written above.
                deadMsg.Seek(0);
                deadMsg.Write(memoryStream.ToArray());
          
            }
            catch (Exception e)
            {
                // The same DLQ_FAILED report as the other Write, with this overload named as the
                // caller.
                ThrowDlqFailed(new object[] { "Write(MQMessage, WmqMsg)" }, e);
            }
            finally {
                if ( tc.EntryEnabled ) Tr.Exit(tc, "Write(MQMessage, WmqMsg)");
            }

        }     

        /// <summary>
        /// Written as an integer as set, with no range check.
        /// </summary>
        internal int Reason
        {
            set { reason_ = value; }
            get { return reason_; }
        }

        /// <summary>
        /// Stored as given; padding to 48 happens only when the header is written.
        /// </summary>
        internal string DestQName
        {
            set { destQName_ = value; }
            get { return destQName_; }
        }

        internal string DestQMgrName
        {
            set { destQMgrName_ = value; }
            get { return destQMgrName_; }
        }

        internal int PutApplType
        {
            set { putApplType_ = value; }
            get { return putApplType_; }
        }

        /// <summary>
        /// Stored as given; padded to 28 when the header is written.
        /// </summary>
        internal string PutApplName
        {
            set {putApplName_ = value; }
            get { return putApplName_; }
        }

        /// <summary>
        /// Stored as given; padded to 8 when the header is written.
        /// </summary>
        internal string PutDate
        {
            set { putDate_ = value; }
            get { return putDate_; }
        }

        internal string PutTime
        {
            // Stored as given; padded to 8 when the header is written.
            set { putTime_ = value; }
            get { return putTime_; }
        }
        #endregion consructors

        /// <summary>
        /// Always throws an IllegalStateException with INVALID_VALUE; the parameters name the field
        /// and the value that was rejected.
        /// </summary>
        private void ThrowInvalidValue(object[] messageParams)
        {
            Exception e =   
            XMSErrUtils.NewException(
              typeof(IllegalStateException),
              "INVALID_VALUE_CWSMQ0007",
              messageParams,
              null,
              null,
              tc,
              null
              );

            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw e;
        }

        /**
         * Throws DLQ_FAILED_CWSMQ0011 exception.
         */
        private void ThrowDlqFailed(object[] messageParams, object caller)
        {
            Exception e =   
            XMSErrUtils.NewException(
              typeof(IllegalStateException),
              "DLQ_FAILED_CWSMQ0011",
              messageParams,
              null,
              caller,
              tc,
              null
              );

            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw e;
        }
    }
}
