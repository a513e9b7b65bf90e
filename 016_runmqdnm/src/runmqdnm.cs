using System;
using System.Runtime.InteropServices;
using System.Threading;
using IBM.WMQ;

namespace runmqdnm
{
    /*   .NET object class attributes */
    [Guid("552B3315-F5DD-11D8-8EEC-000255194318")]
    public class runmqdnm : DotNetMonitorBaseObject
    {
        //-------------------------------------------------------
        // at build time this string will have updated version, 
        // release, modification level and defect levels added
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/runmqdnm/pc/winnt/runmqdnm.cs";

        /*
         * Property: Apartment State
         * Only set for Main()
         */
        [STAThread]
        private static int Main(string[] args)
        {
            TrEntry(0u);
            CommonServices.DisplayCopyright();

            try
            {

                DotNetMonitorApp instance = new DotNetMonitorApp();

                // Each stage runs only if the one before it returned 0; otherwise Main falls
                // through and returns whatever applicationRC holds.
                if (instance.ParseCommandLine(args) == 0u)
                {
                    if (instance.InitInstance() == 0u)
                    {
                        /* create trigger monitoring thread */
                        var triggeredThread = new Thread(instance.MonitorQueue);
                        triggeredThread.Start();
                        triggeredThread.Join();
                    }
                }
            }
            catch (Exception e)
            {
                applicationRC = 28743;
                DisplayUnexpectedException(e);
                TrException(0u, e);
            }
            finally
            {
                TrExit(0u);
            }

            // Zero stays zero; non-zero codes are returned relative to 28672, so 28743 exits as
            // 71.
            if (applicationRC != 0)
            {
                applicationRC = (applicationRC - 28672);
            }
            return applicationRC;
        }

    }

}
