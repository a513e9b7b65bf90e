/*
 * Caches evaluated expression values by integer id for one evaluation pass, using a generation
 * counter instead of clearing arrays between passes. PrepareCache starts a new pass and must run
 * before any Get or Save, since the arrays are created there. SaveExprValue stamps an entry with
 * the current generation, and GetExprValue returns only entries stamped in the current pass.
 */
namespace IBM.XMS.Match.Impl
{
    using System;

    using IBM.XMS.Util;

    using IBM.XMS.Match;

    internal class EvalCacheImpl : IEvalCache
    {
        static readonly TraceComponent tc = Tr.Register(typeof(EvalCacheImpl), "XmsMatchspace", "amqmxmsstd.NLS.CWSIHMessages");
        // generation == 0 indicates that the cache is invalid; don't look here
        // for a value for an expression.
        internal int generation = 1;

        /// <summary>
        /// Per-id generation stamps. An entry counts as cached only while its stamp equals
        /// generation, and fresh arrays hold 0, which never matches.
        /// </summary>
        internal int[] cacheTag;
        internal object[] cacheValue;
        public virtual void PrepareCache(int size)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PrepareCache", new object[] { "size: " + size });
            // Guarantee that all entries in the cache are invalidated.
            int currentSize = ((this.cacheTag == null) ? 0 : cacheTag.Length);
            // If the arrays already fit, one increment stales every entry at once. For example, a
            // value saved at generation 5 reads as null once this makes it 6.
            if (size <= currentSize)
            {
                // Before the counter can overflow, it restarts at 1 and clears the first size
                // stamps so they cannot match the reused low generations.
                if (generation == Int32.MaxValue)
                {
                    generation = 1;
                    for (int i = 0; i < size; i++)
                        cacheTag[i] = 0;
                }
                else
                {
                    generation += 1;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "PrepareCache");
                return;
            }
            // Make the cache twice the requested size to reduce resizing
            // for wildcarding anonymous match spaces.
            cacheTag = new int[2 * size];
            // A request for 10 ids on an empty cache allocates 20 slots.
            cacheValue = new object[2 * size];
            generation = 1;
            if (tc.EntryEnabled) Tr.Exit(tc, "PrepareCache");
        }

        public virtual object GetExprValue(int id)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetExprValue", new object[] { "id: " + id });

            object retval = null;
            // A stale entry and a saved null both come back as null.
            if (generation == cacheTag[id])
            {
                retval = cacheValue[id];
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetExprValue", new object[] { "result: " + retval });
            return retval;
        }

        public virtual void SaveExprValue(int id, object val)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SaveExprValue", new object[] { "id: " + id + ",value: " + val });
            cacheTag[id] = generation;
            cacheValue[id] = val;
            if (tc.EntryEnabled) Tr.Exit(tc, "SaveExprValue");
        }
    }
}
