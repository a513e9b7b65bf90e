/*
 * Keyed value cache with get, bulk copy into a Hashtable, a set that returns bool, clearing of one
 * key or all keys, and a contains check.
 */
using System;
using System.Collections;


namespace IBM.XMS
{
  public interface IPropertyCache
  {
    object GetCachedValue(string key);

    void GetCachedValueAll(Hashtable props);
    
    bool SetCachedValue(string key, Object value);

    void ClearCachedValue(string key);

    void ClearCachedValueAll();

    bool ContainsCachedValue(string key);
  }
}
