using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A parsed LIKE pattern: a prefix clause, a suffix clause and the clauses between them, where
    /// a clause is a run of literal characters (char[]) and single-character wildcards (matchOne),
    /// and clauses are separated by the many-character wildcard (matchMany).
    /// </summary>
    internal class Pattern
    {
        /// <summary>Marks the single-character wildcard in a clause.</summary>
        internal static readonly object matchOne = new object();

        /// <summary>Marks the many-character wildcard; returned alone for a pattern that matches anything.</summary>
        internal static readonly object matchMany = new object();

        /// <summary>A run of literal character arrays and matchOne markers.</summary>
        internal class Clause
        {
            internal object[] items;

            internal Clause(object[] items)
            {
                this.items = items;
            }
        }

        private Clause prefix;
        private Clause suffix;

        internal Clause Prefix
        {
            get { return prefix; }
        }

        internal Clause Suffix
        {
            get { return suffix; }
        }

        // The clauses between the first and the last many-character wildcard.
        private Clause[] middle;

        /// <summary>
        /// Parses a LIKE pattern. Returns matchMany for a pattern that matches anything, the
        /// literal string for a pattern with no wildcards, a Pattern otherwise, or null when the
        /// pattern is not valid.
        /// </summary>
        internal static object ParsePattern(string pattern, bool escaped, char escape)
        {
            System.Collections.ArrayList clauses = new System.Collections.ArrayList();
            System.Collections.ArrayList items = new System.Collections.ArrayList();
            System.Text.StringBuilder chars = new System.Text.StringBuilder();
            bool wild = false;
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (escaped && c == escape)
                {
                    // The escape makes the next character literal; an escape at the end is invalid.
                    if (++i == pattern.Length)
                        return null;
                    chars.Append(pattern[i]);
                }
                else if (c == '_' || c == '%')
                {
                    wild = true;
                    if (chars.Length > 0)
                        items.Add(chars.ToString().ToCharArray());
                    chars.Length = 0;
                    if (c == '_')
                    {
                        items.Add(matchOne);
                    }
                    else
                    {
                        clauses.Add(items.Count == 0 ? null : new Clause(items.ToArray()));
                        items.Clear();
                    }
                }
                else
                {
                    chars.Append(c);
                }
            }
            if (!wild)
                return chars.ToString();
            if (chars.Length > 0)
                items.Add(chars.ToString().ToCharArray());
            Clause last = items.Count == 0 ? null : new Clause(items.ToArray());
            Pattern result = new Pattern();
            if (clauses.Count == 0)
            {
                // Only single-character wildcards: the one clause is both prefix and suffix.
                result.prefix = result.suffix = last;
                return result;
            }
            result.prefix = (Clause)clauses[0];
            result.suffix = last;
            System.Collections.ArrayList middle = new System.Collections.ArrayList();
            for (int i = 1; i < clauses.Count; i++)
                if (clauses[i] != null)
                    middle.Add(clauses[i]);
            result.middle = (Clause[])middle.ToArray(typeof(Clause));
            if (result.prefix == null && result.suffix == null && result.middle.Length == 0)
                return matchMany;
            return result;
        }

        internal virtual bool Match(string value)
        {
            // Only a pattern of one clause (no many-character wildcard) has no middle.
            if (middle == null)
                return Length(prefix) == value.Length && MatchAt(prefix, value, 0);
            int start = Length(prefix);
            int end = value.Length - Length(suffix);
            if (end < start || !MatchAt(prefix, value, 0) || !MatchAt(suffix, value, end))
                return false;
            // Each middle clause takes its first place after the one before it.
            foreach (Clause clause in middle)
            {
                int len = Length(clause);
                while (start + len <= end && !MatchAt(clause, value, start))
                    start++;
                if (start + len > end)
                    return false;
                start += len;
            }
            return true;
        }

        private static int Length(Clause clause)
        {
            int len = 0;
            if (clause != null)
                foreach (object item in clause.items)
                    len += item == matchOne ? 1 : ((char[])item).Length;
            return len;
        }

        private static bool MatchAt(Clause clause, string value, int at)
        {
            if (clause == null)
                return true;
            foreach (object item in clause.items)
            {
                if (item == matchOne)
                {
                    at++;
                    continue;
                }
                foreach (char c in (char[])item)
                    if (value[at++] != c)
                        return false;
            }
            return true;
        }
    }
}
