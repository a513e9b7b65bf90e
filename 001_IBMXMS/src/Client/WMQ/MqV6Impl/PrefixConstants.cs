/*
 * Defines fixed string tags naming value types, from NULL and BOOL up to LONG, with single mapped
 * to "FLOAT", plus an underscore prefix separator and a "<#>" path element separator.
 */
using System;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    internal sealed class PrefixConstants
    {
        public const String PREFIX_NULL = "NULL";

        public const String PREFIX_BOOLEAN = "BOOL";

        public const String PREFIX_INT = "INT";

        public const String PREFIX_BYTE = "BYTE";

        public const String PREFIX_SHORT = "SHORT";

        public const String PREFIX_STRING = "STRING";

        public const String PREFIX_SINGLE = "FLOAT";

        public const String PREFIX_DOUBLE = "DOUBLE";

        public const String PREFIX_LONG = "LONG";

        public const String PREFIX_SEPARATOR = "_";

        public const String PATH_ELEMENT_SEPARATOR = "<#>";
    }
}
