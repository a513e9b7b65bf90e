using System;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A pool of objects without an upper limit on the number of pooled objects.
    /// </summary>
    public class UnboundedObjectPool : IPool
    {
        /// <summary>
        /// Objects are handed out last in, first out, so the most recently returned object is
        /// reused first.
        /// </summary>
        private Stack stack_;
        private string name_;
        private Type objType_;

        public UnboundedObjectPool(int initialCapacity, string name)
        {
            // Zero or negative capacities fall back to the Stack default.
            if (initialCapacity > 0)
            {
                stack_ = new Stack(initialCapacity);
            }
            else
            {
                stack_ = new Stack();
            }
            name_ = name;
        }

        public UnboundedObjectPool(int initialCapacity, string name, Type objectType)
            : this(initialCapacity, name)
        {
            objType_ = objectType;
        }

        /// <summary>
        /// Returns an object to the pool; it must be of the pool's object type if one was given.
        /// </summary>
        public bool Add(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // The type is checked only when a type was given; otherwise any non-null object is
            // accepted.
            if (objType_ != null && !objType_.IsInstanceOfType(obj))
            {
                // Always returns true, because an unbounded pool never refuses an object.
                throw new ArgumentException();
            }
            // Locking on the instance means outside code that also locks the pool can block Add
            // and Remove.
            lock (this)
            {
                stack_.Push(obj);
            }
            return true;
        }

        /// <summary>
        /// Takes an object from the pool, or null if the pool is empty.
        /// </summary>
        public object Remove()
        {
            lock (this)
            {
                if (stack_.Count > 0)
                {
                    return stack_.Pop();
                }
            }
            return null;
        }

        public string Name
        {
            get { return name_; }
        }

        public int Count
        {
            get
            {
                lock (this)
                {
                    return stack_.Count;
                }
            }
        }

        // No limit
        public int MaxObjects
        {
            // -1 means no upper limit.
            get { return -1; }
        }
    }
}
