using System;
using System.Threading;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A counting semaphore.
    /// </summary>
    public class Semaphore
    {
      private long count_;

      public Semaphore(long initialCount)
      {
        if (initialCount < 0) {
          throw new ArgumentOutOfRangeException("initialCount");
        }
        this.count_ = initialCount;
      }

      public Semaphore() : this(0L) { }

      public void WaitOn() {
        lock (this) {
          if (count_ > 0) {
            count_--;
            return;
          }
          // Wait until a permit is available, rechecking the count after each wake-up.
          while (count_ <= 0) {
            Monitor.Wait(this);
          }
          --count_;
        }
      }

      public void WaitOnIgnoringInterruptions()
      {
        bool interrupted;
        do {
          interrupted = false;
          try {
            WaitOn();
          }
          catch(ThreadInterruptedException) {
            // The wait restarts after an interruption.
            interrupted = true;
          }
        } while (interrupted);
      }

      public void Release() {
        lock (this) {
          count_++;
          // Each release pulses a waiter.
          Monitor.Pulse(this);
        }
      }

      public void Release(long releaseCount)
      {
        if (releaseCount <= 0) {
          throw new ArgumentOutOfRangeException("releaseCount");
        }
        lock (this) {
          // Permits are added at any count and all waiters are woken.
          count_ += releaseCount;
          Monitor.PulseAll(this);
        }
      }
    }
}
