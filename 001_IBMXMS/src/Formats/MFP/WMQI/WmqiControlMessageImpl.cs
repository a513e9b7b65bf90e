/*
 * Base for the control-message variants, which wraps a message object, jmo_, whose numbered fields
 * hold every value. Each subclass's int constructor chains here before writing its own code into
 * choice field 162. The int constructor here zeroes choice fields 162 and 161, while the
 * WmqiMsgObject constructor adopts an existing object as is. The size estimate adds a per-subclass
 * payload guess to the base estimate, and the message type is fixed.
 */
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    internal class WmqiControlMessageImpl : WmqiMessageImpl, IWmqiControlMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiControlMessageImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        //-------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------
        internal WmqiControlMessageImpl()
            : base()
        { } // default constructor

        internal WmqiControlMessageImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(149, 10);
            jmo_.SetChoiceField(162, 0);
            jmo_.SetChoiceField(161, 0);
        }

        /// <summary>
        /// A constructor that copies a jms message into a jmo ready for sending.
        /// </summary>
        /// <param name="inJmo">jmo from the jms msg impl.</param>
        internal WmqiControlMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        { }

        //-------------------------------------------------------------------------
        // JsMessageImpl overrides.
        //-------------------------------------------------------------------------
        public override int ApproximateLength
        {
            get
            {
                // Subclasses change only GuessPayloadLength, so a subscribe reply, which guesses
                // 100, reports the base estimate plus 100.
                return base.ApproximateLength + GuessPayloadLength;
            }
        }

        protected virtual int GuessPayloadLength
        {
            get
            {
                return 4;
            }
        }

        //-------------------------------------------------------------------------
        // JsMessage implementation.
        //-------------------------------------------------------------------------
        public int Track
        {
            get
            {
                int track = 0;
                int flag = jmo_.GetChoiceField(161);
                // A fresh message has choice 161 at 0, so Track reads 0 until that choice is 1.
                // The getter never reads field 47 otherwise.
                if (flag == 1)
                {
                    track = jmo_.GetIntField(47);
                }
                return (track);
            }
            set { jmo_.SetIntField(47, value); }
        }

        public override MessageType JsMessageType
        {
            get
            {
                return MessageType.WMQIControl;
            }
            set
            {
            } // Ignore sets.
        }

    }
}
