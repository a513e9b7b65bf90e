using System;
using IBM.XMS.Util;

namespace IBM.XMS.Match
{
    public abstract class Matching
    {
        //----------------------------------------------------------------------
        // REQUIRED BOOTSTRAP
        //----------------------------------------------------------------------
        private static TraceComponent tc =
          Tr.Register(typeof(Matching),
          "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");

        private static Matching instance = null; 

        private static System.Exception createException = null;

        internal static IEvaluator eval = null;

        internal static ITransformer transformer = null;

        ///<summary> Create matchspace-wide cache for an evaluation.
        ///</summary>
        ///<returns>an interface to the cache with some capacity for wiping the cache
        ///within the guts of an expression, so caching can be done for the whole expression
        ///or just for certain sub-expressions.
        ///</returns> 
        public abstract IEvalCache CreateEvalCache();

        /// <summary>
        /// The concrete factory is created once, when the type is first used; a failure here is
        /// stored rather than thrown, so the type itself still loads.
        /// </summary>
        static Matching()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "Source info: @(#) 1.4 clients/dotnetclient/src/code/Match/Api/Matching.cs, netClient, nn00");

            CreateFactoryInstance();
        }

        private static void CreateFactoryInstance()
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateFactoryInstance");

            try
            {
                // The implementation is found by type name at run time; if the name does not
                // resolve, GetType returns null and CreateInstance throws, which the catch
                // records.
                instance = (Matching)System.Activator.CreateInstance(
                    System.Type.GetType("IBM.XMS.Match.Impl.MatchingImpl"));
            }
            catch (System.Exception ex)
            {
                FFDCFilter.ProcessException(ex, "IBM.XMS.Match.Matching", "XMS_MATCH_2",
                                            "IBM.XMS.Match.Impl.MatchingImpl");
                Tr.Error(tc, "UNABLE_TO_CREATE_MATCHING_INSTANCE_SIMA007", ex);

                // The failure is kept so that each later access to Instance can throw the original
                // cause.
                createException = ex;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateFactoryInstance");
        }

        static public Matching Instance
        {

            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "getInstance");

                // Instance is only null when creation failed, and createException is set on that
                // path.
                if (instance == null)
                {
                    throw createException;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "getInstance", "instance=" + instance);

                return instance;
            }
        }


        /// <summary> Create a new matchspace root node
        /// </summary>
        /// <param name="rootId">main Identifier of this matchspace - all
        /// selectors attached to root must refer to this Identifier non-null
        /// </param>
        /// <param name="enableCacheing">set to true to do cacheing of matches. Set to false
        /// if there is to be a very large number of different selectors in this matchspace
        /// (since each selector establishes a new node in the hierarchy)
        /// non-null
        /// </param>
        ///
        public abstract IMatchSpace CreateMatchSpace(Identifier rootId, bool enableCacheing);

        //----------------------------------------------------------------------
        // Signatures of factory methods for making an evaluator
        //----------------------------------------------------------------------
        static public IEvaluator Evaluator
        {
            // Nothing shown here assigns eval or transformer, so both stay null unless set
            // elsewhere in the assembly.
            get
            {
                return eval;
            }
        }

        static public ITransformer Transformer
        {
            get
            {
                return transformer;
            }
        }

        public abstract MatchParser PrimeMatchParser(MatchParser reuse,
          String selector,
          bool strict);

        ///<summary> Create a position assigner to associate subscriptions with entries in the
        /// evaluation vector. The returned PositionAssigner
        /// object is then used to extract all the Identifiers from each
        /// Selector, in turn, against which the Ids can be assigned
        /// unique positions in the offsetOrdering.
        ///</summary>
        public abstract IPositionAssigner CreatePositionAssigner();

        ///<summary> Create a resolver using no pre-assigned identifiers. It is up to the
        /// client to specify all identifier positions.</summary>
        ///
        ///<returns>Resolver a new Resolver appropriate to this provider.</returns>
        ///
        public abstract IResolver CreateMinimalResolver();

        // Use these to construct selectors
        //
        ///<summary> Create a Conjunction, the default, empty equality selector which
        /// matches everything.
        ///</summary>
        public abstract IConjunction CreateConjunction();

        ///<summary> Create a new Conjunction with one selector, to be followed on the
        /// done
        ///</summary>
        public abstract IConjunction CreateConjunction(ISelector sel);

        ///<summary> Create a new Conjunction with one SimpleTest (to allow inlining
        /// an Identifier descr in the Conjunction module)
        ///</summary>
        public abstract IConjunction CreateConjunction(ISimpleTest test);

        public abstract ILiteral CreateLiteral(Object obj);

        public abstract IOperator CreateOperator(int op, ISelector operand);

        public abstract IOperator CreateOperator(int op, ISelector op1, ISelector op2);

        public abstract IOperator CreateLikeOperator(ISelector ar, String pattern,
          bool escaped, char escape);

        ///<preconditions><strong>(1)</strong>The subject identifier (the <c>ar</c>
        /// parameter) is a flattened-map lookup having the form:
        /// <code>mapname.lookupkey</code>. If a nested-map lookup is being requested
        /// then all un-flattened components of the identifier need to be
        /// concatenated to give the caller the desired string - this is the
        /// caller's responsibility.
        /// <strong>(2)</strong>Like only supports the '%' wildcard, which is interpreted
        /// here in the MQ hierarchical topic-syntax as representing '#' (in other words:
        /// in the Selection grammar this method will interpret '%' as being '#'. This
        /// implicit assumption is an interim measure and shouldn't be relied upon.</preconditions>
        public abstract IOperator CreateTopicLikeOperator(ISelector ar, String pattern);

        /// <summary> This call constructs an identifier to be included in a Selector
        /// </summary>
        public abstract Identifier CreateIdentifier(String name);

        /// <summary>
        /// A selector counts as simple when it refers to exactly one identifier; a null sel throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsSimple(ISelector sel)
        {
            return sel.NumIds == 1;
        }

    }
}
