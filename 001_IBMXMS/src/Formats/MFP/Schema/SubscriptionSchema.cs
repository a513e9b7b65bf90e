/*
 * Parses the SubscriptionSchema text into a JSchema on each construction; the three topic groups
 * wrapped in *( )* come first, followed by meName, meUUID and busName.
 */
using System;

namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class SubscriptionSchema:IBM.XMS.Formats.JMF.Impl.JSchema
	{
		public SubscriptionSchema():base((IBM.XMS.Formats.JMF.Impl.JSType)IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)), false)
		{}
		
		
		private const System.String schemaStr_ = "com.ibm.ws.sib.mfp.schema.SubscriptionSchema: [  *(    topics: string  )*,  *(    topicSpaces: string  )*,  *(    topicSpaceMappings: string  )*,  meName: string,  meUUID: byte8,  busName: string]";
	}
}
