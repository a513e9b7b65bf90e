/*
 * Makes the shared constants from CommonConstants available under the WMQ client namespace, adding
 * no members of its own.
 */
using IBM.XMS.Client.WMQ.Common;

namespace IBM.XMS.Client.WMQ
{
    public class WmqConstants : CommonConstants
    {
    }//class
}//namespace
