using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiStopDeliveryReplyImpl : WmqiControlMessageImpl, IWmqiStopDeliveryReply
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiStopDeliveryReplyImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Stop-delivery reply with no payload of its own.
        /// </summary>
        internal WmqiStopDeliveryReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 8. The stop-delivery request uses 7.
            jmo_.SetChoiceField(162, 8);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiStopDeliveryReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
