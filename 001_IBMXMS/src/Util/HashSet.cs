/*
 * An unordered set of objects kept as the keys of a Hashtable whose values are all null, so
 * membership, removal and counting are the table's own key operations. The collection constructors
 * and AddAll all go through the same Add, which refuses duplicates and reports whether anything
 * changed. Equality and hash codes are computed over the elements alone, so two sets with the same
 * members compare equal whatever order they were added in. Synchronized wraps a set in a subclass
 * that forwards each member it overrides to the wrapped set while holding a lock on that set's
 * SyncRoot.
 */
using System;
using System.Collections;

namespace IBM.XMS.Util
{
  public class HashSet : ISet
  {
    private Hashtable hashTable_;
    /// <summary>
    /// Set only by the comparer constructor; when null, GetHashCode takes each element's own hash
    /// code instead.
    /// </summary>
    private IEqualityComparer hashCodeProvider_;

    /// <summary>
    /// Returns true if at least one element was new, so callers can tell whether the set changed;
    /// duplicates are skipped silently.
    /// </summary>
    private bool AddElementsToSet(IEnumerator enumerator)
    {
      bool updatedSet = false;
      while (enumerator.MoveNext())
      {
        if (Add(enumerator.Current))
          updatedSet = true;
      }
      return updatedSet;
    }
    /// <summary>
    /// Leaves the table unset; SyncHashSet uses this and routes the members it overrides to its
    /// wrapped set instead.
    /// </summary>
    internal HashSet(bool flag) { }
    public HashSet()
    {
      this.hashTable_ = new Hashtable();
    }
    public HashSet(int capacity)
    {
      this.hashTable_ = new Hashtable(capacity);
    }

    public HashSet(ICollection collection)
    {
      if (collection == null)
        throw new ArgumentNullException("collection");

      int expectedElements = collection.Count;

      if (expectedElements > 0)
        this.hashTable_ = new Hashtable(expectedElements);
      else
        this.hashTable_ = new Hashtable();

      this.AddElementsToSet(collection.GetEnumerator());
    }

    public HashSet(ISet other)
    {
      if (other == null)
        throw new ArgumentNullException("other");

      this.hashTable_ = new Hashtable();
      this.AddElementsToSet(other.GetEnumerator());
    }

    public HashSet(IEqualityComparer HashCodeProvider)
    {
      this.hashCodeProvider_ = HashCodeProvider;
      this.hashTable_ = new Hashtable(this.hashCodeProvider_);
    }

    public HashSet(HashSet Other)
    {
      this.hashTable_ = new Hashtable(Other.hashTable_);
    }

    /// <summary>
    /// Sums the element hashes, which makes the result independent of enumeration order: elements
    /// hashing to 3 and 5 give 8 whichever comes first.
    /// </summary>
    public override int GetHashCode()
    {
      int hashCode = 0;
      foreach (Object element in this.hashTable_.Keys)
      {
        if (this.hashCodeProvider_ == null)
          hashCode += element.GetHashCode();
        else
          hashCode += this.hashCodeProvider_.GetHashCode(element);
      }
      return hashCode;

    }

    public static HashSet Synchronized(HashSet hashSet)
    {
      return new SyncHashSet(hashSet);
    }

    public virtual bool Add(Object o)
    {
      try
      {
        // ContainsKey throws ArgumentNullException, an ArgumentException, for a null key, so
        // adding null falls into the catch and returns false rather than failing.
        if (!this.hashTable_.ContainsKey(o))
        {
          this.hashTable_.Add(o, null);
          return true;
        }
      }
      catch (ArgumentException) { }
      return false;
    }

    public virtual void Remove(Object O)
    {
      this.hashTable_.Remove(O);
    }
    public virtual void Clear()
    {
      this.hashTable_.Clear();
    }

    public virtual bool AddAll(ICollection collection)
    {
      if (collection == null)
        throw new ArgumentNullException("collection");

      return this.AddElementsToSet(collection.GetEnumerator());
    }

    public virtual bool Contains(Object O)
    {
      return this.hashTable_.ContainsKey(O);
    }

    public override bool Equals(Object o)
    {
      ISet secondSet = o as ISet;

      if (secondSet == null)
        return false;

      if (secondSet == this)
        return true;

      // With no duplicates in either set, equal counts make the containment loop sufficient: every
      // element of the other being here leaves no room for extra members.
      if (this.hashTable_.Count != secondSet.Count)
        return false;

      // Beyond identity and equal size, every element of the other set must be in this one.
      foreach (Object element in secondSet)
      {
        if (!this.hashTable_.ContainsKey(element))
          return false;
      }
      return true;
    }

    public virtual bool IsEmpty()
    {
      return (this.hashTable_.Count == 0);
    }

    public virtual int Count
    {
      get { return this.hashTable_.Count; }
    }

    public virtual bool IsSynchronized
    {
      get { return false; }
    }

    public virtual void CopyTo(Array array, int index)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (array.Rank != 1)
        throw new ArgumentException("array is multidimensional.");

      if (index < 0)
        throw new ArgumentOutOfRangeException("index");

      if (index >= array.Length)
        throw new ArgumentException("index invalid.");

      // Checks the room left after index: copying 3 elements at index 8 needs an array of at least
      // 11.
      if ((array.Length - index) < hashTable_.Count)
        throw new ArgumentException("Array too small.");

      IEnumerator enumerator = this.GetEnumerator();
      while (enumerator.MoveNext())
        array.SetValue(enumerator.Current, index++);
    }

    public virtual Object SyncRoot
    {
      get { return this; }
    }

    public virtual IEnumerator GetEnumerator()
    {
      // Wraps the table's dictionary enumerator so callers see only the keys, which are the
      // elements.
      return new HashSetEnumerator(this.hashTable_.GetEnumerator());
    }

    private sealed class HashSetEnumerator : IEnumerator
    {
      private IDictionaryEnumerator dictEnum_;

      public HashSetEnumerator(IDictionaryEnumerator dictEnum)
      {
        dictEnum_ = dictEnum;
      }

      public Object Current
      {
        get { return dictEnum_.Key; }
      }

      public bool MoveNext()
      {
        return dictEnum_.MoveNext();
      }

      public void Reset()
      {
        dictEnum_.Reset();
      }
    }
    private sealed class SyncHashSet : HashSet
    {
      private HashSet set_;

      private object root_;
      internal SyncHashSet(HashSet hashSet)
        : base(false)
      {
        this.set_ = hashSet;
        // The wrapped set's SyncRoot is the wrapped set itself, so this wrapper and any code
        // locking that set directly share one lock.
        this.root_ = hashSet.SyncRoot;
      }

      public override bool Add(Object O)
      {
        lock (root_)
        {
          return set_.Add(O);
        }
      }

      public override void Clear()
      {
        lock (root_)
        {
          set_.Clear();
        }
      }
      public override bool AddAll(ICollection collection)
      {
        lock (root_)
        {
          return set_.AddAll(collection);
        }
      }

      public override bool Contains(Object O)
      {
        lock (root_)
        {
          return set_.Contains(O);
        }
      }

      public override void CopyTo(Array array, int index)
      {
        lock (root_)
        {
          set_.CopyTo(array, index);
        }
      }

      public override int Count
      {
        get
        {
          lock (root_)
          {
            return set_.Count;
          }
        }


      }

      public override bool Equals(object obj)
      {
        lock (root_)
        {
          return set_.Equals(obj);
        }
      }


      /// <summary>
      /// The lock covers only creating the enumerator; walking it afterwards happens outside the
      /// lock.
      /// </summary>
      public override IEnumerator GetEnumerator()
      {
        lock (root_)
        {
          return set_.GetEnumerator();
        }
      }

      public override int GetHashCode()
      {
        lock (root_)
        {
          return set_.GetHashCode();
        }
      }

      public override bool IsEmpty()
      {
        lock (root_)
        {
          return set_.IsEmpty();
        }
      }

      public override bool IsSynchronized
      {
        get { return true; }
      }

      public override void Remove(Object O)
      {
        lock (root_)
        {
          set_.Remove(O);
        }
      }

      public override Object SyncRoot
      {
        get { return root_; }
      }
    }
  }
}
