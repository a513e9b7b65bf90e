/*
 * A doubly linked list of objects implementing IList, built between two sentinel nodes so
 * insertion and removal never special-case the ends. Operations reach a node through FindIndex,
 * FindObject or a sentinel and then relink it, with InsertAfter, RemoveNode and the remove methods
 * keeping count_ in step. changeCounter_ rises on every structural change, and enumerators compare
 * it on each MoveNext to detect modification during iteration. Synchronized and ReadOnly return
 * subclasses that forward the members they override to a wrapped list, either under a lock or
 * throwing on writes.
 */
using System;
using System.Collections;

namespace IBM.XMS.Util
{
  public class LinkedList : IList, ICloneable
  {
    /// <summary>
    /// Sentinels: head_.next is the first element and tail_.prev the last; with no elements they
    /// point at each other.
    /// </summary>
    private readonly Node tail_;
    private readonly Node head_;
    private int count_;
    /// <summary>
    /// Incremented by adds, removes and Clear but not by the indexer setter, so replacing a value
    /// does not invalidate running enumerators.
    /// </summary>
    private int changeCounter_;

    public static LinkedList ReadOnly(LinkedList list)
    {
      if (list == null)
        throw new ArgumentNullException("list");
      return new ReadOnlyLinkedList(list);
    }

    public static LinkedList Synchronized(LinkedList list)
    {
      if (list == null)
        throw new ArgumentNullException("list");
      return new SyncLinkedList(list);
    }
    /// <summary>
    /// head_ is created unlinked, then the tail node's constructor sets head_.next to the tail and
    /// the tail's prev to head_; the tail's next is then pointed at itself.
    /// </summary>
    public LinkedList()
    {
      this.head_ = new Node(null);
      this.tail_ = new Node(null, head_);
      this.tail_.next = this.tail_;
    }
    internal LinkedList(bool junk) { }

    public LinkedList(ICollection collection)
      : this()
    {
      if (collection == null)
        throw new ArgumentNullException("collection");

      IEnumerator enumerator = collection.GetEnumerator();
      while (enumerator.MoveNext())
        this.Add(enumerator.Current);
    }

    public virtual void AddFirst(object obj)
    {
      InsertAfter(this.head_, obj);
    }


    public virtual void AddLast(object obj)
    {
      // Inserting after the last real node, or after head_ when empty, places the element just
      // before tail_.
      InsertAfter(this.tail_.prev, obj);
    }


    public virtual object RemoveFirst()
    {
      if (this.count_ == 0)
        throw new System.InvalidOperationException();
      Node first = this.head_.next;
      this.head_.next = first.next;
      this.head_.next.prev = this.head_;
      this.count_--;
      this.changeCounter_++;
      return first.obj;
    }

    /// <summary>
    /// Works like RemoveFirst from tail_.prev; both throw on an empty list instead of touching the
    /// sentinels.
    /// </summary>
    public virtual object RemoveLast()
    {
      if (this.count_ == 0)
        throw new System.InvalidOperationException();
      Node last = this.tail_.prev;
      this.tail_.prev = last.prev;
      this.tail_.prev.next = this.tail_;
      this.count_--;
      this.changeCounter_++;
      return last.obj;
    }

    /// <summary>
    /// The Node constructor does the relinking itself, splicing the new node between node and its
    /// old successor; only the counters are updated here.
    /// </summary>
    private void InsertAfter(Node node, object obj)
    {
      new Node(obj, node);
      this.count_++;
      this.changeCounter_++;
    }

    private void RemoveNode(Node node)
    {
      Node temp = node.prev;
      temp.next = node.next;
      temp.next.prev = temp;
      this.count_--;
      this.changeCounter_++;

      // Clearing the removed node's links and object drops its references, so it no longer keeps
      // neighbours or the element reachable.
      node.next = null;
      node.prev = null;
      node.obj = null;
    }

    private Node FindIndex(int index)
    {
      if (index < 0 || index >= this.Count)
        throw new ArgumentOutOfRangeException();

      // Walks from whichever end is nearer: with Count 5, index 2 starts at the first element,
      // while index 3 starts at the last, whose index is 4, and steps back once.
      if (index <= this.Count / 2)
      {
        Node node = this.head_.next;
        int nodeIndex = 0;
        while (node != this.tail_)
        {
          if (nodeIndex == index)
            return node;
          node = node.next;
          nodeIndex++;
        }
      }
      else
      {
        Node node = this.tail_.prev;
        int nodeIndex = this.Count - 1;
        while (node != this.head_)
        {
          if (nodeIndex == index)
            return node;
          node = node.prev;
          nodeIndex--;
        }
      }
      return null;
    }

    private Node FindObject(object obj)
    {
      for (Node node = this.head_.next; node != this.tail_; node = node.next)
      {
        // Matching uses reference equality, so a separately boxed value equal to an element is not
        // found; the same holds for Contains, Remove, IndexOf and LastIndexOf.
        if (node.obj == obj)
          return node;
      }
      return null;
    }

    private int FindIndexOf(object value)
    {
      Node node = this.head_.next;
      int nodeIndex = 0;
      while (node != this.tail_)
      {
        if (node.obj == value)
          return nodeIndex;
        node = node.next;
        nodeIndex++;
      }
      return -1;
    }

    public virtual int LastIndexOf(object obj)
    {
      Node node = this.tail_.prev;
      int nodeIndex = this.Count - 1;
      while (node != this.head_)
      {
        if (obj == node.obj)
          return nodeIndex;
        node = node.prev;
        nodeIndex--;
      }
      return -1;
    }

    public virtual bool IsReadOnly
    {
      get { return false; }
    }

    public virtual object this[int index]
    {
      get
      {
        return FindIndex(index).obj;
      }

      set
      {
        FindIndex(index).obj = value;
      }
    }

    public virtual void RemoveAt(int index)
    {
      RemoveNode(FindIndex(index));
    }

    public virtual void Insert(int index, object value)
    {
      Node node = FindIndex(index);
      // Inserting after the current occupant's predecessor puts the new value at index and shifts
      // the old one up; since FindIndex rejects index equal to Count, appending goes through Add
      // or AddLast instead.
      InsertAfter(node.prev, value);
    }

    public virtual void Remove(object value)
    {
      // Only the first node holding the value is removed; an absent value is ignored.
      Node node = FindObject(value);
      if (node != null)
        RemoveNode(node);
    }

    public virtual bool Contains(object value)
    {
      return (FindObject(value) != null);
    }

    public virtual void Clear()
    {
      // Each node's links and object are cleared as the walk passes it, after its successor has
      // been read.
      Node node = this.head_.next;
      while (node != this.tail_)
      {
        Node temp = node;
        node = node.next;
        temp.next = null;
        temp.prev = null;
        temp.obj = null;
      }
      this.tail_.prev = this.head_;
      this.head_.next = this.tail_;
      this.count_ = 0;
      this.changeCounter_++;
    }

    public virtual int IndexOf(object value)
    {
      return FindIndexOf(value);
    }

    public virtual int Add(object value)
    {
      this.AddLast(value);
      // AddLast always appends, so the new element's index is the new count minus one.
      return (this.Count - 1);
    }

    public virtual bool IsFixedSize
    {
      get { return false; }
    }

    public virtual bool IsSynchronized
    {
      get { return false; }
    }

    public virtual int Count
    {
      get { return this.count_; }
    }

    public virtual void CopyTo(Array array, int index)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (index < 0)
        throw new ArgumentOutOfRangeException("index");

      // An index at or past the array's end throws even for an empty list, and all elements must
      // fit in the slots after index.
      if (array.Rank > 1)
        throw new ArgumentException();

      if (index >= array.Length)
        throw new ArgumentException();

      if (this.Count > (array.Length - index))
        throw new ArgumentException();

      for (Node node = this.head_.next; node != this.tail_; node = node.next)
        array.SetValue(node.obj, index++);
    }

    public virtual object SyncRoot
    {
      get { return this; }
    }

    public virtual IEnumerator GetEnumerator()
    {
      return new LinkedListEnumerator(this);
    }

    public virtual object Clone()
    {
      // The copy is filled by enumerating this list, so it holds the same element references in
      // the same order; its change counter is then set to this list's value.
      return new LinkedList(this) { changeCounter_ = this.changeCounter_ };
    }

    private class Node
    {
      public object obj;
      public Node next;
      public Node prev;

      /// <summary>
      /// Splices the new node right after previous, fixing both neighbours' links; with a null
      /// previous it stays unlinked.
      /// </summary>
      public Node(object obj, Node previous)
      {
        this.obj = obj;
        this.prev = previous;

        if (previous != null)
        {
          this.next = previous.next;
          previous.next = this;
          if (this.next != null)
          {
            this.next.prev = this;
          }
        }
        else
        {
          this.next = null;
        }
      }

      public Node(object obj)
      {
        this.obj = obj;
        this.next = null;
        this.prev = null;
      }
    }

    private class LinkedListEnumerator : IEnumerator
    {
      LinkedList ll_;
      Node traverse_;
      Node current_;
      int changeCounter_;

      public LinkedListEnumerator(LinkedList linkedList)
      {
        this.ll_ = linkedList;
        // Starts on head_, so Current throws until the first MoveNext; the captured change counter
        // marks the list state this enumerator is valid for.
        this.traverse_ = this.ll_.head_;
        this.changeCounter_ = this.ll_.changeCounter_;
      }

      public void Reset()
      {
        this.traverse_ = this.ll_.head_;
      }

      public Object Current
      {
        get
        {
          if ((this.traverse_ == this.ll_.head_) ||
              (this.traverse_ == this.ll_.tail_) ||
              (this.current_ == null))
            throw new System.InvalidOperationException();
          return this.current_.obj;
        }
      }

      public bool MoveNext()
      {
        // Any add, remove or Clear since the enumerator was created makes this throw, even once
        // the walk has ended.
        if (this.changeCounter_ != this.ll_.changeCounter_)
          throw new System.InvalidOperationException();
        // Stops before tail_: after the last element MoveNext returns false and traverse_ stays on
        // that last node.
        if (this.traverse_.next != this.ll_.tail_)
        {
          this.traverse_ = this.traverse_.next;
          this.current_ = this.traverse_;
          return true;
        }
        return false;
      }
    }

    private class SyncLinkedList : LinkedList
    {
      private LinkedList linkedList_;

      private object root_;
      /// <summary>
      /// The implicit base constructor gives this wrapper its own empty sentinels; each member it
      /// overrides works on linkedList_ under a lock on that list's SyncRoot, which is the list
      /// itself.
      /// </summary>
      internal SyncLinkedList(LinkedList linkedList)
      {
        this.linkedList_ = linkedList;
        this.root_ = this.linkedList_.SyncRoot;
      }

      public override int Add(object value)
      {
        lock (root_)
        {
          return linkedList_.Add(value);
        }
      }

      public override void AddFirst(object obj)
      {
        lock (root_)
        {
          linkedList_.AddFirst(obj);
        }
      }

      public override void AddLast(object obj)
      {
        lock (root_)
        {
          linkedList_.AddLast(obj);
        }
      }
      public override void Clear()
      {
        lock (root_)
        {
          linkedList_.Clear();
        }
      }

      public override bool Contains(object value)
      {
        lock (root_)
        {
          return linkedList_.Contains(value);
        }
      }

      public override void CopyTo(Array array, int index)
      {
        lock (root_)
        {
          linkedList_.CopyTo(array, index);
        }
      }

      public override int Count
      {
        get
        {
          lock (root_)
          {
            return linkedList_.Count;
          }
        }
      }

      /// <summary>
      /// Only creating the enumerator is locked; iterating it runs without the lock, and the
      /// enumerator still checks the wrapped list's change counter.
      /// </summary>
      public override IEnumerator GetEnumerator()
      {
        lock (root_)
        {
          return linkedList_.GetEnumerator();
        }
      }

      public override int IndexOf(object value)
      {
        lock (root_)
        {
          return linkedList_.IndexOf(value);
        }
      }

      public override int LastIndexOf(object obj)
      {
        lock (root_)
        {
          return linkedList_.LastIndexOf(obj);
        }
      }

      public override void Insert(int index, object value)
      {
        lock (root_)
        {
          linkedList_.Insert(index, value);
        }
      }

      public override bool IsFixedSize
      {
        get
        {
          lock (root_)
          {
            return linkedList_.IsFixedSize;
          }
        }
      }

      public override bool IsReadOnly
      {
        get
        {
          lock (root_)
          {
            return linkedList_.IsReadOnly;
          }
        }
      }

      public override bool IsSynchronized
      {
        get { return true; }
      }

      public override void Remove(object value)
      {
        lock (root_)
        {
          linkedList_.Remove(value);
        }
      }

      public override void RemoveAt(int index)
      {
        lock (root_)
        {
          linkedList_.RemoveAt(index);
        }
      }

      public override object RemoveFirst()
      {
        lock (root_)
        {
          return linkedList_.RemoveFirst();
        }
      }

      public override object RemoveLast()
      {
        lock (root_)
        {
          return linkedList_.RemoveLast();
        }
      }

      public override object SyncRoot
      {
        get { return root_; }
      }

      public override object this[int index]
      {
        get
        {
          lock (root_)
          {
            return linkedList_[index];
          }
        }

        set
        {
          lock (root_)
          {
            linkedList_[index] = value;
          }
        }
      }

      /// <summary>
      /// Returns a plain LinkedList copy made under the lock; the copy is neither synchronized nor
      /// tied to this wrapper.
      /// </summary>
      public override object Clone()
      {
        lock (root_)
        {
          return this.linkedList_.Clone();
        }
      }
    }

    private class ReadOnlyLinkedList : LinkedList
    {
      private LinkedList linkedList_;

      /// <summary>
      /// Writes throw NotSupportedException and reads forward to linkedList_; the wrapped list can
      /// still change through its own reference, and those changes show through this view.
      /// </summary>
      internal ReadOnlyLinkedList(LinkedList linkedList)
      {
        this.linkedList_ = linkedList;
      }

      public override int Add(object value)
      {
        throw new NotSupportedException();
      }

      public override void AddFirst(object obj)
      {
        throw new NotSupportedException();
      }

      public override void AddLast(object obj)
      {
        throw new NotSupportedException();
      }

      public override void Clear()
      {
        throw new NotSupportedException();
      }

      public override bool Contains(object value)
      {
        return linkedList_.Contains(value);
      }

      public override void CopyTo(Array array, int index)
      {
        linkedList_.CopyTo(array, index);
      }

      public override int Count
      {
        get { return linkedList_.Count; }
      }

      public override IEnumerator GetEnumerator()
      {
        return linkedList_.GetEnumerator();
      }
      public override int IndexOf(object value)
      {
        return linkedList_.IndexOf(value);
      }
      public override int LastIndexOf(object obj)
      {
        return linkedList_.LastIndexOf(obj);
      }

      public override void Insert(int index, object value)
      {
        throw new NotSupportedException();
      }

      public override bool IsFixedSize
      {
        get { return true; }
      }

      public override bool IsReadOnly
      {
        get { return true; }
      }

      public override bool IsSynchronized
      {
        get { return linkedList_.IsSynchronized; }
      }

      public override void Remove(object value)
      {
        throw new NotSupportedException();
      }

      public override void RemoveAt(int index)
      {
        throw new NotSupportedException();
      }

      public override object RemoveFirst()
      {
        throw new NotSupportedException();
      }

      public override object RemoveLast()
      {
        throw new NotSupportedException();
      }

      public override object SyncRoot
      {
        get { return linkedList_.SyncRoot; }
      }

      public override object this[int index]
      {
        get { return linkedList_[index]; }
        set { throw new NotSupportedException(); }
      }

      /// <summary>
      /// The clone is a plain, writable LinkedList holding the same elements.
      /// </summary>
      public override object Clone()
      {
        return this.linkedList_.Clone();
      }
    }
  }
}
