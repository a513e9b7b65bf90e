namespace com_ibm_rmm_receiver
{
  /// <summary>
  /// Callbacks for the advanced listener; TopicR and StreamSetR register both methods together.
  /// </summary>
  public interface AdvancedMessageListener
  {
    // invoked on RMM exceptions
    void onEvent(Event ev);
    
    // invoked on message arrival
    void onMessage(Message message);

  }
}
