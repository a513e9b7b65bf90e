namespace IBM.XMS.Match.Impl
{
    using System;
    using System.Collections;

    /// <summary>
    /// Interns shared subexpressions and numbers them, so each number also indexes the evaluation
    /// cache.
    /// </summary>
    [Serializable]
    internal sealed class InternTable : System.Collections.Hashtable, IInternTable, IBM.XMS.Match.IInternTable
    {
        const int COUNTER_LIMIT = 10000;
        const int MIN_REDUCE = 2000;
        /// <summary>
        /// Starts at 1 so ids keep clear of the zero tag the evaluation cache treats as invalid.
        /// </summary>
        int counter = 1;

        public InternTable() : base() {}


        #region IInternTable Members

        public int NextUniqueId
        {
            get
            {
                // Renumbers only once more than 10000 ids have been issued and at least 2000 are
                // no longer held, which keeps ids, and so cache size, close to the number of
                // entries.
                if (counter > COUNTER_LIMIT && counter - this.Count >= MIN_REDUCE) {
                    Compress();
                }
                // The id is taken before the increment, so EvalCacheSize stays one above the
                // highest id issued.
                return counter++;
            }
        }

        public int EvalCacheSize
        {
            get { return counter; }
        }

        #endregion IInternTable Members

        private void Compress()
        {
            // has to stay one greater than the number of entries
            counter = 1;
            IEnumerator e = this.Values.GetEnumerator();
            while (e.MoveNext()) {
                // this is not *quite* right; the entries in the hashtable
                // can share selectors.  This WILL work, though; the shared
                // selector will just get two new ids instead of getting one
                // new ID and one old.  This is OK because: 1. We're not
                // trying to snarf every last entry, only up to 2000 of them.
                // 2. Sharing selectors here is rare, anyway.  Sharing selectors
                // that *both* appear at the subexpr level is exceedingly rare.
                ((ISelector)(e.Current)).UniqueId = counter++;
            }
        }

        // Remove all elements of the InternTable and reset the counter.
        public override void Clear()
        {
            base.Clear();
            // Ids restart at 1 once nothing is interned.
            this.counter = 1;
        }
    }

    #region IInternTable Interface

    internal interface IInternTable : IDictionary
    {
        int NextUniqueId
        {
            get;
        }

        // the Id of the next selector that might
        // get interned
        int EvalCacheSize
        {
            get;
        }
    }
    #endregion IInternTable Interface
}
