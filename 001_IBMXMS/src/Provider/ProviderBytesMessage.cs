namespace IBM.XMS.Provider
{
    /// <summary>
    /// The array is exposed directly, so a change to it after the set may alter the message body.
    /// </summary>
    public interface ProviderBytesMessage : ProviderMessage
    {
        /// <summary>
        /// Gets or sets the body of the message as bytes.
        /// </summary>
        byte[] Bytes { get; set; }
    }
}
