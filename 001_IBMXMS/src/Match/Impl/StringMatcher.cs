/*
 * Matches string identifiers in two ways: exact values go through the inherited equality map, and
 * LIKE-style patterns go into a PartialMatch subtree. Put and Remove choose the path by whether
 * the simple test carries a value. Get searches the pattern subtree first and then the equality
 * map, adding both sets of results to the same result object.
 */
using System;
using System.Collections.Generic;
using IBM.XMS.Util;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	sealed class StringMatcher : EqualityMatcher
	{
		/** tracing */
		private static TraceComponent tc = Tr.Register(typeof(StringMatcher),
			"XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

		/** Identifier type for wildcarded topic strings */
		private const int WILDCARD_TOPIC_TYPE = 3;

		/** Root of subtree for pattern matches */
		internal PartialMatch subTree;

		public StringMatcher(Identifier id): base(id)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "StringMatcher",
				"id: " + id);
			// The subtree kind is fixed here for the matcher's lifetime.
			if (id.Type == WILDCARD_TOPIC_TYPE)
			{
				subTree = new PartialTopicMatch(this);
			}
			else
			{
				subTree = new PartialMatch(this);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "StringMatcher");
		}

		internal override bool IsEmpty
		{
			get
			{
				// Empty only when the base has nothing, including the equality children, and the
				// pattern chain is empty too.
				return base.IsEmpty && subTree.EmptyChain;
			}
		}

		internal override void HandlePut(ISimpleTest test,
			IConjunction selector, MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HandlePut", test,
				selector, obj, subExpr);
			Object val = test.Value;
			// A test with a value is an exact match. A null value means a pattern test, and the
			// first entry in test.Tests must then be a LikeOperatorImpl or the cast throws.
			if (val != null)
			{
				HandleEqualityPut(val, selector, obj, subExpr);
			}
			else
			{
				Pattern pattern = ((LikeOperatorImpl)test.Tests[0]).
					InternalPattern;
				subTree.Put(new PatternWrapper(pattern), 
					selector, obj, subExpr);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "HandlePut");
		}
		internal override void HandleGet(Object val, IMatchSpaceKey msg,
			IEvalCache cache, ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HandleGet",
				"value: " + (val != null ? val.ToString() : null) +
				"msg: " + msg + ", result: " + result);
			// Non-string values match neither patterns nor equality entries, so they add no
			// results.
			if (!(val is String))
			{
				// Only string values are matched here
				return;
			}
			// Create a structure for testing string matches
			String s = (String) val;
			char[] chars = s.ToCharArray();
			// The whole string, from offset 0 to its length, is searched against every stored
			// pattern.
			subTree.Get(chars, 0, chars.Length, false, msg, cache, result);
			// This skips the equality lookup when no exact-value children exist.
			if (this.HaveEqualityMatches)
			{
				HandleEqualityGet(val, msg, cache, result);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "HandleGet");
		}
		internal override void HandleRemove(ISimpleTest test,
			IConjunction selector, MatchTarget obj, InternTable subExpr,
			int parentId)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HandleRemove",
				"test: " + test + "selector: " + selector + ", object: " +
				obj);
			Object val = test.Value;
			if (val != null)
			{
				HandleEqualityRemove(val, selector, obj, subExpr, parentId);
			}
			else
			{
				Pattern pattern = ((LikeOperatorImpl)test.Tests[0]).
					InternalPattern;
				// The same first-test cast applies here. The matcher's ordinal position goes with
				// the pattern removal, in the same way the equality path uses it.
				subTree.Remove(new PatternWrapper(pattern), 
					selector, obj, subExpr, base.ordinalPosition);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "HandleRemove");
		}
	}
}
