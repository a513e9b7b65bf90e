/*
 * Object message whose body can be reached both as an object and as raw bytes through GetObject
 * and SetObject.
 */
using System;

namespace IBM.XMS
{
  public interface IObjectMessage :IMessage, IPropertyContext
  {
    #region Properties
    
    object Object
    {
      get;
      set;
    }
    #endregion

    #region Methods
    
    byte[] GetObject ();

    
    void SetObject (byte[] value);

    #endregion
  }
}
