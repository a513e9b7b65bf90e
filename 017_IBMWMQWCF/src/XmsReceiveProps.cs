/*
 * Holds an optional destination override for a receive; DestinationSet is true only while a
 * non-null destination is assigned.
 */
using IBM.XMS;

namespace IBM.WMQ.WCF {
  public class XmsReceiveProps {
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsReceiveProps));

    private IDestination destination_;
    private bool destinationSet_;

    internal IDestination Destination {
      get {
        return destination_;
      }
      set {
        destinationSet_ = (value != null);
        destination_ = value;
      }
    }

    internal bool DestinationSet {
      get {
        return destinationSet_;
      }
    }
  }
}
