using System;
using System.Linq;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

using IBM.XMS.Formats.MFP;
using IBM.XMS.Impl;

namespace IBM.XMS.Formats.MFP.SIB
{
    public abstract class JsMessageFactory
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(JsMessageFactory), "XmsFormats", "amqmxmsstd.NLS.CWSIFMessages");
        private static JsMessageFactory instance_ = null;
        private static Exception createException_ = null;

        static JsMessageFactory()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "static JsMessageFactory");
            try
            {
                // Create a singleton instance of the JsMessageFactory implementation
                instance_ = (JsMessageFactory)Activator.CreateInstance(Type.GetType("IBM.XMS.Formats.MFP.SIB.JsMessageFactoryImpl"));
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.JsMessageFactory.JsMessageFactory", "XMS_MFP_3");
                Tr.Error(tc, "UNABLE_TO_CREATE_FACTORY_CWSIF0001", e);
                createException_ = e;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "static JsMessageFactory");
        }

        protected JsMessageFactory()
        {
        }

        public static JsMessageFactory Instance
        {
            get
            {
                // If creation failed, each access rethrows the same stored exception.
                if (instance_ != null) return instance_;
                else throw createException_;
            }
        }

        // Create a new XMS wrapper for an (unencapsulated) inbound message, read from offset for length bytes.
        public abstract IJsMessage CreateInboundJsMessage(byte[] rawMessage, int offset, int length);

        // Create a new XMS wrapper for an (unencapsulated) inbound message that arrived over a comms connection.
        public abstract IJsMessage CreateInboundJsMessage(byte[] rawMessage, int offset, int length, object commsConnection);

        public abstract IJsMessage RestoreJsMessage(byte[] buffer);

    }
}
