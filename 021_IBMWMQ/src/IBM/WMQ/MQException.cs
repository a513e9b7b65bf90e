/*
 * Carries the completion and reason codes of an MQ outcome that is raised as an error. Both codes
 * are readable under two pairs of property names that return the same values.
 */
using System;

namespace IBM.WMQ
{
    /// <summary>An MQ call that did not complete: its completion and reason codes.</summary>
    public class MQException : Exception
    {
        public MQException(int completionCode, int reasonCode)
            : this(completionCode, reasonCode, null) { }

        public MQException(int completionCode, int reasonCode, Exception inner)
            : base("MQ call failed: completion code " + completionCode + ", reason " + reasonCode, inner)
        {
            CompletionCode = completionCode;
            ReasonCode = reasonCode;
        }

        public int CompletionCode { get; private set; }
        public int ReasonCode { get; private set; }
        /// <summary>
        /// CompCode and Reason are getters with no storage of their own; they read the two
        /// properties above.
        /// </summary>
        public int CompCode { get { return CompletionCode; } }
        public int Reason { get { return ReasonCode; } }
    }
}
