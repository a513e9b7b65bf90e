namespace IBM.XMS.Core
{
    // <p>Merged interface to combine SIQueueAddress and SIDestinationLocalisationAddress together for easier use.</p>
    // <p>Provides information about a particular destination class.
    public interface ISIDestinationAddress
    {
        // Whether the destination is temporary.
        bool IsTemporary
        {
            // Temporary destinations are removed with DeleteTemporaryDestination.
            get;
        }

        // Destination name of the destination
        string DestinationName
        {
            get;
        }

        //Bus Name of the  destination...           
        string BusName
        {
            get;
        }
        /// <summary>
        /// Settable so a subscription can request multicast; IConsumerSession reports what was
        /// granted.
        /// </summary>
        bool MulticastEnabled
        {
            get;
            set;
        }
        /// <summary>
        /// Only has an effect when MulticastEnabled is true.
        /// </summary>
        bool ReliableMulticast
        {
            get;
            set;
        }
    }
}
