using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiSetPublisherIdReplyImpl : WmqiControlMessageImpl, IWmqiSetPublisherIdReply
    {
        /// <summary>
        /// Reply to a set-publisher-id request, with its status in field 72.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSetPublisherIdReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiSetPublisherIdReplyImpl()
            : base()
        { } // default constructor

        internal WmqiSetPublisherIdReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 19. The request uses 18.
            jmo_.SetChoiceField(162, 19);
            // Status starts at 0.
            Status = 0;
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiSetPublisherIdReplyImpl(WmqiMsgObject inJmo)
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
        // IWmqiSetPublisherIdReply get/set methods.
        //-------------------------------------------------------------------------
        public int Status
        {
            // Field 72 is distinct from the set-client-id reply's field 70.
            get { return jmo_.GetIntField(72); }
            set { jmo_.SetIntField(72, value); }
        }
    }
}
