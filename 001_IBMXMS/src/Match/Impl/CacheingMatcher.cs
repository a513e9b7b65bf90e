namespace IBM.XMS.Match.Impl
{
    #region Using Directives


    using IBM.XMS.Util;
    #endregion

    /// <summary>This class merely caches the vacantChild of the
    /// parent matcher.  It has the added ability that if a search
    /// result is a CacheingSearchResult, the ContentMatcher stored in
    /// the result has its vacantChild pointer to be the cached
    /// version of vacantChild.  It has the responsibility of updating
    /// inserted objects into the appropriate place in the match
    /// tree.
    /// </summary>
    internal class CacheingMatcher : ContentMatcher
    {

        #region Private Fields

        // Tracing/NLS support
        private static readonly TraceComponent tc = Tr.Register(typeof(CacheingMatcher),
            "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

        #endregion Private Fields
        #region Constructors

        /// <summary>
        /// This constructor is invoked by the content free matcher
        /// to construct a CacheingMatcher when the residual matcher
        /// is being put into the cache
        /// </summary>
        /// <param name="ordinalPosition">The OP of the parent</param>
        /// <param name="child">The child to be set into the cache</param>
        internal CacheingMatcher (int ordinalPosition, ContentMatcher child) : base (ordinalPosition)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CacheingMatcher", "ordinalPosition: " + ordinalPosition + ",child: " + ((child == null) ? null : child.ToString()));
            // The wrapped child becomes this node's vacantChild, so every put, get and remove
            // passes straight through to it.
            vacantChild = child;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CacheingMatcher");
        }

        #endregion Constructors
        #region Matcher Methods

        /// Since this matcher is only present in the match tree for a
        /// short period of time, it is assumed that no Put methods will
        /// access this method.  This method will simply create a new
        /// child matcher
        internal override void Put(IConjunction selector, MatchTarget obj, InternTable subExpr)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Put", selector, obj, subExpr);
            // Factory may replace vacantChild with a new matcher that wraps the old one, so the
            // field must be reassigned before the put is forwarded.
            vacantChild = Factory.CreateMatcher(ordinalPosition, selector, vacantChild);
            vacantChild.Put(selector, obj, subExpr);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Put");
        }

        /// This method checks to see if the search results is a
        /// CacheingSearchResult.  If it is, the ContentMatcher stored
        /// in that object is modified to point to the cached vacantChild
        internal override void Get(object rootVal, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {


            if (tc.EntryEnabled)
                Tr.Entry(tc, "Get", rootVal, msg, cache, result);
            // A caching search records the child that was reached, so the caller can later resume
            // from it without passing through this wrapper again.
            if (result is CacheingSearchResults)
            {
                ((CacheingSearchResults)result).Matcher = vacantChild;
            }
            // Assumes a child is always present; a null vacantChild here would throw.
            vacantChild.Get(null, msg, cache, result);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Get");
        }

        /// <summary>
        /// This method removes an object from the CacheMatcher's
        /// child.  It should be noted that when an entry is inserted
        /// into the tree, the Matcher in the result set is modified
        /// to point to the new child.  In other words, the matcher's
        /// structure often changes as part of the original <code>Get</code>
        /// method;  taking this into account upon Remove is suboptimal, since
        /// the added branches need to be pruned/collapsed.  as such, rather
        /// than passing through this node, we are only concerned with branches
        /// that are off of the vacantChild.
        /// </summary>
        /// <param name="selector">The mapped selector expression</param>
        /// <param name="obj">The target object to remove</param>
        /// <param name="subExpr">The hashtable of sub-expressions that
        /// could come into play in choosing the child matcher for
        /// cacheing</param>
        /// <param name="parentId">File this node under the parent</param>
        /// <returns>This object if there are other children, or the new
        /// child the vacant child</returns>
        internal override ContentMatcher Remove (IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Remove", "selector: " + selector + ", object: " + obj);
            // The child is passed this node's ordinal position, as every ContentMatcher does when
            // it forwards a remove.
            vacantChild = vacantChild.Remove(selector, obj, subExpr, ordinalPosition);
            ContentMatcher result = this;
            // Once the child is gone this wrapper holds nothing, so it returns null and the parent
            // drops it.
            if (vacantChild == null)
                result = null;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Remove", "result: " + ((result == null) ? null : result.ToString()));
            return result;
        }

        #endregion Matcher Methods

    }
}
