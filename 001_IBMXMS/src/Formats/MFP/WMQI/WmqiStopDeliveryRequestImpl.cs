using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiStopDeliveryRequestImpl : WmqiControlMessageImpl, IWmqiStopDeliveryRequest
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiStopDeliveryRequestImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Stop-delivery request with no payload of its own.
        /// </summary>
        internal WmqiStopDeliveryRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 7, paired with the reply's 8.
            jmo_.SetChoiceField(162, 7);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiStopDeliveryRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
