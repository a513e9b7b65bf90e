namespace IBM.XMS.Provider
{
    /// <summary>
    /// The listener is set on a consumer through ProviderMessageConsumer.MessageListener.
    /// </summary>
    public interface ProviderMessageListener
    {
        /// <summary>
        /// Message  Listener
        /// </summary>
        void  OnMessage(ProviderMessage message);
    }
}
