using System;


namespace IBM.XMS.Formats.MFP.Schema
{
  // Provides access for accessing and updating JmsBytesBody schema.
  // External clients should use the the following static field to 
  // access:
  // JmsBytesBodyAccess.schema 
  internal sealed class JmsBytesBodyAccess
  {
     // Fields
    public const int BODY 		= 1;

    /// <summary>
    /// The choice numbers follow the order in the schema text: empty is 0 and data is 1.
    /// </summary>
    public const int IS_BODY_EMPTY = 0;
    /// <summary>
    /// Data is choice 1 of the body variant.
    /// </summary>
    public const int IS_BODY_DATA	 = 1;

    /// <summary>
    /// The value is the only field inside data. It holds hexBinary bytes.
    /// </summary>
    public const int BODY_DATA_VALUE = 0;


    // Constructors
    public JmsBytesBodyAccess()
    {
    }

    /// <summary>
    /// Built when the class is first used. A change to schemaStr_ must keep these constants in
    /// step.
    /// </summary>
    public static JmsBytesBodySchema schema = new JmsBytesBodySchema();
  }

  // Description : Provides access for generating code for JmsBytesBody.xsd
  internal sealed class JmsBytesBodySchema : XMS.Formats.JMF.Impl.JSchema
  {
    // Constructs a copy of the BytesBodySchema schema.
    public JmsBytesBodySchema()
					: base((XMS.Formats.JMF.Impl.JSType)XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)),
												false) // We know this is valid
    {
    }

	// This is the string version of the schema which is used
	// when we load the schema.
    private const String schemaStr_ = 
  "com.ibm.ws.sib.mfp.schema.JmsBytesBody: [" +
  "  body: {" +
  "    empty: [] |" +
  "    data: [" +
  "      value: hexBinary" +
  "    ]" +
  "  }" +
  "]";
  }
}
