namespace IBM.XMS.Provider
{
    /// <summary>
    /// Any properties passed to CreateProviderConnection accompany the factory's own context.
    /// </summary>
    public interface ProviderConnectionFactory : XmsPropertyContext
    {

        #region ConnectionFactory Methods

        /// <summary>
        /// Creates a Provider Connection.
        /// </summary>
        /// <returns>Connection representing the connection.</returns>
        ProviderConnection CreateProviderConnection(XmsPropertyContext properties);

        #endregion
    }
}
