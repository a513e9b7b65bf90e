/*
 * Extends EqualityMatcher so that a numeric identifier serves two kinds of simple test at once. A
 * test that carries a Value goes to the inherited equality handling. Any other test is treated as
 * a range and is the key of an entry in ranges_, whose child matcher holds the rest of each
 * conjunction. Put, Get and Remove all take this same split, so a range entry lives exactly as
 * long as its child holds something.
 */
using System;

namespace IBM.XMS.Match.Impl
{
    /// <summary>
    /// Matcher for a numeric identifier. Equality tests are handled as by EqualityMatcher; range
    /// tests (a bound below, above or both) are kept in a CheapRangeTable.
    /// </summary>
    internal class NumericMatcher : EqualityMatcher
    {
        private CheapRangeTable ranges_ = new CheapRangeTable();

        internal NumericMatcher(Identifier id) : base(id) {}

        internal override bool IsEmpty
        {
            // The matcher counts as empty only when both the equality part and the range table are
            // empty.
            get { return base.IsEmpty && ranges_.IsEmpty; }
        }

        internal override void HandlePut(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr)
        {
            // A test with a Value is an equality test; any other test is a range, and the test
            // itself is the key in ranges_.
            if (test.Value != null)
            {
                HandleEqualityPut(test.Value, selector, obj, subExpr);
                return;
            }
            ContentMatcher child = (ContentMatcher)ranges_.GetExact(test);
            // NextMatcher may return the same child or a different matcher. The entry is inserted
            // when absent and replaced only when the reference changed, so an unchanged child
            // causes no table write.
            ContentMatcher next = NextMatcher(selector, child);
            if (child == null)
                ranges_.Insert(test, next);
            else if (!ReferenceEquals(next, child))
                ranges_.Replace(test, next);
            next.Put(selector, obj, subExpr);
        }

        internal override void HandleGet(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            // Only non-boolean value types can satisfy a numeric test, so a string, a bool or a
            // null value matches nothing here.
            if (!(val is ValueType) || val is bool)
                return;
            HandleEqualityGet(val, msg, cache, result);
            // Each range that contains the value passes its child a null value, so the child reads
            // its own identifier from the message.
            foreach (ContentMatcher child in ranges_.Find((ValueType)val))
                child.Get(null, msg, cache, result);
        }

        internal override void HandleRemove(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (test.Value != null)
            {
                HandleEqualityRemove(test.Value, selector, obj, subExpr, parentId);
                return;
            }
            ContentMatcher child = (ContentMatcher)ranges_.GetExact(test);
            if (child == null)
                throw new InvalidOperationException();
            // This matcher's ordinal position is passed as the parent id. A null result means the
            // child became empty, so its range entry is dropped.
            ContentMatcher next = child.Remove(selector, obj, subExpr, ordinalPosition);
            if (next == null)
                ranges_.Remove(test);
            else if (!ReferenceEquals(next, child))
                ranges_.Replace(test, next);
        }
    }
}
