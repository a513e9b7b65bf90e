using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiSetClientIdReplyImpl : WmqiControlMessageImpl, IWmqiSetClientIdReply
    {
        /// <summary>
        /// Reply to a set-client-id request, with its status in field 70.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSetClientIdReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiSetClientIdReplyImpl()
            : base()
        { } // default constructor

        internal WmqiSetClientIdReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 17. The request uses 16.
            jmo_.SetChoiceField(162, 17);
            // New replies report status 0 unless it is set.
            Status = 0;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiSetClientIdReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Four bytes for the status int.
                return (4);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiSetClientIdReply get/set methods.
        //-------------------------------------------------------------------------
        public int Status
        {
            // Field 70 is used only by this reply.
            get { return jmo_.GetIntField(70); }
            set { jmo_.SetIntField(70, value); }
        }
    }
}
