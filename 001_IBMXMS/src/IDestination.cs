/*
 * Disposable destination with a read-only type and name, plus property access.
 */
using System;

namespace IBM.XMS
{
  public interface IDestination : IPropertyContext, IDisposable
  {
    //
    // Properties
    //

    
    DestinationType TypeId
    {
      get;
      // no setter
    }

    
    string Name
    {
      get;
      // no setter
    }
  }
}
