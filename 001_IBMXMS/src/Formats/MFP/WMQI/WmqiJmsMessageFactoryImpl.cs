/*
 * Builds WMQI-format message objects of each body type, either empty for sending or wrapped around
 * a received WmqiMsgObject. The six public overrides each construct one concrete implementation
 * with the argument 0. If that constructor throws MessageDecodeFailedException, the override logs
 * it when debug tracing is on and lets an exception leave the method. CreateInboundJmsMessage
 * instead picks the implementation from the supplied body type and hands it the received object,
 * tracing entry, the type and exit. The class holds no state beyond its static trace component.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    internal sealed class WmqiJmsMessageFactoryImpl : JsJmsMessageFactory
    {
        /// <summary>
        /// Trace component shared by every instance. Each logging call below first checks its
        /// DebugEnabled or EntryEnabled flag, so trace strings are only built when that level is
        /// on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiJmsMessageFactoryImpl), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        public override IJsJmsMessage CreateJmsMessage()
        {

            try
            {

                // Only MessageDecodeFailedException is caught here, so any other exception from
                // the constructor passes to the caller unchanged.
                return new WmqiJmsMessageImpl(0);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsMessage(): Exception caught " + e);
                }
                // Wraps the decode failure in a creation exception, passing the original to it, so
                // callers of an outbound create see a creation error.
                throw new MessageCreateFailedException(e);
            }
        }

        public override IJsJmsBytesMessage CreateJmsBytesMessage()
        {
            try
            {
                return new WmqiJmsBytesMessageImpl(0);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsBytesMessage(): Exception caught " + e);
                }
                throw new MessageCreateFailedException(e);
            }
        }

        public override IJsJmsMapMessage CreateJmsMapMessage()
        {
            try
            {
                return new WmqiJmsMapMessageImpl(0);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsMapMessage(): Exception caught " + e);
                }
                throw;
            }
        }

        public override IJsJmsObjectMessage CreateJmsObjectMessage()
        {
            try
            {
                return new WmqiJmsObjectMessageImpl(0);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsObjectMessage(): Exception caught " + e);
                }
                throw new MessageCreateFailedException(e);
            }
        }

        public override IJsJmsStreamMessage CreateJmsStreamMessage()
        {
            try
            {
                return new WmqiJmsStreamMessageImpl(0);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsStreamMessage(): Exception caught " + e);
                }
                throw new MessageCreateFailedException(e);
            }
        }

        public override IJsJmsTextMessage CreateJmsTextMessage()
        {
            try
            {
                return new WmqiJmsTextMessageImpl(0);
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateJmsTextMessage(): Exception caught " + e);
                }
                throw new MessageCreateFailedException(e);
            }
        }

        /// <summary>
        /// Chooses the concrete message class for a received message and passes jmo to its
        /// constructor. No exception handling is done here, so constructor failures reach the
        /// caller as thrown.
        /// </summary>
        internal IJsJmsMessage CreateInboundJmsMessage(WmqiMsgObject jmo, JmsBodyType messageType)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateInboundJmsMessage()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "CreateInboundJmsMessage(): messageType = " + messageType.ToString());
            }

            IJsJmsMessage result = null;
            switch (messageType)
            {
                case JmsBodyType.Bytes:
                    result = new WmqiJmsBytesMessageImpl(jmo);
                    break;
                case JmsBodyType.Map:
                    result = new WmqiJmsMapMessageImpl(jmo);
                    break;
                case JmsBodyType.Object:
                    result = new WmqiJmsObjectMessageImpl(jmo);
                    break;
                case JmsBodyType.Stream:
                    result = new WmqiJmsStreamMessageImpl(jmo);
                    break;
                case JmsBodyType.Text:
                    result = new WmqiJmsTextMessageImpl(jmo);
                    break;
                // Any other JmsBodyType value falls back to the plain message implementation, so
                // result is never left null after the switch.
                default:
                    result = new WmqiJmsMessageImpl(jmo);
                    break;
            }

            // Guarded by EntryEnabled like the entry trace, so entry and exit records appear
            // together.
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CreateInboundJmsMessage()");
            }
            return result;
        }
    }  // class WmqiJmsMessageFactoryImpl
}  // namespace IBM.XMS.Formats.MFP.WMQI
