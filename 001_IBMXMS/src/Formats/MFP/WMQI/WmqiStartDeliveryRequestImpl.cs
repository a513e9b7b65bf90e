using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiStartDeliveryRequestImpl : WmqiControlMessageImpl, IWmqiStartDeliveryRequest
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiStartDeliveryRequestImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Start-delivery request with no payload of its own.
        /// </summary>
        internal WmqiStartDeliveryRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 5, paired with the reply's 6.
            jmo_.SetChoiceField(162, 5);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiStartDeliveryRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
