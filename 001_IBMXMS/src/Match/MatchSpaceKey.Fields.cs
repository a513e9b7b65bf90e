/*
 * Shares one key whose lookups yield null, used when selectors are evaluated without a message.
 */
namespace IBM.XMS.Match
{
    internal struct MatchSpaceKey_Fields
    {
        public static readonly IMatchSpaceKey DUMMY = new AnonymousClassMatchSpaceKey();
    }
}
