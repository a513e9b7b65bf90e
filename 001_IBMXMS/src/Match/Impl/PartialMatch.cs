using System;
using System.Collections.Generic;
using IBM.XMS.Util;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	/// <summary>
	/// Node in a tree of pattern chunks. Nodes reached through the same parent form a chain through
	/// next, kept in non-decreasing key length, and the root of each chain has an empty key.
	/// </summary>
	class PartialMatch
	{
		/** tracing */
		private static TraceComponent tc = Tr.Register(typeof(PartialMatch),
			"XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");
    
		/** Next partial in list before now exploring children */
		internal PartialMatch next;

		/** Owning StringMatcher */
		internal StringMatcher owner;

		/** Character string at this node */
		internal char[] key;

		/** matchMany child that requires at least one character*/
		internal ContentMatcher matchManyChild;

		/** Chain of proper suffix matches */
		internal PartialMatch suffix;

		/** matchOne child that requires at least one character*/
		internal PartialMatch matchOneChild;

		/** Exact match child (no wildcards left) */
		internal ContentMatcher exactChild;

	  
		/**
		 * Constructor for root
		 * @param owner StringMatcher
		 */
		internal PartialMatch(StringMatcher owner)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "PartialMatch",
				"owner: " + owner);
			// The root's empty key matches at every position, so the root's own children apply
			// before any characters are used.
			this.key = new char[0];
			this.owner = owner;
			if (tc.EntryEnabled) Tr.Exit(tc, "PartialMatch");
		}

		/**
		 * Create next PartialMatch instance of proper type (virtual)
		 * @return PartialMatch
		 */
		internal virtual PartialMatch NewPartialMatch()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch");
			PartialMatch pm = new PartialMatch(owner);
			if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch", pm);
			return pm;
		}

		/**
		 * Constructor for all but the root
		 * @param key
		 * @param next
		 * @param owner
		 */
		internal PartialMatch(char[] key, PartialMatch next, StringMatcher owner)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "PartialMatch", "key: " +
				new string(key) + " next: " + next + " owner: " + owner);
			this.key = key;
			this.next = next;
			this.owner = owner;
			if (tc.EntryEnabled) Tr.Exit(tc, "PartialMatch");
		}

		/**
		 * Create next PartialMatch instance of proper type (virtual)
		 * @param key
		 * @param pm
		 * @return PartialMatch
		 */
		internal virtual PartialMatch NewPartialMatch(char[] key,
			PartialMatch pm)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch", "key: " +
				new string(key) + ", pm:" + pm);
			PartialMatch partialMatch = new PartialMatch(key, pm, owner);
			if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch",
				partialMatch);
			return partialMatch;
		}

		/**
		 * Empty test
		 * @return bool
		 */
		internal virtual bool IsEmpty
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "IsEmpty");
				bool result = (matchManyChild == null && matchOneChild == null
					&& exactChild == null && suffix == null);
				if (tc.EntryEnabled) Tr.Exit(tc, "IsEmpty", "result: "
					+ result);
				return result;
			}
		}

		/**
		 * Empty chain test
		 * @return bool
		 */
		internal virtual bool EmptyChain
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "EmptyChain");
				bool result = next == null && IsEmpty;
				if (tc.EntryEnabled) Tr.Exit(tc, "EmptyChain", "result: " +
					result);
				return result;
			}
		}

		/**
		 * Search for or created partial match node for key
		 * @param key
		 * @return PartialMatch
		 */
		internal virtual PartialMatch FindOrCreate(char[] key)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "FindOrCreate", "key: " +
				new string(key));
			PartialMatch pm = this;
			while (true)
			{
				if (ArrayUtil.Equals(key, pm.key))
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "FindOrCreate", "pm: "
						+ pm);
					return pm;
				}
				else if (pm.next == null || pm.next.key.Length > key.Length)
				{
					pm.next = NewPartialMatch(key, pm.next);
					if (tc.EntryEnabled) Tr.Exit(tc, "FindOrCreate",
						"pm.next: " + pm.next);
					return pm.next;
				}
				pm = pm.next;
			}
		}

		/**
		 * Skip past empty nodes in the chain
		 */
		internal virtual void CleanChain()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CleanChain");
			PartialMatch pm = this;
			while (pm.next != null)
			{
				if (pm.next.IsEmpty)
				{
					// Unlinking does not advance pm, so the node that now follows is checked too,
					// and a run of empty nodes is removed in one pass.
					pm.next = pm.next.next;
				}
				else
				{
					pm = pm.next;
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "CleanChain");
		}

		/**
		 * Insert a pattern into the matchspace
		 * @param pattern
		 * @param selector
		 * @param obj
		 * @param subExpr
		 */
		internal virtual void Put(PatternWrapper pattern, IConjunction selector,
			MatchTarget obj, InternTable subExpr)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Put", pattern, selector,
				obj, subExpr);
			switch (pattern.State)
			{
				case PatternWrapper.FINAL_EXACT:
					exactChild = owner.NextMatcher(selector, exactChild);
					exactChild.Put(selector, obj, subExpr);
					break;
				case PatternWrapper.FINAL_MANY:
					matchManyChild = owner.NextMatcher(selector,
						matchManyChild);
					matchManyChild.Put(selector, obj, subExpr);
					break;
				case PatternWrapper.PREFIX_CHARS:
				case PatternWrapper.SUFFIX_CHARS:
					// Reading Chars moves the wrapper's position, so the node found here receives
					// the pattern already past this chunk.
					FindOrCreate(pattern.Chars).Put(pattern, selector, obj,
						subExpr);
					break;
				case PatternWrapper.SKIP_ONE_PREFIX:
				case PatternWrapper.SKIP_ONE_SUFFIX:
					if (matchOneChild == null)
					{
						matchOneChild = NewPartialMatch();
					}
					// Move past matchOne before reaching nextExact
					pattern.Advance();
					matchOneChild.Put(pattern, selector, obj, subExpr);
					break;
				case PatternWrapper.SWITCH_TO_SUFFIX:
					if (suffix == null)
					{
						suffix = NewPartialMatch();
					}
					pattern.Advance();
					suffix.Put(pattern, selector, obj, subExpr);
					break;
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Put");
		}

		/**
		 * Delete a pattern from the matchspace
		 * @param pattern
		 * @param selector
		 * @param obj
		 * @param subExpr
		 * @param parentId
		 */
		internal virtual void Remove(PatternWrapper pattern,
			IConjunction selector, MatchTarget obj, InternTable subExpr,
			int parentId)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Remove", pattern, selector,
				obj, subExpr);
			int state = pattern.State;
			switch (state)
			{
				case PatternWrapper.FINAL_EXACT:
					exactChild = exactChild.Remove(selector, obj, subExpr,
						parentId);
					break;
				case PatternWrapper.FINAL_MANY:
					matchManyChild = matchManyChild.Remove(selector, obj,
						subExpr, parentId);
					break;
				case PatternWrapper.PREFIX_CHARS:
				case PatternWrapper.SUFFIX_CHARS:
					char[] chars = pattern.Chars;
					PartialMatch pm = this;
					for (;;)
					{
						if (pm == null)
						{
							// The chunk being removed is not in this chain, so the pattern was
							// never put here.
							throw new  MatchingException();
						}
						if (ArrayUtil.Equals(chars, pm.key))
						{
							pm.Remove(pattern, selector, obj, subExpr,
								parentId);
							break;
						}
						pm = pm.next;
					}
					break;
				case PatternWrapper.SKIP_ONE_PREFIX:
				case PatternWrapper.SKIP_ONE_SUFFIX:
					// Move past matchOne before reaching nextExact
					pattern.Advance();
					matchOneChild.Remove(pattern, selector, obj, subExpr,
						parentId);
					// A child chain with no children and no siblings is dropped, so IsEmpty and
					// EmptyChain on this node can become true.
					if (matchOneChild.EmptyChain)
					{
						matchOneChild = null;
					}
					break;
				case PatternWrapper.SWITCH_TO_SUFFIX:
					pattern.Advance();
					suffix.Remove(pattern, selector, obj, subExpr, parentId);
					if (suffix.EmptyChain)
					{
						suffix = null;
					}
					break;
			}
			// Only a chain root has an empty key, so emptied siblings are unlinked once, from the
			// root, after the recursive removal.
			if (key.Length == 0)
			{
				CleanChain();
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Remove");
		}

		/**
		 * Recursive search
		 * @param chars
		 * @param start Start of match on chars
		 * @param length Length of match on chars
		 * @param invert Flag to process characters in reverse
		 * @param msg
		 * @param cache
		 * @param result
		 */
		internal virtual void Get(char[] chars, int start, int length,
			bool invert, IMatchSpaceKey msg, IEvalCache cache, 
			ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Get", chars, start, length,
				invert, msg, cache, result);
			// Chains are sorted by key length, so the first key longer than the remaining text
			// ends the loop.
			for (PartialMatch pm = this ; pm != null && length >= pm.key.Length;
				pm = pm.next)
			{
				// In reverse mode the key is compared against the tail of the window. For example,
				// start 0, length 5 and a key of length 2 compare chars 3 and 4.
				int startIndex = invert ? start + length - pm.key.Length :
					start;
				int i;
				for (i = 0; i < pm.key.Length && pm.key[i] == 
						chars[startIndex + i]; i++)
				{}
				if (i == pm.key.Length)
				{
					// Exact and trailing-many children apply only when the key uses up the whole
					// window. Shorter keys pass the rest on to the wildcard steps.
					if (length == pm.key.Length)
					{
						// keys match entire search string; check wildcards
						if (pm.exactChild != null)
						{
							pm.exactChild.Get(null, msg, cache, result);
						}
						if (pm.matchManyChild != null)
						{
							pm.matchManyChild.Get(null, msg, cache, result);
						}
					}
					else if (!invert)
					{
						pm.DoPartialGet(chars, start + pm.key.Length,
							length - pm.key.Length, false, msg, cache, result);
					}
					else
					{
						// In reverse mode only the length shrinks, because the characters used
						// were taken from the end of the window.
						pm.DoPartialGet(chars, start,
							length - pm.key.Length, true, msg, cache, result);
					}
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Get");
		}

		/**
		 * Process partial match (virtual)
		 * @param chars
		 * @param start
		 * @param length
		 * @param invert
		 * @param msg
		 * @param cache
		 * @param result
		 */
		internal virtual void DoPartialGet(char[] chars, int start, int length,
			bool invert, IMatchSpaceKey msg, IEvalCache cache,
			ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DoPartialGet", chars, start,
				length, invert, msg, cache, result);
			// wild char needs one char to match
			if (matchOneChild != null)
			{
				if (!invert)
				{
					// The window is at least one character here, because Get calls this only when
					// length is greater than the key length.
					matchOneChild.Get(chars, start + 1, length - 1, invert, msg,
						cache, result);
				}
				else
				{
					matchOneChild.Get(chars, start, length - 1, invert, msg,
						cache, result);
				}
			}

			// switch to suffix
			if (suffix != null)
			{
				// The rest of the pattern is then matched from the end of the window backwards.
				suffix.Get(chars, start, length, true, msg, cache, result);
			}

			// matchMany accepts zero chars
			if (matchManyChild != null)
			{
				// matchMany can take all remaining characters, so no further text check is needed.
				matchManyChild.Get(null, msg, cache, result);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "DoPartialGet");
		}
	}
}
