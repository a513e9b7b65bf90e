/*
 * Converts destinations for the WMQI connection type to and from their message byte form, where
 * that form is just the destination name in UTF-8. The constructor sets up a strict encoder that
 * both conversion methods share. Decoding turns the bytes back into a name and asks the WMQI
 * factory-factory for a topic of that name, so the result is always an ITopic. Encoding writes
 * dest.Name whatever the destination's type. LoadProperties registers the property names this
 * connection type recognises, with short codes and defaults.
 */
using System;
using System.Text;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Utility class for message destination encoding/decoding operations for the WMQI connection type
    /// </summary>
    class WmqiDestEncodingUtils : MsgDestEncodingUtils
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiDestEncodingUtils),
                        "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages");

        private const string TOPIC_PREFIX = "topic://";

        private System.Text.Encoding encoding_;

        /// <summary>
        /// Construct a new WMQI message destination encoding utility instance.
        /// </summary>
        public WmqiDestEncodingUtils() : base(ConnectionType.WMQI)
        {
            // The try/finally makes sure the exit trace is written even if building the encoder
            // throws.
            try
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "ctor()");
                }
                // The first argument false stops a byte-order mark from being emitted. The second
                // argument true makes decoding throw on invalid bytes instead of quietly
                // substituting replacement characters.
                encoding_ = new System.Text.UTF8Encoding(false, true);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "ctor()");
                }
            }
        }

        /// <summary>
        /// Load attributes for this connection typ to help determin xref and serialization to various encodings
        /// </summary>
        internal override void LoadProperties()
        {
            // Each call pairs a message property name with a URI parameter name, a two-letter code
            // and a default. The expiry and persistence pairs match the names that URI parsing
            // renames to timeToLive and deliveryMode. A caller using either name therefore reaches
            // the same property.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "LoadProperties");
            }

            // Message Property: priority
            LoadPropertyInfo("priority", "priority", "pr",
                            MessageDefaults.DefaultPriority, null, null);
            // Message Property: timeToLive
            LoadPropertyInfo("expiry", "timeToLive", "tl",
                            MessageDefaults.DefaultTimeToLive, null, null);

            // Message Property: deliveryMode
            LoadPropertyInfo("persistence", "deliveryMode", "dm",
                            -2, null, null);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "LoadProperties");
            }

        }


        /// <summary>
        /// Retrieve a destination from a message representation
        /// </summary>
        public override IDestination GetDestinationFromMsgRepresentation(byte[] msgForm)
        {
            ITopic retDest;
            try
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "GetDestinationFromMsgRepresentation()");
                }
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): parameter bytes:");
                    Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): " + msgForm);
                }

                // A null array is rejected with an XMSException before any decoding is tried.
                if (msgForm == null)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException),
                       "INTERNAL_INVALID_VALUE_CWSIA0361",
                       new object[] { "null", "GetDestinationFromMsgRepresentation(byte[])" }, null, this, tc, "XMS_IMPL_33");
                }

                // Decode the provided byte array representation.
                string topicName = encoding_.GetString(msgForm);
                // The topic is built through the WMQI factory-factory, so it carries that
                // connection type. With the strict encoder, bytes that are not valid UTF-8 throw
                // here and never give a garbled name. For example, the bytes of "a/b" decode to
                // "a/b" and give a topic named "a/b".
                retDest = (ITopic)XMSFactoryFactoryImpl.GetInstance(ConnectionType.WMQI).CreateTopic(topicName);

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Returns: " + retDest);
                }
                return retDest;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "GetDestinationFromMsgRepresentation()");
                }
            }
        }

        /// <summary>
        /// Convert a destination to a message representation format
        /// </summary>
        public override byte[] GetMessageRepresentationFromDest(IDestination dest, bool fullEncode)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetMessageRepresentationFromDest()");
            }

            try
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): dest = " + dest);
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullEncode = " + fullEncode);
                }

                // Only a null destination is rejected. Any other destination is encoded from its
                // Name alone, and fullEncode does not change the bytes.
                if (dest == null)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException),
                       "INTERNAL_INVALID_VALUE_CWSIA0361",
                       new object[] { "null", "IDestination" }, null, this, tc, "XMS_IMPL_32");
                }

                // Encode the topic name as UTF-8 byte array.
                byte[] fullBytes = encoding_.GetBytes(dest.Name);

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): Returning the following bytes");
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullBytes = " + fullBytes);
                }

                return fullBytes;
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): Caught exception: " + e);
                }
                // A bare throw rethrows the XMSException with its stack trace intact. Exceptions
                // of other types skip this logging and pass straight to the caller.
                throw;
            }
            finally
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exit(tc, "GetMessageRepresentationFromDest()");
                }
            }
        }
    }
}
