using System.Collections.Generic;
using System;
using System.Resources;
using System.Collections;
using System.Xml.Serialization;
using IBM.XMS.Util;

namespace IBM.XMS
{
    /// <summary>
    /// Used to set the acknowledge mode on a Session. 
    /// It is a ENUM
    /// </summary>
  	public enum AcknowledgeMode
    {
        AutoAcknowledge     = 1,
        ClientAcknowledge   = 2,
        DupsOkAcknowledge   = 3,
        SessionTransacted   = 4
    };

    /// <summary>
    /// Delegate class. Used to define Exceptionlistener for the asynchronous handling of XMS Exceptions.  
    /// </summary>
    /// <param name="ex">The XMS exception.</param>
    public delegate void ExceptionListener(Exception ex);

    /// <summary>
    /// Used to set the DeliveryMode of a MessageProducer. 
    /// It is a ENUM
    /// </summary>
  	public enum DeliveryMode
    {
        NonPersistent       = 1,
        Persistent          = 2,
        /// <summary>
        /// Value 3 means no delivery mode was chosen.
        /// </summary>
        DELIVERY_MODE_NONE  = 3
    };

    /// <summary>
    /// Used to identify the kind of a Destination.
    /// It is a ENUM
    /// </summary>
    public enum DestinationType
    {
        /// <summary>
        /// Starts at 0, unlike the other enums here, which start at 1.
        /// </summary>
        Queue = 0,
        Topic = 1
    };

}
