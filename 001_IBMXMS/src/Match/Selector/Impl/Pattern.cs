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

        /// <summary>
        /// Parses a LIKE pattern. Returns matchMany for a pattern that matches anything, the
        /// literal string for a pattern with no wildcards, a Pattern otherwise, or null when the
        /// pattern is not valid.
        /// </summary>
        internal static object ParsePattern(string pattern, bool escaped, char escape)
        {
            // The selector engine's behaviour comes with the V6 issue.
            throw new NotImplementedException("Pattern.ParsePattern");
        }

        internal virtual bool Match(string value)
        {
            // The selector engine's behaviour comes with the V6 issue.
            throw new NotImplementedException("Pattern.Match");
        }
    }
}
