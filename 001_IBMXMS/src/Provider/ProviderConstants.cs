/*
 * Declares string keys for provider properties and integer codes for destination types; each key's
 * value is the same as its field name.
 */
using System;

namespace IBM.XMS.Provider
{
    public abstract class ProviderConstants
    {
        public static readonly String PROVIDER_BATCH_SIZE =
          "PROVIDER_BATCH_SIZE";

        public static readonly String PROVIDER_SYNC_CONSUMER_SUPPORTED =
          "PROVIDER_SYNC_CONSUMER_SUPPORTED";

        public static readonly String PROVIDER_CONSUMER_CACHE_ASYNC_MESSAGES =
          "PROVIDER_CONSUMER_CACHE_ASYNC_MESSAGES";

        public static readonly String PROVIDER_DESTINATION_TYPE =
          "PROVIDER_DESTINATION_TYPE";
        /// <summary>
        /// Queue and topic codes are const, so their values are copied into calling code at compile
        /// time, unlike the static readonly unknown code of -1 below.
        /// </summary>
        public const int PROVIDER_DESTINATION_TYPE_QUEUE = 1;
        public const int PROVIDER_DESTINATION_TYPE_TOPIC = 2;

        public static readonly int PROVIDER_DESTINATION_TYPE_UNKNOWN = -1;


        protected ProviderConstants() { }
    }
}
