/*
 * Entry point of the command. It parses the arguments with EndDotNetMonitorApp and disables gets
 * on the named queue only when parsing succeeds. It then returns the shared applicationRC as the
 * process exit code.
 */
using System;

using IBM.WMQ;

namespace endmqdnm
{
    public class endmqdnm : EndDotNetMonitorBaseObject
    {
        private const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/endmqdnm/pc/winnt/endmqdnm.cs";
        
        /// <summary>
        /// The main entry point for the endmqdnm command
		///
		/// Returns retCode to Windows shell
        /// </summary>	
        [STAThread]
        static int Main(string[] args)
        {
            TrEntry(oxtEDMMAIN);
            CommonServices.DisplayCopyright();

            EndDotNetMonitorApp MQSampler = null;

            try
            {
                // Parse the command line parms
                MQSampler = new EndDotNetMonitorApp();

                if (MQSampler.ParseCommandLine(args))
                {
                    MQSampler.GetDisableQueue();
                }
               }
               catch (Exception exp)
               {
                   // This catches exceptions that ParseCommandLine rethrows. GetDisableQueue
                   // handles all of its own.
                   applicationRC = 28743;
                   CommonServices.SetValidInserts();
                   CommonServices.CommentInsert1 = exp.Message;
                   CommonServices.CommentInsert2 = exp.ToString();
                   CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_EXCEPTION, 32u);
                   CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_EXCEPTION, 4026531856u );
                   TrException(oxtEDMMAIN, exp);
               }
               finally
               {
                   TrExit(oxtEDMMAIN); 
               }

               // Nonzero codes are offset by 28672, so 28708 becomes 36 and 28743 becomes 71.
               // Zero, meaning success or a usage request, is returned unchanged.
               if (applicationRC != 0)
               {
                   applicationRC -= 28672;
               }
               return applicationRC;

        }

    }
}
