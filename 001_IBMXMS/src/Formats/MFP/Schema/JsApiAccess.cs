/*
 * Names the numeric indices for one message schema and holds one shared instance of that schema in
 * schema. Plain data fields are numbered 0 to 44 in a single sequence. Fields that may be absent
 * or take one of several forms are choice fields, numbered 45 to 60 after them. Each choice has
 * its own variant constants starting at 0. The data field a choice guards keeps its index in the
 * plain sequence. So a caller selects the variant through the choice index, then reads or writes
 * the value through the data index.
 */
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.Schema
{

    /// <summary>
    /// ApiAccess allows for accessing a JsApi
    /// 
    /// <p>External clients should use the the following static field to
    /// access : JsApiAccess.schema</p>
    /// </summary>
    internal sealed class JsApiAccess
    {
        // Fields
        public const int MESSAGEID = 0;
        // Create field 
        public const int CORRELATIONID = 45;
        // Create field constants 
        public const int IS_CORRELATIONID_EMPTY = 0;
        public const int IS_CORRELATIONID_BINARYVALUE = 1;
        public const int IS_CORRELATIONID_STRINGVALUE = 2;

        /// <summary>
        /// Variant numbers and field indices reuse small values but are separate spaces:
        /// IS_CORRELATIONID_BINARYVALUE and CORRELATIONID_BINARYVALUE are both 1, yet the first
        /// selects a variant of choice 45 and the second names data field 1.
        /// </summary>
        public const int CORRELATIONID_BINARYVALUE = 1;
        public const int CORRELATIONID_STRINGVALUE = 2;

        /// <summary>
        /// USERID is a plain data field with no choice around it, so it sits in the data sequence
        /// between the correlation id fields and the first optional value.
        /// </summary>
        public const int USERID = 3;
        // Create field 
        public const int CONNECTIONUUID = 46;
        // Create field constants 
        public const int IS_CONNECTIONUUID_UNSET = 0;
        /// <summary>
        /// From here through REPORTFEEDBACK every optional field has the same shape. Variant 0
        /// means unset and variant 1 means a value is present, held in the data field named just
        /// after. For example, choice 46 set to 1 uses data field 4, and choice 57 set to 1 uses
        /// data field 15.
        /// </summary>
        public const int IS_CONNECTIONUUID_VALUE = 1;

        public const int CONNECTIONUUID_VALUE = 4;
        // Create field 
        public const int REPLYDISCRIMINATOR = 47;
        // Create field constants 
        public const int IS_REPLYDISCRIMINATOR_UNSET = 0;
        public const int IS_REPLYDISCRIMINATOR_VALUE = 1;

        public const int REPLYDISCRIMINATOR_VALUE = 5;
        // Create field 
        public const int REPLYPRIORITY = 48;
        // Create field constants 
        public const int IS_REPLYPRIORITY_UNSET = 0;
        public const int IS_REPLYPRIORITY_VALUE = 1;

        public const int REPLYPRIORITY_VALUE = 6;
        // Create field 
        public const int REPLYRELIABILITY = 49;
        // Create field constants 
        public const int IS_REPLYRELIABILITY_UNSET = 0;
        public const int IS_REPLYRELIABILITY_VALUE = 1;

        public const int REPLYRELIABILITY_VALUE = 7;
        // Create field 
        public const int REPLYTIMETOLIVE = 50;
        // Create field constants 
        public const int IS_REPLYTIMETOLIVE_UNSET = 0;
        public const int IS_REPLYTIMETOLIVE_VALUE = 1;

        public const int REPLYTIMETOLIVE_VALUE = 8;
        // Create field 
        public const int REPORTEXCEPTION = 51;
        // Create field constants 
        public const int IS_REPORTEXCEPTION_UNSET = 0;
        public const int IS_REPORTEXCEPTION_VALUE = 1;

        public const int REPORTEXCEPTION_VALUE = 9;
        // Create field 
        public const int REPORTPAN = 52;
        // Create field constants 
        public const int IS_REPORTPAN_UNSET = 0;
        public const int IS_REPORTPAN_VALUE = 1;

        public const int REPORTPAN_VALUE = 10;
        // Create field 
        public const int REPORTNAN = 53;
        // Create field constants 
        public const int IS_REPORTNAN_UNSET = 0;
        public const int IS_REPORTNAN_VALUE = 1;

        public const int REPORTNAN_VALUE = 11;
        // Create field 
        public const int REPORTPASSMSGID = 54;
        // Create field constants 
        public const int IS_REPORTPASSMSGID_UNSET = 0;
        public const int IS_REPORTPASSMSGID_VALUE = 1;

        public const int REPORTPASSMSGID_VALUE = 12;
        // Create field 
        public const int REPORTPASSCORRELID = 55;
        // Create field constants 
        public const int IS_REPORTPASSCORRELID_UNSET = 0;
        public const int IS_REPORTPASSCORRELID_VALUE = 1;

        public const int REPORTPASSCORRELID_VALUE = 13;
        // Create field 
        public const int REPORTDISCARDMSG = 56;
        // Create field constants 
        public const int IS_REPORTDISCARDMSG_UNSET = 0;
        public const int IS_REPORTDISCARDMSG_VALUE = 1;

        public const int REPORTDISCARDMSG_VALUE = 14;
        // Create field 
        public const int REPORTFEEDBACK = 57;
        // Create field constants 
        public const int IS_REPORTFEEDBACK_UNSET = 0;
        public const int IS_REPORTFEEDBACK_VALUE = 1;

        public const int REPORTFEEDBACK_VALUE = 15;
        /// <summary>
        /// PSC has two variants, empty or data; when data is chosen its values occupy data fields
        /// 16 to 25.
        /// </summary>
        public const int PSC = 58;
        public const int IS_PSC_EMPTY = 0;
        public const int IS_PSC_DATA = 1;

        public const int PSC_DATA_TOPICS = 16;
        public const int PSC_DATA_SUBPOINT = 17;
        public const int PSC_DATA_FILTER = 18;
        public const int PSC_DATA_OPTIONS = 19;
        public const int PSC_DATA_PUBTIME = 20;
        public const int PSC_DATA_SEQNUM = 21;
        public const int PSC_DATA_QUEUEMANAGERNAME = 22;
        public const int PSC_DATA_QUEUENAME = 23;
        public const int PSC_DATA_REPLYQUEUEMANAGERNAME = 24;
        public const int PSC_DATA_REPLYQUEUENAME = 25;
        /// <summary>
        /// PSCR works the same way, with its data values in fields 26 to 35.
        /// </summary>
        public const int PSCR = 59;
        public const int IS_PSCR_EMPTY = 0;
        public const int IS_PSCR_DATA = 1;

        public const int PSCR_DATA_COMPLETION = 26;
        public const int PSCR_DATA_RESPONSES_TOPIC = 27;
        public const int PSCR_DATA_RESPONSES_REASON = 28;
        public const int PSCR_DATA_COMMAND = 29;
        public const int PSCR_DATA_TOPIC = 30;
        public const int PSCR_DATA_QUEUEMANAGERNAME = 31;
        public const int PSCR_DATA_QUEUENAME = 32;
        public const int PSCR_DATA_OPTIONS = 33;
        public const int PSCR_DATA_CORRELATIONID = 34;
        public const int PSCR_DATA_USERID = 35;
        /// <summary>
        /// Property and context entries come as name and value pairs at consecutive indices, 36 to
        /// 43.
        /// </summary>
        public const int SYSTEMPROPERTY_NAME = 36;
        public const int SYSTEMPROPERTY_VALUE = 37;
        public const int JMSPROPERTY_NAME = 38;
        public const int JMSPROPERTY_VALUE = 39;
        public const int OTHERPROPERTY_NAME = 40;
        public const int OTHERPROPERTY_VALUE = 41;
        public const int SYSTEMCONTEXT_NAME = 42;
        public const int SYSTEMCONTEXT_VALUE = 43;
        // Create field 
        public const int REPORTFEEDBACKINT = 60;
        // Create field constants 
        public const int IS_REPORTFEEDBACKINT_UNSET = 0;
        /// <summary>
        /// REPORTFEEDBACKINT is last in both sequences, choice 60 and data field 44, which keeps
        /// the data indices 0 to 44 and the choice indices 45 to 60 free of gaps and duplicates.
        /// </summary>
        public const int IS_REPORTFEEDBACKINT_VALUE = 1;

        public const int REPORTFEEDBACKINT_VALUE = 44;

        // Constructors
        public JsApiAccess()
        {
        }

        /// <summary>
        /// Built once by the static initializer when the class is first used, and every caller
        /// reads this same instance.
        /// </summary>
        public static JsApiSchema schema = new JsApiSchema();
    }
}
