using System;
using IBM.XMS.Util;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	/// <summary>
	/// A cursor over a Pattern. It walks the prefix items forward from 0, then the suffix items
	/// from last to first, and tells PartialMatch which step comes next.
	/// </summary>
	class PatternWrapper
	{
		/** tracing */
		private static TraceComponent tc = Tr.Register(typeof(PatternWrapper),
			"XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");
		/** 
		Current character chunk in prefix; getChars() ++s counter; 
		or in suffix; getChars() --s counter 
		*/
		internal const int PREFIX_CHARS = 0;
		internal const int SUFFIX_CHARS = 1;
		internal const int SWITCH_TO_SUFFIX = 2;
		/** Match last character of pattern */
		internal const int FINAL_EXACT = 3;
		internal const int FINAL_MANY = 4;
		/** Skip over next one character */
		internal const int SKIP_ONE_PREFIX = 5;
		internal const int SKIP_ONE_SUFFIX = 6;

		private Pattern pattern;
      
		/** Set once the prefix has been consumed and the suffix is being read */
		internal bool prefixDone;

		/** 
		Next position of chars (not ops) to be read in either prefix or suffix; 
		0 <= prefix < prefix.length; 0 <= suffix < suffix.length; 
		else next = -1
		*/
		internal int next;


		internal PatternWrapper(Pattern pattern)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "PatternWrapper",
				pattern);
			this.pattern = pattern;
			if (tc.EntryEnabled) Tr.Exit(tc, "PatternWrapper");
		}

		/**
		 * Get state for current position
		 * @return int One of PREFIX_CHARS SUFFIX_CHARS SWITCH_TO_SUFFIX 
		 * FINAL_EXACT FINAL_MANY SKIP_ONE_PREFIX SKIP_ONE_SUFFIX
		 */
		internal virtual int State
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "getState");
				Pattern.Clause prefix = pattern.Prefix;
				Pattern.Clause suffix = pattern.Suffix;
				int state;
				if (!prefixDone)
				{
					if (prefix != null && next < prefix.items.Length)
					{
						state = (prefix.items[next] == Pattern.matchOne)
							? SKIP_ONE_PREFIX : PREFIX_CHARS;
					}
					else
					{
						// When suffix and prefix are the same object the pattern has no wildcard,
						// so the end of the prefix is an exact end. A null suffix means the
						// pattern ends in a many wildcard.
						state = (suffix == null) ? FINAL_MANY :
							(Object)suffix == (Object)prefix ?
							FINAL_EXACT : SWITCH_TO_SUFFIX;
					}
				}
				else
				{
					// A next value below zero means every suffix item has been used, which leaves
					// only the many wildcard that came before it.
					state = next < 0 ? FINAL_MANY :
						suffix.items[next] == Pattern.matchOne ?
						SKIP_ONE_SUFFIX : SUFFIX_CHARS;
				}
				if (tc.EntryEnabled) Tr.Exit(tc, "getState", state);
				return state;
			}
		}

		/**
		 * Get buffer for current state
		 * @return char[]
		 */
		internal virtual char[] Chars
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "getChars");
				char[] chars;
				if (prefixDone)
				{
					// Reading this moves the cursor: the prefix moves forward and the suffix moves
					// backward. Read it only once for each step.
					chars = (char[]) pattern.Suffix.items[next--];
				}
				else
				{
					chars = (char[]) pattern.Prefix.items[next++];
				}
				if (tc.EntryEnabled) Tr.Exit(tc, "getChars",
					new string(chars));
				return chars;
			}
		}
       
		/**
		 * Advance past a character or skip over one position
		 */
		internal virtual void Advance()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Advance");
			if (!prefixDone)
			{
				Pattern.Clause prefix = pattern.Prefix;
				if (prefix != null && next < prefix.items.Length)
				{
					++next;
				}
				else
				{
					Pattern.Clause suffix = pattern.Suffix;
					// If no separate suffix exists, next stays at the end and State keeps
					// returning a final state.
					if (suffix != null && (Object) suffix != (Object) prefix)
					{
						prefixDone = true;
						next = suffix.items.Length - 1;
					}
				}
			}
			else
			{
				--next;
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Advance");
		}
	}
}
