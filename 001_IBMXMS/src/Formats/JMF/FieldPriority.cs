namespace IBM.XMS.Formats.JMF
{
    // Priority given to a field definition
    public enum FieldPriority
    {
        /// <summary>
        /// Default is 2, which leaves room for lower values.
        /// </summary>
        Default = 2,
    }
}
