/*
 * Naming context: Lookup returns an object for a name. A Hashtable environment is read, extended
 * through AddToEnvironment and trimmed through RemoveFromEnvironment, and Close ends use of the
 * context.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IContext
  {
    //
    // Properties
    //
    
    Hashtable Environment
    {
      get;
      // no setter
    }

    //
    // Methods
    //
    
    object AddToEnvironment (string propName,
                                 object propVal);

    
    void           Close ();

    
    object Lookup (string name);

    
    object RemoveFromEnvironment (string propName);

    

  }
}
