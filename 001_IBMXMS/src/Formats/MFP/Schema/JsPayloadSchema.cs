/*
 * Parses a two-field schema text into a JSchema on each construction: a format string and a
 * payload that is either empty or Dynamic data.
 */
using System;

namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class JsPayloadSchema:IBM.XMS.Formats.JMF.Impl.JSchema
	{
		public JsPayloadSchema():base((IBM.XMS.Formats.JMF.Impl.JSType)IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)), false)
		{}
		
		
		private const System.String schemaStr_ = "com.ibm.ws.sib.mfp.schema.JsPayloadSchema: [  format: string,  payload: {    empty: [] |    data: Dynamic  }]";
	}
}
