using System;
using System.Collections;
using System.Runtime.CompilerServices;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
    internal class JsMessageImpl : JsHdrsImpl, IJsMessage, ISIBusMessage, ICommonMessageHeaders
    {
        private static readonly TraceComponent tc = Tr.Register(
            typeof(JsMessageImpl), "XmsFormats",
            "amqmxmsstd.NLS.CWSIFMessages");
        private const long serialVersionUID_ = 1L;
        private const string SEPARATOR = "_";

        /// <summary>
        /// Set once when the class loads; if the factory lookup fails this stays null and the
        /// failure is only recorded through FFDC.
        /// </summary>
        private static JsJmsMessageFactoryImpl jmsFactory_ =
            JmsFactory;

        private static TrmMessageFactoryImpl trmFactory_ =
            TrmFactory;

        // Cached parts
        private JsMsgPart api_;
        private JsMsgPart payload_;

        private static JsJmsMessageFactoryImpl JmsFactory
        {
            get
            {
                try
                {
                    return (JsJmsMessageFactoryImpl)JsJmsMessageFactory.GetInstance(ConnectionType.WPM);
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(
                        e,
                        "IBM.XMS.Formats.MFP.WPM.JsMessageImpl.JmsFactory", "XMS_MFP_12");
                    // Failure yields null rather than an exception, so class loading still
                    // succeeds.
                    return null;
                }
            }
        }

        private static TrmMessageFactoryImpl TrmFactory
        {
            get
            {
                try
                {
                    return (TrmMessageFactoryImpl)
                        TrmMessageFactory.Instance;
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(
                        e,
                        "IBM.XMS.Formats.MFP.WPM.JsMessageImpl.TrmFactory", "XMS_MFP_13");
                    return null;
                }
            }
        }


        /// <summary>
        /// -1 means no length is known yet; ApproximateLength then falls back to GuessApproxLength,
        /// and EncodedLength overwrites it with the measured value.
        /// </summary>
        private int approxLength_ = -1;

        /// <summary>
        /// Default (null) constructor for use by serialization mechanisms.
        /// </summary>
        protected JsMessageImpl()
        {
            // required by serialization mechanism
        }

        /**
        * Constructor for new (API) messages.
        *
        * @param flag what kind of JsMessage the caller wants (this is
        *                  the similar to subtype field in JMO but not what's
        *                  documented as subtype in the JMS standard format.
        *
        */
        internal JsMessageImpl(int flag)
               : base(flag)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(int) ");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor() : flag = " + flag);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(int) ");
        }

        /**
        * Constructor for received messages.
        *
        * @param jmo the received msg object
        *
        */
        internal JsMessageImpl(JsMsgObject inJmo)
               : base(inJmo)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(JsMsgObject) ");

            // The first time a message is received we need to establish
            // the original encoded length
            if (inJmo.OriginalLength != 0)
            {
                approxLength_ = inJmo.OriginalLength;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(JsMsgObject) ");
        }

        protected override int GuessApproxLength
        {
            get
            {
                // Add 200 bytes of fixed overhead
                int guessedLength = base.GuessApproxLength + 200;

                IList validationList = (IList)Hdr2.GetField(0);
                IList subscriptionList = (IList)Hdr2.GetField(4);

                // Worst case, lets reckon 50 bytes each for validation and
                // subscription strings
                int propertiesSize = 0;
                // Either list may be null, which counts as zero entries.
                if (validationList != null)
                    propertiesSize += validationList.Count;

                if (subscriptionList != null)
                    propertiesSize += subscriptionList.Count;

                return (guessedLength + (propertiesSize * 50));
            }
        }

        protected JsMsgPart Api
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // The part is fetched once and reused until ClearPartCaches drops it; the lock
                // keeps two threads from fetching it together.
                if (api_ == null)
                {
                    api_ = jmo_.GetPart(9, IBM.XMS.Formats.MFP.Schema.JsApiAccess.schema);
                }
                return api_;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected JsMsgPart GetPayload(JMFSchema schema)
        {
            // Only the first schema passed is used to read the payload; later calls return the
            // cached part whatever schema they pass, until the caches are cleared.
            if (payload_ == null)
            {
                payload_ = jmo_.PayloadPart.GetPart(1, schema);
            }
            return payload_;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected internal override void ClearPartCaches()
        {
            // The following fields cache parts.  Set them to null to prevent problems caused by parts being left stale
            base.ClearPartCaches();

            api_ = null;
            payload_ = null;
        }

        /// <summary>
        /// Make new message from new (newJmo) underlying JMO (for use in
        /// received / sent methods).
        /// </summary>
        /// <param name="newJmo">New underlying message object</param>
        /// <returns>New JsMessage</returns>
        private JsMessageImpl CreateNew(JsMsgObject newJmo)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateNew()");

            try
            {
                JsMessageImpl impl = null;
                Type thisType = GetType();

                try
                {
                    // Passing true lets Activator use a non-public parameterless constructor, so
                    // every subclass must keep one; without it the copy fails here and is raised
                    // as MessageCopyFailedException.
                    impl = (JsMessageImpl)Activator.CreateInstance(thisType, true);
                    // The new instance gets the copied object, not this one's, so changes to the
                    // copy never reach the sender's message.
                    impl.Jmo = newJmo;
                }
                catch (Exception exception)
                {
                    FFDCFilter.ProcessException(
                        exception,
                        "IBM.XMS.Formats.MFP.JsMessageImpl.CreateNew",
                        "XMS_MFP_11",
                        this,
                        new object[] { "Unable to create new message" });

                    throw new MessageCopyFailedException(exception);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateNew(): " + thisType);

                return impl;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateNew()");
            }
        }

        //------------------------------------------------------------------
        // Begin Method: sent
        //------------------------------------------------------------------
        public IJsMessage Sent
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Sent.get_ ");

                // SIB: Need to propagate approx length over received / sent JMO calls because they are
                // used by copies made internally.
                JsMsgObject newJmo = jmo_.Copy();
                JsMessageImpl sendableMessage = CreateNew(newJmo);

                // Only fill the copy's length when it has none of its own; -1 is the "unknown"
                // marker, so a real length set while building the copy is kept.
                if (sendableMessage.approxLength_ == -1)
                {
                    sendableMessage.approxLength_ = approxLength_;
                }

                // Reset the cached length on the sender's message so that if the
                // user fiddles with any parts we will get the right length the
                // next time we're sent.
                approxLength_ = -1;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Sent.get_() ");

                return sendableMessage;
            }
        }

        //------------------------------------------------------------------
        // Begin Method: received
        //------------------------------------------------------------------
        public IJsMessage Received
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Received.get ");

                // Received keeps no length: a copy built by CreateNew starts at -1 and is
                // re-estimated or re-measured when next asked, since the estimate is not
                // propagated as Sent does.
                JsMsgObject newJmo = jmo_.Copy();
                JsMessageImpl receivedMessage = CreateNew(newJmo);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Received.get ");

                return receivedMessage;
            }
        }

        public IJsJmsMessage MakeInboundJmsMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MakeInboundJmsMessage() ");

            JsJmsMessageImpl jsMsg = null;

            // Data fields are brought up to date before the type is checked and the object is
            // shared with, or copied into, the JMS message.
            UpdateDataFields();

            // Any message not of type JMS is rejected, so callers must expect
            // IncorrectMessageTypeException.
            if (JsMessageType == MessageType.JMS)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "MakeInboundJmsMessage() : Incoming message was created by JMS.");

                // When this object is already the JMS implementation it is returned itself, with
                // no copy; otherwise the factory builds one over the same underlying object using
                // Subtype as the body type.
                jsMsg = this as JsJmsMessageImpl;

                if (jsMsg != null)
                {
                    //-------------------------------------------------------
                    // The incoming message is already a JsJmsMessage (SIB)
                    //-------------------------------------------------------
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "MakeInboundJmsMessage(): Incoming message is already a JsJmsMessage");
                }
                else
                {
                    //--------------------------------------------
                    // need to go down to the subtype level
                    //--------------------------------------------
                    jsMsg = (JsJmsMessageImpl)jmsFactory_.CreateInboundJmsMessage(jmo_, (JmsBodyType)Subtype);
                }
            }
            else
            {
                // Just need to return an informative (emphasis on the
                // word 'informative' :=) ) exception string that can be
                // checked by a test case.
                string exText = tc.NLSHelper.FormatResString(
                    "UNEXPECTED_MESSAGE_TYPE_CWSIF0102",
                    new object[] { JsMessageType, MessageType.JMS });

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "MakeInboundJmsMessage(): " + exText);

                throw new IncorrectMessageTypeException(exText);
            }

            // Derived JMS fields are set on both paths, whether the message was reused or newly
            // built.
            jsMsg.SetDerivedJmsFields();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MakeInboundJmsMessage() ");

            return jsMsg;
        }

        public override IList Encode(object connection)
        {
            return jmo_.Encode(connection);
        }

        public override int EncodedLength
        {
            get
            {
                // Measuring the real encoded length also replaces any guess, so later
                // ApproximateLength reads return the measured value.
                approxLength_ = jmo_.EncodedLength;
                return approxLength_;
            }
        }

        public override byte[] Flatten()
        {
            throw new InvalidOperationException();
        }

        public override int ApproximateLength
        {
            get
            {
                // The guess is made once and kept; callers that change the message must set the
                // length back to -1, as Sent does, for it to be guessed again.
                if (approxLength_ == -1)
                {
                    approxLength_ = GuessApproxLength;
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
