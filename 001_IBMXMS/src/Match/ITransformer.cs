/*
 * Declares three rewrites of an ISelector tree: DNF, grouping into an IConjunction array, and
 * resolution through a resolver and a position assigner.
 */
namespace IBM.XMS.Match
{
    public interface ITransformer
    {
        ISelector DNF(ISelector tree);

        IConjunction[] OrganizeTests(ISelector tree);

        ISelector Resolve(ISelector tree,
                          IResolver resolver,
                          IPositionAssigner positionAssigner);
    }
}
