/*
 * Holds string constants that serve as probe identifiers. Each constant's name records a call site
 * as class, method and sequence number, and its value is a distinct id.
 */
using System;

namespace IBM.XMS.Match
{
        /// <summary>
        /// The struct holds only const fields, so callers read members as MatchProbeIds.Name and
        /// never need an instance. Because the struct is internal, every reference to these ids is
        /// inside this assembly.
        /// </summary>
        internal struct MatchProbeIds{
                /// <summary>
                /// Values are numbered 1 to 20 in declaration order, and no two constants share a
                /// value. Keeping values unique lets each id point to exactly one call site.
                /// </summary>
                public const String MatchTarget_Duplicate_1                   = "XMS_MATCH_1";
                public const String Matching_CreateFactoryInstance_1          = "XMS_MATCH_2";
                public const String Evaluator_Eval_1                          = "XMS_MATCH_3";
                public const String IBMUnicodeCharStream_ExpandBuffer_1       = "XMS_MATCH_4";
                public const String SimpleTestImpl_Selects_1                  = "XMS_MATCH_5";
                public const String SelectorImpl_Decode_1                     = "XMS_MATCH_6";
                public const String SelectorImpl_Clone_1                      = "XMS_MATCH_7";
                public const String ParseUtil_ConvertLike_1                   = "XMS_MATCH_8";
                public const String MatchParserImplTokenManager_jjMoveNfa_0_1 = "XMS_MATCH_9";
                public const String MatchParserImplTokenManager_jjMoveNfa_0_2 = "XMS_MATCH_10";
                public const String MatchSpaceImpl_AddTarget_1                = "XMS_MATCH_11";
                /// <summary>
                /// A trailing _1 or _2 on the same class and method separates probes inside one
                /// method. For example, AddTarget has two probes, XMS_MATCH_11 and XMS_MATCH_12.
                /// </summary>
                public const String MatchSpaceImpl_AddTarget_2                = "XMS_MATCH_12";
                public const String MatchSpaceImpl_Search_1                   = "XMS_MATCH_13";
                public const String MatchSpaceImpl_Search_2                   = "XMS_MATCH_14";
                public const String MatchSpaceImpl_PessimisticGet_1           = "XMS_MATCH_15";
                public const String MatchSpaceImpl_PessimisticGet_2           = "XMS_MATCH_16";
                public const String MatchSpaceImpl_PessimisticGet_3           = "XMS_MATCH_17";
                public const String MatchSpaceImpl_RemoveTarget_1             = "XMS_MATCH_18";
                public const String MatchSpaceImpl_RemoveTarget_2             = "XMS_MATCH_19";
                public const String MatchCache_Clone_1                        = "XMS_MATCH_20";
        }
}
