/*
 * Connection metadata that enumerates JMSX property names through an untyped IEnumerator.
 */
using System.Collections;

namespace IBM.XMS
{
  public interface IConnectionMetaData : IPropertyContext
  {
    //
    // Properties
    //
    
    IEnumerator JMSXPropertyNames
    {
      get;
    }
  }
}
