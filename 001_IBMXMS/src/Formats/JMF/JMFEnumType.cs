namespace IBM.XMS.Formats.JMF
{
    // A field holding one of a fixed set of enumerators
    public interface JMFEnumType : JMFFieldDef, JMFType
    {
        string[] Enumerators
        {
            get;
            set;
        }

        /// <summary>
        /// Kept separately from the Enumerators array, so keep the two in step.
        /// </summary>
        int EnumeratorCount
        {
            get;
            set;
        }
    }
}
