/*
 * Wraps a control message for a subscribe reply, which holds an int id, an optional reconnect id
 * and three tables in jmo_ fields. Choice field 165 governs the reconnect id and two two-column
 * tables. Choice field 168 governs the multicast flag and an eight-column topics table. These
 * values are read only when their choice is 1; otherwise the getters yield null or false. Each
 * table is decoded on first read and cached in a private member. Edits to a cached table reach
 * jmo_ only when UpdateDataFields writes changed tables back through the setters.
 */
using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiSubscribeReplyImpl : WmqiControlMessageImpl, IWmqiSubscribeReply
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSubscribeReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Table declarations.
        //-------------------------------------------------------------------------
        private WmqiMsgTable tminsTable;
        /// <summary>
        /// These caches hold the decoded tables, and null means not yet read or not available.
        /// While a cache is null and its choice allows it, the getter retries decoding on each
        /// call.
        /// </summary>
        private WmqiMsgTable startTimeTable;
        private WmqiMsgTable topicsTable;

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiSubscribeReplyImpl()
            : base()
        { } // default constructor

        internal WmqiSubscribeReplyImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(162, 2);
            Id = 0;
            // Both choices start at 0, so a fresh reply reports no reconnect id, no multicast and
            // null tables until those choices become 1.
            jmo_.SetChoiceField(165, 0);
            jmo_.SetChoiceField(168, 0);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiSubscribeReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                return (100);
            }
        }

        //---------------------------------------------------------------------
        // IWmqiSubscribeReply properties.
        //---------------------------------------------------------------------
        public int Id
        {
            get { return jmo_.GetIntField(54); }
            set { jmo_.SetIntField(54, value); }
        }

        public String ReconnId
        {
            get
            {
                String reconnId = null;
                int flag = jmo_.GetChoiceField(165);
                if (flag == 1)
                {
                    reconnId = (String)jmo_.GetField(55);
                }
                return reconnId;
            }
            set { jmo_.SetField(55, value); }
        }

        public IWmqiTable TminsTable
        {
            get
            {
                // The cache is checked first, so once a table is held it is returned even if
                // choice 165 later changes.
                if (tminsTable == null && jmo_.GetChoiceField(165) == 1)
                {
                    tminsTable = jmo_.GetTableField(56, 0, 1);
                }
                return (IWmqiTable)tminsTable;
            }
            set
            {
                if (value == null)
                {
                    // A null assignment becomes an empty two-column table, so the cache holds an
                    // object after any set.
                    value = new WmqiMsgTable(null, 2);
                }
                // Columns 0 and 1 of the table are written into field 56. The same object is then
                // cached, so later edits to it are seen by UpdateDataFields.
                jmo_.SetTableField((WmqiMsgTable)value, 56, 0, 1);
                tminsTable = (WmqiMsgTable)value;
            }
        }

        public IWmqiTable StartTimeTable
        {
            get
            {
                if (startTimeTable == null && jmo_.GetChoiceField(165) == 1)
                {
                    startTimeTable = jmo_.GetTableField(57, 0, 1);
                }
                return (IWmqiTable)startTimeTable;
            }
            set
            {
                if (value == null)
                {
                    value = new WmqiMsgTable(null, 2);
                }
                jmo_.SetTableField((WmqiMsgTable)value, 57, 0, 1);
                startTimeTable = (WmqiMsgTable)value;
            }
        }

        public bool MulticastEnabled
        {
            get
            {
                bool multicast = false;
                int flag = jmo_.GetChoiceField(168);
                if (flag == 1)
                {
                    multicast = jmo_.GetBooleanField(58);
                }
                return multicast;
            }
            set { jmo_.SetBooleanField(58, value); }
        }

        public IWmqiTable TopicsTable
        {
            get
            {
                if (topicsTable == null && jmo_.GetChoiceField(168) == 1)
                {
                    // Eight columns, 0 to 7, are decoded for topics, against two for the other
                    // tables.
                    topicsTable = jmo_.GetTableField(59, 0, 1, 2, 3, 4, 5, 6, 7);
                }
                return (IWmqiTable)topicsTable;
            }
            set
            {
                if (value == null)
                {
                    // The empty default here has eight columns to match the column list passed to
                    // SetTableField.
                    value = new WmqiMsgTable(null, 8);
                }
                jmo_.SetTableField((WmqiMsgTable)value, 59, 0, 1, 2, 3, 4, 5, 6, 7);
                topicsTable = (WmqiMsgTable)value;
            }
        }


        //---------------------------------------------------------------------
        // Store any additional modified table fields into the byte arrays.
        //---------------------------------------------------------------------
        protected internal override void UpdateDataFields()
        {
            // check if the fields are empty because there was no request to
            // create them from results of a call to GetTableField(). In which
            // case we don't want to unnecessarily update the message data fields.
            base.UpdateDataFields();

            // update tables if they they have been changed by the user.
            if (tminsTable != null && tminsTable.IsChanged)
            {
                // Reassigning through the setter re-encodes the cached table into field 56. Tables
                // that were never read, or are unchanged, are skipped, so their fields keep their
                // existing data.
                TminsTable = tminsTable;
            }
            if (startTimeTable != null && startTimeTable.IsChanged)
            {
                StartTimeTable = startTimeTable;
            }
            if (topicsTable != null && topicsTable.IsChanged)
            {
                TopicsTable = topicsTable;
            }
        }
    }
}
