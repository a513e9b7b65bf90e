/*
 * Object message that stores the serialized object's bytes in the message object's binary field.
 * Its flag constructor sets Format, which through the inherited override becomes the JMS type,
 * marks the body as Object and empties the binary field. ClearBody and the payload size estimate
 * both work on that same field.
 */
using IBM.XMS.Core;
using IBM.XMS.Util;
using System;

namespace IBM.XMS.Formats.MFP.WMQI
{
    sealed class WmqiJmsObjectMessageImpl : WmqiJmsMessageImpl, IJsJmsObjectMessage
    {
        // ------------------------------------------------------------------------
        // SeriaLuidy Version.
        // ------------------------------------------------------------------------
        private const long serialVersionUID = 1L;

        // ------------------------------------------------------------------------
        // Constructors
        // ------------------------------------------------------------------------
        internal WmqiJmsObjectMessageImpl() { }

        // ------------------------------------------------------------------------
        ///
        // Overrides the base flag constructor.
        //
        // @param flag type flag
        //
        // ------------------------------------------------------------------------
        internal
        WmqiJmsObjectMessageImpl(int flag)
            : base(flag)
        {
            // The inherited Format override stores this as JmsType, replacing the "JMS:" set by
            // the base constructor.
            Format = "JMS:object"; // says JMS so use JMS

            BodyType = JmsBodyType.Object;

            // ClearBody is overridden below, so this nulls the binary field rather than resetting
            // the body choice.
            ClearBody();
        }

        // ------------------------------------------------------------------------
        internal WmqiJmsObjectMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }

        // ------------------------------------------------------------------------
        // JMS Attribute implementation
        // ------------------------------------------------------------------------
        protected override int GuessPayloadLength
        {
            // Counts the stored bytes toward ApproximateLength; an empty or null body adds 0.
            get
            {
                int i = 0;
                byte[] barr = (byte[])jmo_.GetField(JmoDef.BINARY);
                if (barr != null)
                {
                    i = barr.Length;
                }
                return i;
            }
        }
        // ------------------------------------------------------------------------
        // Payload access methods
        // ------------------------------------------------------------------------

        public override void ClearBody()
        {
            jmo_.SetField(JmoDef.BINARY, null);
        }

        // IJmsObjectMessage impl
        public byte[] SerializedObject
        {
            get
            {
                return (byte[])jmo_.GetField(JmoDef.BINARY);
            }
            set
            {
                jmo_.SetField(JmoDef.BINARY, value);
            }
        }
    }
}
