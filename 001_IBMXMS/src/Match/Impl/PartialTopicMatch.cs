using IBM.XMS.Util;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	/// <summary>
	/// Variant for topic strings where single wildcards stop at the subtopic separator, and multi
	/// wildcards and suffixes may start or end only next to a separator or at the end of the
	/// string.
	/// </summary>
	class PartialTopicMatch : PartialMatch
	{
		/** tracing */
		private static TraceComponent tc = Tr.Register(typeof(PartialTopicMatch),
			"XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");
    
		/**
		 * Constructor for root
		 * @param owner StringMatcher
		 */
		internal PartialTopicMatch(StringMatcher owner): base(owner)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "PartialTopicMatch",
				"owner: " + owner);
			if (tc.EntryEnabled) Tr.Exit(tc, "PartialTopicMatch");
		}

		/**
		 * Create next PartialMatch instance of proper type (virtual)
		 * @return PartialMatch
		 */
		internal override PartialMatch NewPartialMatch()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch");
			PartialMatch pm = new PartialTopicMatch(owner);
			if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch", pm);
			return pm;
		}

		/**
		 * Constructor for all but the root
		 * @param key
		 * @param next
		 * @param owner
		 */
		private PartialTopicMatch(char[] key, PartialMatch next,
			StringMatcher owner) : base(key, next, owner)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "PartialTopicMatch",
				"key: " + new string(key) + ", next: " + next + ", owner: " +
				owner);
			if (tc.EntryEnabled) Tr.Exit(tc, "PartialTopicMatch");
		}

		/**
		 * Create next PartialMatch instance of proper type (virtual)
		 * @param key
		 * @param pm
		 * @return PartialMatch
		 */
		internal override PartialMatch NewPartialMatch(char[] key,
			PartialMatch pm)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "NewPartialMatch",
				"key: " + new string(key) + ", pm: " + pm);
			PartialMatch partialMatch = new PartialTopicMatch(key, pm, owner);
			if (tc.EntryEnabled) Tr.Exit(tc, "NewPartialMatch",
				partialMatch);
			return partialMatch;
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
		internal override void DoPartialGet(char[] chars, int start, int length,
			bool invert, IMatchSpaceKey msg, IEvalCache cache,
			ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DoPartialGet", chars, start,
				length, invert, msg, cache, result);

			// wild char cannot skip past SEP

			// wild char needs one char to match
			if (matchOneChild != null)
			{
				if (!invert)
				{
					// Here the one-character wildcard takes one whole level, meaning every
					// character up to the next separator. A skip of 0 means the level is empty,
					// and then nothing matches.
					int skip = SkipForward(chars, start, length);
					if (skip > 0)
					{
						matchOneChild.Get(chars, start + skip, length - skip,
							invert, msg, cache, result);
					}
				}
				else
				{
					int skip = SkipBackward(chars, start, length);
					if (skip > 0)
					{
						matchOneChild.Get(chars, start, length - skip,
							invert, msg, cache, result);
					}
				}
			}

			// make sure suffix is moving from choke points
			if ((!invert || start + length >= chars.Length || 
					chars[start + length] ==
					MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
				&& (invert || start <= 0 || chars[start - 1] ==
					MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR))
			{
				// switch to suffix
				if (suffix != null)
				{
					suffix.Get(chars, start, length, true, msg, cache,
						result);
				}

				// matchMany accepts zero chars
				if (matchManyChild != null)
				{
					matchManyChild.Get(null, msg, cache, result);
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "DoPartialGet");
		}

		/**
		 * Find final character extent of MatchOne within chars
		 * @param chars
		 * @param start
		 * @param length
		 * @return Count of characters forming first MatchOne
		 */
		private int SkipForward(char[] chars, int start, int length)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SkipForward", chars, start,
				length);
			int skip = length;
			for (int i = 0; i < length; i++)
			{
				if (chars[start + i] == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
				{
					skip = i;
					break;
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "SkipForward", skip);
			return skip;
		}

		/**
		 * Find initial character extent of MatchOne within chars
		 * @param chars
		 * @param start
		 * @param length
		 * @return Count of characters forming first MatchOne
		 */
		private int SkipBackward(char[] chars, int start, int length)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SkipBackward", chars, start,
				length);
			int skip = length;
			for (int i = 0; i < length; i++)
			{
				// This scans from the end of the window. For example, in "a/bc" with the whole
				// string as the window, the count is 2.
				if (chars[start + length - i - 1] ==
					MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
				{
					skip = i;
					break;
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "SkipBackward", skip);
			return skip;
		}

		/**
		 * Override to ignore wildcard matching of system topics
		 * @param chars
		 * @param start Start of match on chars
		 * @param length Length of match on chars
		 * @param invert Flag to process characters in reverse
		 * @param msg
		 * @param cache
		 * @param result
		 */
		internal override void Get(char[] chars, int start, int length,
			bool invert, IMatchSpaceKey msg, IEvalCache cache,
			ISearchResults result)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Get", chars, start, length,
				invert, msg, cache, result);
			// Strings that start with NONWILD_MARKER are skipped by wildcard matching. The check
			// start == chars.Length comes first so an empty remainder does not index past the end.
			if (start == chars.Length || chars[start] !=
				MatchSpaceConstants.NONWILD_MARKER)
			{
				base.Get(chars, start, length, invert, msg, cache, result);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Get");      
		}
	}
}
