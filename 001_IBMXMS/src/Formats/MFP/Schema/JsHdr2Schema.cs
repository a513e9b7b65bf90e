/*
 * Builds the JsHdr2Schema JSchema on each construction by parsing its constant text with
 * JSParser.Parse. JsHdr2Access keeps one shared instance and defines index constants for the
 * fields this text declares.
 */
using System;

namespace IBM.XMS.Formats.MFP.Schema
{
	internal sealed class JsHdr2Schema:IBM.XMS.Formats.JMF.Impl.JSchema
	{
		/// <summary>
		/// The string is parsed again on every construction. A parse result that is not a JSType
		/// fails the cast with InvalidCastException.
		/// </summary>
		public JsHdr2Schema():base((IBM.XMS.Formats.JMF.Impl.JSType)IBM.XMS.Formats.JMF.Tools.JSParser.Parse(new System.IO.StringReader(schemaStr_)), false)
		{}
		
		
		/// <summary>
		/// The JsHdr2Access constants follow the field order of this text. Plain fields run from
		/// forwardRoutingPath's destinationName at 0 to transportVersion's data at 55, and the
		/// alternatives then run from xappid at 56 to transportVersion at 74. Reordering, adding or
		/// removing a field here therefore needs those constants renumbered to match.
		/// </summary>
		private const System.String schemaStr_ = "com.ibm.ws.sib.mfp.schema.JsHdr2Schema: [  *(    forwardRoutingPath: [      destinationName: string,      meId: byte8,      busName: string    ]  )*,  forwardRoutingPathLocalOnly: hexBinary,  *(    reverseRoutingPath: [      destinationName: string,      meId: byte8,      busName: string    ]  )*,  reverseRoutingPathLocalOnly: hexBinary,  priority: int,  reliability: byte,  timeToLive: long,  timestamp: long,  messageWaitTime: long,  redeliveredCount: int,  bus: string,  producerType: byte,  flags: byte,  xappid: {    empty: [] |    compact: byte |    stringvalue: string  },  routingDestination: {    empty: [] |    value: [      name: string,      meId: byte8,      busName: string    ]  },  requestMetrics: {    unset: [] |    correlator: [      arm: string,      rm: string    ]  },  reportExpiry: {    unset: [] |    value: byte  },  reportCOD: {    unset: [] |    value: byte  },  reportCOA: {    unset: [] |    value: byte  },  guaranteed: {    empty: [] |    set: [      sourceMeUUID: byte8,      targetMeUUID: byte8,      targetDestDefUUID: byte12,      streamUUID: byte12,      protocolType: byte,      protocolVersion: byte    ]  },  guaranteedXBus: {    empty: [] |    set: [      linkName: string,      sourceBusUUID: byte8    ]  },  guaranteedValue: {    empty: [] |    set: [      startTick: long,      endTick: long,      valueTick: long,      completedPrefix: long,      requestedOnly: boolean    ]  },  guaranteedRemoteBrowse: {    empty: [] |    set: [      browseId: long,      seqNum: long    ]  },  guaranteedRemoteGet: {    empty: [] |    set: [      waitTime: long,      prevTick: long,      startTick: long,      valueTick: long    ]  },  exception: {    empty: [] |    detail: [      reason: int,      timestamp: long,      *(        inserts: string      )*,      problemDestination: {        empty: [] |        data: string      }    ]  },  jmsDeliveryMode: {    empty: [] |    data: byte  },  jmsExpiration: {    empty: [] |    data: long  },  jmsDestination: {    empty: [] |    data: hexBinary  },  jmsReplyTo: {    empty: [] |    data: hexBinary  },  jmsType: {    empty: [] |    data: string  },  transportVersion: {    empty: [] |    data: anySimpleType  }]";
	}
}
