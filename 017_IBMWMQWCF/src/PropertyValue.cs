using System;

namespace IBM.WMQ.WCF
{
    /// <summary>
    /// Attribute that holds one string, read back through AttributeValue.
    /// </summary>
    class PropertyValue : System.Attribute
    {
        string attribute;

        /// <summary>
        /// Constructor assigns the property attribute string value.
        /// </summary>
        /// <param name="value">Attribute value.</param>
        public PropertyValue(string value)
        {
            attribute = value;
        }

        /// <summary>
        /// Gets the attribute value as string.
        /// </summary>
        public string AttributeValue
        {
            get { return attribute; }
        }
    }
}
