/*
 * Wraps a message object for an admin message that carries a long stamp and two strings. All three
 * values live in numbered fields of jmo_ rather than in members of this class. The int constructor
 * builds a fresh message: it writes 17 into choice field 149 and blanks the three values. The
 * WmqiMsgObject constructor wraps an existing object unchanged. Each property reads or writes its
 * field directly, so a change lands in jmo_ at once.
 */
using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    internal class WmqiAckExpectedMessageImpl : WmqiAdminMessageImpl, IWmqiAckExpectedMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiAckExpectedMessageImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiAckExpectedMessageImpl()
            : base()
        { } // default constructor

        internal WmqiAckExpectedMessageImpl(int flag)
            : base(flag)
        {
            // Writes 17 into choice field 149. The release-expected class writes 18 there and
            // keeps its values in fields 141 to 143 instead of 138 to 140.
            jmo_.SetChoiceField(149, 17);
            Stamp = 0;
            this.SrcCellFrom = null;
            this.SrcCellTo = null;
        }

        /// <summary>
        /// A construtor that copies a wmqi message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the wmqi msg impl.</param>
        internal WmqiAckExpectedMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                return (108);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiAckExpectedMessage get/set methods.
        //-------------------------------------------------------------------------
        public long Stamp
        {
            get { return jmo_.GetLongField(138); }
            set { jmo_.SetLongField(138, value); }
        }
        public String SrcCellFrom
        {
            get { return (String)jmo_.GetField(139); }
            set { jmo_.SetField(139, value); }
        }
        public String SrcCellTo
        {
            get { return (String)jmo_.GetField(140); }
            set { jmo_.SetField(140, value); }
        }
    }
}
