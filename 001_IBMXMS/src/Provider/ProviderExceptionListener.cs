namespace IBM.XMS.Provider
{
    /// <summary>
    /// The ExceptionListener.
    /// </summary>
    public interface ProviderExceptionListener
    {
        /// <summary>
        /// An exception has been received.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="connectionBroken">Indicates whether connection was broken.</param>
        void OnException(XMSException exception, bool connectionBroken);
    }

}
