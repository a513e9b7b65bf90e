using System.Collections ;
using IBM.XMS.Util ;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Copy-on-write list over message data. Structural changes go to a private copy the first time,
  /// so the original list is never changed by them.
  /// </summary>
  internal class JsMsgList : AbstractList
  {
    /// <summary>
    /// The underlying list that backs us up.
    /// </summary>
    private IList backingList_ ;

    /// <summary>
    /// The flag representing whether the values have been changed.
    /// </summary>
    private bool changed_ ;

    internal JsMsgList(IList originalList)
    {
      if (originalList != null)
      {
        backingList_ = originalList ;
        changed_ = false ;
      }
      else
      {
        backingList_ = new ArrayList() ;
        // With no source list there is nothing to protect, so the new empty list counts as already
        // changed and no copy is made later.
        changed_ = true ;
      }
    }

    /// <summary>
    /// The underlying data structure as a List
    /// </summary>
    public ICollection List
    {
      get
      {
        return backingList_ ;
      }
    }

    /// <summary>
    /// Whether the list has been modified
    /// </summary>
    public bool IsChanged
    {
      get
      {
        return changed_ ;
      }
    }

    //---------------------------------------------------------------------
    // Method: CopyList
    // Purpose: Copies the backing list into a new List, if this is the
    //          first update to the list.
    //---------------------------------------------------------------------
    private IList CopyList()
    {
      if (!changed_)
      {
        //This is the first call to update the underlying array. Let's copy
        // the existing list into a new list.
        backingList_ = new ArrayList(backingList_) ;
        changed_ = true ;
      }

      return backingList_ ;
    }

    protected override object GetListValue(int index)
    {
      return backingList_[index] ;
    }

    /// <summary>
    /// Element assignment writes straight through, with no copy, so before the first structural
    /// change it alters the original list and does not set IsChanged.
    /// </summary>
    protected override void SetListValue(int index, object value)
    {
      backingList_[index] = value ;
    }

    protected override int AddValueToList(object value)
    {
      CopyList().Add(value) ;
      // The index is read after CopyList, because CopyList may have replaced backingList_ with the
      // copy.
      return backingList_.Count - 1 ;
    }

    protected override void RemoveValueFromList(int index)
    {
      CopyList().RemoveAt(index) ;
    }

    protected override void RemoveValueFromList(object value)
    {
      CopyList().Remove(value) ;
    }

    protected override void ClearList()
    {
      CopyList().Clear() ;
    }

    public override int Count
    {
      get
      {
        return backingList_.Count ;
      }
    }

    /// <summary>
    /// The list can always be modified.
    /// </summary>
    public override bool IsReadOnly
    {
      get
      {
        return false ;
      }
    }

    public override bool IsFixedSize
    {
      get
      {
        return false ;
      }
    }

    //---------------------------------------------------------------------
    // Method: Insert
    // Purpose: Copies the JsMsgPart list before inserting the value.
    //---------------------------------------------------------------------
    public override void Insert(int index, object value)
    {
      CopyList().Insert(index, value) ;
      ListChanged() ;
    }
  }
}
