using System;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// Contains imformation on the boxing used by a given JSchema.
    /// </summary>
    internal class JSBoxManager
    {
        /// Top level part of the message referenced by this accessor
        JMFNativePart part_;

        /// 2 Dimenstional Array maps Boxed accessors to their containing variant's accesor
        /// The second element is its accessor once boxed
        int[][] boxed_;

        /// Local (interpreter) versions of the unboxed lists
        object[] boxedCache_;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="part"></param>
        /// <param name="boxed"></param>
        internal JSBoxManager(JMFNativePart part, int[][] boxed)
        {
            part_ = part;
            boxed_ = boxed;
            Reset();
        }

        /// <summary>
        /// Initializes cached lists
        /// </summary>
        internal void Reset()
        {
            boxedCache_ = new object[boxed_.Length];
        }

        /// <summary>
        /// Destroys any cached lists that belong to this boxed accessor
        /// </summary>
        internal void CleanupBoxedCache(int boxedAccessor)
        {
            // Several cache slots can share one containing field, so every slot whose box accessor
            // matches is cleared, not just the first.
            for (int i = 0; i < boxedCache_.Length; i++)
            {
                if (boxed_[i][0] == boxedAccessor)
                {
                    boxedCache_[i] = null;
                }
            }
        }

        /// <summary>
        /// cutomer unboxed access is bogus, so return the non-boxed
        /// equivalent which represents the whole list
        /// </summary>
        internal int GetBoxAccessor(int boxedIndex)
        {
            // Returns the accessor of the whole containing list rather than of the boxed member.
            return boxed_[boxedIndex][0];
        }

        /// <summary>
        /// Gets whether a boxed field is present
        /// </summary>
        /// <param name="accessor"></param>
        /// <returns></returns>
        internal bool IsPresent(int[] accessor)
        {
            // Presence means a cached view exists for the slot or the containing box list is present
            // in the message part; accessor[0] is used as the slot index.
            return boxedCache_[accessor[0]] != null || part_.IsPresent(boxed_[accessor[0]][0]);
        }

        /// <summary>
        /// Gets a boxed field
        /// </summary>
        /// 
        internal object GetBoxedLValue(int accessor)
        {
            // The cached view is reused so that repeated reads return the same list object;
            // SetBoxedValue relies on that identity.
            JSBoxedListImpl boxed = (JSBoxedListImpl)boxedCache_[accessor];
            if (boxed != null)
            {
                return boxed;
            }

            JSVaryingList list = (JSVaryingList)part_.GetValue(boxed_[accessor][0]);
            boxedCache_[accessor] = boxed = JSBoxedListImpl.Create(list, boxed_[accessor][1]);
            return boxed;
        }

        /// <summary>
        /// Gets a boxed Tuple field
        /// </summary>
        internal object GetBoxedTupleLValue(int accessor)
        {
            JSBoxedListImpl boxed = (JSBoxedListImpl)boxedCache_[accessor];
            if (boxed != null)
            {
                // Callers of the tuple form get the underlying box list, not the boxed view,
                // although the view is what is cached.
                return boxed.subList;
            }
            // GetInternal is used instead of GetValue to reach the stored varying list for a tuple
            // box.
            JSMessageData pd = (JSMessageData)(object)part_;
            JSVaryingListImpl list = (JSVaryingListImpl)pd.GetInternal(boxed_[accessor][0]);
            boxedCache_[accessor] = boxed = JSBoxedListImpl.Create((JSVaryingList)list, boxed_[accessor][1]);
            return boxed.subList;
        }

        internal void SetBoxedValue(int accessor, object val)
        {
            // Check to see if this is the value that's stored in our cache.
            // If so, then we can assume that this is just a reecho of the
            // value from the cache, and we can just ignore it.
            if (val == boxedCache_[accessor])
            {
                return;
            }

            // Get/Make the boxed list.
            int boxListIdx = boxed_[accessor][0];
            JSVaryingList subList;
            if (part_.IsPresent(boxListIdx))
            {
                subList = (JSVaryingList)part_.GetValue(boxListIdx);
            }
            else
            {
                // When the containing list is absent, a new one is created sized from the value
                // being set.
                subList = (JSVaryingList)(object)part_.CreateBoxList(boxListIdx, val);
            }

            // Now, create a new cache entry.
            boxedCache_[accessor] = JSBoxedListImpl.Create(subList, boxed_[accessor][1], val);
        }

        internal void SetBoxedTupleValue(int accessor, object val)
        {
            // Check to see if this is the value that's stored in our cache.
            // If so, then we can assume that this is just a reecho of the
            // value from the cache, and we can just ignore it.
            if (val == boxedCache_[accessor])
            {
                return;
            }

            // Get/Make the boxed list.
            int boxListIdx = boxed_[accessor][0];
            JSVaryingList subList = null;
            if (part_.IsPresent(boxListIdx))
            {
                subList = (JSVaryingList)part_.GetValue(boxListIdx);
                // An existing tuple box is reused only when its element count equals the new
                // value's size; otherwise a fresh box is created, since JSBoxedListImpl rejects
                // size mismatches.
                if (subList.Count != JSListImpl.GetSize(val))
                {
                    subList = null;
                }
            }
            if (subList == null)
            {
                subList = (JSVaryingList)(object)part_.CreateTupleBox(boxListIdx, val);
            }


            // The constructor writes val into the parts, so the cache entry and the stored data
            // change together.
            boxedCache_[accessor] = JSBoxedListImpl.Create(subList, boxed_[accessor][1], val);
        }
    }
}
