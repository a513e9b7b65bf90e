using IBM.XMS.Core;
namespace IBM.XMS.Formats.MFP
{
    // Pubic interface to JmsDestinationAddress
    public interface IJsDestinationAddress : ISIDestinationAddress
    {
        // This method is needed by the SICore (clients should not use it).
        // It returns whether the destination is currently allowed to
        // exist only on the local ME. This is computed based on the destination
        // localization information.
        bool IsLocalOnly
        {
            // Computed from localisation data; applications should not use it.
            get;
        }

        // Getter and Setter methods for Me/uuid.
        IBM.XMS.Util.SIBUuid8 ME
        {
            // The engine this address is bound to.
            get;
            set;
        }

        // Getter and setter methods for busName.
        string BusName
        {
            // This re-declares BusName from ISIDestinationAddress and adds a setter.
            get;
            set;
        }
    }
}
