using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiControlNotUnderstoodImpl : WmqiControlMessageImpl, IWmqiControlNotUnderstood
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiControlNotUnderstoodImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Control message that marks a control request as not understood. It carries no payload of
        /// its own.
        /// </summary>
        internal WmqiControlNotUnderstoodImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 is set to 12 to mark this variant. This must come after the base
            // constructor has set it to 0.
            jmo_.SetChoiceField(162, 12);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiControlNotUnderstoodImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
