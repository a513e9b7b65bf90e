namespace IBM.XMS.Formats.JMF
{
    // A part of a message described by a schema
    public interface JMFPart
    {
        JMFSchema JMFSchema
        {
            get;
        }

        /// <summary>
        /// One of the MODEL_ID constants in JMFPart_Fields.
        /// </summary>
        int ModelID
        {
            get;
        }
    }

    // Model ids of the known part models
    public struct JMFPart_Fields
    {
        /// <summary>
        /// Zero is the native model; other ids go through an encapsulation manager.
        /// </summary>
        public const int MODEL_ID_JMF = 0;
        public const int MODEL_ID_GENERIC_SDO = 1;
    }
}
