using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// This is a pool of objects that are of a single type where this
    /// type may or may not be specified at the time the pool is created.
    /// If a type is specified then it is assumed that the only objects
    /// that maybe added will be instances of this type. If the type
    /// is not specified at construction then any object maybe added.
    ///
    /// Each pool has a maximum capacity so it is possible that objects
    /// added to it are simply dropped on the ground because there is no
    /// more room in the pool.
    /// </summary>
    public class ObjectPool : IPool
    {
        // The name of the pool
        readonly string name_;

        // The next available spot in the pool; this also corresponds to the
        // number of objects within it.
        int index_ = 0;

        // The maximum capacity of the pool
        int max_ = 0;

        // The pool objects
        object[] pool_ = null;

        // The type that the pool contains if specific
        System.Type objType_ = null;

        /// <summary>
        /// Creates a new ObjectPool with the specified maximum capacity.
        /// </summary>
        /// <param name="maxObjects">
        /// The maximum capacity of the pool; greater than 0.
        /// It assumed that a given object pool will have the same value for
        /// this parameter throughout it life-time.
        /// </param>
        public ObjectPool(string name, int maxObjects)
        {
            // A capacity of zero would make every Add fail, so it is rejected here.
            if (maxObjects <= 0) {
                throw new ArgumentOutOfRangeException("maxObjects");
            }

            // Create the pool
            pool_ = new Object[maxObjects];
            max_ = maxObjects;
            name_ = name;
        }

        /// <summary>
        /// Creates a new ObjectPool with the specified maximum capacity that will
        /// only pool objects of the given type.
        /// </summary>
        /// <param name="maxObjects">
        /// The maximum capacity of the pool; greater than 0.
        /// It is assumed that a given pool will have the same value for
        /// the parameter throughout its life-time.
        /// </param>
        /// <param name="objectType">
        /// This is the type of objects that may be added to this pool.
        /// The pool will not accept objects that are not of this type.
        /// Specify null to allow the pool to contain objects of any type.
        /// It is assumed that for a given pool instance this is the same
        /// throughout its life-time.
        /// </param>
        public ObjectPool(string name, int maxObjects, Type objectType)
            : this(name, maxObjects)
        {
            objType_ = objectType;
        }

        /// <summary>
        /// Adds an object to the pool. If the object meets the constraints
        /// of the pool (for example, being of the correct type or it is
        /// not an object that is meant be put into a pool - it will not be
        /// put in the pool.
        ///
        /// This method can be overridden to allow the customization of the
        /// algorithm that determines whether a given object may be pooled.
        /// </summary>
        /// <param name="o">
        /// The object to put in the pool. Must be non-null.
        /// </param>
        /// <returns>
        /// Returns true if the pool accepts the object, false if not for some
        /// reason.
        /// </returns>
        public bool Add(object obj)
        {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }

            // The type check runs before any locking, so a mismatched object is rejected without
            // touching the pool.
            if ((objType_ != null) && (!objType_.IsInstanceOfType(obj))) {
                throw new ArgumentException();
            }

            // This object is poolable but it wants to be notified
            // if it is actually going to be accepted by the pool.
            IPooledObject pooledObj = obj as IPooledObject;
            if (pooledObj != null) {
                // The notification fires before the capacity check, so it is also sent for objects
                // that are then refused because the pool is full.
                pooledObj.AttemptToPoolNotication();
            }

            lock(this) {
                // Objects are stored as a stack; Remove returns the most recently added one first.
                if (index_ < max_) {
                    // We have room in the pool, add it
                    pool_[index_] = obj;
                    index_++;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes an object from the pool. This will cause the
        /// object to be notified if the object implements
        /// the IPooledObject and the object has been taken out of
        /// the pool.
        /// </summary>
        /// <returns>
        /// Returns null if there are no objects available from the
        /// pool, otherwise returns an instance that was previously
        /// added to the pool; either one of a special type if the pool
        /// has been created with a specific type, or one of any type
        /// if the pool was created with no specific type in mind.
        /// </returns>
        public object Remove()
        {
            object o = null;

            lock(this) {
                if (index_ > 0) {
                    o = pool_[--index_];
                }
            }

            // The notification runs outside the lock so that callback code cannot stall other
            // threads using the pool.
            if (o != null) {
                IPooledObject pooled = o as IPooledObject;
                if (pooled != null) {
                    pooled.RemovedFromPoolNotification();
                }
            }

            return o;
        }

        /// <summary>
        /// Gets the name of this object pool.
        /// </summary>
        public string Name
        {
            get {
                return name_;
            }
        }

        /// <summary>
        /// Gets the number of objects that are actually in the pool at the
        /// time this method was called.
        /// </summary>
        public int Count
        {
            get {
                // This is read without the lock, so it is only a snapshot that may already be
                // stale.
                return index_;
            }
        }

        /// <summary>
        /// Gets the maximum number of objects that are pool can hold.
        /// </summary>
        public int MaxObjects
        {
            get {
                return max_;
            }
        }
    }
}
