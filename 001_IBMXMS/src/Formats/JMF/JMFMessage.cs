/*
 * Adds whole-message operations to a native part: reporting schemata, encoding version and change
 * state, measuring the encoded length, and writing JMF or DMF bytes.
 */
namespace IBM.XMS.Formats.JMF
{
    // A complete message that can be encoded to a byte frame
    public interface JMFMessage : JMFNativePart, JMFPart, JMFMessageData
    {
        short JMFEncodingVersion
        {
            get;
        }

        JMFSchema[] Schemata
        {
            get;
        }

        int OriginalFrame
        {
            get;
        }

        bool IsChanged
        {
            get;
        }

        bool ATypicalChanges
        {
            get;
        }

        int EncodedLength
        {
            get;
        }

        int DMFEncodedLength
        {
            get;
        }

        int ToByteArray(byte[] buffer, int offset, int length);

        int ToDMFByteArray(byte[] buffer, int offset, int length);

        /// <summary>
        /// Unlike the overload that fills a caller's buffer at an offset, this overload returns a
        /// new array.
        /// </summary>
        byte[] ToByteArray(int length);

        JMFMessage Copy();
    }
}
