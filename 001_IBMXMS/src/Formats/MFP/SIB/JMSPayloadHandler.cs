/*
 * Handles JMS payloads: the message type is fixed at JMS, and the subtype is JmsModelGenerator's
 * body type for the constructor's format, narrowed to a byte.
 */
using System;
using IBM.XMS.Util;
using IBM.XMS.Impl;

using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Formats.MFP.SIB
{
    class JMSPayloadHandler : PayloadHandler
    {
        override internal MessageType MessageType
        {
            get
            {
                return MFP.MessageType.JMS;
            }
        }

        override internal int Subtype
        {
            get
            {
                return (byte)JmsModelGenerator.GetBodyType(format);
            }
        }

        internal JMSPayloadHandler(JsApiMessageImpl msg, String format) : base(msg, format) { }
    }
}
