using System;

namespace IBM.XMS.Match
{
    ///<summary>
    /// Cache used for evaluating a single selector against a given instance of a JMS message,
    /// a new IEvalCache instance is used for each instance of a message. Therefore:
    /// <ul>
    /// <li>Resides only in a single thread of execution; as multiple messages are always parsed
    ///     in separate threads.</li>
    /// <li>Doesn't survive past completion of a selector sub-parse; whereupon caching
    ///     results for future use would indicate ignoring the fact that message changes
    ///     between each separate parse.</li>
    /// </ul>
    ///</summary>
    public interface IEvalCache
    {
        ///<summary> Prepare this cache with room to hold <c>size</c> objects before
        /// being cleared for the next usage.
        ///</summary>
        ///<param name="size">the size to prepare for.</param>
        void PrepareCache(int size);

        ///<summary> Get the value associated with the expression having id <code>id</code>.
        ///Id's monotonically-increasing and start at zero.</summary>
        ///<param name="id">of the expression for which value is to be retrieved.
        ///</param>
        ///<returns>the non-null verbatim value <code>Object</code> associated with
        /// the expression having id <code>id</code> - if any.
        ///</returns>
        ///<preconditions><code>id</code>corresponds at some point to a previously
        /// <code>Identifier</code> on which this cache has been primed - id's
        ///start at zero and are ascending.</preconditions>
        Object GetExprValue(int id);

        ///<summary> Associates the specified value <code>val</code> with the expression
        /// having id <code>id</code>.
        ///</summary>
        ///<param name="id">the id of the expression to be cached.
        ///</param>
        ///<param name="val">the raw value obtained from resolving the expression.
        ///</param>
        ///<preconditions><code>id</code> lies within the range of expressions
        ///having potential for caching that was given to <code>prepareCache(int)</code>
        ///– id's start at zero and are monotonically ascending.</preconditions> 
        void SaveExprValue(int id,
        Object val);

    }

    #region struct EvalCache_Fields
    // The purpose of this is to allow declaration of struct-static constants - since C# doesn't
    // support them in the normal way.
    internal struct EvalCache_Fields
    {
        /// <summary>
        /// Shared cache that caches nothing; it can stand in wherever no caching is wanted.
        /// </summary>
        public static readonly IEvalCache DUMMY =
          new AnonymousClassEvalCache();
    }
    #endregion

    #region struct AnonymousClassEvalCache
    // The purpose of this is to supply an anonymous-class interface implementation to Java.
    internal class AnonymousClassEvalCache : IEvalCache
    {
        public virtual void PrepareCache(int size)
        {
        }
        public virtual Object GetExprValue(int id)
        {
            // Always returns null, so a caller always treats the value as not cached and works it
            // out again.
            return null;
        }
        public virtual void SaveExprValue(int id, Object val)
        {
        }
    }
    #endregion


}
