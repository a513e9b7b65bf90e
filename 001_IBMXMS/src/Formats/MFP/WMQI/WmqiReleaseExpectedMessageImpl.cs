/*
 * Wraps a message object for an admin message that carries a long stamp and two strings. Each
 * value is held in a numbered field of jmo_, so every get or set goes straight to that object. The
 * int constructor builds a fresh message by writing 18 into choice field 149 and clearing the
 * three values. The WmqiMsgObject constructor adopts an existing object untouched. The layout
 * mirrors the ack-expected class except for that choice value and the field numbers used.
 */
using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    internal class WmqiReleaseExpectedMessageImpl : WmqiAdminMessageImpl, IWmqiReleaseExpectedMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiReleaseExpectedMessageImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiReleaseExpectedMessageImpl()
            : base()
        { } // default constructor

        internal WmqiReleaseExpectedMessageImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(149, 18);
            Stamp = 0;
            this.SrcCellFrom = null;
            this.SrcCellTo = null;
        }

        /// <summary>
        /// A construtor that copies a wmqi message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the wmqi msg impl.</param>
        internal WmqiReleaseExpectedMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // A fixed guess of 108, the same as the ack-expected class, which does not vary
                // with the lengths of the two strings.
                return (108);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiReleaseExpectedMessage get/set methods.
        //-------------------------------------------------------------------------
        public long Stamp
        {
            get { return jmo_.GetLongField(141); }
            set { jmo_.SetLongField(141, value); }
        }
        public String SrcCellFrom
        {
            get { return (String)jmo_.GetField(142); }
            set { jmo_.SetField(142, value); }
        }
        public String SrcCellTo
        {
            get { return (String)jmo_.GetField(143); }
            set { jmo_.SetField(143, value); }
        }
    }
}
