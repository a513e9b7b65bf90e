using System;


namespace IBM.XMS.Formats.MFP.Schema
{
  // Provides access for accessing and updating JmsObjectBody schema.
  // External clients should use the the following static field to 
  // access:
  // JmsObjectBodyAccess.schema 
  internal sealed class JmsObjectBodyAccess
  {
     // Fields
    public const int BODY 		= 1;

    /// <summary>
    /// Empty is 0 and data is 1, in the order of the schema variant.
    /// </summary>
    public const int IS_BODY_EMPTY = 0;
    /// <summary>
    /// Data is choice 1.
    /// </summary>
    public const int IS_BODY_DATA	 = 1;

    /// <summary>
    /// The object is carried as a single hexBinary value.
    /// </summary>
    public const int BODY_DATA_VALUE = 0;


    // Constructors
    public JmsObjectBodyAccess()
    {
    }

    /// <summary>
    /// Parsed from schemaStr_ when the class is first used.
    /// </summary>
    public static JmsObjectBodySchema schema = new JmsObjectBodySchema();
  }

  // Description : Provides access for generating code for JmsObjectBody.xsd
  internal sealed class JmsObjectBodySchema : XMS.Formats.JMF.Impl.JSchema
  {
    // Constructs a copy of the ObjectBodySchema schema.
    public JmsObjectBodySchema()
					: base((XMS.Formats.JMF.Impl.JSType)XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)),
												false) // We know this is valid
    {
    }

	// This is the string version of the schema which is used
	// when we load the schema.
    private const String schemaStr_ = 
  "com.ibm.ws.sib.mfp.schema.JmsObjectBody: [" +
  "  body: {" +
  "    empty: [] |" +
  "    data: [" +
  "      value: hexBinary" +
  "    ]" +
  "  }" +
  "]";
  }
}
