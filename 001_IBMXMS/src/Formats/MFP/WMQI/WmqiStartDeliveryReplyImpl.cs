using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiStartDeliveryReplyImpl : WmqiControlMessageImpl, IWmqiStartDeliveryReply
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiStartDeliveryReplyImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Start-delivery reply with no payload of its own.
        /// </summary>
        internal WmqiStartDeliveryReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 6. The start-delivery request uses 5.
            jmo_.SetChoiceField(162, 6);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiStartDeliveryReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
