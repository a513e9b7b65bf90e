/*
 * Acquires the given lock when constructed and releases it in Dispose, so a using block holds it
 * throughout its body.
 */
using System;

using IBM.XMS;

namespace IBM.XMS.Util
{
  public class Guard : IDisposable
  {
    // Constructor
    public Guard(Lock lockObj)
    {
      if (lockObj == null)
        throw new ArgumentNullException("lockObj");

      lockObj_ = lockObj;
      lockObj_.Acquire();
    }

    public void Dispose()
    {
      lockObj_.Release();
    }

    private Lock lockObj_;
  }
}
