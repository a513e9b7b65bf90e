//global delegate
namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// Callback that passes a receiver event to the application.
    /// </summary>
    delegate void rmmOnEventCB(Event ev);
}
