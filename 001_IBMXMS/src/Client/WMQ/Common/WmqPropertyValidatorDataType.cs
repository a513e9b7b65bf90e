/*
 * Carries one property name and one value as a mutable pair, which is the shape the validators'
 * ToCanonical and FromCanonical mappings return. It also publishes the domain numbers those
 * mappings use to choose a value map.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Common
{
    public class WmqPropertyValidatorDataType
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqPropertyValidatorDataType), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");
        /// <summary>
        /// The domain numbers are declared out of numeric order. CANONICAL is 4, and the validators
        /// compare against it to pass a value through without mapping.
        /// </summary>
        public static readonly int MQXMS_PROPERTY_DOMAIN_ADMIN = 1;
        public static readonly int MQXMS_PROPERTY_DOMAIN_CANONICAL = 4;
        public static readonly int MQXMS_PROPERTY_DOMAIN_SHORTADMIN = 2;
        public static readonly int MQXMS_PROPERTY_DOMAIN_URI = 3;

        private String name;
        private Object value;

        /// <summary>
        /// Stores both arguments as given, null included, with no check, and both can be reassigned
        /// later through the properties.
        /// </summary>
        public WmqPropertyValidatorDataType(String name_, Object value_)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqPropertyValidatorDataType_ctor(String, Object)");
            this.name = name_;
            this.value = value_;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqPropertyValidatorDataType_ctor(String, Object)");
        }

        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public Object Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
    } //end of class
} //end of namespace
