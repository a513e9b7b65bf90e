using IBM.WMQ;

namespace IBM.WMQMonitor
{
    /// <summary>
    /// The user class runmqdnm loads from its -a assembly: Execute is called once for each
    /// message got from the monitored queue, with the user data given by -u.
    /// </summary>
    public interface IMQObjectTrigger
    {
        void Execute(MQQueueManager qmgr, MQQueue queue, MQMessage message, string param);
    }
}
