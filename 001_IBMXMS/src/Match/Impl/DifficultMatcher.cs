namespace IBM.XMS.Match.Impl
{

    #region Using Directives

    using System;
    using System.Collections;
    using IBM.XMS.Util;
    using IBM.XMS.Match.Selector;

    #endregion

    /// <summary>This is the class used for matching against simple
    /// boolean and arithmetic expressions.  Consider the expressions a-b=0
    /// and a*2-b/6=0.  These expressions are not as simple as testing
    /// whether or not a value corresponds to a particular range, for example
    /// so we create a tree of them and they all conform to a root node.</summary>
    ///
    /// /// The root of our tree is a selector expression
    internal sealed class DifficultMatcher : ContentMatcher
    {
        // Tracing/NLS support
        private static readonly TraceComponent tc = Tr.Register(typeof (DifficultMatcher),
            "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

        // The initial size of the MatchTargetTypeList.  Note that we do note really 
        // know how big this vector could actually be.
        private const int INIT_MTTL_SIZE = 0;

        /// <summary>
        /// Static and shared across instances; each put that interns a residual overwrites it with
        /// that intern table's current count.
        /// </summary>
        public static int totalDifficultEntries = 0;

        /// The roots vector stores all the roots of the trees that
        /// are children of this matcher.  The ith entry of the roots
        /// vector will be the root of the tree whose objects containing
        /// the object at location i in objs
        internal IList roots;

        /// The MatchTargetTypeList (SELs and Subscription etc.) at the at location i
        /// in the objects vector correspond to the root node stored at the ith
        /// location in the roots vector.
        internal IList objs;

        /// In SIB integer "filtering selectors" always match, store these
        /// in a MatchTargetTypeList.
        internal MatchTargetTypeList alwaysMatch;

        public DifficultMatcher (int pid) : base (pid)
        {


            if (tc.EntryEnabled)
                Tr.Entry(tc, "DifficultMatcher", "pid", pid);
            // roots and objs are parallel lists: entry i in objs holds the targets whose residual
            // expression is roots[i]. Any add or remove must touch both at the same index.
            roots = new ArrayList (2);
            objs = new ArrayList (2);
            alwaysMatch = new MatchTargetTypeList ();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "DifficultMatcher");
        }

        /// <summary>
        /// Append a "difficult matcher" node to the selector processing.
        /// </summary>
        internal override void Put (IConjunction selector, MatchTarget obj, InternTable subExpr)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Put", selector, obj, subExpr);
            // A selector is stored here only when no simple test remains for deeper matchers;
            // otherwise it continues down the vacant branch.
            if (selector == null || NoEligibleTests (selector))
            {
                ISelector root = selector == null ? null : selector.Residual;
                MatchTargetTypeList types;
                if (root == null)
                {
                    // No residual expression: the selector always matches
                    types = alwaysMatch;
                }
                else
                {
                    // Cache our reference to the root expression (i.e. "a*2-b/8=0").
                    // Save the identity of this Selector so that we can cleanly
                    // restore the total count on Unintern (below).
                    root = root.Intern (subExpr);
                    totalDifficultEntries = subExpr.Count;
                    int index = roots.IndexOf (root);
                    if (index == -1)
                    {
                        types = new MatchTargetTypeList ();
                        objs.Add (types);
                        roots.Add (root);
                    }
                    else
                    {
                        types = (MatchTargetTypeList)objs[index];
                    }
                }
                // Register "this" MatchTarget (S)
                types.AddTarget (obj);
            }
            else
            {
                base.Put (selector, obj, subExpr);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Put");
        }

        /// Test whether this node has already processed this conjunction.
        /// This is accomplished by comparing the selector's least-significant
        /// tests against our DifficultMatcher's position in the tree.  The
        /// selector will have as many tests as we need to process it, so
        /// we should have to look past just one (any?) element in the list.
        ///
        /// @parm selector the selector object/map to examine
        /// @return true if we are ready for this selector, false if not
        ///
        /// @see SimpleTest
        /// @see CheapRangeTable
        /// @see ChainMap
        private bool NoEligibleTests (IConjunction selector)
        {
            ISimpleTest[] tests = selector.SimpleTests;
            for (int i = 0; i < tests.Length; i++)
            {
                // A test whose identifier lies deeper than this node still has a matcher to visit,
                // so the selector is not yet eligible here. An empty test array counts as
                // eligible.
                if (tests[i].Identifier.OrdinalPosition > ordinalPosition)
                {
                    return false;
                }
            }
            return true;
        }

        /// When a request to match the current state of the MatchSpace is
        /// submitted, this method is called to determine any subscriptions
        /// that might be satisfied against the provided value(s).
        ///
        /// @parm rootVal the value of a selector, if any
        /// @parm msg a message from the MatchSpace including keywords and rootValue.
        /// @parm cache an IEvalCache supplied by the MatchSpace.
        /// @parm result a SearchResults that can hold a list of stored subscriptions.
        internal override void Get(object rootVal, IMatchSpaceKey msg, IEvalCache cache,
            ISearchResults result)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Get", "msg: " + ((msg == null) ? null : msg.ToString())
                    + ", result: " + ((result == null) ? null : result.ToString()));

            IList[] mtl = alwaysMatch.lists;
            // Always-match targets are added for every message, even a null one, before any
            // residual is evaluated.
            if (mtl.Length != 0)
                result.AddObjects (mtl);

            if (msg != null)
            {
                // Iterate over the entire set of roots, matching against subjects
                for (int ii = roots.Count, index = 0; index < ii; index++)
                {
                    // A residual that evaluates to null, such as one with a missing property, does
                    // not match; only an exact true adds its targets.
                    object currentValue = Matching.Evaluator.Eval ((ISelector)roots[index], msg, cache, false);
                    if (currentValue != null && (bool)currentValue == true)
                    {
                        mtl = ((MatchTargetTypeList)objs[index]).lists;
                        if (mtl.Length != 0)
                            result.AddObjects (mtl);
                    }
                }
            }
            // Deeper subscriptions on the vacant branch are searched after this node's own
            // targets.
            base.Get (null, msg, cache, result);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Get");
        }

        /// <summary>
        /// Remove the subscription from this MatchSpace
        ///
        /// @param selector a Selector map, must not be null.
        /// @param obj a MatchTarget to delete.
        /// @param subExpr a Hashtable keyed on selector object holding
        /// reference counts and MatcherPosition.
        /// @param parentId not used
        /// @return a ContentMatcher object
        /// </summary>
        internal override ContentMatcher Remove (IConjunction selector, MatchTarget obj, InternTable subExpr, int parentId)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Remove", "selector: " + selector + ", object: " + obj);

            // Assumes objs was set by the constructor; the check guards only against a null list.
            if (objs == null)
            {
                throw new InvalidOperationException ();
            }

            if (selector == null || NoEligibleTests (selector))
            {
                int size = objs.Count;
                bool obtained = false;
                // Stops at the first list that held the target, so a target is removed from at
                // most one residual group.
                for (int i = 0; !obtained && i < size; i++)
                {
                    MatchTargetTypeList types = (MatchTargetTypeList)objs[i];
                    obtained = types.DeleteTarget (obj);
                    if (obtained)
                    {
                        ISelector root = (ISelector)roots[i];
                        if (root == null)
                        {
                            throw new InvalidOperationException ();
                        }
                        // Each removed target releases one reference on its interned root,
                        // balancing the Intern done in Put.
                        root.Unintern (subExpr);

                        if (types.Count == 0)
                        {
                            // Removing at index i keeps roots and objs aligned. The loop exits
                            // right away because obtained is now true, so the shifted indexes are
                            // never read.
                            objs.RemoveAt (i);
                            roots.RemoveAt (i);
                        }
                    }
                }

                if (!obtained)
                {
                    // A target not found under any residual must be an always-match target; if it
                    // is missing there too, it was never stored here.
                    obtained = alwaysMatch.DeleteTarget (obj);
                    if (!obtained)
                    {
                        throw new InvalidOperationException ();
                    }
                }
            }
            else
            {
                base.Remove (selector, obj, subExpr, ordinalPosition);
            }
            ContentMatcher retval = this;
            // Once no roots and no always-match targets remain, the node hands back its vacant
            // child so the parent can splice this node out, which may yield null.
            if (roots.Count == 0 && alwaysMatch.Count == 0)
                retval = vacantChild;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Remove", "result: " + ((retval == null) ? null : retval.ToString()));
            return retval;
        }

        /// <summary>
        /// When SearchResults determines that it will have to traverse multiple
        /// branches of the tree, it needs to make sure that no empty matchers exist.
        /// These matchers are ones that will not provide any additional value, and so
        /// the ContentMatchers that could lead to certain branches being traversed are
        /// not traversed.
        ///
        /// @return a boolean value indicating whether or not the match space has any
        /// children.
        /// </summary>
        internal override bool HasTests
        {
            get
            {
                // Always-match targets are not counted, so a node holding only those reports no
                // tests.
                return roots.Count > 0 || vacantChild != null;
            }

        }

        /// <summary>
        /// A utility class that's meant to encapsulate MatchTarget types in
        /// order to understand what targets we should use to dispatch messages
        /// after matching the incoming message against the MatchSpace.
        /// </summary>
        internal class MatchTargetTypeList
        {
            /// <summary>
            /// Lists are indexed by MatchTarget.Type; slots may be null, and the array is trimmed
            /// so its last slot is never null. Count reports the array length, not the number of
            /// targets.
            /// </summary>
            internal System.Collections.IList[] lists;

            internal MatchTargetTypeList ()
            {
                lists = new System.Collections.IList[0];
            }

            /// <summary>
            /// Store a selector-with-this-type in a location determined by the
            /// MatchableTarget.  If we encounter an expression that invokes a type
            /// greater in number than the size of the allocated matrix, we reallocate.
            /// This should be somewhat rare, since there are such a small amount of
            /// providers at this time.
            ///
            /// @param t a MatchTarget object that references the subscription.
            /// </summary>
            public void AddTarget (MatchTarget t)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "AddTarget", "target: " + ((t == null) ? null : t.ToString()));

                int type = t.Type;
                // Grows the array so index type is valid. For example, type 3 on an empty array
                // allocates 4 slots.
                Resize (type);

                if (lists[type] == null)
                    lists[type] = new ArrayList (2);

                // Stores each target's position so DeleteTarget can find it in constant time. This
                // assumes a target is in only one list at a time.
                t.Index = lists[type].Count;
                lists[type].Add (t);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "AddTarget");
            }

            /// <summary>
            /// Remove a selector-with-this-type in a location determined by the
            /// MatchableTarget.  If we encounter an expression that invokes a type
            /// greater in number than the size of the allocated matrix, we reallocate.
            /// This should be somewhat rare, since there are such a small amount of
            /// providers at this time.
            ///
            /// @param t a MatchTarget to remove from the list.  The item, if found,
            /// is replaced by the last object in the list (for speed).
            /// </summary>
            public bool DeleteTarget (MatchTarget t)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "DeleteTarget", "target: " + (t == null ? null : t.ToString()));

                int type = t.Type;
                bool found = false;

                // It doesn't make sense to delete something that type doesn't exist
                // in our list...
                if (type < lists.Length)
                {
                    IList v = lists[type];
                    if (v != null)
                    {
                        int index = t.Index;
                        // It doesn't make sense to prune an object that doesn't
                        // exist.
                        if (index < v.Count && t == v[index])
                        {
                            if (v.Count == 1)
                            {
                                v.Clear ();
                            }
                            else
                            {
                                // Swap-remove: the last target moves into the freed slot and its
                                // Index is updated. For example, removing index 1 of [a,b,c] gives
                                // [a,c] with c.Index set to 1.
                                MatchTarget othert = (MatchTarget)v[v.Count - 1];
                                othert.Index = index;
                                v[index] = othert;
                                v.RemoveAt ((int)(v.Count - 1));
                            }

                            if (v.Count == 0)
                            {
                                lists[type] = null;
                                // Only when the highest type's list empties is the array shrunk,
                                // to the last non-null slot. For example, [x,null,null,empty]
                                // becomes length 1.
                                if (type == (int)(lists.Length - 1))
                                {
                                    // We found a prunable element at the end of our vector.  We remove
                                    // every subsequent null entry, prune it from the list and return.
                                    int size;
                                    for (size = lists.Length; size > 0 && lists[size - 1] == null; size--)
                                    {
                                        ;
                                    }
                                    if (size > 0)
                                    {
                                        // We still have a MatchTargetTypeList element larger than the type (i.e. zero/one)
                                        IList[] newLists = new IList[size];
                                        Array.Copy (lists, 0, newLists, 0, size);
                                        lists = newLists;
                                    }
                                    else
                                    {
                                        // We pruned the last subscription in match space
                                        lists = new IList[0];
                                    }
                                }
                            }
                            found = true;
                        }
                    }
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DeleteTarget", "result: " + found);
                return found;
            }

            /// <summary>
            /// Answer a list of the type indexed.
            ///
            /// @parm type
            /// @return an ArrayList of MatchTargets that correspond to the type.
            /// </summary>
            public System.Collections.IList GetTypeList (int type)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "GetTypeList", "type: " + type);

                System.Collections.IList retval = null;
                if (type < lists.Length)
                    retval = lists[type];

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetTypeList", "result: " + ((retval == null) ? null : retval.ToString()));
                return retval;
            }

            /// <summary>
            /// Resize grows the array of lists so that it can hold the given type.
            ///
            /// @parm maxType
            /// </summary>
            private void Resize (int maxType)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Resize", "maxType: " + maxType);

                int currSize = lists.Length;
                // The array only grows here; shrinking happens in DeleteTarget.
                if (currSize <= maxType)
                {
                    // Need to re-allocate our memory
                    IList[] newLists = new IList[maxType + 1];
                    Array.Copy (lists, 0, newLists, 0, currSize);
                    lists = newLists;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Resize");
            }

            public int Count
            {
                get
                {
                    return lists.Length;
                }
            }
        }
    }
}
