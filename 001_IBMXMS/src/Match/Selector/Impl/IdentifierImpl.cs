/*
 * A selector leaf that names a field or property. The name and the settings a resolver attaches
 * (accessor, schema id, ordinal position, domain, CaseOf) are held as plain settable state.
 * ToString prints only the name.
 */
using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A selector node naming a message field or property.
    /// </summary>
    internal class IdentifierImpl : SelectorImpl, Identifier
    {
        private string name_;

        internal IdentifierImpl(string name)
        {
            name_ = name;
            type_ = SelectorConstants.IDENTIFIER;
            // A lone identifier counts as one identifier in the tree.
            numIds_ = 1;
        }

        public virtual IValueAccessor Accessor { get; set; }

        /// <summary>
        /// The name is settable, so one node shared at two places in a tree would be renamed in
        /// both; the parser clones identifiers it reuses.
        /// </summary>
        public virtual string Name
        {
            get { return name_; }
            set { name_ = value; }
        }

        public virtual long SchemaId { get; internal set; }

        /// <summary>
        /// MatchSpaceImpl orders a conjunction's matchers by these positions.
        /// </summary>
        public virtual int OrdinalPosition { get; set; }

        public virtual Identifier CaseOf { get; set; }

        public virtual int SelectorDomain { get; set; }

        public override string ToString()
        {
            return name_;
        }
    }
}
