namespace IBM.XMS.Match.Impl
{
    using System;
    using IBM.XMS.Match;
    using IBM.XMS.Util;

    /// <summary>
    /// Static-only helper that picks or reuses the matcher for the next position in the matcher
    /// tree.
    /// </summary>
    internal sealed class Factory
    {
        static readonly TraceComponent tc = Tr.Register(typeof(Factory), "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

        private Factory() {}

        /// <summary>
        /// The identifier type codes (SelectorConstants) that pick the kind of matcher: a topic
        /// identifier goes to the StringMatcher, which tells topics from plain strings.
        /// </summary>
        private static class ValueType
        {
            internal const int BOOLEAN = SelectorConstants.BOOLEAN;
            internal const int LITERAL = SelectorConstants.OBJECT;
            internal const int NULL = SelectorConstants.UNKNOWN;
            internal const int NULLSTRING = SelectorConstants.TOPIC;
            internal const int STRING = SelectorConstants.STRING;
        }

        /// <param name="oldMatcher">
        /// If lastOrdinalPosition was never referenced (sometimes true for
        /// anonymous plates), cacheMatcher must be non-null, and will be
        /// recycled if possible. We need to recycle it if possible to avoid
        /// extra object allocation; MatchSpaceImpl.addPlate builds a minimal plate,
        /// but doesn't do full matching to see if it can recycle an old
        /// anonymous plate, and sometimes none of the old nodes are recyclable.
        /// Since lastOrdinalPosition was not referenced by the plate,
        /// the existing oldMatcher *must* advance to a matcher with higher
        /// ordinal position.
        /// </param>
        internal static ContentMatcher CreateMatcher(int lastOrdinalPosition,
                                                     IConjunction selector,
                                                     ContentMatcher oldMatcher)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateMatcher", new object[] { "lastOrdinalPosition: " + lastOrdinalPosition + ", selector: " + selector + ", oldmatcher: " + oldMatcher });

            // A reused matcher must not sit behind positions already handled, or tests would be
            // checked out of order.
            if ((oldMatcher != null) && (oldMatcher.ordinalPosition < lastOrdinalPosition))
            {
                // Internal consistency for this method requires that the position of any
                // existing matcher be at least as big as the amount of work already done.
                throw new InvalidOperationException();
            }

            if (selector != null)
            {
                // Tests are scanned in selector order; the first one either reuses oldMatcher,
                // when it falls at or after that matcher's position, or starts a new matcher ahead
                // of it, when it comes after lastOrdinalPosition.
                for (int i = 0; i < selector.SimpleTests.Length; i++)
                {
                    int thisOrdinalPosition = selector.SimpleTests[i].Identifier.OrdinalPosition;
                    if ((oldMatcher != null) && (thisOrdinalPosition >= oldMatcher.ordinalPosition))
                    {
                        // if oldMatcher could be reused, reuse it.
                        if (tc.DebugEnabled && oldMatcher != null) Tr.Debug(tc, "CreateMatcher", new object[] { "Reusing " + oldMatcher.GetType().FullName + " for position: " + lastOrdinalPosition + "; next test is at: " + thisOrdinalPosition });
                        if (tc.EntryEnabled) Tr.Exit(tc, "CreateMatcher");
                        return oldMatcher;
                    }
                    else if (thisOrdinalPosition > lastOrdinalPosition)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "CreateMatcher", new object[] { "Creating new matcher at position " + thisOrdinalPosition });
                        if (tc.EntryEnabled) Tr.Exit(tc, "CreateMatcher");
                        // We're adding a new test prior to any existing tests.
                        return CreateMatcher(selector.SimpleTests[i], oldMatcher);
                    }
                }
            }

            // No test is left after lastOrdinalPosition, so an old DifficultMatcher is reused
            // rather than wrapped in another.
            if (oldMatcher is DifficultMatcher)
            {
                // We require a cache tag here because if we can't identify
                // existing difficult matchers, they'll be allocated for
                // every put, when there are anonymous plates.
                if (tc.DebugEnabled && oldMatcher != null) Tr.Debug(tc, "CreateMatcher", new object[] { "Reusing old DifficultMatcher with position: " + oldMatcher.ordinalPosition + " for position " + lastOrdinalPosition });
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateMatcher");
                return oldMatcher;
            }

            // All tests at this level have been handled already, so now we need a
            // position-passing node to connect the work we've done to the next level
            // At this point, the new node will have either a vacuous or a simple test for MatchTarget as its next
            // child matcher.
            DifficultMatcher matcher = new DifficultMatcher(lastOrdinalPosition);
            if (tc.DebugEnabled)
            {
                if (oldMatcher != null) {
                    Tr.Debug(tc, "CreateMatcher", new object[] { "New DifficultMatcher at position " + lastOrdinalPosition + " with successor " + oldMatcher.GetType().FullName + " at position " + oldMatcher.ordinalPosition });
                } else {
                    Tr.Debug(tc, "CreateMatcher", new object[] { "New DifficultMatcher at position " + lastOrdinalPosition + " with null successor." });
                }
            }

            // Selectors that set no value for this position continue down vacantChild, so the old
            // subtree stays reachable.
            matcher.vacantChild = oldMatcher;

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateMatcher");
            return matcher;
        }

        private static ContentMatcher CreateMatcher(ISimpleTest test, ContentMatcher oldMatcher)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateMatcher", new object[] { "test: " + test + ", oldmatcher: " + oldMatcher });

            Identifier ident = test.Identifier;
            ContentMatcher matcher;
            // The matcher kind follows the identifier's type; any type not listed, numeric or
            // otherwise, gets a NumericMatcher.
            switch (ident.Type)
            {
                case ValueType.BOOLEAN:
                    if (tc.DebugEnabled && ident != null) Tr.Debug(tc, "CreateMatcher", new object[] { "New BooleanMatcher for id " + ident.Name });
                    matcher = new BooleanMatcher(ident);
                    break;
                case ValueType.LITERAL:
                case ValueType.NULL:
                    if (tc.DebugEnabled && ident != null) Tr.Debug(tc, "CreateMatcher", new object[] { "New EqualityMatcher for id " + ident.Name });
                    matcher = new EqualityMatcher(ident);
                    break;
                case ValueType.NULLSTRING:
                case ValueType.STRING:
                    if (tc.DebugEnabled && ident != null) Tr.Debug(tc, "CreateMatcher", new object[] { "New StringMatcher for id " + ident.Name });
                    matcher = new StringMatcher(ident);
                    break;
                default:
                    if (tc.DebugEnabled && ident != null) Tr.Debug(tc, "CreateMatcher", new object[] { "New NumericMatcher for id " + ident.Name });
                    matcher = new NumericMatcher(ident);
                    break;
            }

            // The old matcher becomes the path for selectors with no test at this new position.
            matcher.vacantChild = oldMatcher;

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateMatcher");
            return matcher;
        }

        // Try to find the test at a given position in the selector.
        // If none is found (wildcarding), return null.
        internal static ISimpleTest FindTest(int ordinalPosition, IConjunction selector)
        {
            if (selector == null) { return null; }
            for (int j = 0; j < selector.SimpleTests.Length; j++)
            {
                ISimpleTest simpleTest = selector.SimpleTests[j];
                // The first test at the position wins; later ones at the same position are not
                // looked at.
                if (simpleTest.Identifier.OrdinalPosition == ordinalPosition) { return simpleTest; }
            }
            return null;
        }
    }
}
