namespace IBM.XMS.Match.Impl
{
    using System;

    using IBM.XMS.Util;

    /// <summary>
    /// This class represents a node in the Matching tree that
    /// determines the basic structure of how we store our selector
    /// expressions.  The MatchingEngine reads from a selector expression
    /// and builds a series of ContentMatchers that will subsequently
    /// be used to filter published subjects.
    /// </summary>
    ///
    /// This class is abstract and forms the basis for all the matching
    /// types
    internal abstract class ContentMatcher
    {

        #region Protected Fields.
        // The ordinal position of the node in the matching tree
        internal int ordinalPosition;
        // It is assumed for each category of matcher that there is a
        // child that will not match anything.  This is only used in
        // the case where on search will result in two or more branches
        // of the matcher tree being traversed
        internal ContentMatcher vacantChild;
        #endregion

        internal ContentMatcher (int ordinalPosition)
        {
            // Subclasses file their children under this position, and DifficultMatcher compares
            // test positions against it.
            this.ordinalPosition = ordinalPosition;
        }

        /// <summary>
        /// This method forms the base for the <code>ContentMatcher</code>
        /// hierarchy and is called by the subclasses when an exception is
        /// rendered
        /// </summary>
        ///
        /// <param name="selector">the mapped selector expression</param>
        /// <param name="obj">The target object to match for</param>
        /// <param name="subExpr">Table of indexes used to intern some selector</param>
        internal virtual void Put (IConjunction selector, MatchTarget obj, InternTable subExpr)
        {
            // Content that no test at this node claims goes down the vacant branch; the factory
            // may build or reuse the child there.
            vacantChild = NextMatcher(selector, vacantChild);
            vacantChild.Put(selector, obj, subExpr);

        }

        /// <summary>
        /// This method forms the base for the <code>ContentMatcher</code>
        /// hierarchy and is called by subclasses when they fall through a
        /// series of tests and cannot return a value.
        /// </summary>
        ///
        /// <param name="rootValue">Passes back the value returned from a selector
        /// expression</param>
        /// <param name="msg">A message from the MatchSpace including keywords
        /// and rootValue.</param>
        /// <param name="result">Used to store the results of matching</param>
        internal virtual void Get(object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
        {
            // A leaf with no vacant child simply contributes nothing.
            if (vacantChild != null)
            {
                vacantChild.Get (null, msg, cache, result);
            }
        }

        /// <summary>
        /// This method basically forms the base for the bulk of the matchers
        /// that will be used in a match space;  almost all of the matchers
        /// are able to simply pass the message up to their vacant child before
        /// evaulating their own content.  That way, complex matching capabilities
        /// can be changed without changing the matching engine itself.
        /// </summary>
        /// <param name="selector">selector The mapped selector expression</param>
        /// <param name="obj">The target object to remove</param>
        /// <param name="subExpr">The hashtable of sub-expressions that could
        /// come into play in choosing the child matcher for cacheing</param>
        /// <param name="parentId">This parameter is never used;  it's used
        /// by the CacheingMatcher to determine if it should make a new child</param>
        /// <return>The new child to be added to the parent or a reference to
        /// this node if more objects are still structured below this node</return>
        internal virtual ContentMatcher Remove (IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
        {
            // Removing through a node that never had a vacant child means the target was not
            // placed here, so this throws rather than returning.
            if (vacantChild == null)
            {
                throw new  InvalidOperationException ();
            }
            vacantChild = vacantChild.Remove(selector, obj, subExpr, ordinalPosition);
            // Returns the possibly-null new child rather than this node, so a plain ContentMatcher
            // disappears once its vacant branch empties.
            return vacantChild;
        }

        /// <summary>
        /// This property signifies whether or not a node has
        /// contents.
        /// </summary>
        ///
        /// <returns>True if the node has contents, false if there
        /// are no children matchers or no content</returns>
        internal virtual bool HasTests
        {
            get
            {
                // The base node always claims to have tests; subclasses narrow this so caching
                // searches can tell whether a branch holds any content.
                return true;
            }

        }

        /// <summary>
        /// This is a utility method that a selector that matches against
        /// a target will ask for a new child to match on.  This isn't
        /// implemented as a factory so that later versions can take advantage
        /// of some reuse in case a selector has already been built for something
        /// else
        /// </summary>
        ///
        /// <param name="selector">The ChainMap selector to find a matcher for</param>
        ///
        /// @see ChainMap
        internal virtual ContentMatcher NextMatcher (IConjunction selector, ContentMatcher oldMatcher)
        {
            // A new node takes this node's ordinal position, so a test can be filed below it only
            // when its identifier has a larger position.
            return Factory.CreateMatcher (ordinalPosition, selector, oldMatcher);
        }
    }
}
