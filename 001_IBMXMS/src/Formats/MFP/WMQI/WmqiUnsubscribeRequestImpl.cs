/*
 * Wraps a control message for an unsubscribe request, which holds an int id plus a subscription
 * mode and durable subscription name grouped under choice field 170. The int constructor writes 3
 * into choice 162, zeroes the id and sets choice 170 to 0, so a fresh request reads mode 0 and a
 * null durable name. Every value lives in a numbered jmo_ field, and each property reads or writes
 * it directly.
 */
using System;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiUnsubscribeRequestImpl : WmqiControlMessageImpl, IWmqiUnsubscribeRequest
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiUnsubscribeRequestImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiUnsubscribeRequestImpl()
            : base()
        { } // default constructor

        internal WmqiUnsubscribeRequestImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(162, 3);
            Id = 0;
            // Choice 170 at 0 makes both optional getters return their defaults until it is 1.
            jmo_.SetChoiceField(170, 0);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiUnsubscribeRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                // A fixed guess of 58, added to the control base estimate, which does not grow
                // with the length of the durable name.
                return (58);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiUnsubscribeRequest get/set methods.
        //-------------------------------------------------------------------------
        public int Id
        {
            get { return jmo_.GetIntField(60); }
            set { jmo_.SetIntField(60, value); }
        }
        public int SubscriptionMode
        {
            get
            {
                int mode = 0;
                // When choice 170 is not 1, field 61 is not read and the mode comes back as 0.
                int flag = jmo_.GetChoiceField(170);
                if (flag == 1)
                {
                    mode = jmo_.GetIntField(61);
                }
                return (mode);
            }
            set { jmo_.SetIntField(61, value); }
        }
        public String DurableSubName
        {
            get
            {
                String durSubName = null;
                // This shares choice 170 with SubscriptionMode, so mode and durable name are
                // present or absent as a pair.
                int flag = jmo_.GetChoiceField(170);
                if (flag == 1)
                {
                    durSubName = (String)jmo_.GetField(62);
                }
                return durSubName;
            }
            set { jmo_.SetField(62, value); }
        }
    }
}
