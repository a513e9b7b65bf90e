using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{

    public class WmqStandardValidators
    {
        /// <summary>
        /// Accepts every value, including null, in every domain.
        /// </summary>
        public abstract class WmqTrivialPropertyValidator : WmqPropertyValidator
        {
            public WmqTrivialPropertyValidator(int domain) : base(domain)
            {

            }

            public override bool Validate(Object value, Object parent)
            {
                return true;
            }
        }

        public abstract class WmqStringPropertyValidator : WmqPropertyValidator
        {
            public WmqStringPropertyValidator(int domain) : base(domain)
            {

            }

            public override bool Validate(Object value, Object parent)
            {

                // Null is accepted; any non-null value must be a string.
                if (!(value is String) && (value != null))
                    return false;

                return true;
            }
        }

        public abstract class WmqIntPropertyValidator : WmqPropertyValidator
        {
            public WmqIntPropertyValidator(int domain) : base(domain)
            {
            }

            public override bool Validate(Object value, Object parent)
            {

                // A numeric string such as "42" passes; "4.2", an empty string or a value past int
                // range fails. FormatException and OverflowException are both caught and give
                // false.
                if (value is String)
                {
                    try
                    {
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                    catch (OverflowException)
                    {
                        return false;
                    }
                }

                // Only a boxed int is accepted after any parse; long, short or other numeric types
                // are rejected.
                if (!(value is int))
                    return false;

                return true;
            }
        }

        public abstract class WmqBooleanPropertyValidator : WmqPropertyValidator
        {
            public WmqBooleanPropertyValidator(int domain) : base(domain)
            {

            }

            public override bool Validate(Object value, Object parent)
            {
                if (value is String)
                {
                    // Case-insensitive match on true/yes and false/no; any other string stays a
                    // string and fails the check below.
                    if ( ((String)value).ToUpper().Equals("true".ToUpper())
                        || ((String)value).ToUpper().Equals("yes".ToUpper()))
                        value = true;
                    else if (((String)value).ToUpper().Equals("false".ToUpper())
                            || ((String)value).ToUpper().Equals("no".ToUpper()))
                        value = false;
                }

                if (!(value is Boolean))
                    return false;

                return true;
            }
        }

        public abstract class WmqQueueNamePropertyValidator : WmqStringPropertyValidator
        {
            public WmqQueueNamePropertyValidator(int domain) : base(domain)
            {

            }

            /// <summary>
            /// Validator with length check
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {

                // Unlike the base string validator, null is rejected here.
                if (value is String)
                {
                    String valueString = (String)value;

                    /* Check the queue names */
                    if (valueString == null || valueString.Length > 48)
                        return false;

                    return true;
                }

                return false;
            }
        }

        public abstract class WmqChannelNamePropertyValidator : WmqStringPropertyValidator
        {
            public WmqChannelNamePropertyValidator(int domain) : base(domain)
            {

            }

            /// <summary>
            /// Validator with length check
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {

                if (value is String)
                {
                    String valueString = (String)value;

                    /* Check the channel names */
                    if (valueString == null || valueString.Length > 20)
                        return false;

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Base for the validators: maps values between one external domain and the canonical
        /// domain through per-domain tables.
        /// </summary>
        public abstract class WmqPropertyValidator : WmqValidationInterface
        {
            protected internal int mapperDomain;
            protected internal Hashtable domainNames = Hashtable.Synchronized(new Hashtable());
            protected internal Hashtable valueToCanMappings = new Hashtable();
            protected internal Hashtable valueFromCanMappings = new Hashtable();

            public WmqPropertyValidator(int domain)
            {
                mapperDomain = domain;
            }

            /// <summary>
            /// Builds each domain's from-canonical table by inverting its to-canonical table. If
            /// two external values map to the same canonical value, the last one enumerated wins
            /// and Hashtable order is not fixed. Call again after changing valueToCanMappings.
            /// </summary>
            protected internal virtual void ReverseValueMappings()
            {

                /* Loop for each domain */
                IEnumerator domainEnum = valueToCanMappings.Keys.GetEnumerator();
                while (domainEnum.MoveNext())
                {
                    int domain = (int)domainEnum.Current;

                    /* Create an "to" object for the domain */
                    Hashtable map = (Hashtable)valueToCanMappings[domain];

                    /* Increase iterate through all values in the domain*/
                    IEnumerator mapEnum = map.Keys.GetEnumerator();
                    Hashtable reverseMap = new Hashtable();
                    while (mapEnum.MoveNext())
                    {
                        Object key = mapEnum.Current;
                        Object value = map[key];
                        reverseMap[value] = key;
                    }

                    /* Create the initial "from" object for the domain (Tci) */
                    valueFromCanMappings[domain] = reverseMap;
                }
            }
            /// <summary>
            /// From Canonical Maps values from some internal object in an external object
            /// and return the key and value. Sets the resulting Key pointer to point to an
            /// XsChannelProperty that we represent or NULL if not any.
            /// </summary>
            public override WmqPropertyValidatorDataType FromCanonical(String keyIn, Object valueIn)
            {

                // Name used is the validator's own domain name, so the result is keyed in that
                // domain.
                String c = (String)domainNames[(int)mapperDomain];
                Object v;

                if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL)
                {
                    v = valueIn;
                }
                else
                {
                    Hashtable values = (Hashtable)valueFromCanMappings[mapperDomain];

                    // With no table for the domain the value passes unchanged; with a table, a
                    // value not in it maps to null.
                    if (values == null)
                        v = valueIn;
                    else
                        v = values[valueIn];
                }

                return new WmqPropertyValidatorDataType(c, v);
            }

            public override String GetDomainName(int domain)
            {
                try
                {
                    // A Hashtable lookup of an absent key returns null, so missing domains give
                    // null here.
                    return (String)domainNames[domain];
                }
                catch (NullReferenceException)
                { // Specified domain doesn't exist
                    return null;
                }
            }

            /// <summary>
            /// To Canonical Maps values from an external object into some internal object
            /// and return the key and value.
            /// Sets the resulting Key pointer to point to an XsChannelProperty that we
            /// represent or NULL if not any.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(String keyIn, Object valueIn)
            {

                // The result name always comes from the canonical domain's entry.
                String c = (String)domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL];
                Object v;

                if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL)
                {
                    v = valueIn;
                }
                else
                {
                    Hashtable values = (Hashtable)valueToCanMappings[mapperDomain];

                    /* Convert the value if there was a mapper for it */
                    if (values == null)
                        v = valueIn;
                    else
                        v = values[valueIn];

                }

                return new WmqPropertyValidatorDataType(c, v);
            }

            public override bool CrossPropertyValidate(Object parent)
            {
                return true;
            }
        }

    } // WmqStandardValidators
}
