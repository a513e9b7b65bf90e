using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Runtime.CompilerServices;

using IBM.XMS;
using Microsoft.Win32;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// The signature of delegates involved with the asynchronous IO operations supported by 
    /// the API.
    /// </summary>
    public delegate void AsyncIOOperation(AsyncTimedResult asyncItem, object param);
}
