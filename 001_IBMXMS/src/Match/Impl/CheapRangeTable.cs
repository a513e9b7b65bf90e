namespace IBM.XMS.Match.Impl
{

    using System;
    using System.Collections;
    using IBM.XMS.Match.Selector.Impl;

    /// <summary>Implements an array of ranges with their associated
    /// children
    /// </summary>
    internal class CheapRangeTable
    {
        public static int numTables = 0;
        public static int numEntries = 0;

        internal int size;
        internal RangeEntry[] ranges;

        public CheapRangeTable()
        {
            // Starts with room for three ranges and doubles on demand.
            ranges = new RangeEntry[3];
        }

        public virtual bool IsEmpty
        {
            get
            {
                return size == 0;
            }

        }

        /// <summary>
        ///    Insert a range into the CheapRangeTable
        /// </summary>
        /// 
        /// <param name="test">Test to check for the entry</param>
        /// <param name="target">Payload that stores the test</param>
        public virtual void Insert(ISimpleTest test, object target)
        {
            if (size == ranges.Length)
            {
                // Doubling is safe because size equals ranges.Length here and is never zero, since
                // the array starts at three. For example 3 becomes 6, then 12.
                RangeEntry[] newRanges = new RangeEntry[2 * size];
                Array.Copy(ranges, 0, newRanges, 0, size);
                ranges = newRanges;
            }
            // No duplicate check is made; callers use GetExact first, so an identical range
            // inserted twice would be matched twice by Find.
            ranges[size] = new RangeEntry(test, target);
            size++;
        }

        /// <summary>
        /// Checks to see if a range exists in the CheapRangeTable
        /// </summary>
        /// <param name="test">Entry to test</param>
        /// <returns>Target object</returns>
        public virtual object GetExact(ISimpleTest test)
        {
            for (int t = 0; t < size; t++)
            {
                // Matching is by the exact range bounds and inclusiveness, not by overlap; the
                // first matching entry wins.
                if (ranges[t].CorrespondsTo(test))
                    return ranges[t].target;
            }
            return null;
        }

        /// <summary>
        /// Replaces a target inside of a CheapRangeTable.
        /// </summary>
        /// <param name="test">Test to replace</param>
        /// <param name="target">object associated with the test</param>
        public virtual void Replace(ISimpleTest test, object target)
        {
            // Replace only changes the target of an existing range and throws if the range was
            // never inserted.
            for (int t = 0; t < size; t++)
            {
                if (ranges[t].CorrespondsTo(test))
                {
                    ranges[t].target = target;
                    return;
                }
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        ///     Find all children that conform to a certain test
        ///     such as a=5 or b=5.
        /// </summary>
        /// <param name="val">The child that all children must
        /// correspond to.</param>
        /// <returns>Array of tests that corespond to the val passed in.</returns>
        public virtual ArrayList Find(ValueType val)
        {
            var results = new ArrayList(1);

            // Scans every range, so overlapping ranges each contribute their target. For example,
            // ranges [1,5] and [3,9] both match the value 4.
            for (int t = 0; t < size; t++)
            {
                if (ranges[t].Contains(val))
                {
                    results.Add(ranges[t].target);
                }
            }

            return results;
        }

        /// <summary>
        /// Deletes a given SimpleTest from the node.
        /// </summary>
        /// 
        /// <param name="test">SimpleTest to delete which conforms
        /// to a certain range of values</param>
        public virtual void Remove(ISimpleTest test)
        {
            if (size == 0)
            {
                throw new InvalidOperationException();
            }
            var k = -1;
            // The k < 0 condition stops the scan at the first match.
            for (var t = 0; k < 0 && t < size; t++)
            {
                if (ranges[t].CorrespondsTo(test))
                {
                    k = t;
                }
            }
            if (k < 0)
            {
                throw new InvalidOperationException();
            }
            // Shifts the tail left by one to keep entries contiguous. For example, with size 4 and
            // k 1, entries 2 and 3 move to 1 and 2. The old last slot keeps a stale reference but
            // lies beyond size.
            Array.Copy(ranges, k + 1, ranges, k, size - k - 1);
            size--;
        }

        /// <summary>
        /// A range of values together with the target associated with it.
        /// </summary>
        internal class RangeEntry
        {
            internal ValueType lower, upper;
            internal bool lowIncl, upIncl;
            internal object target;

            internal RangeEntry(ISimpleTest test, object t)
            {
                lower = test.Lower;
                lowIncl = test.LowIncl;
                upper = test.Upper;
                upIncl = test.UpIncl;
                target = t;
            }

            internal virtual bool CorrespondsTo(ISimpleTest t)
            {
                if (lowIncl != t.LowIncl || upIncl != t.UpIncl)
                {
                    return false;
                }
                // A null bound means the range is open on that side, so it only corresponds to
                // another test that is also unbounded there.
                if (lower == null)
                {
                    if (t.Lower != null)
                    {
                        return false;
                    }
                }
                else
                {
                    if (t.Lower == null
                        || !EvaluatorImpl.Equals(lower, t.Lower))
                    {
                        return false;
                    }
                }

                if (upper == null)
                {
                    if (t.Upper != null)
                    {
                        return false;
                    }
                }
                else
                {
                    if (t.Upper == null
                        || !EvaluatorImpl.Equals(upper, t.Upper))
                    {
                        return false;
                    }
                }

                return true;
            }

            internal virtual bool Contains(ValueType v)
            {
                if (lower != null)
                {
                    // A positive diff means the lower bound exceeds the value. Equality fails only
                    // for an exclusive bound, so "a > 5" rejects 5 while "a >= 5" accepts it.
                    var diff = EvaluatorImpl.Compare(lower, v);
                    if (diff > 0 || !lowIncl && diff == 0)
                    {
                        return false;
                    }
                }

                if (upper != null)
                {
                    // Mirror of the lower check: the value must not exceed the upper bound, and
                    // equality is allowed only when the upper bound is inclusive.
                    var diff = EvaluatorImpl.Compare(upper, v);
                    if (diff < 0 || !upIncl && diff == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
