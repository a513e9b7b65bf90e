using System;


namespace IBM.XMS.Formats.MFP.Schema
{
  // Provides access for accessing and updating JmsTextBody schema.
  // External clients should use the the following static field to 
  // access:
  // JmsTextBodyAccess.schema 
  internal sealed class JmsTextBodyAccess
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
    /// Data holds one string value.
    /// </summary>
    public const int BODY_DATA_VALUE = 0;


    // Constructors
    public JmsTextBodyAccess()
    {
    }

    /// <summary>
    /// Parsed from schemaStr_ when the class is first used.
    /// </summary>
    public static JmsTextBodySchema schema = new JmsTextBodySchema();
  }

  // Description : Provides access for generating code for JmsTextBody.xsd
  internal sealed class JmsTextBodySchema : XMS.Formats.JMF.Impl.JSchema
  {
    // Constructs a copy of the TextBodySchema schema.
    public JmsTextBodySchema()
					: base((XMS.Formats.JMF.Impl.JSType)XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)),
												false) // We know this is valid
    {
    }

	// This is the string version of the schema which is used
	// when we load the schema.
    private const String schemaStr_ = 
  "com.ibm.ws.sib.mfp.schema.JmsTextBody: [" +
  "  body: {" +
  "    empty: [] |" +
  "    data: [" +
  "      value: string" +
  "    ]" +
  "  }" +
  "]";
  }
}
