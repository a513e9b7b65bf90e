using System ;
using System.Collections ;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Dictionary over two parallel lists, where keys_[i] maps to values_[i]. The lists are copied on
  /// the first change so the source lists stay untouched.
  /// </summary>
  internal class JsMsgMap : IDictionary
  {
    /// <summary>
    /// The list backing this map. This points to the JMF Part list if this list has
    /// not yet been copied. Else it points to a new list.
    /// </summary>
    private IList keys_ ;

    /// <summary>
    /// The list backing this map's values. This points to the JMF Part list if this 
    /// list has not yet been copied. Else it points to a new list.
    /// </summary>
    private IList values_ ;

    /// <summary>
    /// Set to true as soon as a method which can change the underlying values is called.
    /// From that point onwards, we use a copy of the original array.
    /// </summary>
    private bool copied_ ;

    /// <summary>
    /// A lazy index from key to position in keys_. It is built on the first lookup and set back to
    /// null whenever positions shift.
    /// </summary>
    private Hashtable mappings_ ;

    /// <summary>
    /// Constructs a JsMsgMap that backs up a JMF schema.
    /// </summary>
    /// <param name="keys">The keys for the map.</param>
    /// <param name="values">The values for the map.</param>
    internal JsMsgMap(IList keys, IList values)
    {
      keys_ = keys ;
      values_ = values ;


      mappings_ = null ;

      copied_ = false ;
    }

    internal bool IsChanged
    {
      get
      {
        return copied_ ;
      }
    }

    //---------------------------------------------------------------------
    // Method: EnsureUpdate
    // Purpose: Will update the arrays to a copy of the 'keys_' and 'values_'
    //          arrays before modifications.
    //---------------------------------------------------------------------
    private void EnsureUpdate()
    {
      if (!copied_)
      {
        // Both lists are copied together so the index positions in keys_ and values_ stay matched.
        keys_ = (keys_ != null
          ? new ArrayList(keys_)
          : new ArrayList()) ;

        values_ = (values_ != null
          ? new ArrayList(values_)
          : new ArrayList()) ;

        copied_ = true ;
      }
    }

    //---------------------------------------------------------------------
    // Method: FindKey
    // Purpose: Find the index of a key in the array, from which you can
    //          then get a value.
    //---------------------------------------------------------------------
    private int FindKey(Object key)
    {
      if (keys_ != null)
      {
        //There are mappings to map.

        if (mappings_ == null)
        {
          //Since this is the first time we are in here, the mappings_ hashtable hasn't been built.
          // So, we'll build it. Also, we'll get the required key index from this.
          int requiredIndex = -1 ;
          mappings_ = new Hashtable() ;
          // Building the index records each key's position. If keys repeat, the later position
          // wins for the index, while requiredIndex keeps the last match from the scan.
          for (int i = 0, max = keys_.Count ; i < max ; i++)
          {
            mappings_[keys_[i]] = i ;
            // The stored key's Equals is called, so a null entry in keys_ throws here.
            if (keys_[i].Equals(key))
            {
              requiredIndex = i ;
            }
          }
          // Only the first call scans the whole list. Later lookups use the hashtable.
          return requiredIndex ;
        }
        else
        {
          //Hashtable built, just query the hashtable.
          Object mapping = mappings_[key] ;
          if (mapping != null)
          {
            return (int)mapping ;
          }
        }
      }

      //All fails - Return that the mapping does not exist.
      return -1 ;
    }

    /// <summary>
    /// Adds a new mapping to the lists and, if built, to the lookup table.
    /// </summary>
    /// <param name="key">The key to add.</param>
    /// <param name="value">The value to add.</param>
    private void AddMapping(Object key, Object value)
    {
      keys_.Add(key) ;
      values_.Add(value) ;

      // The position of the new pair is the last index, which matches the index entry added next.
      int keyIndex = (keys_.Count - 1) ;

      if (mappings_ != null)
      {
        mappings_[key] = keyIndex ;
      }
    }

    /// <summary>
    /// The map never has a fixed size. We always return false.
    /// </summary>
    public bool IsFixedSize
    {
      get
      {
        return false ;
      }
    }

    /// <summary>
    /// The map can always be modified. We always return false.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        return false ;
      }
    }

    /// <summary>
    /// Gets the value associated with a given key. If the key is not present in value then
    /// returns null.
    /// </summary>
    /// <param name="key">The key for the mapping that is required.</param>
    /// <returns>Returns the corresponding mapped value.</returns>
    public object this[object key]
    {
      get
      {
        int foundIndex = FindKey(key) ; //Find out the index of the value corresponding to the
        //given key. This will work in either case.

        if (foundIndex != -1) //If the key was found..
        {
          return values_[foundIndex] ; //Return the value of the found index.
        }
        return null ; //Key not present in array. So, return null.
      }

      set
      {
        // This runs before FindKey so that any index built afterwards refers to the copied lists
        // and not the source lists.
        EnsureUpdate() ; //Make sure modifications don't happen to the Original JMF Schema.

        int foundIndex = FindKey(key) ;

        if (foundIndex != -1) //It is present in the array. So simply set the
        {                      //corresponding value.
          values_[foundIndex] = value ;
        }
        else //It is not present in the array.
        {
          AddMapping(key, value) ; //Add the new key - value pair.
        }
      }
    }

    /// <summary>
    /// Gets the collection of Keys in the list.
    /// </summary>
    public System.Collections.ICollection Keys
    {
      get
      {
        if (keys_ == null)
        {
          return new ArrayList() ; //Return an empty array if there are no things to put.
        }
        else
        {
          return keys_ ; //Else return the keys_ array.
        }
      }
    }

    /// <summary>
    /// Get the collection of values in the list.
    /// </summary>
    public System.Collections.ICollection Values
    {
      get
      {
        if (values_ == null) //Return an empty array if there is nothing to put.
        {
          return new ArrayList() ;
        }
        else
        {
          return values_ ; //Else, return the values_ array.
        }
      }
    }

    /// <summary>
    /// Adds a new key - value mapping to the list, working on a private copy
    /// of the lists.
    /// </summary>
    /// <param name="key">The key to insert.</param>
    /// <param name="value">The value to insert.</param>
    public void Add(object key, object value)
    {
      EnsureUpdate() ;
      // There is no duplicate check, so adding an existing key appends a second pair. The index
      // then points at the newer pair.
      AddMapping(key, value) ;
    }

    /// <summary>
    /// Removes all mappings.
    /// </summary>
    public void Clear()
    {
      EnsureUpdate() ; //Make sure we do not change anything in the original message.        

      keys_.Clear() ;
      values_.Clear() ;
      // The index is dropped because all positions are gone. It is rebuilt empty on the next
      // lookup.
      mappings_ = null ; //Since new mappings are inserted.
    }

    /// <summary>
    /// Returns whether the given key is present in the mappings.
    /// </summary>
    /// <param name="key">The key to check for.</param>
    /// <returns>Returns whether the key is present in the set or not.</returns>
    public bool Contains(object key)
    {
      return !(FindKey(key) == -1) ;
    }

    /// <summary>
    /// Not implemented. Not necessary as far as interop is concerned.
    /// </summary>
    /// <returns>A dictionary enumerator.</returns>
    public IDictionaryEnumerator GetEnumerator()
    {
      return null ;
    }

    /// <summary>
    /// Remove a mapping fromthe list.
    /// </summary>
    /// <param name="key">The key to remove.</param>
    public void Remove(Object key)
    {
      // The copy is made even when the key is absent, so a failed Remove still sets IsChanged.
      EnsureUpdate() ;
      int foundIndex = FindKey(key) ;

      if (foundIndex != -1)
      {
        Object value = values_[foundIndex] ;
        keys_.RemoveAt(foundIndex) ;
        values_.RemoveAt(foundIndex) ;
        //Indexes after the removed one have moved, so rebuild the lookup on next use.
        mappings_ = null ;
      }
    }

    /// <summary>
    /// Indicates whether access to the collection is synchronized (thread-safe). Returns false. 
    /// (Not applicable)
    /// </summary>
    public bool IsSynchronized
    {
      get
      {
        return false ;
      }
    }

    /// <summary>
    /// Returns the number of mappings stored here.
    /// </summary>
    public int Count
    {
      get
      {
        if (keys_ != null)
        {
          //This list is not empty. So, return the size of the keys_ array, which maps
          //to the number of mappings present in the Schema.
          return keys_.Count ;
        }
        return 0 ; //Since otherwise there are no mappings.
      }
    }

    //---------------------------------------------------------------------
    // Method: CopyTo
    // Purpose: Copies the entire collection to another array.
    //---------------------------------------------------------------------
    public void CopyTo(Array array, int index)
    {
      //Error Handling specified in the Collection Framework.
      if (array == null)
      {
        throw new ArgumentNullException("array") ;
      }
      if (index < 0)
      {
        throw new ArgumentOutOfRangeException("index") ;
      }
      if (array.Rank > 1)
      {
        throw new ArgumentOutOfRangeException("array") ;
      }

      int dimension = array.Length ;
      if (index >= dimension)
      {
        throw new ArgumentException("index") ;
      }
      if (keys_ == null)
      {
        return ; //Nothing to copy.
      }

      //Dimensional and other error handling.
      int numElements = keys_.Count ;
      // The target must have room for every pair from index onwards. For example, a 5-slot array
      // at index 2 holds at most 3 pairs.
      if ((dimension - index) < keys_.Count)
      {
        throw new ArgumentException("array") ;
      }

      //Main Set Logic - Assigns all elements in the collection to the array starting at array[index] in this array.
      for (int i = 0 ; i < numElements ; i++)
      {
        //Set the pair to the array.
        DictionaryEntry pair = new DictionaryEntry(keys_[i], values_[i]) ;
        // Each slot gets a DictionaryEntry of the key and the value at the same position.
        array.SetValue(pair, index) ;

        //Move one up!
        index++ ;
      }
    }

    /// <summary>
    /// Returns the synchronization object itself.
    /// </summary>
    public Object SyncRoot
    {
      get
      {
        return this ;
      }
    }

    //---------------------------------------------------------------------
    // Method: GetEnumerator
    // Purpose: Not Implemented. Legacy code.
    //---------------------------------------------------------------------
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      //Not implemented - not required.
      return null ;
    }
  }
}
