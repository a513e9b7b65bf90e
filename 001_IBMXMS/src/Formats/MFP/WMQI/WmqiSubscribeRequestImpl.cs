/*
 * Wraps a control message for a subscribe request, which holds subject and query strings plus two
 * optional groups. Choice 163 governs subscription mode and durable subscription name; choice 164
 * governs the multicast and reliable multicast flags. The int constructor marks choice 162 with 1,
 * clears subject and query, then sets both group choices to 0. A fresh request therefore reports
 * mode 0, no durable name and both flags false. All values live in jmo_ fields and are read or
 * written directly.
 */
using System;

using IBM.XMS.Util;


namespace IBM.XMS.Formats.MFP.WMQI
{
    //---------------------------------------------------------------------
    // Class to encapsulate a wmqi message stream.
    //---------------------------------------------------------------------
    internal class WmqiSubscribeRequestImpl : WmqiControlMessageImpl, IWmqiSubscribeRequest
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSubscribeRequestImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiSubscribeRequestImpl()
            : base()
        { } // default constructor

        internal WmqiSubscribeRequestImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(162, 1);
            Subject = null;
            // Going through the Query setter stores an empty string rather than null in field 49.
            Query = null;
            jmo_.SetChoiceField(163, 0);
            jmo_.SetChoiceField(164, 0);
        }

        /// <summary>
        /// A construtor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiSubscribeRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            get
            {
                return (104);
            }
        }

        //-------------------------------------------------------------------------
        // IWmqiSubscribeRequest get/set methods.
        //-------------------------------------------------------------------------
        public String Subject
        {
            get { return (String)jmo_.GetField(48); }
            set { jmo_.SetField(48, value); }
        }
        public String Query
        {
            get { return (String)jmo_.GetField(49); }
            // Null is stored as an empty string, unlike Subject, whose setter passes null straight
            // to its field.
            set { jmo_.SetField(49, (value == null) ? "" : value); }
        }
        public int SubscriptionMode
        {
            get
            {
                int mode = 0;
                // Mode and durable name share choice 163, so both fall back to their defaults
                // together when it is not 1.
                int flag = jmo_.GetChoiceField(163);
                if (flag == 1)
                {
                    mode = jmo_.GetIntField(50);
                }
                return (mode);
            }
            set { jmo_.SetIntField(50, value); }
        }
        public String DurableSubName
        {
            get
            {
                String durSubName = null;
                int flag = jmo_.GetChoiceField(163);
                if (flag == 1)
                {
                    durSubName = (String)jmo_.GetField(51);
                }
                return durSubName;
            }
            set { jmo_.SetField(51, value); }
        }
        public bool MulticastEnabled
        {
            get
            {
                bool multicast = false;
                int flag = jmo_.GetChoiceField(164);
                if (flag == 1)
                {
                    multicast = jmo_.GetBooleanField(52);
                }
                return multicast;
            }
            set
            {
                // False switches off the whole group by setting choice 164 to 0 and leaves field
                // 52 as it was. True writes field 52 only.
                if (value == false)
                {
                    // This also hides ReliableMulticast: after reliable is set to true and then
                    // multicast to false, the reliable getter sees choice 164 at 0 and returns
                    // false.
                    jmo_.SetChoiceField(164, 0);
                }
                else
                {
                    jmo_.SetBooleanField(52, value);
                }
            }
        }
        public bool ReliableMulticast
        {
            get
            {
                bool reliable = false;
                // This shares choice 164 with MulticastEnabled, so it reads false whenever that
                // group is switched off.
                int flag = jmo_.GetChoiceField(164);
                if (flag == 1)
                {
                    reliable = jmo_.GetBooleanField(53);
                }
                return reliable;
            }
            set { jmo_.SetBooleanField(53, value); }
        }
    }
}
