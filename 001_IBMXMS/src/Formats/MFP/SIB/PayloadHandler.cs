/*
 * Base for handlers pairing a JsApiMessageImpl with a format string and reporting a message type
 * and subtype; the factory ignores the format's value and always returns a JMSPayloadHandler.
 */
using IBM.XMS.Util;
using System;

namespace IBM.XMS.Formats.MFP.SIB
{
    internal abstract class PayloadHandler
    {
        protected internal String format;
        protected internal JsApiMessageImpl jsMsg;

        internal PayloadHandler(JsApiMessageImpl msg, String format)
        {
            this.jsMsg = msg;
            this.format = format;
        }

        internal abstract MessageType MessageType { get; }
        internal abstract int Subtype { get; }

        internal static PayloadHandler CreatePayloadHandler(JsApiMessageImpl msg, String format)
        {
            return new JMSPayloadHandler(msg, format);
        }
    }
}
