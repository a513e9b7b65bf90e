/*
 * Steps through an object array by index: index starts at -1 and MoveNext pre-increments it, so
 * Current throws before the first move and after the end.
 */
using System;
using System.Collections;

namespace IBM.XMS.Util
{
  public sealed class LiteEnumerator : IEnumerator
  {
    public LiteEnumerator(object[] array)
    {
      this.array = array;
    }

    public object Current
    {
      get
      {
        if (index < 0 || index >= array.Length)
          throw new InvalidOperationException();

        return array[index];
      }
    }

    public bool MoveNext()
    {
      return ++index < array.Length;
    }

    public void Reset()
    {
      index = -1;
    }
    private object[] array;
    private int index = -1;
  }
}
