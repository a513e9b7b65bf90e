using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using XmsTypes = IBM.XMS;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Carrier object placed in the binding parameter collection so the transport can read
    /// per-service settings when it builds its channels.
    /// </summary>
    public class AdditionalBindingParameters        {

        #region Clone Parameters
        /// <summary>
        /// Denotes if the received message should be marked as transacted.
        /// </summary>
        private bool transacted_;
        /// <summary>
        /// Set to true by AssuredDeliveryAttribute.AddBindingParameters; defaults to false when no
        /// service behaviour adds it.
        /// </summary>
        public bool Transacted
        {
            get { return transacted_; }
            set { transacted_ = value; }
        }
        #endregion

        #region Logging

        /// <summary>
        /// Used to log trace information
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(AdditionalBindingParameters));
        #endregion
    }
}
