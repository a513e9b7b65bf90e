/*
 * Builds a parsed schema for messages made of a long magicNumber and a body. The body is either
 * empty or route data: an originator byte8 and repeated routeCost entries, each pairing cellules
 * hexBinary with an int costs.
 */
using System.IO;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;
using System.Runtime.CompilerServices;

namespace IBM.XMS.Formats.MFP.Schema
{
  // Schema: com.ibm.ws.sib.mfp.schema.TrmSchema
  internal sealed class TrmSchema : JSchema
  {
    // Schema definition
    private const string schemaStr_ = "com.ibm.ws.sib.mfp.schema.TrmSchema: "
    + "[  magicNumber: long,"
    + "  body: "
    + "{    empty: [] |"
    + "    routeData: "
    + "[      originator: byte8,"
    + "      *("
    + "        routeCost: "
    + "[          cellules: hexBinary,"
    + "          costs: int        ]"
    + "      )*    ]  }]";
    #region Constructor
    /// <summary>
    /// Parses the constant on every construction, casts the result to JSType and passes it with
    /// false to the JSchema base.
    /// </summary>
    public TrmSchema() : 
      base(
        (JSType)JSParser.Parse(
          new StringReader(schemaStr_)),
        false )
    {
    }
    #endregion
  }
}
