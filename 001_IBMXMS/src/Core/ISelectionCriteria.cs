namespace IBM.XMS.Core
{
    // Semantics of the selector string in this interface
    public enum SelectorDomain
    {
        /// <summary>
        /// Unspecified is -1, so that 0 can be a real domain rather than the default.
        /// </summary>
        Unspecified = -1, // Value has not been set.
        SIMessage = 0, // The selector is a MQ broker sql 92 selector
        JMS = 1, // The selector is a JMS JMS 1.0.2 selector.
    }

    // Represents a selector to be applied to an SIQueueAddress when requesting
    //  a consumer session. Selector's can be set to SIMessage compliant or JMS
    // 1.0.2 compliant. The dfeault is unknow meaning that the application did not
    // indicate the semantics of the selector.
    public interface ISelectionCriteria
    {
        /// <summary>
        /// Matched against ISIBusMessage.Discriminator, separately from the selector string.
        /// </summary>
        string Discriminator
        {
            get;
            set;
        }

        // Gets/sets selector string in effect for this selection criteria.
        string SelectorString
        {
            get;
            set;
        }

        // Gets/sets selector type as defined by SelectorDomain.
        SelectorDomain SelectorDomain
        {
            get;
            set;
        }
    }
}
