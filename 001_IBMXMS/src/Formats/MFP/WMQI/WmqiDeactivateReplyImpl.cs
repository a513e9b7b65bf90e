using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiDeactivateReplyImpl : WmqiControlMessageImpl, IWmqiDeactivateReply
    {
        /// <summary>
        /// Reply to a deactivate request that carries an int status in field 74.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiDeactivateReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiDeactivateReplyImpl()
            : base()
        { } // default constructor

        internal WmqiDeactivateReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 21, paired with the request's 20.
            jmo_.SetChoiceField(162, 21);
            // Status defaults to 0 for new replies.
            Status = 0;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiDeactivateReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // Four bytes for the single int status.
                return (4);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiDeactivateReply get/set methods.
        //-------------------------------------------------------------------------
        public int Status
        {
            // Field 74 is used only by this reply type.
            get { return jmo_.GetIntField(74); }
            set { jmo_.SetIntField(74, value); }
        }
    }
}
