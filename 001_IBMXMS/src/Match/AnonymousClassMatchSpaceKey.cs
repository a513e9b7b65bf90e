/*
 * A match space key that answers null for every identifier lookup.
 */
namespace IBM.XMS.Match
{
    internal class AnonymousClassMatchSpaceKey:IMatchSpaceKey
    {
        public virtual object GetIdentifierValue(Identifier id, bool ignoreType)
        {
            return null;
        }
    }
}
