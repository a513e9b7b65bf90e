using System;
using System.Collections;
using System.Threading;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A pool manager manages a collection of pool instances and
    /// provides efficieny checkout and checkin access to these
    /// pools using some customizable work distribution function.
    ///
    /// At construction a number of pools are created by the pool
    /// manager. These are all independent pools, but managed by
    /// the pool manager. When a user requests an object the pool
    /// manager picks a pool and requests an object and tries to
    /// optimize object distribution such that there is efficient
    /// access by multiple threads.
    /// </summary>
    public sealed class PoolManager
    {
        // Constanst defined here
        private const int INVALID_POOL_INDEX = -1;

        // Thread local slot
        private LocalDataStoreSlot slot_;

        // The pool manager policy
        private IPoolManagerPolicy policy_;

        // What type do the pools contain
        private Type pooledType_;

        // The pools themselves
        private IPool[] pools_;

        // The number of pooled objects within the pool manager
        private int pooledObjectCount_ = 0;

        // Hashtable to contain objects we maintain a pool Id for
        private Hashtable objToPoolTable;

        // The pool Id generator; we start it off at INVALID_POOL_INDEX so this
        // this point to the first pool id
        private int poolIdGen_ = INVALID_POOL_INDEX;

        // PRIVATE STUFF

        /// <summary>
        /// Returns the next pool index to use when getting or putting
        /// objects into the managed pools.
        /// </summary>
        private int NextPoolToUse
        {
            get {
                // The cast to uint keeps the modulo non-negative after the counter wraps past
                // int.MaxValue. The first call turns -1 into 0.
                return (int)((uint)Interlocked.Increment(ref poolIdGen_) % pools_.Length);
            }
        }

        /// <summary>
        /// The Id value that is used to indicate a pool id that is not
        /// valid.
        /// </summary>
        public static short InvalidPoolIdValue
        {
            get {
                // This returns -1, so a PoolId stored as short can hold it.
                return INVALID_POOL_INDEX;
            }
        }

        /// <summary>
        /// Creates a pool manager that manages a specific number of pools.
        ///
        /// </summary>
        /// <param name="numberOfPools">
        /// The number of pools to create; greater than 1. It is assumed that
        /// a given pool manager will have the same number of pools throughout
        /// its life time.
        /// </param>
        /// <param name="creator">
        /// This interface will allow the pool manager to create a new pool
        /// on demand; this interface is called the required number of times.
        /// It is assumed that a given pool manager will have the same instance
        /// of this interface throughout its life-time.
        /// </param>
        /// <param name="createContext">
        /// Context that is used by the pool manager creator interface implementation.
        /// It is assumed that a given pool manager will have the same context through-
        /// out its life-time.
        /// </param>
        /// <param name="pooledType">
        /// Tells the pool manager what type of objects each pool is supposed to contain.
        /// It is assumed that for a given pool manager will have the same pooled type
        /// throughout its life-time. The user can not use null for this value.
        /// </param>
        /// <param name="policy">
        /// Allows the user to provide callbacks that are called on various occasions and
        /// given the opportunity to modify the default behavior of the pool manager as
        /// desired. It is assumed that for a given pool manager will have the same policy
        /// for its life-time. This may be null.
        /// </param>
        /// <param name="name">
        /// Specifies the name of this pool manager. This can be null.
        /// </param>
        public PoolManager(int numberOfPools, CreatePoolHandler creator, Object createContext,
                    Type pooledType, IPoolManagerPolicy policy, string name)
        {
            // The check allows a single pool, even though the parameter docs ask for more than
            // one.
            if (numberOfPools < 1) {
                throw new ArgumentOutOfRangeException("numberOfPools");
            }

            if (creator == null) {
                throw new ArgumentNullException("creator");
            }

            if (pooledType == null) {
                throw new ArgumentNullException("pooledType");
            }

            pools_ = new IPool[numberOfPools];
            pooledType_ = pooledType;
            policy_ = policy;

            // Create the pools
            for (int i = 0; i < numberOfPools; i++) {
                string poolName = null;
                if (name != null) {
                    // Example: with the name "conn", the pools are named "conn_Pool0",
                    // "conn_Pool1", and so on.
                    poolName = String.Format("{0}_Pool{1}", name, i);
                }

                pools_[i] = creator(poolName, createContext);

                // Check to see if the pool is null, if so we must error.
                if (pools_[i] == null) {
                    throw new ArgumentException("creator");
                }
            }

            // Allocate the thread local slot
            slot_ = Thread.AllocateDataSlot();
        }

        /// <summary>
        /// Checks out an object from the pool. This obejct is an instance of the
        /// type of object that the pool manager was set up to hold. The user can
        /// not check out null objects.
        /// </summary>
        /// <returns>
        /// Returns an object that was previously checked out. This object was obtained
        /// from one of the pools, and so the object is of the correct type for the pool
        /// manager, or null if one could not be found at the present time.
        /// </returns>
        public Object Checkout()
        {
            Object o;

            // If the pool manager has a policy, check with the policy
            // on whether the pool manager can check objects out at this
            // time.
            if (policy_ != null) {
                // A non-null object from the policy skips the pools and all of the bookkeeping
                // below.
                o = policy_.PreCheckPoolsForObject();
                if (o != null) {
                    return o;
                }
            }

            // First try to get the id of the version of the pool th calling
            // thread last interacted with since it usually has he best chance
            // of finding an object to service the user's request. If not use
            // the next id returned by to the pool id generator
            int poolId = GetTlsData();
            if (poolId == INVALID_POOL_INDEX) {
                poolId = NextPoolToUse;
            }

            // Loop here trying to get an object from the pool manager. This
            // method has a rotating access to these pools such that an
            // object maybe checked in by one thread into one pool, and a
            // different thread can check out some time later. The idea is
            // to have a pool manager of n pools such that there is relative
            // equal access to all of the pool.
            //
            // So we try the current time, then try to get an object from
            // each of the remaining pools starting at the pool pointed to
            // by poolId.
            int loopCount = 0;
            // The loop visits each pool at most once, starting from poolId and wrapping around.
            do {
                o = pools_[poolId].Remove();
                if (o != null) {
                    break;
                }

                // Get the next pool id to use, make sure it is within
                // abounds.
                poolId = (poolId + 1) % pools_.Length;
                loopCount++;
            } while (loopCount < pools_.Length);

            if (o != null) {
                Interlocked.Decrement(ref pooledObjectCount_);

                // At this point we have a new object, check it out

                // First set the pool manager Id on the object if this type
                // implements this interface
                IPoolManagerHelper poolHelper = o as IPoolManagerHelper;
                if (poolHelper != null) {
                    // The id is stored so that Checkin can return the object to the same pool.
                    poolHelper.PoolId = (short)poolId;
                }
                else
                {
                    // Take a lock, it's possible that the objToPoolTable may not have been created yet
                    lock(this)
                    {
                      // It's possible that the objToPoolTable will be null at this point as this happens lazily.
                      if (objToPoolTable == null)
                      {
                          objToPoolTable = new Hashtable();
                      }

                      // If we can not set the pool id on the object, it might be possible to keep track of the
                      // poolIDs independent of the object in the hash table
                      objToPoolTable.Add(o, poolId);
                    }
                }


                // Set the TLS data on the current thread to indicate the pool
                // this thread was checked out from (this will be the most likely
                // pool to find another object to serve a request). The idea is
                // to exploit spacial locality in the access to the pools.
                Thread.SetData(slot_, poolId);

                if (policy_ != null) {
                    policy_.PostRemoveObjectFromPool();
                }
            }
            else {
                if (policy_ != null) {
                    o = policy_.NoObjectsAvailable();
                }
            }

            return o;
        }

        /// <summary>
        /// Given an object that meets the pooled object type for the pool manager, this
        /// method will attempt to return it back to the underlying pools.
        ///
        /// It is assumed that the object provided by the user is one that was originally
        /// contained in one of the underlying pools.
        /// </summary>
        /// <param name="o">
        /// The object that must be of the pooled type for this pool. If this is an object
        /// of another type we return an error. Null objects are also rejected.
        /// </param>
        /// <returns>
        /// Tells the caller whether the pool manager has accepted the object or not. It is
        /// possible that the pool manager may refuse an object due to policy enforcement.
        /// If the object was accepted by the pools, then the object is considered under the
        /// control of the pool manager and should not be used anymore.
        /// </returns>
        public bool Checkin(Object o)
        {
            if (o == null) {
                throw new ArgumentNullException("o");
            }

            // If the object is not of the pooled type then
            // we should error
            if (!pooledType_.IsInstanceOfType(o)) {
                throw new ArgumentException();
            }

            // Check the policy first before proceeding to see if
            // the pool manager can accept objects at this time. If
            // the pool manager has a policy, check with the policy
            // on whether the pool manager can check objects out at this
            // time.
            if (policy_ != null) {
                // The policy may replace the object, and the replacement is the one pooled.
                Object original = o;
                o = policy_.PrePoolObject(o);
                if (o != original && !(original is IPoolManagerHelper)) {
                    lock(this)
                    {
                      if (objToPoolTable != null)
                      {
                          objToPoolTable.Remove(original);
                      }
                    }
                }
                if (o == null) {
                    // Since the policy wants to drop the object on the
                    // ground - we consider this 'true'.
                    return true;
                }
            }

            // If the object has the interface to get to its Id, get it.
            // as a pool manager tries to put it back in the correct pool
            IPoolManagerHelper poolHelper = o as IPoolManagerHelper;
            int poolId = INVALID_POOL_INDEX;
            if (poolHelper != null) {
                poolId = poolHelper.PoolId;
            }
            else
            {
                // Take a look see if this object has a claim to remember. We only place objects
                // here that were obtained from the pool manager
                lock(this)
                {
                  if (objToPoolTable == null)
                  {
                      objToPoolTable = new Hashtable();
                  }
                  // Objects without a stored id fall through with INVALID_POOL_INDEX and are
                  // handled as new objects.
                  object objPoolId = objToPoolTable[o];

                  if (objPoolId != null)
                  {
                      // Remove this object from the hashtable, it's either going to be added to
                      // back to the pool or will be dropped.
                      objToPoolTable.Remove(o);

                      // Convert back to an integer
                      poolId = (int)objPoolId;
                  }
                }
            }

            // If the pool maanger has no idea about this object,
            // so we should error.
            if (poolId != INVALID_POOL_INDEX) {
                // An index equal to pools_.Length passes this check, and the indexing below then
                // throws IndexOutOfRangeException.
                if ((poolId < 0) || (poolId > pools_.Length)) {
                    throw new ArgumentException("o");
                }
            }

            // Determine if we should put the object back in the pool it
            // was originally checked out from, or assign it to a new
            // pool
            bool placed;
            if (poolId != INVALID_POOL_INDEX) {
                // The object should be put back in the pool from
                // which it came; this is probably the bet place.
                placed = pools_[poolId].Add(o);
                if (!placed) {
                    // Ok - we are out of room in the pool - either try
                    // to put it i another pool, or drop the object
                    poolId = AddNewObject(o, poolId);
                    placed = (poolId != INVALID_POOL_INDEX);
                }
            }
            else {
                // Add this a entirely new object to the pool manager
                // at this point since it is unknown to the pool manager
                // either replace an object in another pool or drop it.
                poolId = AddNewObject(o, INVALID_POOL_INDEX);
                placed = (poolId != INVALID_POOL_INDEX);
            }

            if (placed) {
                Interlocked.Increment(ref pooledObjectCount_);

                // Set the TLS data on the current thread to indicate the pool
                // this thread was checked out from.
                Thread.SetData(slot_, poolId);

                // Notify the caller that the pool accepted the object they
                // gave it to. In the case of dropped objects, the same object
                // is returned
                if (policy_ != null) {
                    policy_.PostPoolObject();
                }
            }

            return placed;
        }

        /// <summary>
        /// This method is called if the pool manager needs to find a pool
        /// to put a new object into. The caller can specify, via the
        /// skipPool parameter, a pool that need not be tried.
        /// </summary>
        /// <param name="o">
        /// The object to place in the pool; not null. The caller is responsible for
        /// checking this ahead of time.
        /// </param>
        /// <param name="skipPool">
        /// A pool to skip when trying to add this object to the pool.
        /// </param>
        /// <returns>
        /// Returns INVALID_POOL_INDEX if the pool manager
        /// could not find an available pool to place the object in and the
        /// object was dropped. Other -	otherwise it returns the valid index of the pool
        /// the object was eventually assigned to.
        /// </returns>
        private int AddNewObject(Object o, int skipPool)
        {
            // Give the object a new pool assignment in the pool manager
            // This will exploit a window of spacial locality in usage
            // if there is any (of course).
            //
            // All that we currently do here is look for the next pool
            // whose Add method returns true, while skippping the pool
            // specified by the user (this is useful to prevent infinite
            // loops when we are dropping objects.
            int poolId = GetTlsData();
            if (poolId == INVALID_POOL_INDEX) {
                poolId = NextPoolToUse;
            }

            for (int loop = 0; loop < pools_.Length; loop++) {
                // At most pools_.Length attempts are made, so the search always ends even when
                // every pool is full.
                if ((poolId != skipPool) && (pools_[poolId].Add(o))) {
                    return poolId;
                }

                // Get the next pool to try to place this object into.
                poolId = (poolId + 1) % pools_.Length;
            }

            // At this point we have looked at all of the current pools
            // and been unable to find one to place this object into,
            // so the object is dropped.
            return INVALID_POOL_INDEX;
        }

        private int GetTlsData()
        {
            object poolIdObj = Thread.GetData(slot_);
            int poolId;
            if (poolIdObj != null) {
                poolId = (int)poolIdObj;
                // This allows poolId equal to pools_.Length, which would fail later when used as
                // an index.
                if ((poolId != INVALID_POOL_INDEX) && ((poolId < 0) || (poolId > pools_.Length))) {
                    poolId = INVALID_POOL_INDEX;
                }
            }
            else {
                poolId = INVALID_POOL_INDEX;
            }

            return poolId;
        }
    }
}
