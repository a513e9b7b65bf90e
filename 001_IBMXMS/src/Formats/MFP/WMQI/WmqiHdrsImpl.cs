using System;
using System.Collections;
using System.Runtime.CompilerServices;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// Common header handling for WMQI messages. WMQI messages do not follow the JMS format used
    /// by the other message formats, so the header fields are read and written directly on the
    /// WMQI transport message.
    /// </summary>
    internal class WmqiHdrsImpl : WmqiJsStubsImpl
    {
        public static readonly string TOPIC_PREFIX = "$TOPIC/";
        private int approxLength_ = -1;

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiHdrsImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiHdrsImpl(int flag)
        {
            // Entry and exit trace are written only when entry tracing is on.
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqiHdrsImpl", flag);

            // A new message object is built from the envelope schema, and the choice fields are
            // set before any data field so that the fields belong to the chosen layout.
            Jmo = new WmqiMsgObject((JMFSchema)WmqiEnvelopAccess.schema);
            jmo_.SetChoiceField(145,
                                (int)WmqiCtrlmsgcontrolChoiceSelector.usercontrolmessage);
            jmo_.SetChoiceField(146,
                                (int)WmqiUsrmsgusermessageChoiceSelector.user);
            // Fields 147 and 148 both start as jmsmessage, so the getters guarded by field 148
            // read real values and the topic is not prefixed.
            jmo_.SetChoiceField(147,
                                (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage);
            jmo_.SetChoiceField(148,
                                (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage);
            jmo_.SetChoiceField(149,
                                (int)WmqiJmsmsgjmsmessageChoiceSelector.jmsbasic);

            // Every header field gets a default here, so a new outbound message never has unset
            // header fields; Priority starts at 4.
            MessageDataTag = new Byte[0];
            QopQuery = false;
            Discriminator = "";
            Priority = 4;
            NonStop = false;
            PubendId = 0L;

            Timestamp = 0L;
            CuriousD = false;
            CuriousOnly = false;
            Force = false;
            Persistent = false;

            Reliability = IBM.XMS.Core.Reliability.None;
            TimeToLive = 0L;
            MessageWaitTime = 0L;
            RedeliveredCount = 0;

            SystemMessageSourceUuid = null;
            SystemMessageValue = 0L;
            Bus = null;
            SecurityUserId = null;
            SecurityUserIdSentBySystem = false;

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqiHdrsImpl");
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiHdrsImpl(WmqiMsgObject inJmo)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqiHdrsImpl", "Inbound JMO");

            // An inbound message object is wrapped as it is, with no defaults set, so the header
            // fields keep whatever the sender wrote.
            Jmo = inJmo;

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqiHdrsImpl");
        }
        #endregion Constructors


        #region Public methods

        /// <summary>
        /// Gets or sets the Timestamp value for the publication.
        /// </summary>
        public virtual long Timestamp
        {
            get
            {
                // Messages that are not user messages with the jmsmessage choice in field 148
                // always report a timestamp of 0.
                long rc = 0;

                // OK, so things are done this way because:
                // - publication messages have a user message type choice of null whereas
                // - ctrl messages have a user message type choice of 1
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(148)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage)
                {
                    rc = jmo_.GetLongField(6);
                }

                return rc;
            }
            set
            {
                // The setter writes field 6 whatever the choice fields hold, so a value set on a
                // message with another choice reads back as 0.
                jmo_.SetLongField(6,
                                  value);
            }
        }

        // ISIBusMessage methods
        public override MessageType JsMessageType
        {
            get
            {
                return MessageType.WMQIUnknown;
            }
            set
            { /*__NO_OP__*/
            }
        }

        public virtual IList Encode(Object connection)
        {
            return jmo_.Encode(connection);
        }

        public virtual int EncodedLength
        {
            get
            {
                // Reading the encoded length also replaces the approximate length cache with the
                // exact value.
                approxLength_ = jmo_.EncodedLength;

                return approxLength_;
            }
        }

        public virtual byte[] Flatten()
        {
            throw new InvalidOperationException();
        }

        public virtual int ApproximateLength
        {
            get
            {
                // -1 marks that no length is known yet; the guess is taken only then, and the
                // exact value from EncodedLength is kept after that.
                if (approxLength_ == -1)
                {
                    approxLength_ = GuessApproxLength;
                }

                return approxLength_;
            }
            set { }// NO_OP
        }
        #endregion Public methods

        #region XmsMessage implementation

        /// <summary>
        /// <see cref="IBM.XMS.Core.ISIBusMessage.UpdateDataFields()"/> 
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            base.UpdateDataFields();
        }

        /// <summary>
        /// <see cref="IBM.XMS.Core.ISIBusMessage.ClearPartCaches()"/> 
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected internal override void ClearPartCaches()
        {
            base.ClearPartCaches();
        }
        #endregion XmsMessage implementation

        public virtual string Discriminator
        {
            get
            {
                String rc = (String)jmo_.GetField(4);

                if (rc != null)
                {
                    // A prefixed topic format stores the topic with "$TOPIC/" in front; the 7
                    // characters are removed, so "$TOPIC/a/b" reads as "a/b".
                    if (PrefixedTopicFormat)
                    {
                        rc = rc.Remove(0,
                                       TOPIC_PREFIX
                                           .Length); // Trim off "$TOPIC/"
                    }
                }

                return rc;
            }
            set
            {
                // The setter stores the value as given and adds no prefix, even when
                // PrefixedTopicFormat is true.
                jmo_.SetField(4,
                              value);
            }
        }

        public virtual int Priority
        {
            get
            {
                // Field 2 is stored as a byte, so priorities are read back in the range 0 to 255.
                return (byte)jmo_.GetField(2);
            }
            set
            {
                // The value is cast to a byte before storing, so 300 is stored as 44 (300 - 256).
                jmo_.SetIntField(2,
                                 (Byte)value);
            }
        }

        public virtual byte[] MessageDataTag
        {
            get
            {
                return (byte[])jmo_.GetField(0);
            }
            set
            {
                jmo_.SetField(0,
                              value);
            }
        }

        public virtual bool QopQuery
        {
            get
            {
                return jmo_.GetBooleanField(1);
            }
            set
            {
                jmo_.SetBooleanField(1,
                                     value);
            }
        }

        public virtual bool NonStop
        {
            get
            {
                return jmo_.GetBooleanField(3);
            }
            set
            {
                jmo_.SetBooleanField(3,
                                     value);
            }
        }

        public virtual long PubendId
        {
            get
            {
                // Only user messages with the jmsmessage choice in field 148 carry this field; all
                // others report 0.
                long rc = 0;

                // OK, so things are done this way because:
                // - publication messages have a user message type choice of null whereas
                // - ctrl messages have a user message type choice of 1
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(148)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage)
                {
                    rc = jmo_.GetLongField(5);
                }

                return rc;
            }
            set
            {
                jmo_.SetLongField(5,
                                  value);
            }
        }

        public virtual bool Force
        {
            get
            {
                // Only user messages with the jmsmessage choice in field 148 carry this flag; all
                // others report false.
                bool rc = false;

                // OK, so things are done this way because:
                // - publication messages have a user message type choice of null whereas
                // - ctrl messages have a user message type choice of 1
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(148)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage)
                {
                    rc = jmo_.GetBooleanField(7);
                }

                return rc;
            }
            set
            {
                jmo_.SetBooleanField(7,
                                     value);
            }
        }

        public virtual bool CuriousOnly
        {
            get
            {
                bool rc = false;

                // OK, so things are done this way because:
                // - publication messages have a user message type choice of null whereas
                // - ctrl messages have a user message type choice of 1
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(148)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage)
                {
                    rc = jmo_.GetBooleanField(8);
                }

                return rc;
            }
            set
            {
                jmo_.SetBooleanField(8,
                                     value);
            }
        }

        public virtual bool CuriousD
        {
            get
            {
                bool rc = false;

                // OK, so things are done this way because:
                // - publication messages have a user message type choice of null whereas
                // - ctrl messages have a user message type choice of 1
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(148)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage)
                {
                    rc = jmo_.GetBooleanField(9);
                }

                return rc;
            }
            set
            {
                jmo_.SetBooleanField(9,
                                     value);
            }
        }

        public virtual bool Persistent
        {
            get
            {
                bool rc = false;
                // OK, so things are done this way because:
                // - publication messages have a user message type choice of null whereas
                // - ctrl messages have a user message type choice of 1
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(148)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.jmsmessage)
                {
                    rc = jmo_.GetBooleanField(10);
                }
                return rc;
            }
            set
            {
                jmo_.SetBooleanField(10,
                                     value);
            }
        }

        public virtual bool PrefixedTopicFormat
        {
            get
            {
                bool rc = false;

                // True only for user messages whose field 147 choice is prefixedtopic;
                // Discriminator uses this to strip "$TOPIC/".
                if (jmo_.GetChoiceField(146)
                    == (int)WmqiUsrmsgusermessageChoiceSelector.user &&
                    jmo_.GetChoiceField(147)
                    == (int)WmqiUsrmsgcontrolChoiceSelector.prefixedtopic)
                {
                    rc = true;
                }
                return rc;
            }
            set
            {
                // False selects jmsmessage and true selects prefixedtopic in field 147; field 148
                // is left unchanged.
                jmo_.SetChoiceField(147,
                                    !value ? (Int32)WmqiUsrmsgcontrolChoiceSelector.jmsmessage : (Int32)WmqiUsrmsgcontrolChoiceSelector.prefixedtopic);
            }
        }

        #region trace data
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiHdrsImpl),
                                                                "XmsFormats",
                                                                "amqmxmsstd.NLS.CWSIFMessages");
        #endregion trace data


        static WmqiHdrsImpl()
        {
            if (tc.DebugEnabled) Tr.Debug(tc,
                                          "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Wmqi/Impl/WmqiHdrsImpl.cs, netClient, nn00 1.7");

            // The schemas are set up once per type, before any instance builds a message object
            // from a schema.
            SchemaManager.Init();
        }
    }
}
