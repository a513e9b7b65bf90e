/*
 * Cases are added in order with AddCase and read back by position up to CaseCount. A boxed schema
 * and box accessors are also exposed.
 */
namespace IBM.XMS.Formats.JMF
{
    // A type that holds one of several cases
    public interface JMFVariantType : JMFFieldDef, JMFType
    {
        int CaseCount
        {
            get;
        }

        bool IsOptionalData();

        JMFType GetCase(int position);

        void AddCase(JMFType newCase);

        JMFSchema Boxed
        {
            get;
        }

        int GetBoxAccessor(JMFSchema schema);

        int BoxAccessor
        {
            get;
        }
    }
}
