using System;
using System.Threading;

namespace IBM.XMS.Util
{
  /// <summary>
  /// A re-entrant lock that is acquired and released by explicit calls, so that it can span methods.
  /// </summary>
  public class Lock
  {
    public void Acquire()
    {
      Monitor.Enter(this);
    }

    public void Release()
    {
      Monitor.Exit(this);
    }

    public bool CurrentThreadHoldsLock
    {
      get { return Monitor.IsEntered(this); }
    }
  }
}
