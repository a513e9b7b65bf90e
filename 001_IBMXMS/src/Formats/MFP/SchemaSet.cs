using System ;
using System.Diagnostics ;
using System.Collections ;
using System.Text ;
using IBM.XMS.Util ;

namespace IBM.XMS.Formats.MFP
{

  ///<summary> SchemaSet  - Collection support for unique schema id's.
  /// A SchemaSet is an implementation of a Set: it enables reporting
  /// of whether an id is present. Use of the Set interface provides
  /// the only supported API methods.
  /// It is worth noting that:
  /// - the ids are held as long values, which is efficient compared to
  ///   using objects. We only really want to know if the schema is in the set.
  /// - this class does not allow nulls or duplicate keys.
  ///</summary>
  internal sealed class SchemaSet : ISet
  {
    static SchemaSet()
    {
      if (tc.DebugEnabled)
        Tr.Debug(tc, "@(#) 1.3 clients/dotnetclient/src/code/Formats/Mfp/Impl/SchemaSet.cs, netClient, nn00 09/03/09 15:11:41") ;
    }

    ///<summary>
    /// Trace support.
    ///</summary> 
    private static TraceComponent tc =
      Tr.Register(typeof(SchemaSet),
      "XmsFormats",
      "amqmxmsstd.NLS.CWSIFMessages") ;

    ///<summary>
    /// DEFAULT_TABLE_SIZE
    /// This constant value represent the original size of a hash table.
    /// Given some extra memory, a higher value will also help to improve performance.
    ///</summary>
    private const int DEFAULT_TABLE_SIZE = 28 ;

    /// <summary>
    /// MAX_ENTRY_DEPTH
    ///  This constant limits the size of each key's 'chain of entries' before 
    /// a resize is executed.
    ///</summary>
    private const int MAX_ENTRY_DEPTH = 3 ;

    ///<summary>
    /// table.
    /// This array holds a list of all the entry objects reprsenting the Set.
    ///</summary>
    Entry[] table ;

    /// <summary> 
    /// Constructor for SchemaSet which takes no parameters.
    ///Using this constructor you will create a table of default size.
    /// </summary>
    public SchemaSet()
      : this(DEFAULT_TABLE_SIZE) //call the other constructor with the default size.
    {
    }

    /// <summary> 
    /// 
    /// SchemaSet Constructor. The application may use this to specify the 
    /// size of the set. 
    /// The supplied value will always be used.
    ///
    /// </summary>
    /// 
    /// <param name="size">
    /// An application specific initial size for the hash table , 
    ///    Allows the application to set a starting size for the new hash.
    /// </param>
    public SchemaSet(int size)
    {
      // The size must be positive. A zero size makes HashToTable divide by zero, and Resize cannot
      // grow a table of size 1, because half of 1 is 0.
      table = new Entry[size] ;
    }



    /// <summary> 
    /// 
    /// Count Property. Returns the number of elements in the Set. 
    /// Property GET Method.
    ///
    /// </summary>
    /// 
    /// <returns>
    /// The number of elements in the set.
    /// </returns>
    ///  
    public int Count
    {
      get
      {
        // Take a local reference to the table
        Entry[] currentTable = table ;
        // The count walks every chain, so its cost grows with table size plus entries. It is not
        // stored.
        long count = 0 ;
        //for each chain of entries
        for (int entryListIndex = 0 ; entryListIndex < currentTable.Length ; entryListIndex++)
        {
          //count each entry in the chain
          for (Entry entry = currentTable[entryListIndex] ; entry != null ; entry = entry.next)
          {
            count++ ;
          }
        }

        //The Set size is a long but we must return an int
        if (count > Int32.MaxValue)
        {
          return Int32.MaxValue ;
        }
        else
        {
          return (int)count ;
        }
      }
    }


    /// <summary> 
    /// Contains
    /// Returns a boolean to indicate whether a given value is present in the hash.
    /// </summary>
    /// 
    /// <param name="o">
    /// schemaid of a value in the hashtable - 
    ///       <b> for 'this' SchemaSet implmentation only long are used a parameter.</b>
    /// </param>
    ///  
    /// <returns>
    /// boolean true if the value is present in the hash 
    /// </returns>
    ///  

    public bool Contains(Object o)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Contains", new Object[] { o }) ;

      bool containsValue = false ;

      // Only a boxed long unboxes here. Any other boxed type, such as an int, throws
      // InvalidCastException, and null throws NullReferenceException.
      long schemaId = (long)o ; // Note: this will generate a class cast except of (long)(Int64) is not used

      Entry[] currentTable = table ;
      int schemaTableIndex = HashToTable(schemaId, currentTable) ;

      //Use the contains method on the entry class as we know the hashed id.
      if (currentTable[schemaTableIndex] != null && currentTable[schemaTableIndex].Contains(schemaId, 0) == 0)
      {
        containsValue = true ;
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "Contains", new Object[] { containsValue }) ;
      return containsValue ;
    }


    /// <summary>
    ///   
    /// Adds a long schemaId to the data structure.
    /// 
    /// This utilises the inner class called entry.
    /// 
    /// Should the entry chain be greater than  the constant MAX_ENTRY_DEPTH 
    /// after this add, the size of the table is increased and all the 
    /// entries are rehashed/recreated.
    /// 
    /// The added schemaId is added in the following steps:
    /// <p> - Hashes the long to a numeric key in a table</p>
    /// <p> - If there is no previous entry with that key it adds a new entry </p>
    /// <p> - If there is an previous entry with that key it : </p>
    /// <p> -   checks that the added schemaId is not in the chain for this key ( by checking the id values ) </p>
    /// <p> -   adds the new id </p>
    /// <p> - If the number of id's is greater than MAX_ENTRY_DEPTH it:
    /// <p> -   resizes the table to increase the key range </p>
    /// <p> -   rehashes and recreates the table </p>
    /// <p> -   add the id </p>
    /// 
    /// @returns Boolean true/false:
    /// <p> true - added the id </p>
    /// <p> false - id already in table so not added </p>
    /// </summary>
    public bool Add(Object o)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Add", new Object[] { o }) ;

      bool added = false ;
      long schemaId = (long)o ;

      //Get the hash value of this attribute
      int hashValue = HashToTable(schemaId, table) ;

      //There are no attributes with that hashValue, so simply add this one.
      if (table[hashValue] == null)
      {
        table[hashValue] = new Entry(schemaId) ;
        added = true ;
      }
      else
      {
        //Attributes exist for the hash value, so need to iterate through the existing chain 
        //of entries and add if not already in the entries.
        Entry entry = table[hashValue] ;

        // depth is 0 if the id is already present, otherwise the current length of the chain.
        int depth = entry.Contains(schemaId, 0) ;

        //If 0 then already in the list.
        //Therefor only check to add if schemaId was not present on the existing Entry list
        if (depth > 0)
        {
          //Not present in the entry list already
          if (depth < MAX_ENTRY_DEPTH)
          {
            // New ids go at the head of the chain, so the order within a chain is newest first.
            Entry newEntry = new Entry(schemaId, entry) ;
            table[hashValue] = newEntry ;
            added = true ;
          }
          else
          { //Entry list size too large - a performance pitfall.
            // The slot must be worked out again after the resize, because the modulus has changed.
            // The new chain can still be longer than the limit, since there is only one resize per
            // add.
            Resize() ;
            //Now with the larger table re-map the key to an entry and add to the list
            hashValue = HashToTable(schemaId, table) ;
            entry = table[hashValue] ;
            Entry newEntry1 = new Entry(schemaId, entry) ;
            table[hashValue] = newEntry1 ;
            added = true ;
          }
        }
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "Add", new Object[] { added }) ;
      return added ;
    }

    public bool IsEmpty
    {
      get
      {
        throw new System.NotSupportedException() ;
      }
    }

    public IEnumerator GetEnumerator
    {
      get
      {
        throw new System.NotSupportedException() ;
      }
    }

    public Object[] ToArray()
    {
      throw new System.NotSupportedException() ;
    }

    public Object[] ToArray(Object[] a)
    {
      throw new System.NotSupportedException() ;
    }

    public void Remove(Object o)
    {
      throw new System.NotSupportedException() ;
    }

    public bool ContainsAll(ICollection c)
    {
      throw new System.NotSupportedException() ;
    }

    public bool AddAll(ICollection c)
    {
      throw new System.NotSupportedException() ;
    }

    public bool RetainAll(ICollection c)
    {
      throw new System.NotSupportedException() ;
    }

    public bool RemoveAll(ICollection c)
    {
      throw new System.NotSupportedException() ;
    }

    public void Clear()
    {
      throw new System.NotSupportedException() ;
    }


    /// <summary>
    /// Returns the slot in the hash table for a given ID using a simple mod %
    /// operation for speed.
    /// </summary> 
    private int HashToTable(long id, Entry[] table)
    {
      // Only the low 32 bits of the id are used, with the sign bit cleared so the slot is never
      // negative. For example, with 28 slots, id 30 goes to slot 2, and ids that differ only above
      // bit 31 share a slot.
      return (((int)id) & Int32.MaxValue) % table.Length ;
    }

    /// <summary>
    /// A private method to resize the hash table by 50% when its too small.
    /// <p> Ths method will only be called by the add method.  </p>
    /// <p> It will be called when any entry chain is bigger than a maximum size </p>
    /// </summary>  
    private void Resize()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Resize", new Object[] { table.Length }) ;

      // The table grows by half, rounded down. For example, 28 becomes 42, which becomes 63.
      Entry[] newTable = new Entry[table.Length + (table.Length >> 1)] ;


      // Recreate the table with a bigger size.
      for (int i = 0 ; i < table.Length ; i++)
      {
        for (Entry entry = table[i] ; entry != null ; entry = entry.next)
        {
          int hashValue = HashToTable(entry.schemaId, newTable) ;
          // Entries are rebuilt at the head of each new chain, so the old chain order is not kept.
          Entry newEntry = new Entry(entry.schemaId, newTable[hashValue]) ;
          newTable[hashValue] = newEntry ;
        }
      }

      // Swap table
      table = newTable ;

      if (tc.EntryEnabled)
        Tr.Exit(tc, "Resize", new Object[] { table.Length }) ;
    }

    /// <summary> 
    /// Prints out the whole hash table.    
    /// </summary>
    public override string ToString()
    {
      Entry[] localTable = table ;
      StringBuilder result = new StringBuilder() ;

      result.Append("SchemaSet ") ;
      result.Append(GetHashCode()) ;
      result.Append(" {\n") ;

      for (int i = 0 ; i < localTable.Length ; i++)
      {
        result.Append("  [") ;
        result.Append(i) ;
        result.Append("] ") ;

        Entry entry = localTable[i] ;
        // After the last entry a null is appended, which prints as nothing.
        result.Append(entry) ;
        while (entry != null)
        {
          entry = entry.next ;

          result.Append(" ") ;
          result.Append(entry) ;
        }

        result.Append("\n") ;
      }
      result.Append(" }\n") ;
      return result.ToString() ;
    }

    /// <summary> 
    ///    Explicit ISet members. These are not supported through the
    ///    interface and return default values.
    /// </summary>
    bool ISet.Equals(Object o)
    {
      return false ;
    }

    bool ISet.IsEmpty()
    {
      return false ;
    }

    bool ISet.Contains(Object O)
    {
      return false ;
    }

    void ISet.Remove(Object O)
    {
    }

    bool ISet.AddAll(ICollection collection)
    {
      return false ;
    }

    bool ISet.Add(Object O)
    {
      return false ;
    }

    //---------------------------------------------------------------------
    // Method: IsSynchronized
    // Purpose: Is the collection syncronized?
    // Not applicable.
    //---------------------------------------------------------------------
    public bool IsSynchronized
    {
      get
      {
        return false ;
      }
    }

    //---------------------------------------------------------------------
    // Method: CopyTo
    // Purpose: Copies the entire collection to another array.
    // Not applicable.
    //---------------------------------------------------------------------
    public void CopyTo(Array array, int index)
    {
    }

    //---------------------------------------------------------------------
    // Method: SyncRoot
    // Purpose: Synchronization object for this collection.
    // Not applicable.
    //---------------------------------------------------------------------
    public Object SyncRoot
    {
      get
      {
        return null ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetEnumerator
    // Purpose: Enumeration is not supported.
    // Not applicable.
    //---------------------------------------------------------------------
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return null ;
    }



    ///<summary>
    /// Entry (Private Class)
    /// This is an inner class which only implements 2 fields:
    /// it encapsulates a long schemaId, and a link to the next entry.
    /// In theory this should make it a fast entry class and keep its 
    /// size to a minimum.
    ///
    /// </summary>
    internal sealed class Entry
    {
      // A schemaid - effectively a hash key (as unique as it gets).
      internal long schemaId ;
      // All the entries which share the same hash value in a linked list
      // i.e. an attribte could have the same hash value as another one.
      internal Entry next ;

      // @param id
      // The schemaId data constructor values from the Set.Add Method.
      internal Entry(long id)
      {
        schemaId = id ;
      }

      // @param id
      // The constructor values from the Set.Add Method.
      // @param nextEntry
      // This value is supplied if the key ( hash value ) being added already 
      // exists.
      internal Entry(long id, Entry nextEntry)
        : this(id)
      {
        next = nextEntry ;
      }

      //
      // This method checks if the input schemaId is in the entry list.
      //
      // No checks or logging are executed as all this is already done at the higher level.
      // 
      // @param id
      // The schemaId id to be added.
      //
      // @param  depth
      // The number of elements in a chain of keys.
      //
      // @returns
      // int : 0 if id is already present
      // = the size of the entry chain if not.
      //
      internal int Contains(long id, int depth)
      {
        depth++ ;

        // The id is compared by value. The recursion depth is bounded by the chain length, which
        // stays small because of MAX_ENTRY_DEPTH.
        if (schemaId.Equals(id))
        {
          return 0 ;
        }
        else
        {
          if (next != null)
          {
            return next.Contains(id, depth) ;
          }
        }
        // The count includes this entry, so a chain of 3 without a match returns 3.
        return depth ;
      }

      //
      // Just prints out the schemaId.  Used for debugging only.
      //
      public override string ToString()
      {
        return schemaId.ToString() ;
      }
    }
  }
}
