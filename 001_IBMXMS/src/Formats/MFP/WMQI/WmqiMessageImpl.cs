/*
 * Wraps a WMQI message object (jmo_) as a bus message and tracks an approximate encoded length in
 * approxLength_, where -1 means not yet known. The wire constructor seeds that length,
 * ApproximateLength guesses it lazily, and EncodedLength replaces it with the measured value. Sent
 * and Received copy jmo_ into a new instance of the same runtime type through CreateNew.
 * MakeInboundJmsMessage turns a message of JMS type into a JMS view, using the shared static
 * factory for the body type.
 */
using System;
using System.Collections;

using IBM.XMS.Core;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
    internal class WmqiMessageImpl : WmqiHdrsImpl, IJsMessage, ISIBusMessage, ICommonMessageHeaders,
        IWmqiMessage
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiMessageImpl),
            "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");

        private static readonly NLSHelper nls = tc.NLSHelper;

        private const long serialVersionUID_ = 1L;

        /// <summary>
        /// Runs the JmsFactory getter once per type, so jmsFactory_ stays null for the process if
        /// the factory lookup failed.
        /// </summary>
        static WmqiMessageImpl()
        {
            jmsFactory_ = JmsFactory;
        }

        // MFP-level factory object used to create messages
        static WmqiJmsMessageFactoryImpl jmsFactory_;

        static WmqiJmsMessageFactoryImpl JmsFactory
        {
            get
            {
                try
                {
                    // Any lookup or cast failure is logged through FFDC and yields null rather
                    // than propagating.
                    return (WmqiJmsMessageFactoryImpl)JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.WMQI.WmqiMessageImpl.JmsFactory", "XMS_MFP_43");
                    return null;
                }
            }
        }

        /// <summary>
        /// -1 marks the length as unknown, and ApproximateLength checks for exactly that value.
        /// </summary>
        private int approxLength_ = -1;



        protected WmqiMessageImpl()
        {
        }

        /// <summary>
        /// Constructor for newly created message
        /// </summary>
        /// <param name="flag"></param>
        internal WmqiMessageImpl(int flag)
           : base(flag)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(int) ");

            if (tc.DebugEnabled) Tr.Debug(tc, "ctor() : flag = " + flag);

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(int) ");
        }


        /// <summary>
        /// Constructor called on receipt of message from WMQ
        /// </summary>
        /// <param name="inJmo"></param>
        internal WmqiMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(WmqiMsgObject) ");

            // Was this message built off the wire or is it a newly created message
            if (inJmo.OriginalLength != 0)
            {
                // It was off the wire so set our length
                approxLength_ = inJmo.OriginalLength;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(WmqiMsgObject) ");
        }

        protected override int GuessApproxLength
        {
            // Adds 20 to the base estimate; for example, a base guess of 100 gives 120.
            get { return base.GuessApproxLength + 20; }
        }

        protected internal override void ClearPartCaches()
        {
            base.ClearPartCaches();
        }

        private WmqiMessageImpl CreateNew(WmqiMsgObject newJmo)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateNew()");

            try
            {
                WmqiMessageImpl retMessage = null;
                // The runtime type is used so that a subclass instance copies to the same
                // subclass.
                Type borbType = this.GetType();

                try
                {
                    // Passing true lets Activator reach the protected parameterless constructor,
                    // so every subclass needs one; the copied jmo_ is attached only after
                    // construction.
                    retMessage = (WmqiMessageImpl)Activator.CreateInstance(borbType, true);
                    retMessage.Jmo = newJmo;
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.WmqiMessageImpl.CreateNew",
                        "XMS_MFP_42", this,
                        new object[] { "Unable to create new message" });
                    // Any construction failure is rethrown to the caller as
                    // MessageCopyFailedException.
                    throw new MessageCopyFailedException(e);
                }


                if (tc.DebugEnabled) Tr.Debug(tc, "CreateNew(): " + borbType.ToString());

                return retMessage;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateNew()");
            }
        }


        public IJsMessage Sent
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Sent.get_ ");

                WmqiMsgObject newJmo = jmo_.Copy();

                WmqiMessageImpl newMsg = (WmqiMessageImpl)CreateNew(newJmo);

                // Carries the sender's length over only if the copy has none of its own yet.
                if (newMsg.approxLength_ == -1)
                {
                    newMsg.approxLength_ = this.approxLength_;
                }

                // Resetting the original to -1 makes its next ApproximateLength call guess again
                // instead of reusing a stale value.
                approxLength_ = -1;

                if (tc.EntryEnabled) Tr.Exit(tc, "Sent.get_() ");

                return newMsg;

            }
        }

        /// <summary>
        /// Same copy as Sent, but the lengths of both messages are left as they are.
        /// </summary>
        public IJsMessage Received
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Received.get ");

                WmqiMsgObject newJmo = jmo_.Copy();

                WmqiMessageImpl newMsg = (WmqiMessageImpl)CreateNew(newJmo);

                if (tc.EntryEnabled) Tr.Exit(tc, "Received.get ");

                return newMsg;
            }
        }

        public IJsJmsMessage MakeInboundJmsMessage()
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "MakeInboundJmsMessage() ");

            WmqiJmsMessageImpl jmsMsg = null;

            // Runs before the type check, so data fields are updated even when the call then
            // throws.
            UpdateDataFields();

            if(this.JsMessageType == MessageType.JMS)
            {
                if(tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage() : Incoming message was created by JMS.");

                // A message that is already a JMS implementation is returned as itself rather than
                // rebuilt.
                jmsMsg = this as WmqiJmsMessageImpl;

                if(jmsMsg != null)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage(): Incoming message is already a JsJmsMessage");
                }
                else
                {
                    JmsBodyType BodyType = JmsBodyType.Null;

                    int WmqiBodyType = jmo_.GetChoiceField(157);

                    // Maps the choice field to a JMS body type; any value other than 2 to 6 leaves
                    // the type as Null.
                    switch(WmqiBodyType)
                    {
                        case 3:
                            BodyType = JmsBodyType.Bytes;
                            break;
                        case 6:
                            BodyType = JmsBodyType.Map;
                            break;
                        case 2:
                            BodyType = JmsBodyType.Object;
                            break;
                        case 5:
                            BodyType = JmsBodyType.Stream;
                            break;
                        case 4:
                            BodyType = JmsBodyType.Text;
                            break;
                    }

                    // Hands the factory this message's own jmo_ rather than a copy of it.
                    jmsMsg = (WmqiJmsMessageImpl) jmsFactory_.CreateInboundJmsMessage(jmo_, BodyType);
                }
            }
            else
            {
                String exText = nls.FormatResString("UNEXPECTED_MESSAGE_TYPE_CWSIF0102",
                    new object[] { this.JsMessageType, MessageType.JMS });

                if(tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage(): " + exText);

                // Any message type other than JMS is refused, with localised text naming both
                // types.
                throw new IncorrectMessageTypeException(exText);
            }

            // Derived JMS fields are set on both paths, including when this same instance is
            // returned.
            jmsMsg.SetDerivedJmsFields();

            if(tc.EntryEnabled) Tr.Exit(tc, "MakeInboundJmsMessage() ");

            return jmsMsg;
        }



        public override IList Encode(Object connection)
        {
            return jmo_.Encode(connection);
        }

        public override int EncodedLength
        {
            get
            {
                // Caches the measured length, so later ApproximateLength reads return it without
                // guessing.
                approxLength_ = jmo_.EncodedLength;
                return approxLength_;
            }
        }

        public override byte[] Flatten()
        {
            // This class supports only Encode; flattening always throws.
            throw new InvalidOperationException();

        }

        public override int ApproximateLength
        {
            get
            {
                // The guess is computed once and then kept until Sent or the setter resets it.
                if (approxLength_ == -1)
                {
                    this.approxLength_ = GuessApproxLength;
                }
                return approxLength_;
            }

            set
            {
                approxLength_ = value;
            }
        }





    }

}
