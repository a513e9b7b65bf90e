/*
 * Holds the destination to receive from, and records whether a non-null one has been assigned.
 */
namespace IBM.XMS.WCF
{
    public class XmsReceiveProps
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsReceiveProps));

        private IDestination destination_;
        private bool         destinationSet_;

        internal IDestination Destination
        {
            get
            {
                return destination_;
            }

            set
            {
                // DestinationSet is true exactly when the last value assigned was non-null; before
                // any assignment it is false.
                destinationSet_ = (value != null);
                destination_ = value;
            }
        }

        internal bool DestinationSet
        {
            get
            {
                return destinationSet_;
            }
        }
    }
}
