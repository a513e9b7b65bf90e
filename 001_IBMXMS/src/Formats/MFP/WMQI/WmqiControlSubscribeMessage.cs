using System;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiEndOfCatchupMessage
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiEndOfCatchupMessageImpl : WmqiControlMessageImpl,
                                                 IWmqiEndOfCatchupMessage
    {
        #region Member data
        /// <summary>
        /// Cache of the list in field 90, wrapped so that changes can be detected and written back.
        /// </summary>
        private JsMsgList pubEndsTable;
        #endregion Member data

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiEndOfCatchupMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiEndOfCatchupMessageImpl(int flag) : base(flag)
        {
            // The control message choice is set to endofcatchup and the stream type choice to a
            // list of ends before PubEndsTable is set.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.endofcatchup);
            Id = 0;

            // This selects the list form for the pubend streams, so field 90 is read as a list.
            jmo_.SetChoiceField(177,
                                (int)WmqiPubendstreamtypeChoiceSelector.endsslist);
            
            // A new message starts with the shared empty list, so the getter never has to wrap a
            // null list.
            PubEndsTable = MessageImpl.EmptyList_;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiEndOfCatchupMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Guess at the payload length.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                return 16;
            }
        }
        #endregion Overrides

        #region Public methods

        /// <summary>
        /// Gets and sets the Id
        /// 
        /// Mandatory -
        /// 	 An ID on a row by row basis. This is used by  proxy to tie specific messages up with
        ///  specific pubend streams. There is no ordering or constraint syntax to enforce on the id 
        ///  value.
        /// 
        /// </summary>
        public Int32 Id
        {
            get
            {
                return jmo_.GetIntField(89);
            }
            set
            {
                jmo_.SetIntField(89,
                                 value);
            }
        }

        /// <summary>
        /// Gets and sets the PubEndsTable
        /// 
        /// Verbose information about the streams in this message.
        /// 
        /// </summary>
        public IList PubEndsTable
        {
            get
            {
                if (pubEndsTable == null)
                {
                    // Field 90 is read once and wrapped in a JsMsgList so that later edits can be
                    // found by IsChanged.
                    IList tmp
                        = (IList)jmo_.GetField(90);

                    pubEndsTable = new JsMsgList(tmp);
                }

                return pubEndsTable;
            }
            set
            {
                // The list is written to field 90 and the cache is dropped, so the getter reads
                // the list set here.
                pubEndsTable = null;
                jmo_.SetField(90,
                              value);
            }
        }
        #endregion Public methods

        #region XmsMessage implementation

        /// <summary>
        /// <see cref="IBM.XMS.Core.ISIBusMessage.UpdateDataFields()"/> 
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            base.UpdateDataFields();
            // Only a cached list that has been changed is written back to field 90.
            if (pubEndsTable != null && pubEndsTable.IsChanged)
            {
                PubEndsTable = pubEndsTable;
            }
        }

        #endregion XmsMessage implementation
        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiEndOfCatchupMessageImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data

    }

    /// <summary>
    /// WmqiGapMessage
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiGapMessageImpl : WmqiControlMessageImpl,
                                                    IWmqiGapMessage
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiGapMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiGapMessageImpl(int flag) : base(flag)
        {
            // The choice selector marks this as a gap message; Id, PubEnd and both Q-levels start
            // at zero.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.gap);
            Id = 0;
            PubEnd = 0L;
            BeginTS = 0L;
            EndTS = 0L;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiGapMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Guess at the payload length.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                // Guess of 28 bytes: one Int32 Id plus three Int64 values, 4 + 8 + 8 + 8 = 28.
                return 28;
            }
        }
        #endregion Overrides

        #region Public methods

        /// <summary>
        /// Gets and Sets the Id
        /// 
        /// The ID is linked with a pubend stream which was announced by PubEndsTable or other means. 
        /// If the pubend stream is unknown then the message won't be processed. Therefore the pubend 
        /// stream request must precede any use of someone elses id
        /// 
        /// </summary>
        public Int32 Id
        {
            get
            {
                // Field 91 holds the stream id; it must name a stream already announced, or the
                // receiver will not process the message.
                return jmo_.GetIntField(91);
            }
            set
            {
                jmo_.SetIntField(91,
                                 value);
            }
        }

        /// <summary>
        /// Gets and Sets the PubEnd
        /// 
        /// The internal pubend value (cp/cm PART system).
        /// 
        /// </summary>
        public Int64 PubEnd
        {
            get
            {
                return jmo_.GetLongField(92);
            }
            set
            {
                jmo_.SetLongField(92,
                                  value);
            }
        }

        /// <summary>
        /// Gets and Sets the BeginTS
        /// 
        /// The Q-level of the beginning of the silence interval. Messages with a slightly older 
        ///     Q-level (indicating an enqueueTime) MIGHT be in the silence, so if the silence is of 
        ///     central importance, the exact time should be conveyed.
        /// 
        /// </summary>
        public Int64 BeginTS
        {
            get
            {
                // BeginTS and EndTS bound the interval as Q-levels; nothing here checks that
                // BeginTS is not after EndTS.
                return jmo_.GetLongField(93);
            }
            set
            {
                jmo_.SetLongField(93,
                                  value);
            }
        }

        /// <summary>
        /// Gets and Sets the EndTS
        /// 
        /// The Q-level of the end of the silence interval.
        /// 
        /// </summary>
        public Int64 EndTS
        {
            get
            {
                return jmo_.GetLongField(94);
            }
            set
            {
                jmo_.SetLongField(94,
                                  value);
            }
        }
        #endregion Public methods
        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiGapMessageImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data

    }

    /// <summary>
    /// WmqiControlSilenceMessage
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiControlSilenceMessageImpl : WmqiControlMessageImpl,
                                                   IWmqiControlSilenceMessage
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiControlSilenceMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiControlSilenceMessageImpl(int flag) : base(flag)
        {
            // The choice selector marks this as a silence message; the fields follow the same
            // layout as the gap message in fields 95 to 98.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.silence);
            Id = 0;
            PubEnd = 0L;
            BeginTS = 0L;
            EndTS = 0L;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiControlSilenceMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Guess at the payload length.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                // Same sizing as the gap message: 4 + 8 + 8 + 8 = 28 bytes.
                return 28;
            }
        }
        #endregion Overrides

        #region Public methods

        /// <summary>
        /// Gets and Sets the Id
        /// 
        /// The ID is linked with a pubend stream which was announced by PubEndsTable or other means. 
        /// If the pubend stream is unknown then the message won't be processed. Therefore the pubend 
        /// stream request must precede any use of someone elses id
        /// 
        /// </summary>
        public Int32 Id
        {
            get
            {
                // Field 95 holds the stream id; as with the gap message, the stream must be known
                // to the receiver first.
                return jmo_.GetIntField(95);
            }
            set
            {
                jmo_.SetIntField(95,
                                 value);
            }
        }

        /// <summary>
        /// Gets and Sets the PubEnd.
        /// 
        /// The internal pubend value (cp/cm PART system).
        /// 
        /// </summary>
        public Int64 PubEnd
        {
            get
            {
                return jmo_.GetLongField(96);
            }
            set
            {
                jmo_.SetLongField(96,
                                  value);
            }
        }

        /// <summary>
        /// Gets and Sets the BeginTS.
        /// 
        /// The Q-level of the beginning of the silence interval. Messages with a slightly older 
        /// Q-level (indicating an enqueueTime) MIGHT be in the silence, so if the silence is of central 
        /// importance, the exact time should be conveyed.
        /// 
        /// </summary>
        public Int64 BeginTS
        {
            get
            {
                return jmo_.GetLongField(97);
            }
            set
            {
                jmo_.SetLongField(97,
                                  value);
            }
        }

        /// <summary>
        /// Gets and Sets the EndTS.
        /// 
        /// The Q-level of the end of the silence interval.
        ///
        /// </summary>
        public Int64 EndTS
        {
            get
            {
                return jmo_.GetLongField(98);
            }
            set
            {
                jmo_.SetLongField(98,
                                  value);
            }
        }
        #endregion Public methods

        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiControlSilenceMessageImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data

    }

    /// <summary>
    /// WmqiFreeWindowAdvertisementMessage
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiFreeWindowAdvertisementMessageImpl : WmqiControlMessageImpl,
                                                            IWmqiFreeWindowAdvertisementMessage
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiFreeWindowAdvertisementMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiFreeWindowAdvertisementMessageImpl(int flag) : base(flag)
        {
            // The choice selector marks this as a free window or advertisement message; Start and
            // NumAvail start at zero.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.freewindoworadvertisement);
            Start = 0L;
            NumAvail = 0L;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiFreeWindowAdvertisementMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Guess at the payload length.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                return 28;
            }
        }
        #endregion Overrides

        #region Public methods

        /// <summary>
        /// Gets or sets the Start.
        /// 
        /// It can be a  windowLevelAndTime (case F), a freewindowreply (case G) or a 
        ///     pubendToInternalRestartLevel (case H)
        /// 
        /// </summary>
        public Int64 Start
        {
            get
            {
                // Field 99 is one long whose meaning depends on the case it is used for: window
                // level and time, free window reply, or restart level.
                return jmo_.GetLongField(99);
            }
            set
            {
                jmo_.SetLongField(99,
                                  value);
            }
        }

        /// <summary>
        /// Gets or sets the NumAvail.
        /// 
        /// Available space (in bytes).
        /// 
        /// </summary>
        public Int64 NumAvail
        {
            get
            {
                // Field 100 holds the available space in bytes as a long, so it is not limited to
                // the Int32 range.
                return jmo_.GetLongField(100);
            }
            set
            {
                jmo_.SetLongField(100,
                                  value);
            }
        }
        #endregion Public methods

        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiFreeWindowAdvertisementMessageImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }
}
