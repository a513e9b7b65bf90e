namespace IBM.XMS.Match.Impl
{
    #region Using Directives

    using System;

    using IBM.XMS.Util;
    #endregion

    /// <summary>This is a matcher implementation that handles boolean values
    /// </summary>
    internal sealed class BooleanMatcher : SimpleMatcher
    {

        #region Private Fields

        // Tracing/NLS support
        private static TraceComponent tc = Tr.Register(typeof (BooleanMatcher),
                                                      "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

        /// <summary>
        /// Child matcher for subscriptions whose test on this identifier is TRUE; null until the
        /// first such put and again after its last removal.
        /// </summary>
        private ContentMatcher trueChild;
        /// <summary>
        /// Child matcher for FALSE tests, kept apart from the TRUE child so a message value walks
        /// only one of the two branches.
        /// </summary>
        private ContentMatcher falseChild;

        #endregion

        static BooleanMatcher()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "Source info:  @(#) 1.4 clients/dotnetclient/src/code/Match/Impl/BooleanMatcher.cs, netClient, nn00");
        }

        #region Constructor

        /// <summary>
        ///   Creates a BooleanMatcher
        /// </summary>
        /// 
        /// <param name="id">The identifier to use to identify this node
        /// during evaluation of selector expressions</param>
        public BooleanMatcher (Identifier id) : base (id)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "BooleanMatcher", "id: " + id);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "BooleanMatcher");
        }

        #endregion Constructor

        #region Public Methods-Properties

        /// <summary>
        /// Is the matcher node empty?
        /// </summary>
        internal override bool IsEmpty
        {
            get
            {
                // Empty only when the base content and both branches are gone, so a parent can
                // prune this node only after the last TRUE and FALSE subscription is removed.
                return base.IsEmpty && trueChild == null && falseChild == null;
            }
        }

        #endregion Public Methods-Properties

        #region Matcher Methods

        /// <summary>
        ///   Place an object into this SimpleMatcher
        /// </summary>
        /// 
        /// <param name="test">The <code>SimpleTest</code> that
        /// applies to this node</param>
        /// <param name="selector">The selector expression that
        /// contains this simple test</param>
        /// <param name="obj">The object (subscription or message
        /// selector) to add to a node in the match space</param>
        /// 
        /// <exception cref="InvalidOperationException">If
        /// <code>test</code> is not a boolean value</exception>
        internal override void HandlePut(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "HandlePut", test, selector, obj, subExpr);
            ContentMatcher child;
            // Only TRUE and FALSE tests can reach a boolean node; any other kind falls through to
            // the exception below.
            if (test.Kind == SimpleTestConstants.ID)
            {
                // NextMatcher may return a new or different matcher, so the field must take the
                // returned child rather than keep the old reference.
                child = trueChild = NextMatcher(selector, trueChild);
            }
            else if (test.Kind == SimpleTestConstants.NOTID)
            {
                child = falseChild = NextMatcher(selector, falseChild);
            }
            else
            {
                throw new InvalidOperationException ();
            }
            // The subscription is filed below the chosen branch, not on this node itself.
            child.Put(selector, obj, subExpr);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "HandlePut");
        }

        /// <summary>
        ///   Find all target objects in this matcher for a given
        ///   value
        /// </summary>
        /// 
        /// <param name="val">The value to search for</param>
        /// <param name="cache">A cache of previous evaluations</param>
        /// <param name="result">The result object to which
        /// to add any targets</param>
        internal override void HandleGet(object val, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "HandleGet", "value: " + ((val == null) ? null : val.ToString()) + ",msg: " + ((msg == null) ? null :
                    msg.ToString()) + ", result: " + ((result == null) ? null : result.ToString()));
            // A missing or non-boolean value matches neither branch, so neither child is searched.
            if (!(val is System.Boolean)) return;
            if (((bool)val))
            {
                if (trueChild != null)
                    trueChild.Get(null, msg, cache, result);
            }
            else
            {
                if (falseChild != null)
                    falseChild.Get(null, msg, cache, result);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "HandleGet");
        }

        /// <summary>
        ///   Delete conjunction and object from simple test node
        /// </summary>
        /// 
        /// <param name="test">the test for this node</param>
        /// <param name="selector">the mapped selector expression</param>
        /// <param name="obj">The subscription to be deleted</param>
        /// <param name="parentId">The ordinal position of the parent
        /// matcher</param>
        internal override void HandleRemove(ISimpleTest test, IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "HandleRemove", "test: " + test + ",selector: " + selector + ", object: " + obj);
            if (test.Kind == SimpleTestConstants.ID)
            {
                // Assumes a prior put created this branch; removing with no TRUE child would
                // dereference null. Remove may return null, which clears the branch and lets
                // IsEmpty become true.
                trueChild = trueChild.Remove(selector, obj, subExpr, ordinalPosition);
            }
            else if (test.Kind == SimpleTestConstants.NOTID)
            {
                // Same rule as the TRUE branch: the field takes whatever Remove returns, possibly
                // null.
                falseChild = falseChild.Remove(selector, obj, subExpr, ordinalPosition);
            }
            else
            {
                throw new InvalidOperationException ();
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "HandleRemove");
        }

        #endregion Matcher Methods
    }
}
