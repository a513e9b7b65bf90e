using System;


namespace IBM.XMS.Formats.MFP.Schema
{
  // Provides access for accessing and updating JmsStreamBody schema.
  // External clients should use the the following static field to 
  // access:
  // JmsStreamBodyAccess.schema 
  internal sealed class JmsStreamBodyAccess
  {
     // Fields
    public const int BODY 		= 1;

    /// <summary>
    /// Empty is 0 and data is 1.
    /// </summary>
    public const int IS_BODY_EMPTY = 0;
    /// <summary>
    /// Data is choice 1.
    /// </summary>
    public const int IS_BODY_DATA	 = 1;

    /// <summary>
    /// Field 0 is the repeated value list, which can hold any simple type and can have zero
    /// entries.
    /// </summary>
    public const int BODY_DATA_VALUE = 0;


    // Constructors
    public JmsStreamBodyAccess()
    {
    }

    /// <summary>
    /// Parsed from schemaStr_ when the class is first used.
    /// </summary>
    public static JmsStreamBodySchema schema = new JmsStreamBodySchema();
  }

  // Description : Provides access for generating code for JmsStreamBody.xsd
  internal sealed class JmsStreamBodySchema : XMS.Formats.JMF.Impl.JSchema
  {
    // Constructs a copy of the StreamBodySchema schema.
    public JmsStreamBodySchema()
					: base((XMS.Formats.JMF.Impl.JSType)XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)),
												false) // We know this is valid
    {
    }

	// This is the string version of the schema which is used
	// when we load the schema.
    private const String schemaStr_ = 
  "com.ibm.ws.sib.mfp.schema.JmsStreamBody: [" +
  "  body: {" +
  "    empty: [] |" +
  "    data: [" +
  "      *(" +
  "        value: anySimpleType" +
  "      )*" +
  "    ]" +
  "  }" +
  "]";
  }
}
