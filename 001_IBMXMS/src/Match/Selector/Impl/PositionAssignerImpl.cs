using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Gives each identifier name an ordinal position, the same one each time the name comes
    /// again, in the order the names are first seen.
    /// </summary>
    internal class PositionAssignerImpl : IPositionAssigner
    {
        private Hashtable positions_ = new Hashtable();

        public virtual void Assign(Identifier id)
        {
            object pos = positions_[id.Name];
            if (pos == null)
            {
                pos = positions_.Count;
                positions_[id.Name] = pos;
            }
            id.OrdinalPosition = (int)pos;
        }
    }
}
