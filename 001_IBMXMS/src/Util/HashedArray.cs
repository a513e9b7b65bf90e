namespace IBM.XMS.Util
{
    /// <summary>
    /// HashedArray implements a fast HashMap of objects implementing the Element interface
    /// </summary>
    public class HashedArray
    {
        /// <summary>
        /// HashedArray.Element
        /// </summary>
        public interface Element
        {
            /// <summary>Returns the element index. This method can be a property.</summary>
            /// <returns></returns>
            long Index { get; }
        }

        /// <summary>
        /// Each bucket is a growable array. Only the first counts[b] slots hold live elements;
        /// slots at or past that count are stale or null.
        /// </summary>
        private Element[][] buckets;
        private int[] counts;
        private int initBucketSize;
        private int totalSize;

        /// <summary>
        /// Create a HashedArray (with a initial number of buckets)
        /// </summary>
        public HashedArray(int nbuckets, int initBucketSize)
        {
            Init(nbuckets, initBucketSize);
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        protected internal HashedArray()
        {
        }

        /// <summary>
        /// Initialize the HashedArray
        /// </summary>
        protected internal virtual void Init(int nbuckets, int initBucketSize)
        {
            // nbuckets must be positive, because Get, Set and Remove take the index modulo
            // buckets.Length.
            buckets = new Element[nbuckets][];
            counts = new int[nbuckets];
            this.initBucketSize = initBucketSize;
        }

        /// <summary>
        /// Return the number of element added
        /// </summary>
        public virtual int Count
        {
            get
            {
                return totalSize;
            }
        }

        /// <summary>
        /// Return the element with the given index. If not found return null.
        /// </summary>
        public virtual Element Get(long index)
        {
            // Only the low 32 bits of the index pick the bucket; the sign bit is masked so the
            // remainder is never negative. For example, index 0x1_0000_0005 with 4 buckets uses
            // bucket 1, and so does index 5.
            int b = ((int)index & 0x7fffffff) % buckets.Length;

            Element[] bucket = buckets[b];
            if (bucket == null)
            {
                return null;
            }

            for (int i = 0; i < counts[b]; i++)
            {
                // The full 64-bit index is compared, so indexes that share a bucket are still told
                // apart.
                if (bucket[i].Index == index)
                {
                    return bucket[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Set a new element. If one already exists inside set it will be lost.
        /// </summary>
        public virtual void Set(Element value_Renamed)
        {
            // Set does not check for an existing index. A duplicate is appended and counted again,
            // and Get and Remove find the earlier one first.
            int b = ((int)value_Renamed.Index & 0x7fffffff) % buckets.Length;

            Element[] bucket = buckets[b];
            int count = counts[b];

            if (bucket == null)
            {
                // The first element of a bucket allocates initBucketSize slots, so initBucketSize
                // must be at least 1 for this write to fit.
                buckets[b] = bucket = new Element[initBucketSize];
            }
            else if (bucket.Length == count)
            {
                // make it twice bigger
                bucket = new Element[count * 2];
                // A full bucket doubles in size: with initBucketSize 4, the fifth element grows it
                // to 8 slots. Buckets never shrink.
                System.Array.Copy((System.Array)buckets[b], 0, (System.Array)bucket, 0, count);
                buckets[b] = bucket;
            }

            bucket[count] = value_Renamed;
            counts[b] = count + 1;
            totalSize++;
        }

        /// <summary>
        /// Remove and return the element or null if no element.
        /// </summary>
        public virtual Element Remove(long index)
        {
            Element obj = Get(index);

            if (obj != null)
            {
                int b = ((int)index & 0x7fffffff) % buckets.Length;
                Element[] bucket = buckets[b];
                int count = counts[b];

                int i = 0;
                // Get has already found a match, so this scan always stops inside the live range.
                while (bucket[i].Index != index)
                {
                    i++;
                }

                // Later elements move down one place to keep the live range contiguous. The last
                // old slot is not cleared, so it still holds a reference to the moved element.
                System.Array.Copy((System.Array)bucket, i + 1, (System.Array)bucket, i, count - i - 1);
                counts[b] = count - 1;
                totalSize--;
            }
            return obj;
        }

        /// <summary>
        /// Return all the elements in an array of Objects.
        /// </summary>
        /// <param name="values">The array initially can be empty.
        /// If the particular class needs to be kept use this:
        /// (X[]) hashedArray.ToArray(new X[hashedArray.Count])
        /// </param>
        public object[] ToArray(object[] values)
        {
            // Buckets are copied in bucket order, then insertion order within each bucket. values
            // must hold at least Count elements, or Array.Copy throws.
            int start = 0;
            for (int i = 0; i < buckets.Length; i++)
            {
                if (counts[i] > 0)
                {
                    System.Array.Copy((System.Array)buckets[i], 0, (System.Array)values, start, counts[i]);
                }
                start += counts[i];
            }
            return values;
        }

    }
}
