using System;
using System.Collections;

namespace IBM.XMS.Util{

    // These interfaces are used only in places where the NPOL like
    // Behaviour of synchronizing the common method of the Collection interface
    // is desired. Otherwise, they are not needed since the collection can be
    // cast to a SynchedCollection, which then synchronises the common methods.
    public interface ISet : System.Collections.ICollection
    {
        /// <summary>
        /// The members declared new hide the inherited ones, so a call through ICollection does not
        /// reach them.
        /// </summary>
        new bool Add(Object O);
        new void Remove(Object O);
        new void Clear();
        new bool AddAll(ICollection collection);
        new bool Contains(Object O);
        new bool IsEmpty();
        new bool Equals(Object o);
        
    }

}
