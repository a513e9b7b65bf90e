using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiDisconnectRequestImpl : WmqiControlMessageImpl, IWmqiDisconnectRequest
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiDisconnectRequestImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Disconnect request with no fields beyond the control header.
        /// </summary>
        internal WmqiDisconnectRequestImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 9. It overrides the 0 written by the base constructor.
            jmo_.SetChoiceField(162, 9);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiDisconnectRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
