/*
 * Abstract base for messages stored in a JsMsgObject; setting Jmo points that object back at this
 * message, which calls UpdateDataFields before encoding, sizing and copying, and ClearPartCaches
 * before copying; both do nothing unless overridden.
 */
using IBM.XMS.Util;
using System.Collections;

namespace IBM.XMS.Formats.MFP.SIB
{
    internal abstract class MessageImpl
    {
        protected JsMsgObject jmo_;
        protected JsMsgObject Jmo
        {
            get { return jmo_; }
            set
            {
                jmo_ = value;
                jmo_.Message = this;
            }
        }

        protected internal virtual void UpdateDataFields()
        {
            // Override
        }

        protected internal virtual void ClearPartCaches()
        {
            // Override
        }

        protected virtual int GuessApproxLength
        {
            get
            {
                return 0;
            }
        }

        internal static IList EmptyList_ = new ArrayList();
    }
}
