using IBM.XMS.Core;

namespace IBM.XMS.Core
{
    // An abstract type that is implemented by the concrete implementations of
    // producer and  consumer sessions. One destination session represents one
    // "sub-channel" over an SI connection. A destination session only provides
    // operations that are relevant to a particular destination, e,g, a producer
    // session for Q1 only provides send operations for Q1.
    // One session could have been used to provide send and receive operations for Q1, but we
    // have chosen to diffrentiate these operations according to their role so
    // that implementers of the session interface do not have to perform any checks
    // for unnecessery operations. This also matches the structure of higher level
    // APIs, e.g, JMS.
    public interface IDestinationSession
    {
        // Closes this SIDestinationSession and cleans up any system resources used
        // by it as a direct result of it's operation.
        // <p>
        // Should this SIDestinationSession be the last method on the SICoreConnection to close
        // then the SICoreConnection will also be closed.
        // </p>

        void Close();

        // Get the core connection against which this session was created
        ISICoreConnection Connection
        {
            // The connection that created this session; closing that connection also closes this
            // session.
            get;
        }

        // Get the destination address associated with this session.
        ISIDestinationAddress DestinationAddress
        {
            // Fixed for the life of the session; a session serves exactly one destination.
            get;
        }
    }
}
