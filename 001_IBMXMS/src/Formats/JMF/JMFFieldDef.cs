namespace IBM.XMS.Formats.JMF
{
    // A type that defines a field which can be accessed in a message
    public interface JMFFieldDef : JMFType
    {
        /// <summary>
        /// Index used with the JMFMessageData get and set methods for this field.
        /// </summary>
        int Accessor
        {
            get;
        }

        int Priority
        {
            get;
        }
    }
}
