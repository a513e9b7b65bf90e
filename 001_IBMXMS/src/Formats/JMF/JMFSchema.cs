/*
 * Describes one message layout: a root type tree, a long ID and an object LongID, a name, and a
 * count of accessors. Accessors map to path names and field definitions.
 */
namespace IBM.XMS.Formats.JMF
{
    // Describes the layout of a message
    public interface JMFSchema
    {
        bool IsDMF
        {
            get;
        }

        int AccessorCount
        {
            get;
        }

        JMFType JMFType
        {
            get;
        }

        long ID
        {
            get;
        }

        object LongID
        {
            get;
        }

        string Name
        {
            get;
        }

        byte[] ToByteArray();

        int GetAccessor(string name);

        /// <summary>
        /// Resolves a named case within the variant field at the given accessor.
        /// </summary>
        int GetCaseIndex(int accessor, string name);

        string GetPathName(int accessor);

        string GetPathName(JMFType type);

        JMFFieldDef GetFieldDef(int accessor);
    }
}
