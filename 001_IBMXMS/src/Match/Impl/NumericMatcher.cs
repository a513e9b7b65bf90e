using System;

namespace IBM.XMS.Match.Impl
{
    /// <summary>
    /// Matcher for a numeric identifier. Equality tests are handled as by EqualityMatcher; range
    /// tests (over CheapRangeTable) come with the selector engine (V6 issue).
    /// </summary>
    internal class NumericMatcher : EqualityMatcher
    {
        internal NumericMatcher(Identifier id) : base(id) {}
    }
}
