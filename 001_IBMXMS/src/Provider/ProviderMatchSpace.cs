/*
 * Declares message matching. CreateConsumerContext builds an opaque context from a topic and a
 * selector, and DoesMessageMatch later takes that context together with a topic and a message.
 */
using System;

namespace IBM.XMS.Provider
{
    public interface ProviderMatchSpace
    {
        bool DoesMessageMatch(Object consumerContext, String topic, ProviderMessage message);

        Object CreateConsumerContext(string topic, string selector);
    }
}
