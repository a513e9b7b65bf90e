using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiDisconnectReplyImpl : WmqiControlMessageImpl, IWmqiDisconnectReply
    {
        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiDisconnectReplyImpl()
            : base()
        { } // default constructor

        /// <summary>
        /// Reply to a disconnect request. It carries no payload fields, so the default 4 estimate
        /// applies.
        /// </summary>
        internal WmqiDisconnectReplyImpl(int flag)
            : base(flag)
        {
            // Sub-choice 162 = 10 identifies the disconnect reply, and the request uses 9.
            jmo_.SetChoiceField(162, 10);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiDisconnectReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }
    }
}
