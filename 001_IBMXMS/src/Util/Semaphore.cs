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
          // A single Wait with no loop, so a thread woken while the count is still zero decrements
          // it below zero.
          Monitor.Wait(this);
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
          long tmp = count_++;
          // Only the move from zero to one pulses a waiter.
          if (tmp == 0) {
            Monitor.Pulse(this);
          }
        }
      }

      public void Release(long releaseCount)
      {
        if (releaseCount <= 0) {
          throw new ArgumentOutOfRangeException("releaseCount");
        }
        lock (this) {
          // Permits are added only when the count is exactly zero; at any other count the call
          // does nothing.
          if (count_ == 0) {
            count_ += releaseCount;
            Monitor.PulseAll(this);
          }
        }
      }
    }
}
