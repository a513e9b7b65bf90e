/*
 * Supplies the match-space machinery's concrete objects: match spaces, evaluation caches, parser
 * priming, test helpers, and selector trees built from conjunctions, literals, operators and
 * identifiers. Most methods only return a new implementation object. The two LIKE builders turn a
 * parsed pattern into one of three selector shapes, so callers get an IOperator without knowing
 * which shape was chosen.
 */
namespace IBM.XMS.Match.Impl
{
    using System;

    using IBM.XMS.Util;

    using IBM.XMS.Match;
    using IBM.XMS.Match.Selector.Impl;

    internal class MatchingImpl : Matching
    {
        #region Constructors

        public MatchingImpl() : base()
        {
            // The evaluator and transformer go into fields inherited from Matching, so they are
            // set once for this instance.
            eval = new IBM.XMS.Match.Selector.Impl.EvaluatorImpl();
            transformer = new IBM.XMS.Match.Selector.Impl.TransformerImpl();
        }

        #endregion Constructors

        #region Utility methods for MatchSpace

        /// <summary>
        /// The cacheing flag is passed through unchanged to the new match space.
        /// </summary>
        public override IMatchSpace CreateMatchSpace(Identifier rootId, bool enableCacheing)
        {
            return new MatchSpaceImpl(rootId, enableCacheing);
        }

        /// <summary>
        /// Each call returns a separate cache with its own generation counter, so caches are not
        /// shared between callers.
        /// </summary>
        public override IEvalCache CreateEvalCache()
        {
            return new EvalCacheImpl();
        }

        #endregion Utility methods for MatchSpace

        #region Utility methods for Parser

        public override MatchParser PrimeMatchParser(MatchParser parser, string selector, bool strict)
        {
            return MatchParserImpl.Prime(parser, selector, strict);
        }

        #endregion Utility methods for Parser

        #region Utility methods called by tests

        public override IPositionAssigner CreatePositionAssigner()
        {
            return new PositionAssignerImpl();
        }

        public override IResolver CreateMinimalResolver()
        {
            return new MinimalResolver();
        }

        #endregion Utility methods called by tests

        #region Handling of selectors

        public override IConjunction CreateConjunction()
        {
            return new ConjunctionImpl();
        }

        public override IConjunction CreateConjunction(ISelector sel)
        {
            return new ConjunctionImpl(sel);
        }

        public override IConjunction CreateConjunction(ISimpleTest test)
        {
            return new ConjunctionImpl(test);
        }

        public override ILiteral CreateLiteral(Object obj)
        {
            return new LiteralImpl(obj);
        }

        // Construct an operator selector. op is the operator token.
        // operand is the operand selector.
        public override IOperator CreateOperator(int op, ISelector operand)
        {
            return new OperatorImpl(op, operand);
        }

        // Construct an operator selector. op is the operator token.
        // op1, op2 are the operand selectors.
        public override IOperator CreateOperator(int op, ISelector op1, ISelector op2)
        {
            return new OperatorImpl(op, op1, op2);
        }

        /// <summary>
        /// A null parse result yields null, and no operator is built.
        /// </summary>
        public override IOperator CreateLikeOperator(ISelector ar, String pattern, Boolean escaped, char escape)
        {
            object obj = IBM.XMS.Match.Selector.Impl.Pattern.ParsePattern(pattern, escaped, escape);
            if (obj == null) { return null; }
            // The matchMany sentinel is compared by reference. The result is operator token 1
            // wrapped around operator token 3 applied to ar, so the pattern itself is not kept.
            if (obj == IBM.XMS.Match.Selector.Impl.Pattern.matchMany) { return CreateOperator(1, (ISelector)CreateOperator(3, ar)); }
            // When the parser returns a plain string, the result is a two-operand operator with
            // token 45 comparing ar against that string as a literal.
            if (obj is String) { return CreateOperator(45, ar, (ISelector)CreateLiteral(obj)); }
            // Otherwise the parsed Pattern is kept with token 4, together with the source text and
            // escape settings.
            return new LikeOperatorImpl(4, ar, (IBM.XMS.Match.Selector.Impl.Pattern)obj, pattern, escaped, escape);
        }

        public override Identifier CreateIdentifier(string name)
        {
            return new IdentifierImpl(name);
        }

        #endregion Handling of selectors

        #region Handling of topic selectors

        /// <summary>
        /// Topic variant of CreateLikeOperator: it parses with TopicPattern, has no escape
        /// character, and checks for matchMany and string results in the same way.
        /// </summary>
        public override IOperator CreateTopicLikeOperator(ISelector ar, String pattern)
        {
            object obj = TopicPattern.ParsePattern(pattern);

            if (obj == Pattern.matchMany) { return CreateOperator(1, (ISelector)CreateOperator(3, ar)); }
            if (obj is String) { return CreateOperator(45, ar, (ISelector)CreateLiteral(obj)); }

            // Token 5 marks the topic form; escaped is false and the escape is '\0' because topic
            // patterns take no escape here.
            return new LikeOperatorImpl(5, ar, (Pattern)obj, pattern, false, '\0');
        }
        #endregion Handling of topic selectors
    }
}
