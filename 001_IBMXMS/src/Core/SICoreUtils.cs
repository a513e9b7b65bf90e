namespace IBM.XMS.Core
{
    public sealed class SICoreUtils
    {
        /// <summary>
        /// The maximum length in characters that a discriminated 
        /// topic prefix can be - currently 10 characters and then 2
        /// characters for adding "t"+/n : "t10/n" 
        /// </summary>
        public const int DESTINATION_PREFIX_MAX_LENGTH = 12; // ie 10 characters + 2 for reserved characters.

        private SICoreUtils()
        {
        }

        /// <summary>
        /// Is the provided destinationPrefix valid?
        /// </summary>
        /// <param name="destinationPrefix">The prefix to check; null is valid.</param>
        /// <returns>True if the prefix is valid.</returns>
        public static bool IsDestinationPrefixValid(string destinationPrefix)
        {
            bool result = true;
            if (destinationPrefix != null)
            {
                int length = destinationPrefix.Length;

                if (length > DESTINATION_PREFIX_MAX_LENGTH)
                {
                    result = false;
                }
                else
                {
                    //Its not yet known what characters will be valid or indeed
                    // which not to allow, but it is known that null needs to be prevented.

                    for (int i = 0; i < length & result; i++)
                    {
                        char c = destinationPrefix[i];
                        if ((c >= 'A' && c <= 'Z') ||
                            (c >= 'a' && c <= 'z') ||
                            (c >= '0' && c <= '9') ||
                            c == '.' || c == '/' || c == '&') // allow this set of chars
                        {
                        }
                        else
                        {
                            //unvalid char found
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
    }
}
