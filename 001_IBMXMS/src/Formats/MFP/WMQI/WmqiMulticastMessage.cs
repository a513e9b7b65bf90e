using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiMulticastControlRequest
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiMulticastControlRequestImpl : WmqiControlMessageImpl,
                                                     IWmqiMulticastControlRequest
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiMulticastControlRequestImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiMulticastControlRequestImpl(int flag) : base(flag)
        {
            // The choice selector marks this as a multicast control request; Message starts null.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.multicastcontrolrequest);
            Message = null;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiMulticastControlRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        /// Gets or sets the Message.
        /// 
        /// pgm control data.
        /// 
        /// </summary>
        public Byte[] Message
        {
            get
            {
                // Field 101 holds the control data as raw bytes, stored and returned without
                // copying.
                return (byte[])jmo_.GetField(101);
            }
            set
            {
                jmo_.SetField(101,
                              value);
            }
        }
        #endregion Public methods
        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiMulticastControlRequestImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }

    /// <summary>
    /// WmqiMulticastControlReply
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiMulticastControlReplyImpl : WmqiControlMessageImpl,
                                                   IWmqiMulticastControlReply
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiMulticastControlReplyImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiMulticastControlReplyImpl(int flag) : base(flag)
        {
            // The choice selector marks this as a multicast control reply; Message starts null.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.multicastcontrolreply);

            Message = null;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiMulticastControlReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        /// Gets or sets the Message.
        /// 
        /// pgm control data.
        /// 
        /// </summary>
        public Byte[] Message
        {
            get
            {
                // Field 102 holds the reply data as raw bytes, stored and returned without
                // copying.
                return (byte[])jmo_.GetField(102);
            }
            set
            {
                jmo_.SetField(102,
                              value);
            }
        }
        #endregion Public methods
        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiMulticastControlReplyImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }

    /// <summary>
    /// WmqiMulticastTopicsUpdateMessage
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiMulticastTopicsUpdateMessageImpl : WmqiControlMessageImpl,
                                                          IWmqiMulticastTopicsUpdateMessage
    {
        #region Member data
        private WmqiMsgTable topicsTable;
        #endregion Member data

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiMulticastTopicsUpdateMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiMulticastTopicsUpdateMessageImpl(int flag) : base(flag)
        {
            // The choice selector is set first; setting null then writes an empty eight-column
            // table to field 103.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.multicasttopicsupdatemessage);
            TopicsTable = null;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiMulticastTopicsUpdateMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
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
                return 100;
            }
        }
        #endregion Overrides

        #region Public methods

        /// <summary>
        /// Gets or sets the TopicsTable.
        /// 
        /// Description of catchup table.
        /// 
        /// </summary>
        public IWmqiTable TopicsTable
        {
            get
            {
                if (topicsTable == null)
                {
                    // Columns 0 to 7 must match the eight columns the setter writes to field 103.
                    topicsTable
                        = jmo_.GetTableField(103,
                                             new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
                }

                return topicsTable;
            }
            set
            {
                // A null table is replaced by an empty one with 8 columns, so field 103 always
                // holds a table after setting.
                if (value == null)
                {
                    value = new WmqiMsgTable(null,
                                             8);
                }

                jmo_.SetTableField(value,
                                   103,
                                   new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
                topicsTable = (WmqiMsgTable)value;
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

            // Push through any changes to topicsTable
            if (topicsTable != null && topicsTable.IsChanged)
            {
                // A changed cached table is written back through the setter, which rewrites field
                // 103 and keeps the same cached object.
                TopicsTable = topicsTable;
            }
        }

        #endregion XmsMessage implementation

        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiMulticastTopicsUpdateMessageImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }

    /// <summary>
    /// WmqiMulticastTopicsUpdateRequest
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiMulticastTopicsUpdateRequestImpl : WmqiControlMessageImpl,
                                                          IWmqiMulticastTopicsUpdateRequest
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiMulticastTopicsUpdateRequestImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiMulticastTopicsUpdateRequestImpl(int flag) : base(flag)
        {
            // The choice selector marks this as a multicast topics update request; Topic starts
            // null.
            jmo_.SetChoiceField(162,
                                (int)WmqiCtrlmsgChoiceSelector.multicasttopicsupdaterequest);
            Topic = null;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiMulticastTopicsUpdateRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        /// Gets or sets the Topic.
        /// 
        /// Topic we wish to know if the pgm control streams include it.
        /// 
        /// </summary>
        public String Topic
        {
            get
            {
                return (String)jmo_.GetField(104);
            }
            set
            {
                jmo_.SetField(104,
                              value);
            }
        }
        #endregion Public methods

        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiMulticastTopicsUpdateRequestImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }
}
