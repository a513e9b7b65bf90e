/*
 * Builds a JSchema from fixed text: the constructor passes the constant schema string through
 * JSParser.Parse, casts the result to JSType and hands it, with false, to the base constructor.
 */
using System;

namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class JsApiSchema:IBM.XMS.Formats.JMF.Impl.JSchema
	{
		/// <summary>
		/// The whole string is parsed again on every construction, so each new instance pays for a
		/// full parse. If the parse result is not a JSType, the cast throws InvalidCastException
		/// before the base constructor runs.
		/// </summary>
		public JsApiSchema():base((IBM.XMS.Formats.JMF.Impl.JSType)IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)), false)
		{}
		
		
		/// <summary>
		/// This must be a constant or static, because a constructor initializer cannot read
		/// instance members. In the text, braces list cases separated by '|' with [] as an empty
		/// case, and *( )* encloses groups such as the four name/value property lists.
		/// </summary>
		private const System.String schemaStr_ = "com.ibm.ws.sib.mfp.schema.JsApiSchema: [  messageId: hexBinary,  correlationId: {    empty: [] |    binaryValue: hexBinary |    stringValue: string  },  userId: string,  connectionUuid: {    unset: [] |    value: byte12  },  replyDiscriminator: {    unset: [] |    value: string  },  replyPriority: {    unset: [] |    value: int  },  replyReliability: {    unset: [] |    value: byte  },  replyTimeToLive: {    unset: [] |    value: long  },  reportException: {    unset: [] |    value: byte  },  reportPAN: {    unset: [] |    value: boolean  },  reportNAN: {    unset: [] |    value: boolean  },  reportPassMsgId: {    unset: [] |    value: boolean  },  reportPassCorrelId: {    unset: [] |    value: boolean  },  reportDiscardMsg: {    unset: [] |    value: boolean  },  reportFeedback: {    unset: [] |    value: byte  },  psc: {    empty: [] |    data: [      *(        topics: string      )*,      subPoint: string,      filter: string,      options: int,      pubTime: long,      seqNum: int,      queueManagerName: string,      queueName: string,      replyQueueManagerName: string,      replyQueueName: string    ]  },  pscr: {    empty: [] |    data: [      completion: int,      *(        responses: [          topic: string,          reason: int        ]      )*,      command: string,      topic: string,      queueManagerName: string,      queueName: string,      options: int,      correlationId: string,      userid: string    ]  },  *(    systemProperty: [      name: string,      value: anySimpleType    ]  )*,  *(    jmsProperty: [      name: string,      value: anySimpleType    ]  )*,  *(    otherProperty: [      name: string,      value: anySimpleType    ]  )*,  *(    systemContext: [      name: string,      value: anySimpleType    ]  )*,  reportFeedbackInt: {    unset: [] |    value: int  }]";
	}
}
