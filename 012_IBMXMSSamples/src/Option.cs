using System;

namespace IBM.XMS.Samples
{
    /// <summary>
    /// One question of the dialogue. Value starts at the default, so an option that is never asked
    /// still holds it; Present offers the current value, which an empty answer keeps. An answer
    /// that is not one of the accepted words, or not a whole number where one is needed, throws
    /// ArgumentException.
    /// </summary>
    public class Option : BaseOptions
    {
        private readonly string question;
        /// <summary>
        /// The accepted answers; null accepts any text (or any number when numeric is set).
        /// </summary>
        private readonly string[] words;
        /// <summary>
        /// The XMSC number each word stands for, in the same order; null when the words have none.
        /// </summary>
        private readonly int[] numbers;
        /// <summary>
        /// A whole number of zero or more is accepted besides the words.
        /// </summary>
        private readonly bool numeric;

        public Option(string question, string defaultValue, string[] words = null, int[] numbers = null, bool numeric = false)
        {
            this.question = question;
            this.words = words;
            this.numbers = numbers;
            this.numeric = numeric;
            Value = defaultValue;
        }

        public string Value { get; set; }

        /// <summary>
        /// The number the word stands for, or the value itself read as a number.
        /// </summary>
        public int ValueAsNumber
        {
            get
            {
                if (numbers != null)
                {
                    return numbers[Array.IndexOf(words, Value)];
                }
                return Convert.ToInt32(Value);
            }
        }

        /// <summary>
        /// True when the option holds no value.
        /// </summary>
        public bool IsNull()
        {
            return String.IsNullOrEmpty(Value);
        }

        public void Present()
        {
            Present(false);
        }

        /// <summary>
        /// Asks the question until it gets an answer other than "?". A required option refuses to
        /// stay empty.
        /// </summary>
        public void Present(bool required)
        {
            string answer;
            while ((answer = ReadAnswer(IsNull() ? question + ": " : question + " [" + Value + "]: ")) == "?")
            {
                Console.WriteLine("  {0}{1}", Accepted(), IsNull()
                    ? (required ? " A value is required." : " Return leaves it unset.")
                    : " Return keeps " + Value + ".");
            }

            if (answer.Length > 0)
            {
                if (!Accepts(answer))
                {
                    throw new ArgumentException("'" + answer + "' is not an answer to \"" + question + "\". " + Accepted());
                }
                Value = answer;
            }
            else if (required && IsNull())
            {
                throw new ArgumentException("\"" + question + "\" needs a value.");
            }
            Record(answer);
        }

        private bool Accepts(string answer)
        {
            int number;
            if (numeric && Int32.TryParse(answer, out number) && number >= 0)
            {
                return true;
            }
            return words == null ? !numeric : Array.IndexOf(words, answer) >= 0;
        }

        private string Accepted()
        {
            string accepted = words == null ? "" : String.Join(", ", words);
            if (numeric)
            {
                accepted = words == null ? "a whole number" : "a whole number or " + accepted;
            }
            return words == null && !numeric ? "Any text." : "Answers: " + accepted + ".";
        }
    }
}
