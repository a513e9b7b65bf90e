/*
 * Disposable queue browser enumerated through IEnumerable, for example with foreach, with a
 * read-only selector and queue and an explicit Close.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IQueueBrowser : IPropertyContext, IEnumerable, IDisposable
  {
    //
    // Properties
    //

    
    String MessageSelector
    {
      get;
      // no setter
    }

    
    IDestination Queue
    {
      get;
      // no setter
    }

    //
    // Methods
    //

    
    void    Close ();

  }
}
