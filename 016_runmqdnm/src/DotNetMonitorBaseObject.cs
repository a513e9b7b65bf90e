/*
 * Holds the constants and static helpers shared by the .NET monitor classes: trace operation
 * identifiers, return codes, default timeouts and a static applicationRC that derived code sets.
 * The Tr* wrappers pass trace calls to CommonServices. The overloads that take a method identifier
 * also tag the call with component 48, so derived classes only supply the operation constant.
 * DisplayUnexpectedException turns any exception into the rdmRC_UNEXPECTED_EXCEPTION message, with
 * its text capped in length.
 */
using System;
using IBM.WMQ;
using IBM.WMQMonitor;

namespace runmqdnm
{
  public abstract class DotNetMonitorBaseObject
  {
    private const string sccsid    = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=basedotnet/runmqdnm/pc/winnt/DotNetMonitorBaseObject.cs";
    private const string copyright_notice = "Licensed Materials - Property of Example Corp 5639-B43 (c) Copyright Example Corp. 1994, 2004. All Rights Reserved. US Government Users Restricted Rights - Use, duplication or disclosure restricted by GSA ADP Schedule Contract with Example Corp.";
    private const string clsName = "DotNetMonitorBaseObject";

    /// <summary>
    /// Upper bound on the exception text placed in a message insert, including the trailing "..."
    /// added when it is cut.
    /// </summary>
    private const int MAX_EXCEPTION_DATA = 2048;

    // Component identifier
    // Note: used by all objects in the C# monitors
    protected const uint xcsCOMP_OX = 48;

    // Operation trace identifiers
    // Objects: DotNetMonitorBaseObject.cs 
    //          DotNetMonitorNonTran.cs
    private const uint oxtRDM_BASE = 0 ;
          /// <summary>
          /// Identifiers are consecutive offsets from oxtRDM_BASE (0 to 16), so each traced
          /// operation has its own number within component 48.
          /// </summary>
          protected const uint oxtRDMMAIN = oxtRDM_BASE + 0;
          protected const uint oxtRDMPARSECOMMANDLINE = oxtRDM_BASE + 1;
          protected const uint oxtRDMGETENABLEQUEUE = oxtRDM_BASE + 2;
          protected const uint oxtRDMGETDISABLEQUEUE = oxtRDM_BASE + 3;
          protected const uint oxtRDMINITINSTANCE = oxtRDM_BASE + 4;
          protected const uint oxtRDMMONITORQUEUE = oxtRDM_BASE + 5;
          protected const uint oxtRDMCREATEMONITORTHREAD = oxtRDM_BASE + 6;
          protected const uint oxtRDMSETBOTHRESHFROMQUEUE = oxtRDM_BASE + 7;
          protected const uint oxtRDMSETBOQNAMEFROMQUEUE = oxtRDM_BASE + 8;
          protected const uint oxtRDMSETDEADQFROMQMGR = oxtRDM_BASE + 9;
          protected const uint oxtRDMSETTHREADSTATE = oxtRDM_BASE + 10;
          protected const uint oxtRDMPROCESSQUEUENONTRAN = oxtRDM_BASE + 11;
          protected const uint oxtRDMPROCESSQUEUETRAN = oxtRDM_BASE + 12;
          protected const uint oxtRDMPROCESSMESSAGENONTRAN = oxtRDM_BASE + 13;
          /// <summary>
          /// Public rather than protected, unlike its neighbours, so code outside the derived
          /// classes can use this identifier too.
          /// </summary>
          public    const uint oxtRDMPROCESSMESSAGETRAN = oxtRDM_BASE + 14;
          protected const uint oxtRDMPROCESSBADMESSAGENONTRAN = oxtRDM_BASE + 15;
          public    const uint oxtRDMPROCESSBADMESSAGETRAN = oxtRDM_BASE + 16;

    // Operation trace identifiers
    //
    // next free base:
    //
    private const uint oxtNEW_BASE         = oxtRDM_BASE + 65 ;
          /// <summary>
          /// Later identifiers start from oxtNEW_BASE, so this one has the value 65 and cannot
          /// clash with the 0 to 16 block above.
          /// </summary>
          protected const uint oxtRDMQUERYQUEUEINPUTCOUNT      = oxtNEW_BASE + 0;

    // Return codes
    public const uint rdmRC_USAGE                       = 0x00008370;
    /// <summary>
    /// Each code is a distinct uint that is passed straight to CommonServices.DisplayMessage or
    /// carried as a DotNetMonitorException type.
    /// </summary>
    public const uint rdmRC_UNEXPECTED_CMD_LINE_OPT     = 0x40008371;
    public const uint rdmRC_MISSING_CMD_LINE_OPT        = 0x40008372;
    public const uint rdmRC_INVALID_CMD_LINE_OPT        = 0x40008373;
    public const uint rdmRC_Q_MGR_NAME_ERROR            = 0x40008374;
    public const uint rdmRC_Q_MGR_NOT_AVAILABLE         = 0x40008375;
    public const uint rdmRC_QUEUE_NAME_ERROR            = 0x40008376;
    public const uint rdmRC_UNEXPECTED_ERROR            = 0x40008377;
    public const uint rdmRC_UNEXPECTED_EXCEPTION        = 0x40008378;
    public const uint rdmRC_ASSEMBLY_NOT_FOUND          = 0x40008379;
    public const uint rdmRC_NOT_ENOUGH_VALID_CLASSES    = 0x40008380;
    public const uint rdmRC_TOO_MANY_VALID_CLASSES      = 0x40008381;
    public const uint rdmRC_BAD_MESSAGE_SUCCESS         = 0x10008382;
    public const uint rdmRC_BAD_MESSAGE_FAILURE         = 0x40008383;

    // Application return code
    public static int applicationRC ;

    // Default timeouts
    public const int DEFAULT_INIT_NONTRIG_TIMEOUT = -1;
    public const int DEFAULT_INIT_TRIG_TIMEOUT = 10;
    public const int DEFAULT_LOOP_TIMEOUT = 5;

    /// <summary>
    /// Pairs with TrExit on the same method identifier so that trace entry and exit records match
    /// up.
    /// </summary>
    public static void TrEntry(uint method) 
    {
      CommonServices.TraceEntry(xcsCOMP_OX, method) ;
    }

    public static void TrExit(uint method, uint retCode) 
    {
      // The uint code is cast to int; every return code defined here is below 0x80000000, so none
      // of them turns negative.
      CommonServices.TraceExit(xcsCOMP_OX, method, (int)retCode) ;
    }

    public static void TrExit(uint method) 
    {
      // Records the exit with a return code of 0.
      CommonServices.TraceExit(xcsCOMP_OX, method, 0) ;
    }

    public static void TrText(uint method, string traceText) 
    {
      CommonServices.TraceText(xcsCOMP_OX, method, traceText) ;
    }

    public static void TrText(string traceText)
    {
      // Writes the text without a component or method tag.
      CommonServices.TraceText(traceText);
    }

    public static void TrDetail(uint method, ushort level, string traceText) 
    {
      CommonServices.TraceDetail(xcsCOMP_OX, method, level, traceText) ;
    }

    public static void TrDetail(ushort level, string traceText) 
    {
      // Level-only overload; like the text-only one, it is not tagged with component 48.
      CommonServices.TraceDetail(level, traceText) ;
    }

    public static void TrException(uint method, System.Exception ex)
    {
      // Logs the whole ex.ToString() text, including the stack, with no length cap, unlike
      // DisplayUnexpectedException.
      CommonServices.TraceText(xcsCOMP_OX, method, ex.ToString()) ;
    }

    public static void TrException(System.Exception ex)
    {
      CommonServices.TraceText(ex.ToString()) ;
    }

    //------------------------------------------------------------------------
    // This function is used to display any unexpected exceptions.
    //------------------------------------------------------------------------

    public static void DisplayUnexpectedException(System.Exception ex) 
    {
      // Construct data to put into inserts
      string strData = ex.ToString(); 
      // A 3000-character text becomes its first 2045 characters plus "...", exactly 2048
      // characters in total.
      if (strData.Length > MAX_EXCEPTION_DATA) 
      { 
        strData = strData.Substring(0, MAX_EXCEPTION_DATA-3) + "..."; 
      } 

      // Enter unexpected exception message in log as severe error
      IBM.WMQ.CommonServices.SetValidInserts();
      // Insert 1 takes the short exception message and insert 2 the possibly cut full text. Both
      // are set after SetValidInserts and before either display call that uses them.
      IBM.WMQ.CommonServices.CommentInsert1 = ex.Message;
      IBM.WMQ.CommonServices.CommentInsert2 = strData;
      // The same message is shown twice, with a different second argument each time, so it goes
      // both to the log and to stdout.
      IBM.WMQ.CommonServices.DisplayMessage(null, rdmRC_UNEXPECTED_EXCEPTION, 32u);

      // Display unexpected exception message to monitor on stdout
      IBM.WMQ.CommonServices.DisplayMessage(null, rdmRC_UNEXPECTED_EXCEPTION, 0xF0000010u);
    }

  }
}
