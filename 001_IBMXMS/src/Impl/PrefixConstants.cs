/*
 * Declares string constants only: type tags NULL through LONG, where the single-precision tag is
 * FLOAT, plus an underscore separator and a path element separator; nothing here combines or
 * parses them.
 */
using System;

namespace IBM.XMS.Impl
{
    // Summary:
    //      All the constants used in this namespace
    public class PrefixConstants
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
