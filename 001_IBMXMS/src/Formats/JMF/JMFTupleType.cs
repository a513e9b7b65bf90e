namespace IBM.XMS.Formats.JMF
{
    // A type made of an ordered list of fields
    public interface JMFTupleType : JMFType
    {
        int FieldCount
        {
            get;
        }

        /// <summary>
        /// Schema for a tuple that is boxed as a separate unit.
        /// </summary>
        JMFSchema Boxed
        {
            get;
        }

        JMFType GetField(int position);

        void AddField(JMFType newField);
    }
}
