namespace IBM.XMS.Match.Impl
{
    using System;
    using System.Collections;
    
    using IBM.XMS.Util;

    using IBM.XMS.Match;
    using IBM.XMS.Match.Selector;

    /// <summary>
    /// Routes a message by exact value: each distinct test value keys one child matcher, so a get
    /// costs one hash lookup rather than a scan of all selectors.
    /// </summary>
    internal class EqualityMatcher : SimpleMatcher
    {

        static readonly TraceComponent tc = Tr.Register(typeof(EqualityMatcher), "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

        // Initial capacity of the children map.
        const int INITIAL_CHILDREN_CAPACITY = 8;

        // Map of the child matchers, keyed by the expected next test value.
        IDictionary children;

        /// <summary>
        /// When set, every new child is wrapped in a CacheingMatcher at this matcher's ordinal
        /// position; set it before the first put, since children created earlier stay unwrapped.
        /// </summary>
        bool cacheing;

        #region Constructors

        internal EqualityMatcher(Identifier id) : base(id) {}

        #endregion Constructors

        #region ContentMatcher reimplementations

        internal override bool IsEmpty
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IsEmpty");
                // Empty only when the base matcher holds nothing and no value-keyed child remains,
                // so a parent can drop this node once both are gone.
                bool retval = (base.IsEmpty && !this.HaveEqualityMatches);
                if (tc.EntryEnabled) Tr.Exit(tc, "IsEmpty", retval);
                return retval;
            }
        }

        #endregion ContentMatcher reimplementations

        #region Properties

        internal virtual bool Cacheing
        {
            set { this.cacheing = value; }
        }

        #endregion Properties

        #region SimpleMatcher reimplementations

        internal override void HandlePut(ISimpleTest test, IConjunction selector,
                                         MatchTarget obj, InternTable subExpr)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandlePut", new object[] { test, selector, obj, subExpr });
            object val = test.Value;
            // An equality test must carry a value to key the children map; a null value would be a
            // malformed test here, not a wildcard.
            if (val == null) {
                throw new InvalidOperationException();
            }
            this.HandleEqualityPut(val, selector, obj, subExpr);
            if (tc.EntryEnabled) Tr.Exit(tc, "HandlePut");
        }

        #endregion SimpleMatcher reimplementations

        #region Private to EqualityMatcher

        internal virtual void HandleEqualityPut(object val, IConjunction selector,
                                                MatchTarget obj, InternTable subExpr)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleEqualityPut", new object[] { val, selector, obj, subExpr });
            // Using ContentMatcher as the type is an EXTREMELY FINE POINT. It could equally
            // be IContentMatcher.
            // The point is that we can return the ContentMatcher interface in the NextMatcher method,
            // which will allow a CacheingMatcher present as the new matcher to work correctly.
            // Since ContentMatcher implements IContentMatcher, this difference won't be detected.
            // CacheingMatchers should only be used if specifically requested.
            // Bug D520754
            ContentMatcher val_child = (ContentMatcher)((children == null) ? null : children[val]);
            // NextMatcher may return the existing child, or a new one that wraps or replaces it;
            // only a different instance needs storing back into the map.
            ContentMatcher new_child = this.NextMatcher(selector, val_child);
            if (!ReferenceEquals(new_child, val_child))
            {
                if (children == null) {
                    // The map is created lazily, so matchers that never see an equality put
                    // allocate nothing.
                    children = new Hashtable(INITIAL_CHILDREN_CAPACITY);
                }
                children[val] = new_child;
            }
            // The put continues into the child even when it is reused, so the selector's remaining
            // tests are filed below this value.
            new_child.Put(selector, obj, subExpr);
            if (tc.EntryEnabled) Tr.Exit(tc, "HandleEqualityPut");
        }

        internal override void HandleGet(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleGet", new object[] { val, msg, cache, result });
            this.HandleEqualityGet(val, msg, cache, result);
            if (tc.EntryEnabled) Tr.Exit(tc, "HandleGet");
        }

        internal virtual void HandleEqualityGet(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleEqualityGet", new object[] { val, msg, cache, result });
            // With no equality puts yet, no value can match, so the lookup is skipped.
            if (children == null) {
                return;
            }
            ContentMatcher val_child = (ContentMatcher)children[val];
            if (val_child != null) {
                // A null value is passed down because this matcher has already consumed the
                // message's value at its position; the child reads its own.
                val_child.Get(null, msg, cache, result);
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "HandleEqualityGet");
        }

        internal override void HandleRemove(ISimpleTest test, IConjunction selector,
                                            MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleRemove", new object[] { test, selector, obj, subExpr });
            object val = test.Value;
            if (val == null) {
                throw new InvalidOperationException();
            }
            this.HandleEqualityRemove(val, selector, obj, subExpr, parentId);
            if (tc.EntryEnabled) Tr.Exit(tc, "HandleRemove");
        }

        // Using ContentMatcher as the new matcher type is an EXTREMELY FINE POINT. It could equally be
        // IContentMatcher, which is what NextMatcher returns.
        // The point is that we can return the ContentMatcher interface in the NextMatcher method,
        // which will allow a CacheingMatcher present as the new matcher to work correctly.
        // Since ContentMatcher implements IContentMatcher, this difference won't be detected.
        // CacheingMatchers should only be used if specifically requested.
        // Bug D520754
        internal virtual void HandleEqualityRemove(object val, IConjunction selector,
                                                   MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandleEqualityRemove", new object[] { val, selector, obj, subExpr });
            // Assumes an earlier put under the same value; if none was made, the map or the child
            // is null and this throws.
            ContentMatcher val_child = (ContentMatcher)children[val];
            ContentMatcher new_child = val_child.Remove(selector, obj, subExpr, this.ordinalPosition);
            if (new_child == null) {
                // An empty child is dropped so its value stops being looked up and IsEmpty can
                // become true.
                children.Remove(val);
            } else if (!ReferenceEquals(new_child, val_child)) {
                children[val] = new_child;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "HandleEqualityRemove");
        }

        internal virtual bool HaveEqualityMatches
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "HaveEqualityMatches");
                bool retval = ((children != null) && (children.Count != 0));
                if (tc.EntryEnabled) Tr.Exit(tc, "HaveEqualityMatches", retval);
                return retval;
            }
        }

        #endregion Private to EqualityMatcher

        #region Private to SimpleMatcher

        internal override ContentMatcher NextMatcher(IConjunction selector, ContentMatcher oldMatcher)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NextMatcher", new object[] { "selector: " + selector + ", oldMatcher: " + oldMatcher });

            ContentMatcher matcher;

            if (!this.cacheing)
            {
                matcher = base.NextMatcher(selector, oldMatcher);
            }
            else if (oldMatcher == null)
            {
                // Only a fresh child gets wrapped; an existing child was wrapped when it was
                // created, so wrapping it again would nest caches.
                matcher = new CacheingMatcher(this.ordinalPosition, base.NextMatcher(selector, null));
            }
            else
            {
                // With cacheing on, the old child is always kept as is, even if the base logic
                // would have inserted a matcher in front of it.
                matcher = oldMatcher;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "NextMatcher", matcher);
            return matcher;
        }

        #endregion Private to SimpleMatcher
    }
}
