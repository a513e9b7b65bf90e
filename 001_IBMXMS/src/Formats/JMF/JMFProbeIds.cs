/*
 * Holds internal string constants, each pairing a class-and-method label with a distinct
 * identifier of the form XMS_JMF_n, numbered 1 to 11 with no gaps or repeats.
 */
using System;

namespace IBM.XMS.Formats.JMF
{
    internal class JMFProbeIds
    {
        internal const String JSBoxedListImpl_GetListValue_1 = "XMS_JMF_1";
        internal const String JSBoxedListImpl_SetListValue_1 = "XMS_JMF_2";
        internal const String JSchema_Initialize_1 = "XMS_JMF_3";
        internal const String JSchema_JSchema_1 = "XMS_JMF_4";
        internal const String JSCompatibleBoxList_GetListValue_1 = "XMS_JMF_5";
        internal const String JSIndirectBoxedListImpl_GetListValue_1 = "XMS_JMF_6";
        internal const String JSListImpl_Index_1 = "XMS_JMF_7";
        internal const String JSListImpl_Index_2 = "XMS_JMF_8";
        internal const String JSMessageImpl_JSMessageImpl_1 = "XMS_JMF_9";
        internal const String JSchemaInterpreterImpl_CheckSchemata_1 = "XMS_JMF_10";
        /// <summary>
        /// Numbers follow the order of addition, not name order, so this entry takes 11, after the
        /// schema-check entry's 10.
        /// </summary>
        internal const String JSIndirectBoxedListImpl_SetListValue_1 = "XMS_JMF_11";
    }
}
