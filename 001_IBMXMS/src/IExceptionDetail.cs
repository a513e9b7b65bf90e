using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IExceptionDetail
  {
    //
    // Properties
    //

    
    String Explanation
    {
      get;
      // no setter
    }

       
    String UserAction
    {
      get;
      // no setter
    }

    
    /// <summary>
    /// Keys is a non-generic IEnumerator; pass each key to GetValue to read its insert.
    /// </summary>
    IEnumerator Keys
    {
      get;
      // no setter
    }

    //
    // Methods
    //

    
    String GetValue (String insertKey);
  }
}
