/*
 * Resolves an Identifier to a selector, given a position assigner.
 */
namespace IBM.XMS.Match
{
public interface IResolver
{
    ISelector Resolve(Identifier id, IPositionAssigner positionAssigner);
}
}
