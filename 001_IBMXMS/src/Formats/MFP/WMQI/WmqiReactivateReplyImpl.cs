using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiReactivateReplyImpl : WmqiControlMessageImpl, IWmqiReactivateReply
    {
        /// <summary>
        /// Reactivate reply: a reconnect id, an int id and a two-column table in field 81.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiReactivateReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        /// <summary>
        /// Holds the cached table so that edits made through the getter can be written back in
        /// UpdateDataFields.
        /// </summary>
        private WmqiMsgTable tminsTable;

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiReactivateReplyImpl()
            : base()
        { } // default constructor

        internal WmqiReactivateReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 23, paired with the request's 22.
            jmo_.SetChoiceField(162, 23);
            ReconnId = null;
            Id = 0;
            // Setting null stores an empty two-column table, not a missing field.
            TminsTable = null;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiReactivateReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Estimate of 100 allows for the table as well as the scalar fields.
                return (100);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiReactivateReply get/set methods.
        //-------------------------------------------------------------------------
        public String ReconnId
        {
            get { return (String)jmo_.GetField(79); }
            set { jmo_.SetField(79, value); }
        }

        public int Id
        {
            get { return jmo_.GetIntField(80); }
            set { jmo_.SetIntField(80, value); }
        }

        public IWmqiTable TminsTable
        {
            get
            {
                // Decodes the table once and then reuses it, so later edits apply to the cached
                // instance.
                if (tminsTable == null)
                {
                    tminsTable = jmo_.GetTableField(81, 0, 1);
                }
                return (IWmqiTable)tminsTable;
            }
            set
            {
                if (value == null)
                {
                    // A null value becomes an empty table with 2 columns, matching the columns 0
                    // and 1 written below.
                    value = new WmqiMsgTable(null, 2);
                }
                // Encodes columns 0 and 1 into field 81 before caching. Both must use the same
                // column list.
                jmo_.SetTableField((WmqiMsgTable)value, 81, 0, 1);
                tminsTable = (WmqiMsgTable)value;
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
                // Passes the cached table back through the setter so its edits reach field 81.
                // Unchanged tables are skipped.
                TminsTable = tminsTable;
            }
        }


    }
}
