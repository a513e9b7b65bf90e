using System;

namespace IBM.XMS.Client.WMQ.Common
{
    /// <summary>
    /// Contract for property validators: value checks, cross-property checks and conversion to and
    /// from the canonical domain.
    /// </summary>
    public abstract class WmqValidationInterface
    {

        /// <summary>
        /// From Canonical Maps values from some internal object in an external object
        /// and return the key and value. Sets the resulting Key pointer to point to an
        /// XsChannelProperty that we represent or NULL if not any.
        /// </summary>
        public abstract WmqPropertyValidatorDataType FromCanonical(String keyIn, Object valueIn);

        /// <summary>
        /// Returns null when no name is recorded for the domain.
        /// </summary>
        public abstract String GetDomainName(int domain);

        /// <summary>
        /// To Canonical Maps values from an external object into some internal object
        /// and return the key and value.
        /// Sets the resulting Key pointer to point to an XsChannelProperty that we
        /// represent or NULL if not any.
        /// </summary>
        public abstract WmqPropertyValidatorDataType ToCanonical(String keyIn,
                                                 Object valueIn);

        public abstract bool Validate(Object value,
                                             Object propContext);

        /// <summary>
        /// Called with the whole property context so a value can be checked against other
        /// properties.
        /// </summary>
        public abstract bool CrossPropertyValidate(Object propContext);
    }
}
