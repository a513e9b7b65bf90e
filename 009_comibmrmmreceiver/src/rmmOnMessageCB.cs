namespace com_ibm_rmm_receiver
{
    //global delegate
    delegate void rmmOnMessageCB(Message msg);
}
