namespace IBM.XMS.Formats.JMF
{
    // A type whose items may occur several times
    public interface JMFRepeatedType : JMFType
    {
        /// <summary>
        /// Limits on how often items may occur; SetBounds sets both together.
        /// </summary>
        int MinOccurs
        {
            get;
        }

        int MaxOccurs
        {
            get;
        }

        JMFType ItemType
        {
            get;
            set;
        }

        void SetBounds(int minOccurs, int maxOccurs);
    }
}
