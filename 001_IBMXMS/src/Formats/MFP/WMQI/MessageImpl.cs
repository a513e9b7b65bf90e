using System.Collections;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;
using WmqiMsgObject = IBM.XMS.Formats.MFP.WMQI.WmqiMsgObject;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Base of the message wrappers. It holds the schema-backed object that stores the fields.
  /// </summary>
  internal abstract class MessageImpl
  {
    /// <summary>
    /// One shared empty list. Callers must not add to it, because every user sees the change.
    /// </summary>
    internal static IList EmptyList_ = new ArrayList();

    /// <summary>
    /// Every typed property in the subclasses reads and writes through this object.
    /// </summary>
    protected WmqiMsgObject jmo_;

    protected WmqiMsgObject Jmo
    {
      set
      {
        // The cast and the back-reference both need a non-null value. A null throws here.
        jmo_ = (WmqiMsgObject)value;
        // Set the parent message reference in the reused wmqiMsgObject.
        jmo_.Message = this;
      }
      get
      {
        return jmo_;
      }
    }

    /// <summary>
    /// Hook for subclasses to push cached edits back into the envelope before it is used.
    /// </summary>
    protected internal virtual void UpdateDataFields()
    {
      // Nothing to do, so provide this default NOOP method.
    }

    /**
     * Method clears any part caches that are ready for change notification from AMD model
     * so that the on-demand caches are ready for next request for data updates.
    */
    protected internal virtual void ClearPartCaches()
    {
      // Nothing to do, so provide this default NOOP method.
    }            

    /**
     * Provide a quick approximate wire length for the message body.
     *
     * This should be at least as long as the real length
     *
     */
    protected virtual int GuessApproxLength
    {
      // Default estimate of 0 for subclasses that add no body.
      get {
        return 0;
      }
    }
  }
}
