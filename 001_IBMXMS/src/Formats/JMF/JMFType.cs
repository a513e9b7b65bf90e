/*
 * Each node links upward through Parent and sits among its siblings at SiblingPosition. A node
 * also carries a feature name, an association object, and DMF and referenceable flags.
 */
namespace IBM.XMS.Formats.JMF
{
    // A node in a JMF type tree
    public interface JMFType
    {
        string FeatureName
        {
            get;
            set;
        }

        bool Referenceable
        {
            get;
            set;
        }

        JMFType Parent
        {
            get;
        }

        int SiblingPosition
        {
            get;
        }

        object Association
        {
            get;
            set;
        }

        bool IsDMF
        {
            get;
            set;
        }

        void SetPriority(int NewPriority);

        void UpdateAssociations(JMFType type);
    }
}
