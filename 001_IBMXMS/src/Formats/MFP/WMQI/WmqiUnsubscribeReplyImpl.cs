/*
 * Wraps a control message for an unsubscribe reply whose single optional status sits behind choice
 * field 171. The int constructor writes 4 into choice 162 and sets choice 171 to 0, so a fresh
 * reply reports status 0. The WmqiMsgObject constructor adopts an existing object unchanged.
 */
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiUnsubscribeReplyImpl : WmqiControlMessageImpl, IWmqiUnsubscribeReply
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiUnsubscribeReplyImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiUnsubscribeReplyImpl()
            : base()
        { } // default constructor

        internal WmqiUnsubscribeReplyImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(162, 4);
            jmo_.SetChoiceField(171, 0);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiUnsubscribeReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // A fixed guess of 4, which the control base adds to its own estimate in
                // ApproximateLength, whatever the status holds.
                return (4);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiUnsubscribeReply get/set methods.
        //-------------------------------------------------------------------------
        public int URStatus
        {
            get
            {
                int status = 0;
                int flag = jmo_.GetChoiceField(171);
                // Any choice value other than 1 yields 0, so a zero status and an absent status
                // read the same. Field 63 is read only when the choice is 1.
                if (flag == 1)
                {
                    status = jmo_.GetIntField(63);
                }
                return (status);
            }
            set { jmo_.SetIntField(63, value); }
        }
    }
}
