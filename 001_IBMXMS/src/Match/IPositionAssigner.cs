/*
 * Passed to IResolver.Resolve; assigns a position to an Identifier.
 */
namespace IBM.XMS.Match
{
public interface IPositionAssigner
{
	void Assign(Identifier id);
}
}
