using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
    // A part held in a model other than the native JMF one
    public interface JMFEncapsulation : JMFPart
    {
        JMFNativePart NativePart
        {
            get;
        }

        /// <summary>
        /// Needed before Encapsulate so the caller can size the frame.
        /// </summary>
        int GetEncapsulatedLength(JMFMessage message);

        JMFMessageData ContainingMessageData
        {
            get;
            set;
        }

        /// <summary>
        /// Copies this part into the native target; deep decides whether nested parts are copied
        /// too.
        /// </summary>
        void Transcribe(JMFNativePart target, bool deep);

        /// <summary>
        /// Adds the schemas this part needs to the set; duplicates are dropped by the set.
        /// </summary>
        void GetSchemata(ISet accum);

        int Encapsulate(byte[] frame, int offset, int length, JMFMessage message);

        JMFEncapsulation Copy();
    }
}
