using System;

namespace IBM.XMS.Samples
{
    /// <summary>
    /// The console side of the option dialogue, shared by every option object. Answers are read a
    /// line at a time, so they may be typed or come from a response file redirected to standard
    /// input.
    /// </summary>
    public class BaseOptions
    {
        /// <summary>
        /// Every accepted answer so far, one a line, in the order asked. An empty line stands for
        /// the default, so the text fed back on standard input gives the same answers again.
        /// </summary>
        public static string UserResponses = "";

        /// <summary>
        /// Shows the prompt and returns the answer trimmed. The end of the input reads as an empty
        /// answer, which keeps the shown value.
        /// </summary>
        protected static string ReadAnswer(string prompt)
        {
            Console.Write(prompt);
            string answer = Console.ReadLine();
            return answer == null ? "" : answer.Trim();
        }

        protected static void Record(string answer)
        {
            UserResponses += answer + Environment.NewLine;
        }
    }
}
