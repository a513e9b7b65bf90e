using System;
using System.Collections;

namespace IBM.XMS.Util
{
  /// <summary>
  /// A partial IList that leaves it to its derived types to
  /// store the elements in a list.
  /// </summary>
  abstract public class AbstractList : IList
  {
    /// <summary>
    /// Counts modifications so that enumerators can detect a list that changed after they were
    /// created.
    /// </summary>
    private int changeCount_;

    /// <summary>
    /// To be implemented by derivees to support read access 
    /// to elements of the list.
    /// </summary>
    abstract protected object GetListValue(int index);
    /// <summary>
    /// To be implemented by derivees to support write access 
    /// to elements of the list.
    /// </summary>
    abstract protected void SetListValue(int index, object value);

    /// <summary>
    /// To be implemented by derivees to support adding elements
    /// to the list.
    /// </summary>
    abstract protected int AddValueToList(object value);
    /// <summary>
    /// To be implemented by derivees to support removing elements
    /// from the list.
    /// </summary>
    abstract protected void RemoveValueFromList(int index);
    /// <summary>
    /// To be implemented by derivees to support removing elements
    /// from the list.
    /// </summary>
    abstract protected void RemoveValueFromList(object value);

    /// <summary>
    /// To be implemented by derivees to support clearing the list.
    /// </summary>
    abstract protected void ClearList();

    /// <summary>
    /// To be implemented by derivees to get the number of elements
    /// in the list.
    /// </summary>
    abstract public int Count { get; }

    /// <summary>
    /// To be implemented by derivees to determine whether the list
    /// is read only.
    /// </summary>
    abstract public bool IsReadOnly { get; }
    /// <summary>
    /// To be implemented by derivees to determine whether the list
    /// is of a fixed size.
    /// </summary>
    abstract public bool IsFixedSize { get; }



    /// <summary>
    /// Every mutating entry point must call this after changing storage, or enumerators open at the
    /// time will not fail.
    /// </summary>
    protected void ListChanged()
    {
      changeCount_++;
    }



    #region ICollection methods
    /// <summary>
    /// IList doesn't explicitly support the notion of a thread-safe
    /// implementation, preferring that such a notion be implemented by
    /// wrapping the underylying list with a thread-safe wrapper.
    /// <para>
    /// This property is therefore of little or no importance to implementors
    /// of IList.</para>
    /// </summary>
    public virtual bool IsSynchronized { get { return false; } }

    /// <summary>
    /// Copy the contents of this list into the given array.
    /// </summary>
    /// <param name="array">The array into which to copy</param>
    /// <param name="index">The index at which to start inserting entries</param>
    public virtual void CopyTo(Array array, int index)
    {
      if (array == null) 
        throw new ArgumentNullException("array");
      if (index < 0) 
        throw new ArgumentOutOfRangeException("index");
      // An empty list still throws here when index equals array.Length.
      if (array.Rank != 1 || index >= array.Length) 
        throw new ArgumentException();
      if (Count > array.Length - index) 
        throw new ArgumentException();

      // The enumerator throws if the list changes during the copy.
      Enumerator enumerator = new Enumerator(this, changeCount_);
      while (enumerator.MoveNext())
        array.SetValue(enumerator.Current, index++);
    }

    /// <summary>
    /// IList doesn't explicitly support the notion of a thread-safe
    /// implementation, preferring that such a notion be implemented by
    /// wrapping the underylying list with a thread-safe wrapper.
    /// <para>
    /// For this reason, the derived class should not concern itself
    /// with providing a lockable object.</para>
    /// </summary>
    public virtual Object SyncRoot { get { return this; } }
    #endregion

    #region IEnumerable methods
    /// <summary>
    /// Return an enumerator.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return new Enumerator(this, changeCount_);
    }
    #endregion

    #region IList methods
    /// <summary>
    /// Index into the list for reading and writing element values.
    /// </summary>
    virtual public Object this[int index]
    {
      get { return GetListValue(index); }
      set
      {
        SetListValue(index, value);
        ListChanged();
      }
    }

    /// <summary>
    /// Remove the element of the given index.
    /// </summary>
    public void RemoveAt(int index)
    {
      if(IsReadOnly)
        throw new NotSupportedException("List is readonly.");

      RemoveValueFromList(index);
      ListChanged();
    }

    /// <summary>
    /// Insert the given element at the given index.
    /// </summary>
    /// <param name="index">The index to insert at</param>
    /// <param name="value">The object to insert</param>
    public virtual void Insert(int index, object value)
    {
      // Index equal to Count appends. The read-only check comes second, so a bad index on a
      // read-only list reports the index error.
      if (index > Count) 
        throw new ArgumentOutOfRangeException("index");

      if (IsReadOnly)
        throw new NotSupportedException("List is readonly.");

      // Grows the list by appending a copy of the last element, shifts elements down from the end
      // to index, and then writes value. For [a,b,c] with index 1 the steps are [a,b,c,c], then
      // [a,b,b,c], then [a,v,b,c].
      if (Count > 0)
      {
        // This goes through the Add method, so it is subject to the read-only check and counts as
        // a change.
        Add(this[Count-1]);

        int current = Count - 2;
        for (int previous = current - 1; previous >= index; --current, --previous)
          this[current] = this[previous];
        this[index] = value;
      }
      else
        Add(value);

      ListChanged();
    }

    /// <summary>
    /// Remove the given element.
    /// </summary>
    /// <param name="value">The object to remove</param>
    public void Remove(object value)
    {
      if(IsReadOnly)
        throw new NotSupportedException("List is readonly.");

      RemoveValueFromList(value);
      ListChanged();
    }

    /// <summary>
    /// Determine whether the list contains a given element.
    /// </summary>
    /// <param name="value">The object to search for</param>
    public virtual bool Contains(object value)
    {
      Enumerator enumerator = new Enumerator(this, changeCount_);
      while (enumerator.MoveNext())
      {
        // Compares with Equals, so boxed values that are equal but distinct
        // are found.
        if (Object.Equals(enumerator.Current, value))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Remove all the elements from the list.
    /// </summary>
    public void Clear()
    {
      if (IsReadOnly)
        throw new NotSupportedException("List is readonly.");

      ClearList();
      ListChanged();
    }

    /// <summary>
    /// Return the index of the given element.
    /// </summary>
    /// <param name="value">The element to search for</param>
    public virtual int IndexOf(object value)
    {
      Enumerator enumerator = new Enumerator(this, changeCount_);
      while (enumerator.MoveNext())
      {
        // Uses value equality, the same as Contains.
        if (Object.Equals(enumerator.Current, value))
          return enumerator.CurrentIndex;
      }
      return -1;
    }

    /// <summary>
    /// Add the give element to the end of the list.
    /// <p/>
    /// Returns the index at which the value was added.
    /// </summary>
    /// <param name="value">The element to add</param>
    public int Add(object value)
    {
      if(IsReadOnly)
        throw new NotSupportedException("List is readonly.");

      int idx = AddValueToList(value);
      ListChanged();
      return idx;
    }
    #endregion

    
    /// <summary>
    /// A simple enumeratr for the list
    /// </summary>
    private class Enumerator : IEnumerator
    {
      /// <summary>
      /// Negative positions mean that Current and CurrentIndex are invalid. Once the enumerator is
      /// past the end, MoveNext throws instead of returning false again.
      /// </summary>
      private const int BEFORE_ENUMERATION = -1;
      private const int AFTER_ENUMERATION = -2;

      private AbstractList list_;
      private int changeCount_;
      private Object current_;
      private int currIndex_ = BEFORE_ENUMERATION;


      // Constructor of the enumerator.
      public Enumerator(AbstractList list, int changeCount)
      {
        list_ = list;
        changeCount_ = changeCount;
      }

      // Reset the enumerator.
      public void Reset()
      {
        currIndex_ = BEFORE_ENUMERATION;
        current_ = null;

        // The reset happens before the check, but it still throws if the list has changed, because
        // the snapshot count is never refreshed.
        if (changeCount_ != list_.changeCount_)
          throw new InvalidOperationException();
      }

      // The current enumerated item
      public Object Current 
      { 
        get 
        { 
          if (currIndex_ < 0)
            throw new InvalidOperationException();

          return current_;
        }
      }

      // Move to the next enumeration
      public bool MoveNext()
      {
        if (changeCount_ != list_.changeCount_)
          throw new InvalidOperationException();

        if (currIndex_ == AFTER_ENUMERATION)
          throw new InvalidOperationException();

        if (++currIndex_ < list_.Count)
        {
          current_ = list_[currIndex_];
          return true;
        }
        else
        {
          current_ = null;
          currIndex_ = AFTER_ENUMERATION;
          return false;
        }
      }

      // The current enumeration index
      internal int CurrentIndex 
      {
        get
        {
          if (currIndex_ < 0)
            throw new InvalidOperationException();

          return currIndex_;
        }
      }
    }
  }
}
