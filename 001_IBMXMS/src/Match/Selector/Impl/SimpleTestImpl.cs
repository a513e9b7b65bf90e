/*
 * Classifies a selector about one identifier into a kind and keeps what that kind needs: the
 * identifier, an equality value, numeric bounds and any whole selectors that could not be reduced
 * (Tests). The constructor reads the shape of the tree, and Compare handles a comparison with a
 * literal. Combine then intersects further tests on the same identifier into this one, narrowing
 * numeric bounds and appending leftover selectors. ShedSubtests moves unheld tests to a residual
 * list. ToSelector rebuilds an equivalent selector from the state at any point, and ToString
 * prints that rebuilt tree.
 */
using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A test on one identifier (a SimpleTestConstants kind: true, false, equality, null, not null
    /// or a numeric range), made from a selector that names only that identifier.
    /// </summary>
    internal class SimpleTestImpl : ISimpleTest
    {
        private ISelector selector_;

        internal SimpleTestImpl(ISelector selector)
        {
            selector_ = selector;
            // Tests starts empty rather than null, so AddTests, ShedSubtests and ToSelector can
            // iterate and concatenate it directly.
            Tests = new ISelector[0];
            IOperator oper = selector as IOperator;
            // The first operand, or null when the selector is not an operator.
            ISelector operand = oper == null ? null : oper.Operands[0];
            if (selector is Identifier)
            {
                Set(SimpleTestConstants.ID, selector);
            }
            else if (oper.Op == SelectorConstants.NOT && operand is Identifier)
            {
                Set(SimpleTestConstants.NOTID, operand);
            }
            else if (oper.Op == SelectorConstants.ISNULL && operand is Identifier)
            {
                Set(SimpleTestConstants.NULL, operand);
            }
            else if (oper.Op == SelectorConstants.NOT && operand is IOperator && ((IOperator)operand).Op == SelectorConstants.ISNULL
                     && ((IOperator)operand).Operands[0] is Identifier)
            {
                // NOT (x IS NULL) is recorded as a NOTNULL test on x.
                Set(SimpleTestConstants.NOTNULL, ((IOperator)operand).Operands[0]);
            }
            else if (oper.Op >= SelectorConstants.NE && oper.Op <= SelectorConstants.EQ && oper.Operands[1] is ILiteral && operand is Identifier)
            {
                // Identifier on the left and literal on the right; this relies on the operator
                // codes from NE through EQ being one contiguous run.
                Compare(oper.Op, operand, ((ILiteral)oper.Operands[1]).Value);
            }
            else if (oper.Op >= SelectorConstants.NE && oper.Op <= SelectorConstants.EQ && operand is ILiteral && oper.Operands[1] is Identifier)
            {
                // 5 < x is x > 5.
                int[] swapped = { SelectorConstants.NE, SelectorConstants.LT, SelectorConstants.GT,
                                  SelectorConstants.LE, SelectorConstants.GE, SelectorConstants.EQ };
                // The table is indexed by op minus NE in the order NE, GT, LT, GE, LE, EQ, as
                // OperatorImpl's OpText lists them. For example, LT at index 2 maps to GT.
                Compare(swapped[oper.Op - SelectorConstants.NE], oper.Operands[1], ((ILiteral)operand).Value);
            }
            else
            {
                // Any other test (LIKE, arithmetic) is held whole, to be matched or shed later.
                bool like = oper.Op == SelectorConstants.LIKE || oper.Op == SelectorConstants.TOPIC_LIKE;
                // The identifier is the first one FindIdentifier meets. LIKE and TOPIC_LIKE give
                // STRINGOTH, and anything else is treated as NUMERIC.
                Set(like ? SimpleTestConstants.STRINGOTH : SimpleTestConstants.NUMERIC, FindIdentifier(selector));
                Tests = new ISelector[] { selector };
            }
        }

        private void Set(int kind, ISelector id)
        {
            Kind = kind;
            // id may be null when FindIdentifier found no identifier, hence the null check below.
            Identifier = (Identifier)id;
            // The test says what the identifier must be; the matcher for it is chosen by that type.
            if (Identifier != null && Identifier.Type == SelectorConstants.IDENTIFIER)
            {
                // Type is narrowed only while it is still the generic IDENTIFIER. NULL, NOTNULL
                // and EQ leave it as it is.
                if (kind == SimpleTestConstants.ID || kind == SimpleTestConstants.NOTID)
                    Identifier.Type = SelectorConstants.BOOLEAN;
                else if (kind == SimpleTestConstants.NUMERIC)
                    Identifier.Type = SelectorConstants.NUMERIC;
                else if (kind == SimpleTestConstants.STRINGOTH)
                    Identifier.Type = SelectorConstants.STRING;
            }
        }

        private void Compare(int op, ISelector id, object value)
        {
            // Example: x <> FALSE gives false == false, so ID. x = FALSE gives false == true, so
            // NOTID.
            if (value is bool && (op == SelectorConstants.EQ || op == SelectorConstants.NE))
            {
                // x = TRUE is the test x; x = FALSE (or x <> TRUE) is NOT x.
                Set(((bool)value) == (op == SelectorConstants.EQ) ? SimpleTestConstants.ID : SimpleTestConstants.NOTID, id);
            }
            else if (value is ValueType && !(value is bool))
            {
                // Examples: x >= 3 gives Lower 3 inclusive and no upper bound. x = 3 gives both
                // bounds 3 inclusive, which SetPoint turns into Value 3. x <> 3 gives no bounds.
                Set(SimpleTestConstants.NUMERIC, id);
                if (op == SelectorConstants.EQ || op == SelectorConstants.GT || op == SelectorConstants.GE)
                {
                    Lower = (ValueType)value;
                    LowIncl = op != SelectorConstants.GT;
                }
                if (op == SelectorConstants.EQ || op == SelectorConstants.LT || op == SelectorConstants.LE)
                {
                    Upper = (ValueType)value;
                    UpIncl = op != SelectorConstants.LT;
                }
                // NE sets no bound, so the whole comparison is kept as a test to be evaluated.
                if (op == SelectorConstants.NE)
                    Tests = new ISelector[] { selector_ };
                SetPoint();
            }
            else if (op == SelectorConstants.EQ)
            {
                // Reached for an equality with a non-numeric, non-boolean value such as a string.
                Set(SimpleTestConstants.EQ, id);
                if (Identifier.Type == SelectorConstants.IDENTIFIER && value is string)
                    Identifier.Type = SelectorConstants.STRING;
                Value = value;
            }
            else
            {
                // Any other comparison with a non-numeric value, such as x > 'abc' or x <> 'abc',
                // is kept whole as a test.
                Set(SimpleTestConstants.STRINGOTH, id);
                Tests = new ISelector[] { selector_ };
            }
        }

        /// <summary>
        /// Depth-first and left to right. It returns null when the tree holds no identifier.
        /// </summary>
        private static ISelector FindIdentifier(ISelector sel)
        {
            if (sel is Identifier || !(sel is IOperator))
                return sel is Identifier ? sel : null;
            foreach (ISelector operand in ((IOperator)sel).Operands)
            {
                ISelector id = FindIdentifier(operand);
                if (id != null)
                    return id;
            }
            return null;
        }

        public virtual object Value { get; private set; }
        public virtual int Kind { get; private set; }
        public virtual System.ValueType Lower { get; private set; }
        public virtual bool LowIncl { get; private set; }
        public virtual ISelector[] Tests { get; private set; }
        public virtual bool UpIncl { get; private set; }
        public virtual System.ValueType Upper { get; private set; }
        public virtual Identifier Identifier { get; private set; }

        /// <summary>
        /// Merges another test on the same identifier into this one; false when no value can pass
        /// both.
        /// </summary>
        public virtual bool Combine(ISimpleTest other)
        {
            // NULL fits only with another NULL. For example, x IS NULL combined with x = 3 yields
            // false.
            if (Kind == SimpleTestConstants.NULL || other.Kind == SimpleTestConstants.NULL)
                return Kind == other.Kind;
            // Another NOTNULL leaves this test unchanged.
            if (other.Kind == SimpleTestConstants.NOTNULL)
                return true;
            if (Kind == SimpleTestConstants.NOTNULL)
            {
                // This test was only NOTNULL, so it takes over all of the other's state.
                // Identifier is kept.
                Kind = other.Kind; Value = other.Value; Tests = other.Tests;
                Lower = other.Lower; LowIncl = other.LowIncl; Upper = other.Upper; UpIncl = other.UpIncl;
                return true;
            }
            // ID and NOTID cannot both hold, while two equal kinds agree.
            if ((Kind == SimpleTestConstants.ID || Kind == SimpleTestConstants.NOTID)
                && (other.Kind == SimpleTestConstants.ID || other.Kind == SimpleTestConstants.NOTID))
                return Kind == other.Kind;
            if (Kind == SimpleTestConstants.EQ && other.Kind == SimpleTestConstants.EQ)
                return EvaluatorImpl.Equals(Value, other.Value);
            if (Kind == SimpleTestConstants.NUMERIC && other.Kind == SimpleTestConstants.NUMERIC)
            {
                // Keeps the higher lower bound. With this x >= 5 and other x > 5, Bound returns 1,
                // so the bound becomes exclusive 5.
                if (other.Lower != null && (Lower == null || Bound(other.Lower, Lower, !other.LowIncl) > 0))
                {
                    Lower = other.Lower;
                    LowIncl = other.LowIncl;
                }
                // Keeps the lower upper bound. With this x <= 7 and other x < 7, Bound returns -1,
                // so the bound becomes exclusive 7. An inclusive other at the same value returns 1
                // and leaves this bound as it is.
                if (other.Upper != null && (Upper == null || Bound(other.Upper, Upper, other.UpIncl) < 0))
                {
                    Upper = other.Upper;
                    UpIncl = other.UpIncl;
                }
                AddTests(other.Tests);
                SetPoint();
                // With a bound missing on either side the range cannot be empty.
                if (Lower == null || Upper == null)
                    return true;
                int cmp = EvaluatorImpl.Compare(Lower, Upper);
                // Example: x > 5 with x < 5 gives cmp 0 and not both inclusive, so false. x >= 5
                // with x <= 5 is true, and SetPoint has set Value to 5.
                return cmp < 0 || (cmp == 0 && LowIncl && UpIncl);
            }
            if (Kind == SimpleTestConstants.STRINGOTH && other.Kind == SimpleTestConstants.EQ)
            {
                // The equality is taken over, but this test's existing Tests are kept and still
                // apply.
                Kind = SimpleTestConstants.EQ;
                Value = other.Value;
                return true;
            }
            // Any other pairing, such as an EQ with a NUMERIC, keeps the other as a whole selector
            // test. It reports true without judging whether both can hold.
            AddTests(new ISelector[] { other.ToSelector() });
            return true;
        }

        // A numeric range of one value is an equality test on that value.
        private void SetPoint()
        {
            Value = Lower != null && Upper != null && LowIncl && UpIncl && EvaluatorImpl.Compare(Lower, Upper) == 0 ? Lower : null;
        }

        // Compares two bounds; at equal values the exclusive one (strict) is the tighter.
        private static int Bound(ValueType a, ValueType b, bool strictIsMore)
        {
            int cmp = EvaluatorImpl.Compare(a, b);
            // Example: Bound(5, 5, true) returns 1 and Bound(5, 5, false) returns -1.
            return cmp != 0 ? cmp : strictIsMore ? 1 : -1;
        }

        private void AddTests(ISelector[] more)
        {
            // Builds a new array holding the old tests followed by the new ones, in order.
            ISelector[] all = new ISelector[Tests.Length + more.Length];
            Tests.CopyTo(all, 0);
            more.CopyTo(all, Tests.Length);
            Tests = all;
        }

        public virtual ISelector ToSelector()
        {
            ISelector id = Identifier;
            ISelector sel = null;
            switch (Kind)
            {
                case SimpleTestConstants.ID: sel = id; break;
                case SimpleTestConstants.NOTID: sel = new OperatorImpl(SelectorConstants.NOT, id); break;
                case SimpleTestConstants.NULL: sel = new OperatorImpl(SelectorConstants.ISNULL, id); break;
                case SimpleTestConstants.NOTNULL:
                    sel = new OperatorImpl(SelectorConstants.NOT, new OperatorImpl(SelectorConstants.ISNULL, id));
                    break;
                case SimpleTestConstants.EQ: sel = new OperatorImpl(SelectorConstants.EQ, id, new LiteralImpl(Value)); break;
                case SimpleTestConstants.NUMERIC:
                    // A single-value range is rebuilt as x = value. Otherwise it becomes the lower
                    // bound, ANDed with the upper bound.
                    if (Value != null)
                        sel = new OperatorImpl(SelectorConstants.EQ, id, new LiteralImpl(Value));
                    else if (Lower != null)
                        sel = new OperatorImpl(LowIncl ? SelectorConstants.GE : SelectorConstants.GT, id, new LiteralImpl(Lower));
                    if (Upper != null && Value == null)
                        sel = And(sel, new OperatorImpl(UpIncl ? SelectorConstants.LE : SelectorConstants.LT, id, new LiteralImpl(Upper)));
                    break;
            }
            // Held tests are ANDed on the right in order. A NUMERIC x <> 3 has no bounds, so it is
            // just that test.
            foreach (ISelector test in Tests)
                sel = And(sel, test);
            // Nothing left to test, for instance a NUMERIC with no bounds and no tests, becomes
            // the literal TRUE.
            return sel ?? new LiteralImpl(true);
        }

        private static ISelector And(ISelector a, ISelector b)
        {
            return a == null ? b : new OperatorImpl(SelectorConstants.AND, a, b);
        }

        /// <summary>
        /// Moves the tests this simple test cannot hold into the residual list; false when the
        /// simple test is left empty. Only a LIKE on the identifier itself is held (by the string
        /// matcher); a numeric test is left empty when it has no bound.
        /// </summary>
        internal virtual bool ShedSubtests(IList residual)
        {
            ArrayList kept = new ArrayList();
            foreach (ISelector test in Tests)
            {
                // At most one test is kept: the first LIKE whose first operand is an identifier,
                // and only for STRINGOTH.
                if (Kind == SimpleTestConstants.STRINGOTH && kept.Count == 0 && test is LikeOperatorImpl
                    && ((LikeOperatorImpl)test).Operands[0] is Identifier)
                    kept.Add(test);
                else
                    residual.Add(test);
            }
            Tests = (ISelector[])kept.ToArray(typeof(ISelector));
            // A STRINGOTH that kept no LIKE has nothing left for the matcher, so this returns
            // false.
            if (Kind == SimpleTestConstants.STRINGOTH)
                return Tests.Length > 0;
            // Example: x <> 3 has no bounds and its test went to residual, so this returns false.
            if (Kind == SimpleTestConstants.NUMERIC)
                return Lower != null || Upper != null;
            // ID, NOTID, NULL, NOTNULL and EQ carry their test in the kind itself.
            return true;
        }

        public override string ToString()
        {
            // Two tests with the same state print the same text.
            return ToSelector().ToString();
        }
    }
}
