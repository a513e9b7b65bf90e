using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// A selector node applying an operator (a SelectorConstants operator code) to one or two
    /// operands.
    /// </summary>
    internal class OperatorImpl : SelectorImpl, IOperator
    {
        protected int op_;
        protected ISelector[] operands_;

        internal OperatorImpl(int op, ISelector operand)
        {
            op_ = op;
            operands_ = new ISelector[] { operand };
            numIds_ = operand.NumIds;
            AssignType();
        }

        internal OperatorImpl(int op, ISelector operand1, ISelector operand2)
        {
            op_ = op;
            operands_ = new ISelector[] { operand1, operand2 };
            numIds_ = operand1.NumIds + operand2.NumIds;
            AssignType();
        }

        public virtual int Op
        {
            get { return op_; }
        }

        public virtual ISelector[] Operands
        {
            get { return operands_; }
        }

        public virtual void SetOperand(int i, ISelector operand)
        {
            operands_[i] = operand;
        }

        /// <summary>
        /// The type of the result: boolean for logical, comparison and test operators, numeric for
        /// arithmetic ones.
        /// </summary>
        public virtual void AssignType()
        {
            switch (op_)
            {
                case SelectorConstants.NEG:
                case SelectorConstants.PLUS:
                case SelectorConstants.MINUS:
                case SelectorConstants.TIMES:
                case SelectorConstants.DIV:
                    type_ = SelectorConstants.NUMERIC;
                    break;
                default:
                    type_ = SelectorConstants.BOOLEAN;
                    break;
            }
        }

        /// <summary>
        /// The selector text of this subtree, operands that are themselves operators in
        /// parentheses.
        /// </summary>
        public override string ToString()
        {
            switch (op_)
            {
                case SelectorConstants.NOT: return "NOT " + Wrap(operands_[0]);
                case SelectorConstants.NEG: return "-" + Wrap(operands_[0]);
                case SelectorConstants.ISNULL: return Wrap(operands_[0]) + " IS NULL";
            }
            return Wrap(operands_[0]) + " " + OpText[op_ - SelectorConstants.FIRST_BINARY] + " " + Wrap(operands_[1]);
        }

        private static readonly string[] OpText = { "<>", ">", "<", ">=", "<=", "=", "AND", "OR", "+", "-", "*", "/" };

        protected static string Wrap(ISelector operand)
        {
            return operand is IOperator ? "(" + operand + ")" : operand.ToString();
        }
    }
}
