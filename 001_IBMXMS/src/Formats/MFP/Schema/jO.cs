using System;


namespace IBM.XMS.Formats.MFP.Schema
{
  // Provides access for accessing and updating JmsMapBody schema.
  // External clients should use the the following static field to 
  // access:
  // JmsMapBodyAccess.schema 
  internal sealed class JmsMapBodyAccess
  {
     // Fields
    public const int BODY 		= 2;

    /// <summary>
    /// Same choice order as the schema: empty is 0 and data is 1.
    /// </summary>
    public const int IS_BODY_EMPTY    	= 0;
    /// <summary>
    /// Data holds a repeating list of entries.
    /// </summary>
    public const int IS_BODY_DATA	    = 1;

    /// <summary>
    /// The name is field 0 of each repeated entry, and the value is field 1.
    /// </summary>
    public const int BODY_DATA_ENTRY_NAME = 0;
    /// <summary>
    /// The value is anySimpleType, so each entry can hold a different simple type.
    /// </summary>
    public const int BODY_DATA_ENTRY_VALUE = 1;


    // Constructors
    public JmsMapBodyAccess()
    {
    }

    /// <summary>
    /// Parsed from schemaStr_ when the class is first used.
    /// </summary>
    public static JmsMapBodySchema schema = new JmsMapBodySchema();
  }

  // Description : Provides access for generating code for JmsMapBody.xsd
  internal sealed class JmsMapBodySchema : XMS.Formats.JMF.Impl.JSchema
  {
    // Constructs a copy of the MapBodySchema schema.
    public JmsMapBodySchema()
					: base((XMS.Formats.JMF.Impl.JSType)XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)),
												false) // We know this is valid
    {
    }

	// This is the string version of the schema which is used
	// when we load the schema.
    private const String schemaStr_ = 
  "com.ibm.ws.sib.mfp.schema.JmsMapBody: [" +
  "  body: {" +
  "    empty: [] |" +
  "    data: [" +
  "      *(" +
  "        entry: [" +
  "          name: string," +
  "          value: anySimpleType" +
  "        ]" +
  "      )*" +
  "    ]" +
  "  }" +
  "]";
  }
}
