/*
 * Internal message consumer contract that adds a read-only Topic destination property.
 */
using System;

namespace IBM.XMS.Client.Impl
{
  internal interface ITopicSubscriber : IMessageConsumer, IPropertyContext, IDisposable
  {
    //
    // Properties
    IDestination Topic
    {
      get;
      // no setter
    }
  }
}
