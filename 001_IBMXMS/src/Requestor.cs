namespace IBM.XMS
{
  /// <summary>
  /// Request-Reply implementation class.
  /// </summary>
  public class Requestor : System.IDisposable
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public Requestor(ISession session, IDestination destination)
    {
      session_ = session;
      destination_ = destination;

      // We will create a temporary queue if destination is a queue
      // but we create a temporary topic if destination is topic.
      if (destination.TypeId == DestinationType.Queue)
        tempDest_ = session.CreateTemporaryQueue();
      else
        tempDest_ = session.CreateTemporaryTopic();

      // Create the producer and consumer
      producer_ = session.CreateProducer(destination);
      // Replies are read only from the private temporary destination, so this consumer never sees
      // other traffic on the request destination.
      consumer_ = session.CreateConsumer(tempDest_);
    }

    /// <summary>
    /// sends a message to the destination and waits for
    /// a reply on the the temporary destination created
    /// within this object. It returns null if a reply message
    /// is not received
    /// </summary>
    /// <returns>
    /// an IMessage object
    /// </returns>
    public virtual IMessage Request(IMessage message)
    {
      if (disposed_)
      {
        // Request after Close or Dispose fails here rather than on a producer or consumer that has
        // already been disposed.
        throw new IllegalStateException(GetType().FullName);
      }

      // JMSReplyTo is set to the temporary destination
      // So that the remote end knows where to reply.
      message.JMSReplyTo = tempDest_;

      // And send the message
      producer_.Send(message);

      // Wait to receive the reply message from the destination.
      return consumer_.Receive();
    }

    /// <summary>
    /// closes this object by calling Dispose
    /// </summary>
    public void Close()
    {
      Dispose();
    }
    /// <summary>
    /// Dispose this object
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }
    /// <summary>
    /// Dispose this object
    /// </summary>
    protected virtual void Dispose(bool disposing) 
    {
      // The flag makes a second Close or Dispose call do nothing, so the resources are never
      // disposed twice.
      if (!disposed_)
      {
        if (disposing)
        {
          // The consumer is closed before the temporary destination it reads from, since a
          // temporary destination generally cannot be deleted while a consumer on it is still
          // open.
          consumer_.Dispose();
          tempDest_.Dispose();
          producer_.Dispose();
          session_ = null;
        }

        // Indicate that the instance has been disposed.
        disposed_ = true;
      }
    }

    // Member variables
    private ISession          session_;
    private IDestination      destination_;
    private IDestination      tempDest_;
    private IMessageProducer  producer_;
    private IMessageConsumer  consumer_;
    private bool              disposed_;
  }
}
