/*
 * Carries WCF messages over MQ for one channel role, fixed at construction. The constructor picks
 * send and receive destination names from the URI for that role. Open connects and opens those
 * destinations, and later Opens and Closes adjust a reference count on the connection resources.
 * Send turns the XML body of an outgoing WCF message into an MQMessage with descriptor fields and
 * properties and puts it. Receive gets one MQMessage, rebuilds a WCF message from it, and routes
 * failed messages through the poison handlers. Commit and Rollback end the syncpoint unit on the
 * connections this manager holds.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Globalization;
using System.Text;
using System.Collections;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.WMQ.WCF
{
	/// <summary> WebSphere MQ Connection Manager
	/// </summary>

	internal class WmqConnectionManager : IWmqConnectionManager, System.ICloneable 
	{
		public const string sccsid = "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqConnectionManager.cs";
		protected string objectId = String.Empty;
		/// <summary>
		/// Shared by every instance; each traced step is guarded by EntryEnabled or DebugEnabled,
		/// so with tracing off these calls cost only a flag check.
		/// </summary>
		private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqConnectionManager));
		/// <summary>
		/// Chooses which connections are opened, which destinations are filled in and whether Send
		/// and Receive are allowed; it never changes after construction.
		/// </summary>
		private Role role_;
		/// <summary>
		/// Source of the destination names, queue manager and connection settings;
		/// GetNewWmqConnectionResource writes the transport setting back into it.
		/// </summary>
		private WmqUri wmqUri_;
		/// <summary>
		/// Name of the destination msgSendHobj_ is open on; Send overwrites it with each target so
		/// a repeated target reuses the open handle.
		/// </summary>
		private string sendDest_;
		private MQMessageDescriptor sendMqmd_;
		/// <summary>
		/// Destination for gets; for REQUEST it is the reply destination, for INPUT and REPLY the
		/// main one, and it stays null for OUTPUT.
		/// </summary>
		private string rcvDest_;
		private MQMessageDescriptor rcvMqmd_;
		private WmqMsgEncoder encoder_;
		private BufferManager bufferManager_;
		/// <summary>
		/// When true, puts and gets use syncpoint, and Commit and Rollback act on the connections.
		/// </summary>
		private bool transactional_;
		/// <summary>
		/// Optional user selector; InitialiseWmqResources replaces it with the combined endpoint
		/// selector that CreateTemporaryDestination later applies too.
		/// </summary>
		private string selector_;
		private string endpointUri_;
		private EndpointAddress remoteAddress_;
		private WmqIbmTransportBindingElement wmqBindingElement_;
		/// <summary>
		/// Volatile because Send and Receive read it without taking thisLock_; true from a
		/// successful OpenInternal until Close releases the last reference.
		/// </summary>
		private volatile bool open_;
		/// <summary>
		/// Once true, Open and Clone refuse to work, so a closed manager cannot be reopened.
		/// </summary>
		private volatile bool closed_;
		/// <summary>
		/// True for a REQUEST manager whose reply destination opened under a generated name;
		/// Receive then reads from the handle passed to it instead of msgRcvHobj_.
		/// </summary>
		private volatile bool isTempRcvDest_;
		/// <summary>
		/// Null for INPUT; used by Send and, when separate, by Commit and Rollback.
		/// </summary>
		private MQConnectionResource wmqSendConnectionResource_;
		/// <summary>
		/// Null for OUTPUT; for transactional REPLY it is the same object as the send resource.
		/// </summary>
		private MQConnectionResource wmqRcvConnectionResource_;
		/// <summary>
		/// Get handle on rcvDest_ opened with the endpoint selector; not used when the receive
		/// destination is temporary.
		/// </summary>
		private Hobj msgRcvHobj_;
		/// <summary>
		/// Put handle; Send replaces it when the target differs from sendDest_.
		/// </summary>
		private Hobj msgSendHobj_;
		/// <summary>
		/// Set when send and receive share one resource, so Commit and Rollback act once instead of
		/// twice on it.
		/// </summary>
		private bool isSharedSendRcvSessionResource_;
		/// <summary>
		/// Backout limit read from the receive destination for INPUT and REPLY; it stays 0 for
		/// other roles, which turns the poison check in Receive off.
		/// </summary>
		private int rcvBackoutThreshHold;
		private String clientConnectionMode_ = "MQSeries Client";

		/// <summary>
		/// Guards open, close, clone, commit, rollback and temporary destination work; it is taken
		/// before any ConnectionLock, so nested locks always come in that order.
		/// </summary>
		private object thisLock_ = new Object();
		private static CultureInfo dateTimeCulture = new CultureInfo("en-US");

		/// <summary>
		/// Checks its arguments, stores them and fills in the destination names; nothing connects
		/// until Open.
		/// </summary>
		internal WmqConnectionManager(Role role, WmqUri wmqUri, WmqIbmTransportBindingElement bindingElement, WmqMsgEncoder encoder, BufferManager bufferManager, bool transactional, string selector, string endpointUri, EndpointAddress remoteAddress) 
		{
			if (trace_.EntryEnabled) trace_.Entry("<init>WmqConnectionManager(Role,WmqUri,WmqIbmTransportBindingElement,WmqMsgEncoder,BufferManager,bool,String,String,EndpointAddress)", new object[] { role,wmqUri,bindingElement,encoder,bufferManager,transactional,selector,endpointUri,remoteAddress});
			// The selector, endpoint URI and remote address may be null; only these four are
			// required.
			if (wmqUri == null || encoder == null || bufferManager == null || bindingElement == null) 
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.ArgumentNullException), "NULL_OBJECT_WCFCH0007", new object[] {wmqUri, encoder, bufferManager, bindingElement}, this, null, "WCF014001", "WmqConnectionManager", "%C%");
				if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqConnectionManager(Role,WmqUri,WmqIbmTransportBindingElement,WmqMsgEncoder,BufferManager,bool,String,String,EndpointAddress)", e, 1);
				throw e;
			}
			
			// Transactions are refused for OUTPUT and REQUEST, so only INPUT and REPLY managers
			// can run under syncpoint.
			if (transactional && (role == Role.OUTPUT || role == Role.REQUEST))
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "INVALID_OBJECT_TYPE_WCFCH0006", new object[] { transactional, role }, this, null, "WCF014002", "WmqConnectionManager", "%C%");
				if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqConnectionManager(Role,WmqUri,WmqIbmTransportBindingElement,WmqMsgEncoder,BufferManager,bool,String,String,EndpointAddress)", e, 2);
				throw e;
			}

			role_ = role;
			wmqUri_ = wmqUri;
			encoder_ = encoder;
			bufferManager_ = bufferManager;
			transactional_ = transactional;
			selector_ = selector;
			endpointUri_ = endpointUri;
			remoteAddress_ = remoteAddress;
			wmqBindingElement_ = bindingElement;

			// This will be used in by each connection resource when getting
			// set by the wmqBindingElement
			clientConnectionMode_ = wmqBindingElement_.ClientConnectionMode;

			// Initialise the destinations from the URI
			PrepareDestinations();

			if (trace_.EntryEnabled) trace_.Exit("<init>WmqConnectionManager(Role,WmqUri,WmqIbmTransportBindingElement,WmqMsgEncoder,BufferManager,bool,String,String,EndpointAddress)");
		}

		#region properties

		/// <summary>
		/// bool to check if MQ resources have been initialised
		/// </summary>
		public bool IsOpen { get { return open_; } }

		/// <summary>
		/// bool to check if receive destination is temporary
		/// </summary>
		public bool IsTemporaryDestination { get { return isTempRcvDest_; } }

		#endregion

		/// <summary>
		/// Opens MQ resource needed, only when role is required.
		/// </summary>
		public void Open()
		{
			if (trace_.EntryEnabled) trace_.Entry("Open()");

			// Holding thisLock_ makes the open-or-count decision atomic against a concurrent
			// Close.
			lock (thisLock_)
			{
				// A manager whose last reference was closed stays closed; a new one must be
				// constructed or cloned beforehand.
				if (closed_)
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_OPEN_OBJ_WCFCH0001", new object[] {"CLOSED"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("Open()", e);
					throw e;
				}

				// The first Open connects; a failure leaves open_ false so the next Open tries
				// again from scratch.
				if (!open_)
				{
					OpenInternal(null);
				}
				else
				{
					// Each later Open adds one reference per held resource, so every Open needs
					// one matching Close before the connection is released.
					if (wmqSendConnectionResource_ != null)
					{
						wmqSendConnectionResource_.AddReference();
					}

					if (wmqRcvConnectionResource_ != null)
					{
						wmqRcvConnectionResource_.AddReference();
					}
				}
			}

			if (trace_.EntryEnabled) trace_.Exit("Open()");
		}

		/// <summary> Close the client connecion to queue manager, send destination and receive destination.</summary>
		public void Close(bool throwExceptions)
		{
			if (trace_.EntryEnabled) trace_.Entry("Close(bool)", new object[] { throwExceptions});

			lock (thisLock_)
			{
				// Closing a manager that never opened, or is already closed, does nothing.
				if (open_)
				{
					if (wmqSendConnectionResource_ != null)
					{
						// A count of 1 means this Close drops the last reference; for example a
						// transactional REPLY shares one resource counted 2, so the send branch
						// takes it to 1 and the receive branch sees 1, marks the manager closed
						// and takes it to 0.
						if (wmqSendConnectionResource_.ReferenceCount == 1)
						{
							open_ = false;
							closed_ = true;
						}
						wmqSendConnectionResource_.RemoveReference(throwExceptions);
					}

					if (wmqRcvConnectionResource_ != null )
					{
						if (wmqRcvConnectionResource_.ReferenceCount == 1)
						{
							open_ = false;
							closed_ = true;
						}
						wmqRcvConnectionResource_.RemoveReference(throwExceptions);
					}
				}
			}

			if (trace_.EntryEnabled) trace_.Exit("Close(bool)");			
		}

		/// <summary>Create a Temporary Destination and populates the Hobj</summary>
		public string CreateTemporaryDestination(out Hobj tempDestHobj)
		{
			// Opens the receive destination again to obtain a fresh generated destination and
			// returns its name and handle; intended for REQUEST managers whose reply destination
			// opened under a generated name, and each call yields a separate destination that
			// DestroyTemporaryDestination must remove.
			if (trace_.EntryEnabled) trace_.Entry("CreateTemporaryDestination(out Hobj)", new object[] {"tempDestHobj : out"});
			
			string tempObjName = null;
			tempDestHobj = null;
			MQConnectionResource mqConnRsrc = null;
			string objName = null;

			lock (thisLock_)
			{
				if (!open_)
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("CreateTemporaryDestination(out Hobj)", e, 1);
					throw e;
				}

				// Only the receive connection can host the temporary destination, so an OUTPUT
				// manager gets an InvalidOperationException here.
				if (wmqRcvConnectionResource_ != null)
				{
					mqConnRsrc = wmqRcvConnectionResource_;
					objName = rcvDest_;
				}
				else 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"CreateTemporaryDestination"}, this, null, "WCF014003", "CreateTemporaryDestination", "%C%");
					if (trace_.EntryEnabled) trace_.throwBlock("CreateTemporaryDestination(out Hobj)", e, 2);
					throw e;
				}
	
				// Same options as the receive handle in InitialiseWmqResources: shared input,
				// output, inquire, and fail when the queue manager is quiescing.
				int openOptions = MQC.MQOO_INPUT_SHARED | MQC.MQOO_OUTPUT | MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING;

				MQObjectDescriptor mqObjDesc = new MQObjectDescriptor();


				// The connection lock serialises MQ calls on this connection with Send, Receive,
				// Commit and Rollback on other threads.
				lock (mqConnRsrc.ConnectionLock)
				{
					try
					{
						// Version 4 of the object descriptor is the one carrying the ObjectString
						// and SelectionString fields used below.
						mqObjDesc.Version = 4;
						mqObjDesc.ObjectType = wmqUri_.DestinationType == WmqUri.DestinationType_.Queue ? MQC.MQOT_Q : MQC.MQOT_TOPIC;

						if (mqObjDesc.ObjectType == MQC.MQOT_Q)
							mqObjDesc.ObjectName = objName;
						else
							mqObjDesc.ObjectString.VSString = objName;

						// selector_ here already holds the endpoint filter that
						// InitialiseWmqResources built, so messages read from the new destination
						// are filtered the same way.
						if (selector_ != null)
						{
							mqObjDesc.SelectionString.VSString = selector_.Trim();
						}

						// On return the descriptor's ObjectName holds the name the queue manager
						// gave the opened destination, which becomes the result.
						tempDestHobj = wmqRcvConnectionResource_.WcfNmqi.AccessQueue(ref mqObjDesc, openOptions);
						tempObjName = mqObjDesc.ObjectName.Trim();
					}
					catch (MQException ex)
					{
						// Both catch blocks wrap the failure in a CommunicationException carrying
						// the descriptor and options, so callers see one exception type for a
						// failed open.
						if (trace_.EntryEnabled) trace_.catchBlock("CreateTemporaryDestination(out Hobj)", (Exception)ex, 1);
					
						Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] {mqObjDesc, openOptions}, this, (Exception)ex);
						if (trace_.EntryEnabled) trace_.throwBlock("CreateTemporaryDestination(out Hobj)", e, 3);
						throw e;
					}
					catch(Exception ex)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("CreateTemporaryDestination(out Hobj)",(Exception)ex, 2);
					
						Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "OPEN_ERROR_WCFCH0309", new object[] {mqObjDesc, openOptions}, this, ex);
						if (trace_.EntryEnabled) trace_.throwBlock("CreateTemporaryDestination(out Hobj)", e, 4);
						throw e;
					}
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("CreateTemporaryDestination(out Hobj)", (object)tempObjName);
			
			return tempObjName;
		}

		/// <summary>Destroys the Temporary Destination</summary>
		public void DestroyTemporaryDestination(string tempDest, Hobj tempDstnHobj)
		{
			// Closes the temporary destination with delete-purge, dropping it and any messages
			// left on it; a null name or handle makes the call a no-op after the open check.
			if (trace_.EntryEnabled) trace_.Entry("DestroyTemporaryDestination(String,Hobj)", new object[] {tempDest,tempDstnHobj});
			
			lock (thisLock_)
			{
				if (!open_)
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("DestroyTemporaryDestination(String,Hobj)", e, 1);
					throw e;
				}

				MQConnectionResource mqConnRsrc = null;
				if (wmqRcvConnectionResource_ != null)
				{
					mqConnRsrc = wmqRcvConnectionResource_;
				}
				else 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"CreateTemporaryDestination"}, this, null, "WCF014003", "DestroyTemporaryDestination", "%C%");
					if (trace_.EntryEnabled) trace_.throwBlock("DestroyTemporaryDestination(String,Hobj)", e, 2);
					throw e;
				}

				lock (mqConnRsrc.ConnectionLock)
				{
					if (tempDest != null && tempDstnHobj != null)
					{
						// Delete-purge removes the dynamic destination even when messages remain,
						// so replies that were never read are lost with it.
						int closeOptions = MQC.MQCO_DELETE_PURGE;
						try
						{
							mqConnRsrc.WcfNmqi.MQClose(tempDstnHobj,closeOptions);
							if (trace_.DebugEnabled) trace_.Debug("Temporary destination deleted...",new object[] {});
						}
						catch(MQException mqe)
						{
							// The debug lines record the name, handle and MQ completion and reason
							// codes before the error is wrapped as a CommunicationException.
							if (trace_.DebugEnabled) 
							{
								trace_.Debug("MQException while closing the temporary queue -" + tempDest + " Hobj -" + tempDstnHobj,new object[] {});							
								trace_.Debug("Exception:" + mqe.StackTrace,new object[] {});							
								trace_.Debug("CompCode:" + mqe.CompCode + " ReasonCode:" + mqe.ReasonCode,new object[] {});
							}
						
							if (trace_.EntryEnabled) trace_.catchBlock("DestroyTemporaryDestination(String,Hobj)",(Exception)mqe, 1);
						
							Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] {tempDstnHobj, closeOptions}, this, (Exception)mqe);
							if (trace_.EntryEnabled) trace_.throwBlock("DestroyTemporaryDestination(String,Hobj)", e, 3);
							throw e;
						}
						catch(Exception ex)
						{
							if (trace_.EntryEnabled) trace_.catchBlock("DestroyTemporaryDestination(String,Hobj)",ex, 2);

							if (trace_.DebugEnabled) 
							{
								trace_.Debug("General while closing the temporary queue -" + tempDest + " Hobj -" + tempDstnHobj,new object[] {});							
								trace_.Debug("Exception:" + ex.StackTrace,new object[] {});							
							}

							Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "CLOSE_ERROR_WCFCH0308", new object[] {tempDstnHobj, closeOptions}, this, ex);
							if (trace_.EntryEnabled) trace_.throwBlock("DestroyTemporaryDestination(String,Hobj)", e, 4);
							throw e;
						}
					}
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("DestroyTemporaryDestination(String,Hobj)");			
		}

		/// <summary> Send a message to the destination </summary>
		public void Send(Message wcfMessage, string sendDstn, string replyDstn, MQMessageDescriptor mqmd, out bool isExceptionUnRecoverable)
		{
			// Fault messages are encoded whole and put at once; other messages must have a body
			// whose root element names the payload kind, and its child elements are parsed into
			// descriptor fields, RFH2 properties and the payload before the put.
			// isExceptionUnRecoverable is set true only when a failed reply put also failed to
			// reach the poison handling.
			if (trace_.EntryEnabled) trace_.Entry("Send(Message,String,String,MQMessageDescriptor,out bool)",new object[] {wcfMessage,sendDstn,replyDstn,mqmd,"isExceptionUnRecoverable : out"});
			
			isExceptionUnRecoverable = false;

			// A null descriptor is replaced by a default one so the message always has a
			// descriptor to fill in.
			mqmd = (mqmd == null ? new MQMessageDescriptor() : mqmd);
			MQMessage mqMsg = new MQMessage();
			mqMsg.MQMD = mqmd;

			string soapAction = null;
			PayloadType payloadType = PayloadType.String;
			ArraySegment<byte> buffer;
			buffer = new ArraySegment<byte>();
			// isRequestOrResponse is true for OUTPUT and INPUT; among the roles Send accepts, only
			// OUTPUT makes it true, which yields a datagram further down.
			bool isResponse = (role_ == Role.REPLY);
			bool isRequestOrResponse = (role_ == Role.OUTPUT || role_ == Role.INPUT);

			// A fault travels as the encoder's full serialisation with payload type None, on a
			// handle opened for this call and closed in finally, so msgSendHobj_ and sendDest_ are
			// untouched; this path returns before the open and role checks below.
			if(wcfMessage.IsFault)
			{
				if (trace_.DebugEnabled)
					trace_.Debug("Received Fault Message", new object[] { });

				MQMessage mqFaultMsg = new MQMessage();
				mqFaultMsg.MQMD = mqmd;

				MQPutMessageOptions mqPmo = new MQPutMessageOptions();
				buffer = new ArraySegment<byte>();
 
				soapAction=wcfMessage.Headers.Action;	

				// The encoder turns the whole WCF message into bytes from bufferManager_, with
				// remoteAddress_ supplied for addressing.
				buffer = WmqMessageEncoder.EncodeWCFMessage(wcfMessage, remoteAddress_,encoder_, bufferManager_); 

				// Only the encoded segment of the rented array is written, as raw bytes.
				mqFaultMsg.Write(buffer.Array, buffer.Offset, buffer.Count);

				int putOpenOptions = MQC.MQOO_OUTPUT + MQC.MQOO_FAIL_IF_QUIESCING;
			
				if (trace_.DebugEnabled)
				{
					trace_.Debug("SoapAction:" + soapAction, new object[] { });
					trace_.Debug("EndPointURL:" + endpointUri_, new object[] { });
				}

				// soapAction and endpointURL ride as message properties; Receive reads them back,
				// and the receive side selects on endpointURL.
				mqFaultMsg.SetStringProperty("soapAction", soapAction);
				mqFaultMsg.SetStringProperty("endpointURL", endpointUri_);
				mqFaultMsg.SetIntProperty("MSG_PAYLOAD_TYPE", (int)PayloadType.None);
				// A fault sent from a REPLY manager is marked as a reply and one from REQUEST as a
				// request; for OUTPUT the descriptor's message type is left as it came.
				if (role_ == Role.REPLY)
					mqFaultMsg.MessageType = MQC.MQMT_REPLY;
				else if (role_ == Role.REQUEST)
					mqFaultMsg.MessageType = MQC.MQMT_REQUEST;

				int objectType = wmqUri_.DestinationType == WmqUri.DestinationType_.Queue ? MQC.MQOT_Q : MQC.MQOT_TOPIC;

				// Passing sendDstn means the fault goes to the caller's chosen target, which may
				// differ from sendDest_.
				Hobj faultHobj = wmqSendConnectionResource_.WcfNmqi.AccessQueue(sendDstn, objectType, 0, putOpenOptions, null, null);


				if (trace_.DebugEnabled)
					trace_.Debug("Putting Fault Message on to Queue:" + sendDest_, new object[] { });
				try
				{
					wmqSendConnectionResource_.WcfNmqi.PutMessage(faultHobj, mqFaultMsg, mqPmo);
				}
				finally
				{
					wmqSendConnectionResource_.WcfNmqi.MQClose(faultHobj, MQC.MQCO_NONE);
				}
				return;
			}
						
			// MoveToContent makes the reader sit on the body's root element, whose local name
			// picks the payload type.
			XmlDictionaryReader reader = wcfMessage.GetReaderAtBodyContents();
			reader.MoveToContent(); // Mono returns the reader before the body's first element
			
			// Only three root names are accepted; any other root fails the send with a
			// CommunicationException before anything is put.
			if(reader.LocalName == "WmqXmlMessage")
				payloadType = PayloadType.XML;
			else if (reader.LocalName == "WmqBytesMessage")
				payloadType = PayloadType.Byte;
			else if (reader.LocalName == "WmqStringMessage")
				payloadType = PayloadType.String;
			else
			{
				Exception ex = new Exception("Wrong Message Format");
				Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "SEND_ERROR_WCFCH0307", new object[] {wcfMessage, sendDstn, replyDstn, mqmd}, this, (Exception)ex);
				if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e);
				throw e;
			}

			// Collects descriptor field names and their text values found in the body; UpdateMQMD
			// applies them to the message afterwards.
			Hashtable mqmdFields = new Hashtable();

			try
			{
				// The body is scanned as text by a small character state machine rather than an
				// XML reader: tagSw collects an element name, valSw collects its text, and propSw
				// marks that the scan is inside a MessageProperty element.
				string bodyContents = reader.ReadInnerXml();
				string field = null;
				string val = null;

				bool tagSw = false;
				bool valSw = false;
				bool propSw = false;

				string name = null;
				string value = null;
				string type = null;

				int length = 0;

				// Trace for a body of "<Priority>4</Priority>": '<' starts a name, "Priority"
				// collects into field, '>' switches to value mode, '4' collects into val, and "</"
				// stores Priority=4 in mqmdFields and resets both switches.
				for (int i = 0; i < bodyContents.Length; i++)
				{
					char letter = bodyContents[i];
					length += 1;
						
					// A self-closing element such as "<Expiry/>" ends with no value, so nothing is
					// stored for it.
					if( letter == '/' && bodyContents[i+1] =='>')
					{
						field = null;
						val = null;
						tagSw = false;
						valSw = false;
					}
					else if (letter == '<' && bodyContents[i+1] =='/')
					{
						// Inside a MessageProperty, the closing tags of Name, Value and ValueType
						// fill the three parts of one property.
						if (propSw)
						{
							if (field == "Name")
								name = val;
							else if (field == "Value")
								value = val;
							else if (field == "ValueType")
								type = val;
							else if (field == "MessageProperty")
								propSw = false;

							// Once all three parts are known the property is set on the message
							// and the parts reset, so each MessageProperty element yields one
							// property whatever order its children come in.
							if (name != null && value != null && type != null)
							{
								SetProperty(ref mqMsg, name, value, type);
								name = null;
								value = null;
								type = null;
							}
						}
						// Outside property blocks a field is stored only the first time it appears
						// with a value; later repeats of the same name are ignored.
						if (!propSw && field != null && !mqmdFields.ContainsKey(field) && val != null)
							mqmdFields.Add(field, val);
						field = null;
						val = null;
						tagSw = false;
						valSw = false;
					}
					else if (letter == '<')
					{
						// A new '<' stops value collection and begins collecting the element name.
						tagSw = true;
						valSw = false;
					}
					else if (letter == '>')
					{
						// The Data element is read in one step instead of character by character,
						// since its text may be long and base64 or escaped XML.
						if (field == "Data")
						{
							// IndexOf searches from the start of the body, so the first closing
							// Data tag in the body ends the payload.
							int end = bodyContents.IndexOf("</Data>");
							// length counts characters consumed so far and equals i + 1 here; for
							// "<Data>abc</Data>" the '>' is at index 5, length is 6, end is 9, so
							// val is Substring(6, 3), which is "abc", and i becomes 15, the final
							// '>'.
							val = bodyContents.Substring(length, (end - length));
							// Jumping to the last character of "</Data>" skips the closing tag.
							// The loop's i++ then moves past it.
							i = end + 6;
							length = i + 1;

							if (val != null)
							{
								if (payloadType == PayloadType.Byte)
								{
									// A Byte payload travels base64 encoded in the XML. Other
									// kinds are written as strings, a String payload with its XML
									// escapes undone; an XML payload stays XML.
									byte[] buff = Convert.FromBase64String(val);
									mqMsg.Write(buff);
								}
								else
									mqMsg.WriteString(payloadType == PayloadType.String ? System.Net.WebUtility.HtmlDecode(val) : val);
							}

							// The payload type property lets Receive choose between XML, string
							// and bytes when rebuilding the message.
							mqMsg.SetIntProperty("MSG_PAYLOAD_TYPE", (int)payloadType);

							field = null;
							val = null;
							tagSw = false;
							valSw = false;
						}
						else if (field == "MessageProperty")
						{
							// Entering a MessageProperty element turns on property mode so its
							// child values go to SetProperty instead of mqmdFields.
							propSw = true;
							tagSw = true;
							valSw = false;
							field = null;
						}
						else if (field == "RFH2MessageProperties")
						{
							// RFH2MessageProperties is only a container, so its name is dropped
							// and scanning moves straight on to its children.
							tagSw = true;
							valSw = false;
							field = null;
						}
						else
						{
							// Any other element is treated as a descriptor field whose text value
							// follows.
							tagSw = false;
							valSw = true;
						}
					}
					else if (tagSw)
					{
						// A space ends the element name, so attributes such as namespace
						// declarations are not taken into the field name.
						if(letter == ' ')
							tagSw = false;
						else 
							field += letter.ToString();
					}
					else if(valSw)
					{
						val += letter.ToString();
					}
				}
			}
			catch (Exception ex)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,String,String,MQMessageDescriptor,out bool)",(Exception)ex, 1);
					
				// Any scan failure, for example bad base64 in Data or a property value that fails
				// to parse, is reported as a send failure for this endpoint.
				Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "SEND_ERROR_WCFCH0307", new object[] {this.endpointUri_}, this, ex);
				if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 1);
				throw e;				
			}

			try
			{
				// Descriptor values from the body are applied after the payload is written and
				// before the role rules below, which can still override MessageType, Report and
				// reply-to fields.
				UpdateMQMD(ref mqMsg, mqmdFields);
			}
			catch (Exception ex)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,String,String,MQMessageDescriptor,out bool)",(Exception)ex, 1);
					
				Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "SEND_ERROR_WCFCH0307", new object[] {this.endpointUri_}, this, ex);
				if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 1);
				throw e;
			}

			// The open check comes after the body is parsed, so a malformed body is reported even
			// on a closed manager.
			if (!open_)
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
				if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 2);
				throw e;
			}
			// INPUT managers only receive; a Send from one is refused here.
			if (role_ != Role.OUTPUT && role_ != Role.REQUEST && role_ != Role.REPLY)
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {role_}, this, null, "WCF001003", "Send", "%C%");
				if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 3);
				throw e;
			}
			// A send handle exists only when a send destination was known at open time, so a
			// manager without one cannot send.
			if (wmqSendConnectionResource_ == null || msgSendHobj_ == null)
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.ArgumentNullException), "NULL_OBJECT_WCFCH0007", new object[] {wmqSendConnectionResource_, msgSendHobj_}, this, null, "WCF014004", "Send", "%C%");
				if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 4);
				throw e;
			}


			try
			{
				// mqMsg is never null here, so the SOAP action and endpoint URL are set on every
				// non-fault message.
				if (mqMsg != null || !isRequestOrResponse)
				{
					soapAction=wcfMessage.Headers.Action;

					if (trace_.DebugEnabled)
					{
						trace_.Debug("SoapAction:"+soapAction, new object[] { });
						trace_.Debug("EndPointURL:"+endpointUri_, new object[] { });
					}

					mqMsg.SetStringProperty("soapAction", soapAction);
					mqMsg.SetStringProperty("endpointURL", endpointUri_);
				}

				// The connection lock keeps the handle swap and the put together, so two threads
				// cannot interleave a reopen with a put on the old handle.
				lock (wmqSendConnectionResource_.ConnectionLock)
				{
					// A reply clears the report options and reply-to names so the service does not
					// ask for report messages or a further reply.
					if (role_ == Role.REPLY)
					{
						mqMsg.MessageType = MQC.MQMT_REPLY;
						mqMsg.Report = 0;
						mqMsg.ReplyToQueueName = string.Empty;
						mqMsg.ReplyToQueueManagerName = string.Empty;
					}
					else
					{
						// OUTPUT sends datagrams and REQUEST sends requests; for a REQUEST with
						// reply destination "R" the message asks for replies on R and adds
						// exception and expiration reports with full data to the caller's report
						// options.
						mqMsg.MessageType = isRequestOrResponse ? MQC.MQMT_DATAGRAM : MQC.MQMT_REQUEST;
						if (replyDstn != null)
						{
							mqMsg.ReplyToQueueName = replyDstn;
							mqMsg.Report = mqmd.Report | MQC.MQRO_EXCEPTION_WITH_FULL_DATA | MQC.MQRO_EXPIRATION_WITH_FULL_DATA;
						}
					}

					try
					{
						// The handle opened in InitialiseWmqResources is for sendDest_. A
						// different target closes that handle and opens one for sendDstn.
						// sendDest_ then names that target, so a later send reopens only when the
						// target changes again.
						if (sendDest_ != sendDstn)
						{
							// The previous handle is closed before the new open, so at most one
							// send handle is held at a time.
							if (msgSendHobj_ != null)
								wmqSendConnectionResource_.WcfNmqi.MQClose(msgSendHobj_, MQC.MQCO_NONE);

							int putOpenOptions = MQC.MQOO_OUTPUT + MQC.MQOO_FAIL_IF_QUIESCING;// default open options
							int objectType = wmqUri_.DestinationType == WmqUri.DestinationType_.Queue? MQC.MQOT_Q : MQC.MQOT_TOPIC;
							msgSendHobj_ = wmqSendConnectionResource_.WcfNmqi.AccessQueue(sendDstn,
															   objectType,
															   0,
															   putOpenOptions,
															   null,
															   null);
						}

						// Recording the target after a successful open means the next Send to the
						// same name reuses msgSendHobj_.
						sendDest_ = sendDstn;

						MQPutMessageOptions pmo = new MQPutMessageOptions();
						// Exactly one of the two syncpoint options is set, so the put joins or
						// stays out of the unit of work as transactional_ says.
						if (transactional_)
						{
							pmo.Options |= MQC.MQPMO_SYNCPOINT;
						}
						else
						{
							pmo.Options |= MQC.MQPMO_NO_SYNCPOINT;
						}

						if (trace_.DebugEnabled)
						{
							trace_.Debug("Putting the message onto the queue :" + sendDest_,new object[] { }  );
						}
						wmqSendConnectionResource_.WcfNmqi.PutMessage(msgSendHobj_, mqMsg, pmo);
					}
					catch (MQException ex)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", (Exception)ex, 2);

						// Only a REPLY manager treats a failed put as a poison reply; it hands the
						// message to the poison path, and a failure there is flagged unrecoverable
						// for the caller.
						if (isResponse)
						{
							// poison response message
							Exception poisonException = WmqConnectionManager.HandlePoisonReplyMessage(wmqSendConnectionResource_, wmqUri_.QueueManager, rcvDest_, wmqUri_.ReplyDestination, mqMsg, transactional_, wmqUri_.DestinationType, MQC.MQRC_NONE);
							if (poisonException != null)
							{
								isExceptionUnRecoverable = true;
								if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", poisonException, 5);
								throw poisonException;
							}
							else
							{
								Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "POISON_MESSAGE_REPLY_WCFCH0321", new object[] {this.endpointUri_, mqMsg.CorrelationId, wmqUri_.Destination}, this, (Exception)ex);
								if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 6);
								throw e;
							}
						}
						else
							throw;
					}
				}
			}
			catch(Exception ex)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", ex, 3);
				
				// After Close, errors are reported as a plain not-open InvalidOperationException
				// so callers can tell shutdown from a real send failure.
				if (open_) throw;
				else 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", e, 9);				
					throw e;
				}
			}
			finally
			{
				try
				{
					// Returning the buffer is wrapped in its own try so a failure there cannot
					// hide the outcome of the put.
					this.bufferManager_.ReturnBuffer(buffer.Array);
				}
				catch(Exception ex)
				{
					if (trace_.EntryEnabled) trace_.catchBlock("Send(Message,String,String,MQMessageDescriptor,out bool)", ex, 4);
				}

				if (trace_.EntryEnabled) trace_.Exit("Send(Message,String,String,MQMessageDescriptor,out bool)");
			}
		}

		/// <summary>
		/// Maps the ValueType text from a MessageProperty element to the typed setter; an unknown
		/// type name matches no case and the property is skipped without error.
		/// </summary>
		private void SetProperty (ref MQMessage mqMsg , string key , string value , string type  )
		{
			if (trace_.EntryEnabled) trace_.Entry("SetProperty(ref MQMessage,String,String,String)", new object[] { mqMsg, key, value, type});

			try
			{
				// Numbers are parsed with the current culture's rules, so a Double or Float value
				// must use the format that culture expects.
				switch (type)
				{
					case "String":
						mqMsg.SetStringProperty(key, value);
						break;
					case "Int":
						mqMsg.SetIntProperty(key, Int32.Parse(value));
						break;
					case "Float":
						mqMsg.SetFloatProperty(key, (float)Single.Parse(value));
						break;
					case "Double":
						mqMsg.SetDoubleProperty(key, (double)Double.Parse(value));
						break;
					case "Boolean":
						mqMsg.SetBooleanProperty(key, Boolean.Parse(value));
						break;
					case "Object":
						mqMsg.SetObjectProperty(key, value);
						break;
					case "Bytes":
						// Bytes values arrive base64 encoded; the byte array is reinterpreted as
						// sbyte[] through the object cast, which the runtime allows for arrays of
						// same-sized integer types.
						mqMsg.SetBytesProperty(key, (sbyte[])(object)Convert.FromBase64String(value));
						break;
					case "Byte":
						mqMsg.SetByteProperty(key, Convert.ToSByte(value));
						break;
					case "Short":
						mqMsg.SetShortProperty(key,(short)Int16.Parse(value));
						break;
					case "Long":
						mqMsg.SetLongProperty(key,(long)Int64.Parse(value));
						break;
				}
			}
			catch(Exception ex)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("SetProperty(ref MQMessage,String,String,String)", ex);
					
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"Set Property Error"}, this, ex);
				if (trace_.EntryEnabled) trace_.throwBlock("SetProperty(ref MQMessage,String,String,String)", e);
				throw e;
			}
			if (trace_.EntryEnabled) trace_.Exit("SetProperty(ref MQMessage,String,String,String)");
		}

		/// <summary>
		/// Copies body field values onto the descriptor by name; names that match no case are
		/// ignored, and numeric or enum values of zero are skipped so the descriptor keeps what it
		/// had.
		/// </summary>
		private void UpdateMQMD(ref MQMessage mqMsg , System.Collections.Hashtable mqmdFields )
		{
			if (trace_.EntryEnabled) trace_.Entry("UpdateMQMD(ref MQMessage,Hashtable)", new object[] { mqMsg, mqmdFields});
			
			foreach (object element in mqmdFields.Keys)
			{
				int intVal = 0;
				// The Hashtable's keys come back in no set order, which is harmless since each key
				// sets a different descriptor field.
				string ekey = Convert.ToString(element);
				// An all-zero id in the body is the unset default (MQMI_NONE): it keeps the descriptor's id (the request's correlation id).
				if ((ekey == "MessageId" || ekey == "CorrelationId") && Convert.ToString(mqmdFields[element]) == Convert.ToBase64String(MQC.MQMI_NONE)) continue;

				switch (ekey)
				{
					case "AccountingToken":
						mqMsg.AccountingToken = Convert.ToString(mqmdFields[element]);
						break;
					case "ApplicationIdData":
						mqMsg.ApplicationIdData = Convert.ToString(mqmdFields[element]);
						break;
					case "ApplicationOriginData":
						mqMsg.ApplicationOriginData = Convert.ToString(mqmdFields[element]);
						break;
					case "CharacterSet":
						intVal =  Convert.ToInt32(mqmdFields[element]);
						// Example: a CharacterSet of "0" leaves the descriptor's character set as
						// it was, while "1208" sets it to 1208.
						if (intVal == 0)
							break;
						mqMsg.CharacterSet = intVal;
						break;
					case "CorrelationId":
						mqMsg.CorrelationId = Convert.FromBase64String(Convert.ToString(mqmdFields[element]));
						break;
					case "Encoding":
						intVal = 0;
						// Enum.Parse accepts a member name or a numeric string, so the body may
						// carry either for Encoding and the other enum fields below.
						if((intVal = Convert.ToInt32(Enum.Parse(typeof(WmqEncoding),Convert.ToString(mqmdFields[element])))) == 0)
							break;
						mqMsg.Encoding = intVal;
						break;
					case "Expiry":
						intVal = 0;
						if ((intVal = Convert.ToInt32(mqmdFields[element])) == 0)
							break;
						mqMsg.Expiry = intVal;
						break;
					case "Feedback":
						if ((intVal = Convert.ToInt32(Enum.Parse(typeof(WmqFeedback),Convert.ToString(mqmdFields[element])))) == 0)
							break;
						mqMsg.Feedback = intVal;
						break;
					case "Format":
						// Format is written in the body as a WmqMessageFormat member name, and the
						// descriptor receives the string from that member's PropertyValue
						// attribute.
						mqMsg.Format = GetStringValue((Enum)Enum.Parse(typeof(WmqMessageFormat),Convert.ToString(mqmdFields[element])));
						break;
					case "GroupId":
						mqMsg.GroupId = Convert.FromBase64String(Convert.ToString(mqmdFields[element]));
						break;
					case "MessageFlags":
						intVal = 0;
						if ((intVal = Convert.ToInt32(Enum.Parse(typeof(WmqMessageFlags),Convert.ToString(mqmdFields[element])))) == 0)
							break;
						mqMsg.MessageFlags = intVal;
						break;
					case "MessageId":
						mqMsg.MessageId = Convert.FromBase64String(Convert.ToString(mqmdFields[element]));
						break;
					case "MessageSequenceNumber":
						intVal = 0;
						if ((intVal = Convert.ToInt32(mqmdFields[element])) == 0)
							break;
						mqMsg.MessageSequenceNumber = intVal;
						break;
					case "MessageType": 
						intVal = 0;
						if ((intVal = Convert.ToInt32(Enum.Parse(typeof(WmqMessageType),mqmdFields[element].ToString()))) == 0)
							break;
						mqMsg.MessageType = intVal;
						break;
					case "Offset":
						intVal = 0;
						if ((intVal = Convert.ToInt32(mqmdFields[element])) == 0)
							break;
						mqMsg.Offset = intVal;
						break;
					case "OriginalLength":
						intVal = 0;
						if ((intVal = Convert.ToInt32(mqmdFields[element])) == 0)
							break;
						mqMsg.OriginalLength = intVal;
						break;
					case "Persistence":
						intVal = 0;
						if ((intVal = Convert.ToInt32(Enum.Parse(typeof(WmqPersistence),Convert.ToString(mqmdFields[element])))) == 0)
							break;
						mqMsg.Persistence = intVal;
						break;
					case "Priority":
						intVal = 0;
						if ((intVal = Convert.ToInt32(mqmdFields[element])) == 0)
							break;
						mqMsg.Priority = intVal;
						break;
					case "PutApplicationName":
						mqMsg.PutApplicationName = Convert.ToString(mqmdFields[element]);
						break;
					case "PutApplicationType":
						mqMsg.PutApplicationType = Convert.ToInt32(Enum.Parse(typeof(WmqPutApplicationType),Convert.ToString(mqmdFields[element])));
						break;
					case "PutDateTime":
						// Convert.ToDateTime reads the text with the current culture, so the
						// body's date format must match it.
						DateTime temp = Convert.ToDateTime(mqmdFields[element]);
						mqMsg.PutDateTime = temp;
						break;
					case "ReplyToQueueManagerName":
						mqMsg.ReplyToQueueManagerName = Convert.ToString(mqmdFields[element]);
						break;
					case "ReplyToQueueName":
						mqMsg.ReplyToQueueName = Convert.ToString(mqmdFields[element]);
						break;
					case "Report":
						// Report is taken as a plain integer and, unlike most numeric fields here,
						// is set even when zero.
						mqMsg.Report = Convert.ToInt32(Convert.ToString(mqmdFields[element]));
						break;
					case "UserId":
						mqMsg.UserId = Convert.ToString(mqmdFields[element]);
						break;
					case "Version":
						// Version accepts a member name or number; zero leaves the descriptor's
						// version unchanged.
						intVal = Convert.ToInt32(Enum.Parse(typeof(MQMDVersion),Convert.ToString(mqmdFields[element])));
						if (intVal != 0)
							mqMsg.Version = intVal;
						break;
				}				
			}
			if (trace_.EntryEnabled) trace_.Exit("UpdateMQMD(ref MQMessage,Hashtable)");
		}

		/// <summary>
		/// Reads the PropertyValue attribute on the enum member named by the value and returns its
		/// text, or null when the member has no such attribute.
		/// </summary>
		private string GetStringValue(Enum value)
		{
			if (trace_.EntryEnabled) trace_.Entry("GetStringValue(Enum)", new object[] { value});

			string output = null;

			// Reflection looks up the field whose name equals the member's ToString text, so the
			// value must be a named member of its enum.
			PropertyValue[] stringValues = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(PropertyValue),false) as PropertyValue[];
			if (stringValues.Length != 0)
			{
				output = stringValues[0].AttributeValue;
			}

			if (trace_.EntryEnabled) trace_.Exit("GetStringValue(Enum)", (object)output);

			return output;
		}
		/// <summary> Receive message from receive destination </summary>
		public Message Receive(TimeSpan timeout, string tempDstn, Hobj tempDstnHobj, out WmqMessageDetails msgDetails, out bool isExceptionUnRecoverable, out bool isTransactionEnlisted)
		{
			// Gets one message from the receive destination, waiting up to the timeout, and
			// converts it to a WCF message; null comes back when no message arrived or when the
			// manager closed during the wait. Failures on INPUT and REPLY managers route the
			// message to poison handling, while REQUEST managers pass the error to the caller.
			if (trace_.EntryEnabled) trace_.Entry("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", new object[] {timeout,tempDstn,tempDstnHobj,"msgDetails : out","isExceptionUnRecoverable : out","isTransactionEnlisted : out"});
			
			isExceptionUnRecoverable = false;
			isTransactionEnlisted = false;
			msgDetails = null;
			Message wcfMsg = null;

			MQMessage mqMsg = null;
			MQConnectionResource mqConnRsrc = null;
			Hobj getHobj = null;
			string destName = null;

			// check if MQ objects are already initialized
			if (!open_)
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
				if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 1);
				throw e;
			}
			// OUTPUT managers have no receive destination, so only the three roles with one may
			// receive.
			if (role_ != Role.INPUT && role_ != Role.REPLY && role_ != Role.REQUEST)
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {role_}, this, null, "WCF001003");
				if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 2);
				throw e;
			}
			// A negative timeout is rejected; zero means look once without waiting.
			if (timeout < TimeSpan.Zero) 
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.ArgumentOutOfRangeException), "INVALID_TIMEOUT_WCFCH0004", new object[] {timeout}, this);
				if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 3);
				throw e;
			}

			// A temporary receive destination needs no rcvDest_ because the caller supplies its
			// name and handle.
			if (wmqRcvConnectionResource_ == null || (isTempRcvDest_ == false && rcvDest_ == null))
			{
				Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {isTempRcvDest_, wmqRcvConnectionResource_, rcvDest_, transactional_}, this, null, "WCF014005", "Receive", "%C%");
				if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 4);
				throw e;
			}

			// Service-side roles move bad messages to poison handling; the client-side REQUEST
			// role does not.
			bool isServiceSide = (role_ == Role.INPUT || role_ == Role.REPLY);

			try
			{
				// For a temporary destination the caller's handle from CreateTemporaryDestination
				// is used; otherwise the handle opened with the endpoint selector.
				if (isTempRcvDest_)
				{
					mqConnRsrc = wmqRcvConnectionResource_;
					getHobj = tempDstnHobj;
					destName = tempDstn;
				}
				else 
				{
					mqConnRsrc = wmqRcvConnectionResource_;
					getHobj = msgRcvHobj_;
					destName = rcvDest_;
				}

				// Held across the get, so a long wait blocks other MQ calls on this connection
				// until it returns.
				lock (mqConnRsrc.ConnectionLock)
				{
					try
					{
						MQGetMessageOptions gmo = new MQGetMessageOptions();
						// Without the wait option the get returns at once, which is how a zero
						// timeout performs a single poll.
						if (timeout != TimeSpan.Zero)
						{
							gmo.Options = MQC.MQGMO_WAIT;
							// Example: 5 seconds gives a wait of 5000 ms; a span beyond
							// int.MaxValue milliseconds, such as TimeSpan.MaxValue, waits without
							// limit.
							gmo.WaitInterval = (timeout.TotalMilliseconds <= int.MaxValue && timeout.TotalMilliseconds >= 0) ? (int)timeout.TotalMilliseconds : MQC.MQWI_UNLIMITED;
						}

						// Under syncpoint the get stays part of the unit of work until Commit or
						// Rollback, so a rolled-back message returns to the destination with its
						// backout count raised.
						if (transactional_)
						{
							gmo.Options |= MQC.MQGMO_SYNCPOINT;
						}
						else
						{
							gmo.Options |= MQC.MQGMO_NO_SYNCPOINT;
						}

						mqMsg = new MQMessage();
						// Properties are kept in the message handle so GetStringProperty and
						// GetPropertyNames can read them after the get.
						gmo.Options += MQC.MQGMO_PROPERTIES_IN_HANDLE;
						mqConnRsrc.WcfNmqi.GetMessage(getHobj, gmo, ref mqMsg);
					}
					catch(NmqiException ne)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (Exception)ne,1);
							
						// No message within the wait, or a cancelled wait, is not an error; the
						// empty message falls through with zero length and the method returns
						// null.
						if (ne.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE || ne.ReasonCode == MQC.MQRC_XWAIT_CANCELED)
						{
								if (trace_.DebugEnabled) trace_.Debug("Ignoring Exception:" + ne,new object[] {});
						}
						else
						{
							isExceptionUnRecoverable = true;
							if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (Exception)ne,5);
							throw ne;
						}
					}
					catch(MQException mqe)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (Exception)mqe, 2);

						// The same two reason codes are ignored when they arrive as an
						// MQException; every other code is flagged unrecoverable and rethrown.
						if (mqe.Reason == MQC.MQRC_NO_MSG_AVAILABLE || mqe.Reason == MQC.MQRC_XWAIT_CANCELED)
						{
								if (trace_.DebugEnabled) trace_.Debug("Ignoring Exception:" + mqe,new object[] {});
						}
						else
						{
							isExceptionUnRecoverable = true;
							if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (Exception)mqe,6);
							throw mqe;
						}
					}
					catch(Exception ex)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", ex, 3);
						if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", ex, 7);
						throw ex;
					}
					
					// Only a message with content is processed; a transactional get that returned
					// one tells the caller a transaction is now open.
					if (mqMsg.MessageLength > 0)
					{
						if (transactional_)
						{
							isTransactionEnlisted = true;
						}
						try
						{
							// poison message handling
							if (mqMsg.BackoutCount >= rcvBackoutThreshHold && rcvBackoutThreshHold > 0)
							{
								// When the backout count reaches the destination's threshold, this
								// exception sends the message to the catch below, which treats it
								// as poison on the service side.
								Exception e = new Exception("Backout thresh hold reached. Hence throwing exception so that it can be treated as poison message");
								if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 8);
								throw e;
							}

							msgDetails = new WmqMessageDetails(mqMsg, destName);
							// A REQUEST manager checks that the reply belongs to this endpoint
							// before converting it.
							if (role_ == Role.REQUEST)
							{	
								WmqMessageEncoder.ValidateWmqReplyMessage(mqMsg, endpointUri_);
							}

							// Retrieve the MQ Message Props
							string soapAction=null;
							string epurl=null;
							
							if(mqMsg != null)
							{
								try
								{
									soapAction = mqMsg.GetStringProperty("soapAction");
									epurl = mqMsg.GetStringProperty("endpointURL");
								}
								catch(MQException)
								{
									throw;
								}
							}

							// The payload type was written by Send; messages from other senders
							// that lack it end up in the non-WCF branch or the catch below.
							int payloadType = mqMsg.GetIntProperty("MSG_PAYLOAD_TYPE");
							MessageProperty[] msgPropertyArray = null;
							// Custom properties are gathered before reading the body so they can
							// be attached to whichever message kind is built.
							SetRFH2PropertiesForWmqMsg(mqMsg, ref msgPropertyArray);

							// XML payloads are parsed into a document whose root element becomes
							// the message body; string payloads are read as text and byte payloads
							// as raw bytes.
							if (payloadType == (int)PayloadType.XML)
							{
								string msg = mqMsg.ReadString(mqMsg.MessageLength);
								XmlDocument xmlDoc = new XmlDocument();
								xmlDoc.LoadXml(msg);

								WmqXmlMessage msgbuflocal = new WmqXmlMessage(xmlDoc.DocumentElement);
								msgbuflocal.md = mqMsg.MQMD;

								if (msgPropertyArray != null)
									msgbuflocal.RFH2MessageProperties = msgPropertyArray;

								MapMqMsgMQMDtoWmqMsgMQMD(mqMsg.MQMD, msgbuflocal);

								wcfMsg = WmqMessageEncoder.ConvertToWCFMessage(msgbuflocal, encoder_, bufferManager_, soapAction, epurl);
							}
							else if (payloadType == (int)PayloadType.String)
							{
								WmqStringMessage msgbuflocal = new WmqStringMessage(mqMsg.ReadString(mqMsg.MessageLength));
								msgbuflocal.md = mqMsg.MQMD;
								
								if (msgPropertyArray != null)
									msgbuflocal.RFH2MessageProperties = msgPropertyArray;

								MapMqMsgMQMDtoWmqMsgMQMD(mqMsg.MQMD, msgbuflocal);
										
								wcfMsg = WmqMessageEncoder.ConvertToWCFMessage(msgbuflocal, encoder_, bufferManager_, soapAction, epurl);

							}
							else if(payloadType == (int)PayloadType.Byte)
							{
								WmqBytesMessage msgbuflocal = new WmqBytesMessage(mqMsg.ReadBytes(mqMsg.MessageLength));
								msgbuflocal.md = mqMsg.MQMD;

								if (msgPropertyArray != null)
									msgbuflocal.RFH2MessageProperties = msgPropertyArray;

								MapMqMsgMQMDtoWmqMsgMQMD(mqMsg.MQMD, msgbuflocal);

								wcfMsg = WmqMessageEncoder.ConvertToWCFMessage(msgbuflocal, encoder_, bufferManager_, soapAction, epurl);

							}
							else // non WCF message
							{
								Hobj putHobj = null;
								try
								{
									// A message whose payload type matches none of the three kinds
									// is treated as non-WCF: it is put back, then also passed to
									// poison handling, and the call always ends with an exception.
									int openOptions = MQC.MQOO_OUTPUT | MQC.MQOO_INPUT_AS_Q_DEF;
									int objectType = wmqUri_.DestinationType == WmqUri.DestinationType_.Queue ? MQC.MQOT_Q : MQC.MQOT_TOPIC;
									putHobj = mqConnRsrc.WcfNmqi.AccessQueue(rcvDest_, objectType, 0, openOptions, null, null);


									MQPutMessageOptions pmo = new MQPutMessageOptions();
									mqConnRsrc.WcfNmqi.PutMessage(msgSendHobj_, mqMsg, pmo);

								}
								catch (MQException ex)
								{
									if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (Exception)ex);
									if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (Exception)ex);
									throw ex;
								}
								catch (Exception ex)
								{
									if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", ex);
									if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", ex);
									throw ex;
								}
								finally
								{
									if (mqConnRsrc != null && putHobj != null)
										mqConnRsrc.WcfNmqi.MQClose(putHobj, MQC.MQCO_NONE);
								}

								// A null return means the poison handling succeeded, yet a
								// CommunicationException is still thrown so the caller does not
								// process this message.
								Exception poisonException = WmqConnectionManager.HandlePoisonMessage(mqConnRsrc, wmqUri_.QueueManager, rcvDest_, wmqUri_.DestinationType, mqMsg, MQC.MQFB_NONE, transactional_);
								if (poisonException != null)
								{
									isExceptionUnRecoverable = true;
									if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", poisonException, 9);
									throw poisonException;
								}
								else
								{
									Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "POISON_MESSAGE_WCFCH0320", new object[] { this.endpointUri_, mqMsg.MessageId }, this);
									if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 10);

									throw e;
								}
							}
						}
						catch (Exception ex)
						{
							if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", ex, 4);

							// On the service side any processing failure, including the threshold
							// exception above, moves the message to poison handling; a REQUEST
							// manager rethrows the original error.
							if (isServiceSide)
							{
								Exception poisonException = WmqConnectionManager.HandlePoisonMessage(mqConnRsrc, wmqUri_.QueueManager, rcvDest_, wmqUri_.DestinationType, mqMsg, MQC.MQFB_NONE, transactional_);
								if (poisonException != null)
								{
									isExceptionUnRecoverable = true;
									if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", poisonException, 9);
									throw poisonException;
								}
								else
								{
									Exception e = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "POISON_MESSAGE_WCFCH0320", new object[] { this.endpointUri_, mqMsg.MessageId }, this, ex);
									if (trace_.EntryEnabled) trace_.throwBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", e, 10);
									throw e;
								}
							}
							else
								throw;
						}
					}
				}
			}
			catch(Exception ex)
			{
				if (trace_.EntryEnabled) trace_.catchBlock("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)",(Exception)ex, 5);
					
				// Errors raised after Close are swallowed so a receive loop ending at shutdown
				// sees null instead of an exception.
				if (open_)
					throw;
				else
				{
					if (trace_.DebugEnabled) trace_.Debug("Exception ignored as closing",new object[]{ex});
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("Receive(TimeSpan,String,Hobj,out WmqMessageDetails,out bool,out bool)", (object)wcfMsg);
			
			return wcfMsg;
		}

		/// <summary>
		/// Builds MessageProperty entries for every user property on the message, leaving out the
		/// three internal properties Send writes; the array stays untouched, normally null, when
		/// there are none.
		/// </summary>
		private void SetRFH2PropertiesForWmqMsg(MQMessage mqMsg, ref MessageProperty[] msgPropertyArray)
		{

			if (trace_.EntryEnabled) trace_.Entry("SetRFH2PropertiesForWmqMsg(MQMessage,ref MessageProperty [ ])", new object[] { mqMsg, msgPropertyArray});

			// The "%" pattern asks MQ for all property names on the message.
			IEnumerator enumerator = mqMsg.GetPropertyNames("%");
			ArrayList msgPropList = new ArrayList();

			while (enumerator.MoveNext())
			{
				if (enumerator.Current.ToString() != "endpointURL" && enumerator.Current.ToString() != "soapAction" && enumerator.Current.ToString() != "MSG_PAYLOAD_TYPE")
				{
					MessageProperty messageProperty = new MessageProperty();
					messageProperty.Name = enumerator.Current.ToString();
					messageProperty.Value = mqMsg.GetObjectProperty(enumerator.Current.ToString());
						
					// The property's runtime type name picks its ValueType; "System.Int32" splits
					// to "Int32", renamed "Int" to match the enum, while "System.String" gives
					// "String".
					String[] TypeOfObject = messageProperty.Value.GetType().ToString().Split('.');
					
					if (TypeOfObject[1] == "Int32")
						TypeOfObject[1] = "Int";

					messageProperty.ValueType = (ValueType)Enum.Parse(typeof(ValueType), TypeOfObject[1]);

					msgPropList.Add(messageProperty);
				}
			}
			// Copying into a typed array happens only when something was found, so callers test
			// for null before assigning.
			if (msgPropList.Count > 0)
			{
				msgPropertyArray = new MessageProperty[msgPropList.Count];
				for (int index = 0; index < msgPropList.Count; index++)
				{
					msgPropertyArray[index] = (MessageProperty)msgPropList[index];
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("SetRFH2PropertiesForWmqMsg(MQMessage,ref MessageProperty [ ])");
		}

		/// <summary>
		/// Copies the received descriptor into the WmqMessage fields that the encoder exposes; byte
		/// arrays holding names and tokens are read as ASCII text, and numeric fields become the
		/// matching enums.
		/// </summary>
		private void MapMqMsgMQMDtoWmqMsgMQMD(MQMessageDescriptor mqmdFields, WmqMessage wmqMsg)
		{
			if (trace_.EntryEnabled) trace_.Entry("MapMqMsgMQMDtoWmqMsgMQMD(MQMessageDescriptor,WmqMessage)", new object[] { mqmdFields, wmqMsg});
			
			wmqMsg.AccountingToken = Encoding.ASCII.GetString(mqmdFields.AccountingToken);
			wmqMsg.ApplicationIdData = Encoding.ASCII.GetString(mqmdFields.ApplIdentityData);
			wmqMsg.ApplicationOriginData = Encoding.ASCII.GetString(mqmdFields.ApplOriginData);
			wmqMsg.CharacterSet = mqmdFields.CodedCharacterSetId;
			wmqMsg.CorrelationId = mqmdFields.CorrelId;
			// Enum.Parse of the number's text yields the named member when one exists, otherwise
			// an enum value holding that number.
			wmqMsg.Encoding = (WmqEncoding)Enum.Parse(typeof (WmqEncoding), mqmdFields.Encoding.ToString());
			wmqMsg.Expiry = mqmdFields.Expiry;
			wmqMsg.Feedback = (WmqFeedback)Enum.Parse(typeof(WmqFeedback),mqmdFields.Feedback.ToString());
			// The format is matched back to a WmqMessageFormat member by its attribute text rather
			// than parsed by name.
			wmqMsg.Format = GetValue(Encoding.ASCII.GetString(mqmdFields.Format),typeof(WmqMessageFormat));
			wmqMsg.GroupId = mqmdFields.GroupID;
			wmqMsg.MessageFlags = (WmqMessageFlags)Enum.Parse(typeof(WmqMessageFlags),mqmdFields.MsgFlags.ToString());
			wmqMsg.MessageId = mqmdFields.MsgId;
			wmqMsg.MessageSequenceNumber = mqmdFields.MsgSequenceNumber;
			wmqMsg.MessageType = (WmqMessageType)Enum.Parse(typeof(WmqMessageType),mqmdFields.MsgType.ToString());
			wmqMsg.Offset = mqmdFields.Offset;
			wmqMsg.OriginalLength = mqmdFields.OriginalLength;
			wmqMsg.Persistence = (WmqPersistence)Enum.Parse(typeof(WmqPersistence),mqmdFields.Persistence.ToString());
			wmqMsg.Priority = mqmdFields.Priority;
			wmqMsg.PutApplicationName = Encoding.ASCII.GetString(mqmdFields.PutApplName);
			wmqMsg.PutApplicationType = (WmqPutApplicationType)Enum.Parse(typeof(WmqPutApplicationType),mqmdFields.PutApplType.ToString());
			wmqMsg.ReplyToQueueManagerName = Encoding.ASCII.GetString(mqmdFields.ReplyToQueueMgr);		
			wmqMsg.ReplyToQueueName = Encoding.ASCII.GetString(mqmdFields.ReplyToQueue);			
			wmqMsg.Report = mqmdFields.Report;			
			wmqMsg.UserId = Encoding.ASCII.GetString(mqmdFields.UserID);			
			wmqMsg.Version = (MQMDVersion)Enum.Parse(typeof(MQMDVersion),mqmdFields.Version.ToString());
			if (trace_.EntryEnabled) trace_.Exit("MapMqMsgMQMDtoWmqMsgMQMD(MQMessageDescriptor,WmqMessage)");
		}

		/// <summary>
		/// Reverse of GetStringValue: finds the member whose PropertyValue text, trimmed, equals
		/// the given text, trimmed, so a blank-padded descriptor field still matches; with no match
		/// it returns MQFMT_NONE.
		/// </summary>
		private WmqMessageFormat GetValue(String value , System.Type enumType )
		{
			if (trace_.EntryEnabled) trace_.Entry("GetValue(String,Type)", new object[] { value, enumType});
			
			Array enums = Enum.GetValues(enumType);
			// Members are tested in declaration order, so the first member with matching text
			// wins.
			foreach (WmqMessageFormat _enum in enums)
			{
				if (GetStringValue(_enum).Trim() == value.Trim())
				{
					if (trace_.EntryEnabled) trace_.Exit("GetValue(String,Type)",_enum,1);
					return _enum;
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("GetValue(String,Type)",WmqMessageFormat.MQFMT_NONE,2);
			return WmqMessageFormat.MQFMT_NONE;
		}

		/// <summary> Commit the transaction.</summary>
		public void Commit()
		{
			// Commits the unit of work on each connection this manager holds; on a
			// non-transactional manager it only traces.
			if (trace_.EntryEnabled) trace_.Entry("Commit()");

			// thisLock_ is taken before each ConnectionLock, the same order Open, Close and the
			// temporary destination methods use.
			lock (thisLock_)
			{
				if (!open_) 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("Commit()", e);				
					throw e;
				}

				if (transactional_)
				{
					// A shared resource is committed once, since the send and receive fields point
					// at the same connection.
					if (isSharedSendRcvSessionResource_)
					{
						lock(wmqRcvConnectionResource_.ConnectionLock)
						{
							wmqRcvConnectionResource_.WcfNmqi.Commit();
						}
					}
					else
					{
						// With separate connections each is committed in turn, receive first; a
						// failure on the first leaves the second uncommitted.
						if (wmqRcvConnectionResource_ != null)
						{
							lock(wmqRcvConnectionResource_.ConnectionLock)
							{
								wmqRcvConnectionResource_.WcfNmqi.Commit();
							}
						}
						
						if (wmqSendConnectionResource_ != null)
						{
							lock(wmqSendConnectionResource_.ConnectionLock)
							{
								wmqSendConnectionResource_.WcfNmqi.Commit();
							}
						}
					}
				}
				else if (trace_.DebugEnabled) trace_.Debug("Commit called on non-transactional session", null);
			}

			if (trace_.EntryEnabled) trace_.Exit("Commit()");			
		}

		/// <summary> Rollback the transaction.</summary>
		public void Rollback()
		{
			if (trace_.EntryEnabled) trace_.Entry("Rollback()");

			// Backs out the unit of work on each held connection, so syncpoint gets return to
			// their destination and syncpoint puts are discarded.
			lock (thisLock_)
			{
				if (!open_) 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"NOT_OPEN"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("Rollback()", e);				
					throw e;
				}

				if (transactional_)
				{
					// As in Commit, a shared resource is backed out once.
					if (isSharedSendRcvSessionResource_)
					{
						lock(wmqRcvConnectionResource_.ConnectionLock)
						{
							wmqRcvConnectionResource_.WcfNmqi.MQBack();
						}
					}
					else
					{
						if (wmqRcvConnectionResource_ != null)
						{
							lock(wmqRcvConnectionResource_.ConnectionLock)
							{
								wmqRcvConnectionResource_.WcfNmqi.MQBack();
							}
						} 

						if (wmqSendConnectionResource_ != null)
						{
							lock(wmqSendConnectionResource_.ConnectionLock)
							{
								wmqSendConnectionResource_.WcfNmqi.MQBack();
							}
						}
					}
				}
				else if (trace_.DebugEnabled) trace_.Debug("Rollback called on non-transactional session");
			}

			if (trace_.EntryEnabled) trace_.Exit("Rollback()");
		}

		#region ICloneable Members

		/// <summary>
		/// Makes a new manager with the same settings and, when this one is open, opens the copy
		/// too; the copy counts its own references, so closing one does not close the other.
		/// </summary>
		public object Clone()
		{
			if (trace_.EntryEnabled) trace_.Entry("Clone()");
			
			WmqConnectionManager cloneObj = null;

			lock (thisLock_)
			{
				// Only a closed manager is refused; cloning one that was never opened gives an
				// unopened copy.
				if (closed_) 
				{
					Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {"CLOSED"}, this);
					if (trace_.EntryEnabled) trace_.throwBlock("Clone()", e);				
					throw e;
				}

				// create a copy of myself
				cloneObj = new WmqConnectionManager(role_, wmqUri_, wmqBindingElement_, encoder_, bufferManager_, transactional_, selector_, endpointUri_, remoteAddress_);	
	
				if (open_)
				{	
					// if I am open, then check which of my connections I can pass down
					MQConnectionResource mqConn = null;
					if (wmqSendConnectionResource_ != null)
					{
						mqConn = wmqSendConnectionResource_;
					}
					else if (wmqRcvConnectionResource_ != null)
					{
						mqConn = wmqRcvConnectionResource_;
					}

					// pass my existing connection to the cloned object
					cloneObj.OpenInternal(mqConn);
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("Clone()",(object)cloneObj);

			return cloneObj;
		}

		#endregion

		/// <summary> A private method to open MQ objects (Qmgr, SendQ, ReceiveQ) </summary>
		private void OpenInternal(MQConnectionResource mqConnRes)
		{
			if (trace_.EntryEnabled) trace_.Entry("OpenInternal(MQConnectionResource)", new object[] { mqConnRes});

			// open internal objects based on use case
			InitialiseWmqResources(mqConnRes);

			// Set only after every resource opened, because InitialiseWmqResources throws on
			// failure and the manager then stays unopened.
			open_ = true;

			if (trace_.EntryEnabled) trace_.Exit("OpenInternal(MQConnectionResource)");
		}

		/// <summary>
		/// Opens the connections the role needs, then the send handle and the receive handle with
		/// its endpoint selector; any failure releases what was taken and resets the connection
		/// fields before rethrowing.
		/// </summary>
		private void InitialiseWmqResources(MQConnectionResource mqConnRes)
		{
			if (trace_.EntryEnabled) trace_.Entry("InitialiseWmqResources(MQConnectionResource)", new object[] { mqConnRes});

			// Reset so a failed earlier open does not leave the shared flag set.
			isSharedSendRcvSessionResource_ = false;

			try
			{
				// OUTPUT gets only a send connection, REQUEST a send and a receive connection,
				// INPUT only a receive connection, and REPLY either a shared one or two.
				if (role_ == Role.OUTPUT)
				{
					wmqSendConnectionResource_ = GetNewWmqConnectionResource(mqConnRes);
					wmqRcvConnectionResource_ = null;
				}
				else if (role_ == Role.REQUEST)
				{
					wmqSendConnectionResource_ = GetNewWmqConnectionResource(mqConnRes);
					wmqRcvConnectionResource_ = GetNewWmqConnectionResource(wmqSendConnectionResource_);
				}
				else if (role_ == Role.INPUT)
				{
					wmqSendConnectionResource_ = null;
					wmqRcvConnectionResource_ = GetNewWmqConnectionResource(mqConnRes);
				}
				else if (role_ == Role.REPLY)
				{
					wmqSendConnectionResource_ = GetNewWmqConnectionResource(mqConnRes);
					// A transactional REPLY shares one connection so the get and the reply put sit
					// in one unit of work; the extra reference lets Close release it once per
					// field.
					if (transactional_) // ServerChannel
					{
						wmqSendConnectionResource_.AddReference();// one for send and one for receive
						wmqRcvConnectionResource_ = wmqSendConnectionResource_;
						isSharedSendRcvSessionResource_ = true;
					}
					else
					{
						// set up connection for recieveing messages
						wmqRcvConnectionResource_ = GetNewWmqConnectionResource(wmqSendConnectionResource_);// use the existing send connection as the pipe to create the receive connection
					}
				}

				// The send handle is opened at open time only for a known, non-empty send
				// destination; Send reopens it later for other targets.
				if (!String.IsNullOrEmpty(sendDest_)) 
				{
					int openOptions = MQC.MQOO_OUTPUT + MQC.MQOO_FAIL_IF_QUIESCING;
					int objectType = wmqUri_.DestinationType == WmqUri.DestinationType_.Queue? MQC.MQOT_Q : MQC.MQOT_TOPIC;
					msgSendHobj_ = wmqSendConnectionResource_.WcfNmqi.AccessQueue(sendDest_,
																  objectType,
																  0,
																  openOptions,
																  null,
																  null);
				}
				// Roles without a receive destination skip this whole block.
				if (rcvDest_ != null)
				{
					try
					{
						int nmqiOpenOptions = MQC.MQOO_INPUT_SHARED | MQC.MQOO_OUTPUT | MQC.MQOO_INQUIRE | MQC.MQOO_FAIL_IF_QUIESCING;
						MQObjectDescriptor cmqod = new MQObjectDescriptor();
						cmqod.Version = 4;
						cmqod.ObjectType = wmqUri_.DestinationType == WmqUri.DestinationType_.Queue? MQC.MQOT_Q : MQC.MQOT_TOPIC;

						if (cmqod.ObjectType == MQC.MQOT_Q)
							cmqod.ObjectName = rcvDest_;
						else
							cmqod.ObjectString.VSString = rcvDest_;

						// Single quotes in the endpoint URI are doubled so it fits inside the
						// quoted selector literal; for example a'b becomes 'a''b'.
						string selectorEndpoint = endpointUri_ == null ? null : endpointUri_.Replace("'", "''");
						// For INPUT and REQUEST the user selector is combined with the endpoint
						// filter, as in endpointURL = 'x' AND priority > 5; in every other case,
						// including a user selector on a REPLY manager, only the endpoint filter
						// is used.
						if (selector_ != null && (role_ == Role.INPUT || role_ == Role.REQUEST))
						{
							selector_ = "endpointURL = '" + selectorEndpoint + "' AND " + selector_;
							cmqod.SelectionString.VSString = selector_.Trim();
						}
						else // otherwise just check to see if it's for that endpoint
						{
							selector_ = "endpointURL = '" + selectorEndpoint + "'";
							cmqod.SelectionString.VSString = selector_.Trim();
						}

						// The receive handle only sees messages whose endpointURL property matches
						// this endpoint, so several endpoints can share one destination.
						msgRcvHobj_ = wmqRcvConnectionResource_.WcfNmqi.AccessQueue(ref cmqod,
													   nmqiOpenOptions);

						// The backout threshold is read for the service-side roles only, which
						// leaves the poison check in Receive inactive for REQUEST.
						if (this.role_ == Role.REPLY || this.role_ == Role.INPUT)
						{
							WmqPoisonMsg.DestinationAttrs rcvdObjAttrs = new WmqPoisonMsg.DestinationAttrs(
																		wmqRcvConnectionResource_, this.wmqUri_.QueueManager,
																		this.rcvDest_, this.wmqUri_.DestinationType == WmqUri.DestinationType_.Queue, 0);
							rcvBackoutThreshHold = rcvdObjAttrs.BOThresh;
						}

						// A REQUEST whose reply destination opened under a different name, as
						// opening a model queue does, marks its receive side as temporary; the
						// generated destination is deleted at once and CreateTemporaryDestination
						// makes the ones actually used.
						if (role_ == Role.REQUEST && rcvDest_ != null && !rcvDest_.Equals(cmqod.ObjectName.Trim()))
						{
							if (transactional_)
							{
								Exception e = WcfMQExceptionHelper.Create(typeof(System.InvalidOperationException), "CANNOT_USE_OBJ_WCFCH0003", new object[] {transactional_}, this, null, "WCF014006", "InitialiseWmqResource", "%C%");
								if (trace_.EntryEnabled) trace_.throwBlock("InitialiseWmqResources(MQConnectionResource)", e, 1);
								throw e;
							}

							// Temporary reply destinations cannot take part in a transaction,
							// which the check just above enforces.
							isTempRcvDest_ = true;
							int closeOptions = MQC.MQCO_DELETE_PURGE;

							wmqRcvConnectionResource_.WcfNmqi.MQClose(msgRcvHobj_, closeOptions);
						}
					} 
					catch (MQException mqe)
					{
						if (trace_.EntryEnabled) trace_.catchBlock("InitialiseWmqResources(MQConnectionResource)", (Exception)mqe, 1);
						throw;
					}
				}
			}
			catch(Exception)
			{
				// remove reference
				if (wmqSendConnectionResource_ != null)
				{
					// References are dropped without throwing so the original failure is the one
					// the caller sees.
					wmqSendConnectionResource_.RemoveReference(false);
				}
				if (wmqRcvConnectionResource_ != null)
				{
					wmqRcvConnectionResource_.RemoveReference(false);
				}
						
				// Clearing these fields leaves the manager as it was before the open, ready for
				// another attempt.
				isTempRcvDest_ = false;
				isSharedSendRcvSessionResource_ = false;
				wmqSendConnectionResource_ = null;
				wmqRcvConnectionResource_ = null;

				throw;
			}

			if (trace_.EntryEnabled) trace_.Exit("InitialiseWmqResources(MQConnectionResource)");
		}

		/// <summary> This method sets the queue name to Uri's destination property incase of Queue type of Uri. 
		/// And in case of Topic Uri, it builds an object name in the correct format.</summary>
		private void PrepareDestinations()
		{
			// Fills in sendDest_ and rcvDest_ from the URI by role: OUTPUT sends to the
			// destination; REQUEST sends to the destination and receives from the reply
			// destination; INPUT receives from the destination; REPLY receives from the
			// destination and sends to the reply destination.
			if (trace_.EntryEnabled) trace_.Entry("PrepareDestinations()");

			sendDest_ = null;
			rcvDest_ = null;

			// Both names start null so a role without a destination leaves that side empty.
			if (role_ == Role.OUTPUT || role_ == Role.REQUEST) 
			{
				sendDest_ = wmqUri_.Destination;
				sendMqmd_ = wmqUri_.UriParsedMQMD;
			}

			if (role_ == Role.REQUEST)
			{
				rcvDest_ = wmqUri_.ReplyDestination;
			}
			else if (role_ == Role.INPUT || role_ == Role.REPLY)
			{
				rcvDest_ = wmqUri_.Destination;
				rcvMqmd_ = wmqUri_.UriParsedMQMD;
				
				if (role_ == Role.REPLY)
				{
					sendDest_ = wmqUri_.ReplyDestination;
				}
			}
			if (trace_.EntryEnabled) trace_.Exit("PrepareDestinations()");
		}

		/// <summary> New connection object</summary>
		private MQConnectionResource GetNewWmqConnectionResource(MQConnectionResource mqConnRes)
		{
			// Builds a new connection resource from the URI settings; when the binding element
			// names a client connection mode, the URI's transport property and connection mode are
			// first set to match.
			if (trace_.EntryEnabled) trace_.Entry("GetNewWmqConnectionResource(MQConnectionResource)", new object[] { mqConnRes});
			
			MQConnectionResource result = null;

			// Get the client connection mode from the binding element which is to determine whether to
			// set the transport or use the default "MQSeries Client" mode
			if ( wmqBindingElement_ != null )
			{
				// An empty or null mode keeps whatever transport the URI already carried.
				if (wmqBindingElement_.ClientConnectionMode != null && wmqBindingElement_.ClientConnectionMode != "")
				{
					// Removing first leaves one transport entry; a mode text matching none of the
					// four names removes the setting and leaves the connection mode as it was.
					wmqUri_.ConnectionProperties.Remove("transport");
				
					if (wmqBindingElement_.ClientConnectionMode == "MQSeries Managed Client")
					{
						wmqUri_.ConnectionProperties.Add("transport", "MQSeries Managed Client");
						wmqUri_.ConnectionMode = WmqUri.ConnectionMode_.ManagedClient;
					}
					else if (wmqBindingElement_.ClientConnectionMode == "MQSeries XA Client")
					{
						wmqUri_.ConnectionProperties.Add("transport", "MQSeries XA Client");
						wmqUri_.ConnectionMode = WmqUri.ConnectionMode_.XaClient;
					}
					else if (wmqBindingElement_.ClientConnectionMode == "MQSeries Client")
					{
						wmqUri_.ConnectionProperties.Add("transport", "MQSeries Client");
						wmqUri_.ConnectionMode = WmqUri.ConnectionMode_.Client;
					}
					else if (wmqBindingElement_.ClientConnectionMode == "MQSeries Bindings")
					{
						wmqUri_.ConnectionProperties.Add("transport", "MQSeries Bindings");
						wmqUri_.ConnectionMode = WmqUri.ConnectionMode_.Server;
					}

					// All three branches build the resource from the same URI fields; they differ
					// only in whether the transport setting was rewritten first.
					result = new MQConnectionResource(wmqUri_.QueueManager, wmqUri_.ConnectionMode,
													 wmqUri_.ClientConnectionTechnique, wmqUri_.ConnectionName,
													 wmqUri_.ChannelName, wmqUri_.ChannelTableName,
													 wmqUri_.ChannelTableLib, wmqUri_.ConnectionProperties, endpointUri_);
				}
				else
				{
					result = new MQConnectionResource(wmqUri_.QueueManager, wmqUri_.ConnectionMode,
													 wmqUri_.ClientConnectionTechnique, wmqUri_.ConnectionName,
													 wmqUri_.ChannelName, wmqUri_.ChannelTableName,
													 wmqUri_.ChannelTableLib, wmqUri_.ConnectionProperties, endpointUri_);
				}
			}
			else
			{
				result = new MQConnectionResource(wmqUri_.QueueManager, wmqUri_.ConnectionMode,
												 wmqUri_.ClientConnectionTechnique, wmqUri_.ConnectionName,
												 wmqUri_.ChannelName, wmqUri_.ChannelTableName,
												 wmqUri_.ChannelTableLib, wmqUri_.ConnectionProperties, endpointUri_);
			}
			if (trace_.EntryEnabled) trace_.Exit("GetNewWmqConnectionResource(MQConnectionResource)", (object)result);
			
			return result;
		}

		/// <summary> This method sends a poison messages to default poison channel. </summary>
		internal static Exception HandlePoisonMessage(MQConnectionResource mqConnRsrc, string qmgrName,
			string receiveDstn,WmqUri.DestinationType_ dstType, MQMessage msg, int defaultReason, bool transactional)
		{
			// Sends the message to the poison destination for receiveDstn and returns null on
			// success; a failure comes back as an exception for the caller to throw, worded by
			// whether the transaction can back the message out.
			Exception returnEx = null;
			// With no receive destination or no message there is nothing to route, and null is
			// returned.
			if (receiveDstn != null && msg != null)
			{
				try
				{
					WmqPoisonMsg poisonMsg = new WmqPoisonMsg(mqConnRsrc, dstType);
					poisonMsg.SendPoisonMessage(msg, qmgrName, receiveDstn);
				}
				catch (Exception e)
				{
					// Transactional and non-transactional failures get different message keys so
					// the caller's error text shows whether the message was kept or discarded.
					if (transactional)
						returnEx = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException),
														   "POISON_MSG_ERROR_WCFCH0316",
															new object[] { msg.MessageId }, null, e);
					else
						returnEx = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException),
														   "POISON_MSG_ERROR_DISCARD_WCFCH0315",
															new object[] { msg.MessageId }, null, e);
				}
			}
			return returnEx;
		}

		/// <summary> This method sends a poison replies to default poison channel.</summary>
		internal static Exception HandlePoisonReplyMessage(MQConnectionResource mqConnRsrc, string qmgrName,
			string requestDest, string replyDest, MQMessage msg, bool transactional, WmqUri.DestinationType_ dstType, int defaultReason)
		{
			// Like HandlePoisonMessage but for a reply that could not be put; it routes the
			// message by the request destination, and on failure the exception names the
			// correlation id and the reply destination.
			Exception returnEx = null;
			if (requestDest != null && msg != null)
			{
				try
				{
					WmqPoisonMsg poisonMsg = new WmqPoisonMsg(mqConnRsrc, dstType);
					poisonMsg.SendPoisonMessage(msg, qmgrName, requestDest);
				}
				catch (Exception e)
				{
					// A null reply destination appears as "<null>" in the error text instead of an
					// empty value.
					string replyDestination = replyDest == null ? "<null>" : replyDest.ToString();
					if (transactional)
						returnEx = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException),
														   "POISON_REPLY_MSG_ERROR_WCFCH0323",
															new object[] { msg.CorrelationId, replyDestination }, null, e);
					else
						returnEx = WcfMQExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException),
														   "POISON_REPLY_MSG_ERROR_DISCARD_WCFCH0322",
															new object[] { msg.CorrelationId, replyDestination }, null, e);
				}
			}
			return returnEx;
		}

		/// <summary> The role the connection manager plays on its channel </summary>
		public enum Role : int
		{
			/// <summary>
			/// Values are spaced by five; the code compares roles only by name, never by number.
			/// </summary>
			INPUT = 0,
			OUTPUT = 5,
			REQUEST = 10,
			REPLY = 15,
		}
	}
}
