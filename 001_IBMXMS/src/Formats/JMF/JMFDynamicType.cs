namespace IBM.XMS.Formats.JMF
{
    // A field whose type is only known at run time
    public interface JMFDynamicType : JMFFieldDef, JMFType
    {
        JMFType ExpectedType
        {
            get;
            set;
        }

        /// <summary>
        /// Schema that values of this dynamic field are expected to follow.
        /// </summary>
        JMFSchema ExpectedSchema
        {
            get;
        }
    }
}
