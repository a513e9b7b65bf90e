namespace IBM.XMS.Core
{
    using System;

    /// <summary>
    /// SICoreConnectionAdapter is a utility class 
    /// that implements the ISICoreConnectionListener 
    /// interface. 
    /// </summary>
    public abstract class SICoreConnectionAdapter : ISICoreConnectionListener
    {

        #region ISICoreConnectionListener Members

        /// <summary>
        /// All listener callbacks do nothing; subclasses override only the ones they need.
        /// </summary>
        public virtual void AsynchronousException(IConsumerSession consumer, Exception exception)
        {
            // NoOp
        }

        public virtual void MeQuiescing(ISICoreConnection conn)
        {
            // NoOp
        }

        public virtual void CommsFailure(ISICoreConnection connection, SIConnectionLostException exception)
        {
            // NoOp
        }

        public virtual void MeTerminated(ISICoreConnection conn)
        {
            // NoOp
        }

        #endregion
    }
}
