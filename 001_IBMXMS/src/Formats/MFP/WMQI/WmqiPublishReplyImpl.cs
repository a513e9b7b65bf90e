using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiPublishReplyImpl : WmqiControlMessageImpl, IWmqiPublishReply
    {
        /// <summary>
        /// Publish reply that carries an int status in field 64.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiPublishReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiPublishReplyImpl()
            : base()
        { } // default constructor

        internal WmqiPublishReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 4 marks this message as a publish reply.
            jmo_.SetChoiceField(162, 4);
            // Writes status 0 so the field exists on every newly built reply.
            Status = 0;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiPublishReplyImpl(WmqiMsgObject inJmo)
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
        // IWmqiPublishReply get/set methods.
        //-------------------------------------------------------------------------
        public int Status
        {
            // Status lives in field 64.
            get { return jmo_.GetIntField(64); }
            set { jmo_.SetIntField(64, value); }
        }
    }
}
