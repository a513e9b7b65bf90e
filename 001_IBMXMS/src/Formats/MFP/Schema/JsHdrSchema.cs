/*
 * Parses the constant JsHdrSchema text into a JSchema on each construction; hdr2 and the api data
 * case are typed Dynamic, unlike the fixed types of the other fields.
 */
using System;

namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class JsHdrSchema:IBM.XMS.Formats.JMF.Impl.JSchema
	{
		public JsHdrSchema():base((IBM.XMS.Formats.JMF.Impl.JSType)IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)), false)
		{}
		
		
		private const System.String schemaStr_ = "com.ibm.ws.sib.mfp.schema.JsHdrSchema: [  discriminator: string,  arrivalTimestamp: long,  systemMessageSourceUuid: byte8,  systemMessageValue: long,  securityUserId: string,  securitySentBySystem: boolean,  messageType: byte,  subType: byte,  hdr2: Dynamic,  api: {    empty: [] |    data: Dynamic  }]";
	}
}
