using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Rewrites a parsed selector: resolves its identifiers, puts it in disjunctive normal form and
    /// splits it into conjunctions of simple tests.
    /// </summary>
    internal class TransformerImpl : ITransformer
    {
        /// <summary>
        /// NOT is pushed down to the comparisons (a NOT over a comparison becomes the opposite
        /// comparison, which is true in the same cases), then AND is distributed over OR.
        /// </summary>
        public virtual ISelector DNF(ISelector tree)
        {
            return Distribute(PushNot(tree, false));
        }

        private static ISelector PushNot(ISelector sel, bool negate)
        {
            IOperator oper = sel as IOperator;
            if (oper != null && oper.Op == SelectorConstants.NOT)
                return PushNot(oper.Operands[0], !negate);
            if (oper != null && (oper.Op == SelectorConstants.AND || oper.Op == SelectorConstants.OR))
            {
                int op = !negate ? oper.Op : oper.Op == SelectorConstants.AND ? SelectorConstants.OR : SelectorConstants.AND;
                return new OperatorImpl(op, PushNot(oper.Operands[0], negate), PushNot(oper.Operands[1], negate));
            }
            if (!negate)
                return sel;
            if (oper != null && oper.Op >= SelectorConstants.NE && oper.Op <= SelectorConstants.EQ)
            {
                // NE<->EQ, GT<->LE, LT<->GE.
                int[] opposite = { SelectorConstants.EQ, SelectorConstants.LE, SelectorConstants.GE,
                                   SelectorConstants.LT, SelectorConstants.GT, SelectorConstants.NE };
                return new OperatorImpl(opposite[oper.Op - SelectorConstants.NE], oper.Operands[0], oper.Operands[1]);
            }
            return new OperatorImpl(SelectorConstants.NOT, sel);
        }

        private static ISelector Distribute(ISelector sel)
        {
            IOperator oper = sel as IOperator;
            if (oper == null || (oper.Op != SelectorConstants.AND && oper.Op != SelectorConstants.OR))
                return sel;
            ISelector left = Distribute(oper.Operands[0]);
            ISelector right = Distribute(oper.Operands[1]);
            if (oper.Op == SelectorConstants.AND)
            {
                // (a OR b) AND c = (a AND c) OR (b AND c), on either side.
                if (IsOr(left))
                    return new OperatorImpl(SelectorConstants.OR,
                        Distribute(new OperatorImpl(SelectorConstants.AND, ((IOperator)left).Operands[0], right)),
                        Distribute(new OperatorImpl(SelectorConstants.AND, ((IOperator)left).Operands[1], right)));
                if (IsOr(right))
                    return new OperatorImpl(SelectorConstants.OR,
                        Distribute(new OperatorImpl(SelectorConstants.AND, left, ((IOperator)right).Operands[0])),
                        Distribute(new OperatorImpl(SelectorConstants.AND, left, ((IOperator)right).Operands[1])));
            }
            return new OperatorImpl(oper.Op, left, right);
        }

        private static bool IsOr(ISelector sel)
        {
            return sel is IOperator && ((IOperator)sel).Op == SelectorConstants.OR;
        }

        /// <summary>
        /// One conjunction for each OR branch that can be true: a term on one identifier becomes a
        /// simple test, any other term a residual.
        /// </summary>
        public virtual IConjunction[] OrganizeTests(ISelector tree)
        {
            ArrayList terms = new ArrayList();
            Flatten(DNF(tree), SelectorConstants.OR, terms);
            ArrayList result = new ArrayList();
            foreach (ISelector term in terms)
            {
                ArrayList factors = new ArrayList();
                Flatten(term, SelectorConstants.AND, factors);
                ConjunctionImpl conj = new ConjunctionImpl();
                bool possible = true;
                foreach (ISelector factor in factors)
                {
                    if (factor.NumIds == 0)
                        possible &= true.Equals(Matching.Evaluator.Eval(factor));
                    else if (Matching.IsSimple(factor))
                        possible &= conj.And(new SimpleTestImpl(factor));
                    else
                        conj.And(factor);
                }
                if (possible && conj.Organize())
                    result.Add(conj);
            }
            return (IConjunction[])result.ToArray(typeof(IConjunction));
        }

        private static void Flatten(ISelector sel, int op, IList into)
        {
            IOperator oper = sel as IOperator;
            if (oper != null && oper.Op == op)
            {
                Flatten(oper.Operands[0], op, into);
                Flatten(oper.Operands[1], op, into);
            }
            else
            {
                into.Add(sel);
            }
        }

        /// <summary>
        /// Each identifier in the tree is replaced by what the resolver makes of it.
        /// </summary>
        public virtual ISelector Resolve(ISelector tree, IResolver resolver, IPositionAssigner positionAssigner)
        {
            if (tree is Identifier)
                return resolver.Resolve((Identifier)tree, positionAssigner);
            IOperator oper = tree as IOperator;
            if (oper != null)
                for (int i = 0; i < oper.Operands.Length; i++)
                    oper.SetOperand(i, Resolve(oper.Operands[i], resolver, positionAssigner));
            return tree;
        }
    }
}
