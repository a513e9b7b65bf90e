using System;



namespace IBM.XMS.Util {
    //
    // PoolManagerHelper -  moved it into an interface 
    // AllocatablePoolObject(Scalable) and PoolManager (Scalable) can cast objects
    // passed in to this interface and get at the poolId .
    //
    // Each of the objects that is being pooled using the AllocatablePoolObject and
    // the PoolManager on a given platform would then be derivied each object store the 
    // pool id in its internal members, and also implements the setPoolId and getPoolId.
    //
    public interface IPoolManagerHelper
    {
        /// <summary>
        /// Objects store the id of the pool they came from, so they can be returned to it.
        /// </summary>
        short PoolId
        {
                get;set;
        }
    }

    
    public interface IPooledObject {
        /// <summary>
        /// Called before an object is pooled and after it is removed, so it can reset or reclaim
        /// its state.
        /// </summary>
        void AttemptToPoolNotication ();
        void RemovedFromPoolNotification ();
    }


    /// <summary>
    /// The hooks run around each pool get and put; PrePoolObject may return a different object to
    /// pool.
    /// </summary>
    public interface IPoolManagerPolicy {
        Object PreCheckPoolsForObject ();
        Object NoObjectsAvailable ();
        void PostRemoveObjectFromPool ();
        Object PrePoolObject (Object o);
        void PostPoolObject ();
    }
}
