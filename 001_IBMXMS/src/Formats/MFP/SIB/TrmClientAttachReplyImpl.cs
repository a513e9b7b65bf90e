/*
 * Exposes a first-contact TRM message as a client attach reply, with a return code and a list of
 * failure reasons kept in numbered fields of the wrapped message object.
 */
using System.Collections;

using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
    internal class TrmClientAttachReplyImpl
              : TrmFirstContactMessageImpl,
                ITrmClientAttachReply
    {
        internal TrmClientAttachReplyImpl()
            : base()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor() ");
            // A new reply gets its message type and an empty failure-reason list, so that field is
            // set before any read.
            SetMessageType(TrmFirstContactMessageType.ClientAttachReply);
            FailureReason = new ArrayList();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor() ");
        }

        /// <summary>
        /// Wraps an existing message object as it is; no fields are set.
        /// </summary>
        internal TrmClientAttachReplyImpl(JsMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(JsMsgObject) ");
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(JsMsgObject) ");
        }

        public int ReturnCode
        {
            get
            {
                return (int)jmo_.GetField(29);
            }
            set
            {
                jmo_.SetIntField(29, value);
            }
        }

        public IList FailureReason
        {
            get
            {
                // Returns a copy, so changing it leaves the message unchanged; an unset field
                // gives null.
                IList frl = (IList)jmo_.GetField(30);
                if (frl != null)
                    return new ArrayList(frl);
                else
                    return null;
            }
            set
            {
                // Stores a copy of value; a null value makes the ArrayList constructor throw
                // ArgumentNullException.
                IList frl = new ArrayList(value);
                jmo_.SetField(30, frl);
            }
        }

        private static readonly TraceComponent tc = Tr.Register(
                   typeof(TrmClientAttachReplyImpl),
                   "XmsFormats",
                   "amqmxmsstd.NLS.CWSIFMessages");
    }
}
