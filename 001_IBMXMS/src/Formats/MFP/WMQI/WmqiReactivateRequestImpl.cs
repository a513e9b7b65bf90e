using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiReactivateRequestImpl : WmqiControlMessageImpl, IWmqiReactivateRequest
    {
        /// <summary>
        /// Reactivate request: reconnect id, topic, query and a two-column start-time table in
        /// field 78.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiReactivateRequestImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        /// <summary>
        /// Cached decoded table. UpdateDataFields checks it for changes before writing it back.
        /// </summary>
        private WmqiMsgTable startTimeTable;

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiReactivateRequestImpl()
            : base()
        { } // default constructor

        internal WmqiReactivateRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 22, where the reply uses 23.
            jmo_.SetChoiceField(162, 22);
            ReconnId = null;
            Topic = null;
            // The Query setter turns null into an empty string, so this writes "" rather than
            // null.
            Query = null;
            // Null produces an empty two-column table in field 78.
            StartTimeTable = null;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiReactivateRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Largest estimate among these control messages, because it carries three strings
                // and a table.
                return (200);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiReactivateRequest get/set methods.
        //-------------------------------------------------------------------------
        public String ReconnId
        {
            get { return (String)jmo_.GetField(75); }
            set { jmo_.SetField(75, value); }
        }
        public String Topic
        {
            get { return (String)jmo_.GetField(76); }
            set { jmo_.SetField(76, value); }
        }
        public String Query
        {
            get { return (String)jmo_.GetField(77); }
            // Null is stored as an empty string, so the getter returns "" after null was set.
            set { jmo_.SetField(77, (value == null) ? "" : value); }
        }

        public IWmqiTable StartTimeTable
        {
            get
            {
                // Lazy decode of field 78 using columns 0 and 1. Later calls return the same
                // object.
                if (startTimeTable == null)
                {
                    startTimeTable = jmo_.GetTableField(78, 0, 1);
                }
                return (IWmqiTable)startTimeTable;
            }
            set
            {
                if (value == null)
                {
                    // An empty table with two columns stands in for null, so the encoded field
                    // always has the expected shape.
                    value = new WmqiMsgTable(null, 2);
                }
                // Columns 0 and 1 here must match those used by the getter.
                jmo_.SetTableField((WmqiMsgTable)value, 78, 0, 1);
                startTimeTable = (WmqiMsgTable)value;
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
            if (startTimeTable != null && startTimeTable.IsChanged)
            {
                // Re-encodes the table only when it reports a change, which avoids rewriting the
                // field bytes needlessly.
                StartTimeTable = startTimeTable;
            }
        }


    }
}
