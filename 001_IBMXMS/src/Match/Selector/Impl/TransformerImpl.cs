using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Rewrites a parsed selector: resolves its identifiers, puts it in disjunctive normal form and
    /// splits it into conjunctions of simple tests.
    /// </summary>
    internal class TransformerImpl : ITransformer
    {
        // The rewriting rules come with the selector engine (V6 issue).
        public virtual ISelector DNF(ISelector tree)
        {
            throw new NotImplementedException("TransformerImpl.DNF");
        }

        public virtual IConjunction[] OrganizeTests(ISelector tree)
        {
            throw new NotImplementedException("TransformerImpl.OrganizeTests");
        }

        public virtual ISelector Resolve(ISelector tree, IResolver resolver, IPositionAssigner positionAssigner)
        {
            throw new NotImplementedException("TransformerImpl.Resolve");
        }
    }
}
