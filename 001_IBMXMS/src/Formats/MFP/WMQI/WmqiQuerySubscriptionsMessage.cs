using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiQuerySubscriptionsRequest
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiQuerySubscriptionsRequestImpl : WmqiControlMessageImpl,
                                                       IWmqiQuerySubscriptionsRequest
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiQuerySubscriptionsRequestImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiQuerySubscriptionsRequestImpl(int flag) : base(flag)
        {
            // Both fields start out null; the Query setter turns null into an empty string, and an
            // empty query asks for every known publication.
            Topic = null;
            Query = null;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiQuerySubscriptionsRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        /// Gets or sets the Topic.
        /// 
        /// The topic to be queried.  No wild carding of topic names is allowed
        /// 
        /// </summary>
        public String Topic
        {
            get
            {
                // Field 82 holds the topic name; it is read back as a string with no trimming or
                // wildcard handling.
                return (String)jmo_.GetField(82);
            }
            set
            {
                jmo_.SetField(82, value);
            }
        }

        /// <summary>
        /// Gets or sets the Query.
        /// 
        /// A query-string with which the publications are to be tested. If this is zero length, all 
        /// 	known publications are returned.
        /// 
        /// </summary>
        public String Query
        {
            get
            {
                return (String)jmo_.GetField(83);
            }
            set
            {
                // A null query is stored as an empty string, so reading it back after setting null
                // gives "" rather than null.
                jmo_.SetField(83, value ?? "");
            }
        }
        #endregion Public methods

        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiQuerySubscriptionsRequestImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }

    /// <summary>
    /// WmqiQuerySubscriptionsReply
    ///
    /// We don't implement ICloneable because this message is only for on-the-wire data.
    /// </summary>
    internal class WmqiQuerySubscriptionsReplyImpl : WmqiControlMessageImpl,
                                                     IWmqiQuerySubscriptionsReply
    {
        #region Member data
        // Cache table locally
        private WmqiMsgTable replyTable;
        #endregion Member data

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal WmqiQuerySubscriptionsReplyImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// Takes standard flags as input. 
        /// </summary>
        /// <param name="flag"> One of the valid standard message flags </param>
        internal WmqiQuerySubscriptionsReplyImpl(int flag) : base(flag)
        {
            // Setting null here goes through the setter, which writes an empty three-column table,
            // so a fresh reply carries a present but zero-row table rather than no table.
            ReplyTable = null;
        }

        /// <summary>
        /// Constructor _only_ to be used by internal methods that are wrapping an
        /// inbound message.
        /// </summary>
        /// <param name="inJmo"> The inbound message object </param>
        internal WmqiQuerySubscriptionsReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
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
        /// Gets or sets the ReplyTable.
        /// 
        /// A table of matching publications The first column is the publication name, second
        /// column (reserved) is the query-string with which the publication was created.  Third
        /// column (reserved) is a flag value. If the table has zero rows, it indicates that the topic
        /// is unknown. If the table is not present at all, it indicates that the sender of this
        /// message is unable to resolve the request.
        /// 
        /// </summary>
        public IWmqiTable ReplyTable
        {
            get
            {
                // The table is read from field 84 once and cached, so later edits to rows change
                // the cached object and not the field until UpdateDataFields runs.
                if (replyTable == null)
                {
                    // The column indexes 0, 1 and 2 must match the three columns the setter
                    // writes: publication name, query-string and flag.
                    replyTable = jmo_.GetTableField(84,
                                                    new int[] { 0, 1, 2 });
                }

                return replyTable;
            }
            set
            {
                // A null value is replaced by an empty table with 3 columns, so the getter never
                // sees a missing table once this setter has run.
                if (value == null)
                {
                    value = new WmqiMsgTable(null,
                                             3);
                }

                jmo_.SetTableField(value,
                                   84,
                                   new int[] { 0, 1, 2 });
                // The cache is replaced by the table just written, so the getter returns the same
                // object the caller passed in.
                replyTable = (WmqiMsgTable)value;
            }
        }
        #endregion Public methods

        #region XmsMessage implementation

        /// <summary>
        /// <see cref="IBM.XMS.Core.ISIBusMessage.UpdateDataFields()"/> 
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            // The base fields are updated first, then the cached table is written back only if its
            // rows were changed.
            base.UpdateDataFields();

            // Push through any changes to replyTable
            if (replyTable != null && replyTable.IsChanged)
            {
                // Assigning the cached table back through the setter rewrites field 84 from its
                // current rows and resets the cache to the same object.
                ReplyTable = replyTable;
            }
        }

        #endregion XmsMessage implementation

        #region trace data
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiQuerySubscriptionsReplyImpl),
                        "XmsFormats",
                        "amqmxmsstd.NLS.CWSIFMessages");

        #endregion trace data
    }
}
