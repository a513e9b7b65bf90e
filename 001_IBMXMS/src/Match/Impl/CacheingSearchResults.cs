namespace IBM.XMS.Match.Impl
{

    #region Using Directives

    using System;
    using System.Collections;

    using IBM.XMS.Util;
    #endregion

    /// <summary>This is a search results that caches a given
    /// ContentMatcher.  Since this class does not know what to do
    /// with the ContentMatcher, it throws that responsibility to the
    /// searchResult that it delegates to.
    /// </summary>
    internal class CacheingSearchResults : ISearchResults
    {

        #region Private Fields

        // Tracing/NLS support
        private static TraceComponent tc = null;

        /// <summary>
        /// Delegate that receives the matched objects; it may be null, and then matches are
        /// dropped.
        /// </summary>
        private ISearchResults searchResults;
        //  The content matchers form a tree structure.  To traverse the children
        //  of a particular matcher, it is just a matter or asking its next matchers
        //  to perform to the same action
        private ArrayList wildMatchers;
        /// <summary>
        /// Becomes true once any recorded matcher reports HasTests; it is never reset to false
        /// here.
        /// </summary>
        internal bool hasContent;

        #endregion

        static CacheingSearchResults()
        {
            // Tracing/NLS support
            tc = Tr.Register(typeof(CacheingSearchResults),
                "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "Source info: @(#) 1.4 clients/dotnetclient/src/code/Match/Impl/CacheingSearchResults.cs, netClient, nn00");
        }

        #region Constructors

        /// <summary>
        /// Constructs a CacheingSearchResults using a given SearchResults
        /// object
        /// </summary>
        /// <param name="searchResults">A <code>SearchResults</code> object to
        /// which we delegate invocation to</param>
        internal CacheingSearchResults (ISearchResults searchResults)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CacheingMatcher", "delegate: " + ((searchResults == null) ? null : searchResults.ToString()));
            this.searchResults = searchResults;
            this.wildMatchers = new ArrayList ();
            if (tc.EntryEnabled)
                Tr.Exit(tc, "CacheingSearchResults");
        }

        #endregion

        #region Utility Methods

        #region Public
        /// <summary>
        /// Sets the matcher to be cached.  Since the cacheingSearchResult
        /// can handle multiple matchers, each matcher is added to an ArrayList.
        /// In this implementation, we should never see more than two matchers
        /// added to this search result.
        /// </summary>
        internal virtual ContentMatcher Matcher
        {
            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "setMatcher", "matcher: " + ((value == null) ? null : value.ToString())
                        + ", hasContent: " + hasContent);
                // Each set appends to the list and never replaces, so reading Matchers returns
                // every matcher recorded during the search, in the order they were set.
                wildMatchers.Add(value);
                // The |= keeps the flag true once any matcher with tests has been seen. A null
                // value would be added to the list and then throw here.
                hasContent |= ((ContentMatcher)value).HasTests;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "setMatcher");
            }
        }

        internal virtual ContentMatcher[] Matchers
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "getMatchers");
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "getMatchers");
                // Copies the list into a new array, so callers cannot change the recorded list.
                return (ContentMatcher[])wildMatchers.ToArray(typeof(ContentMatcher));
            }
        }

        public virtual void AddObjects(IList[] objects)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddObjects", "objects: " + ((objects == null) ? null : objects.ToString()));
            // Objects are forwarded only when a delegate exists; otherwise they are silently
            // ignored.
            if (searchResults != null)
            {
                searchResults.AddObjects(objects);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddObjects");
        }

        /// <summary>
        /// ProvideCacheable simply returns null since a cacheing
        /// resultset cannot autonomously provide the cached object.
        /// </summary>
        public virtual Object ProvideCacheable(Object key) {
            if(tc.DebugEnabled) Tr.Debug(tc, "ProvideCacheable", key);

            return null;
        }

        /// <summary>
        /// AcceptCacheable simply returns false since a cacheing
        /// resultset cannot autonomously provide the cached object.
        /// </summary>
        public virtual Boolean AcceptCacheable(Object cached) {
            if(tc.DebugEnabled) Tr.Debug(tc, "AcceptCacheable", cached);

            return false;
        }

        /// <summary>
        /// A filler method --- never invoked in this context.
        /// </summary>
        public virtual void Reset() { }

        #endregion
        #endregion
    }
}
