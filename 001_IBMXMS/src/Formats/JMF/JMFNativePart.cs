namespace IBM.XMS.Formats.JMF
{
    // A part held in the native JMF model
    public interface JMFNativePart : JMFPart, JMFMessageData
    {
        JMFSchema EncodingSchema
        {
            get;
        }

        /// <summary>
        /// Creates a part that lives inside this message and follows the given schema.
        /// </summary>
        JMFNativePart NewNativePart(JMFSchema schema);

        JMFList CreateBoxList(int accessor, object value);

        JMFList CreateTupleBox(int accessor, object value);
    }
}
