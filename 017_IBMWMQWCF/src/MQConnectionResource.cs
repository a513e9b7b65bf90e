/*
 * Wraps one queue manager connection, made through WcfNmqiBridge, in a reference count so several
 * users can share it. The constructor chooses whether to use a channel table, connects, and starts
 * the count at 1. AddReference and RemoveReference adjust the count under thisLock_, and the
 * decrement that reaches zero disconnects the bridge. Once the count is zero the resource cannot
 * be revived. The properties hand out the bridge, environment, handle and a separate connection
 * lock for callers to use.
 */
using System;
using System.Security.Cryptography;
using System.Security;
using IBM.WMQ.Nmqi;
using System.Collections;
using System.ServiceModel;
using System.Threading;

namespace IBM.WMQ.WCF
{
   internal class MQConnectionResource
   {
      public const String sccsid =
                      "@(#) MQMBID sn=p944-L251003 su=5a6d9bbecd43549d3b1be8d12c2bdf86e288a3d6 pn=wcf/code/wcfNmqi/WMQWCFChannel/wmq/WmqConnectionResource.cs";

      // Number of objects that use this connection to WMQ.
      private Int32 refCount_ = 0;
      /// <summary>
      /// The same bridge makes the connection in CreateConnection and ends it in RemoveReference,
      /// so it must not be replaced while references exist.
      /// </summary>
      private WcfNmqiBridge wcfNmqi;
      private NmqiEnvironment nmqiEnvironment;
      /// <summary>
      /// Holds the handle returned by the bridge's Connect.
      /// </summary>
      private Hconn connectedHcon;
      // Lock for thread safety while manipulating the ReferenceCount.
      private Object thisLock_ = new Object();
      // Lock for thread safety while using the nmqi Connection
      // Used for locking the entire put and get operation so as to maintain the transactionality of the get/put
      private Object connectionLock = new Object();

      protected String objectId = String.Empty;

      private static readonly TraceHelper trace_ = new TraceHelper(typeof(MQConnectionResource));

      internal MQConnectionResource(String qmgrName,
                          WmqUri.ConnectionMode_ connectionMode, WmqUri.ClientConnectionTechnique_ clientConnectionTechnique,
                          String connectionName, String channelName, String channelTableName, String channelTableLib,
                          Hashtable connectionProperties, String endpointUri)
      {
         if (trace_.EntryEnabled)
            trace_.Entry("<init>" +
               "MQConnectionResource(String,WmqUri.ConnectionMode_,WmqUri.ClientConnectionTechnique_,String,String,String,String,Hashtable,string)",
               new Object[] { qmgrName, connectionMode,
                clientConnectionTechnique, connectionName, channelName, channelTableName, channelTableLib,
                connectionProperties, endpointUri });

         // MQ trace goes to this channel's trace: the class is named before the MQ classes load it.
         CommonServices.CommonServicesClass = typeof(MqWcfManagedCommonServices);
         // The environment is created with a null property handler; this class only exposes it
         // through NmqiEnv.
         nmqiEnvironment = NmqiFactory.GetInstance((NmqiPropertyHandler)null);
         wcfNmqi = new WcfNmqiBridge();

         // useCCDT is true only for Client mode combined with the Ccdt technique; every other
         // combination connects with false.
         if (connectionMode == WmqUri.ConnectionMode_.Client
                  && clientConnectionTechnique == WmqUri.ClientConnectionTechnique_.Ccdt)
         {
            CreateConnection(qmgrName, connectionName, channelName, connectionProperties, endpointUri, true);
         }
         else
         {
            CreateConnection(qmgrName, connectionName, channelName, connectionProperties, endpointUri, false);
         }

         // The count is set only after CreateConnection returns, so a failed connect leaves the
         // constructor by exception and no counted resource exists.
         refCount_ = 1;

         if (trace_.EntryEnabled)
            trace_.Exit("<init>" +
                "MQConnectionResource(String,WmqUri.ConnectionMode_,WmqUri.ClientConnectionTechnique_,String,String,String,String,Hashtable,string)");
      }

      internal void AddReference()
      {
         if (trace_.EntryEnabled)
            trace_.Entry("AddReference()");

         lock (thisLock_)
         {
            // A count of zero means the last reference was removed and the bridge already
            // disconnected, so the request is refused rather than handing out a dead connection;
            // e.g. 1, then RemoveReference gives 0, then AddReference throws
            // ObjectDisposedException.
            if (refCount_ > 0)
            {
               refCount_++;
            }
            else
            {
               Exception ce =
                          WcfMQExceptionHelper.Create(typeof(ObjectDisposedException),
                                 "CANNOT_USE_OBJ_WCFCH0003",
                                 new Object[] { refCount_ }, this, null, null);

               if (trace_.EntryEnabled)
                  trace_.throwBlock("AddReference()", ce);
               throw ce;
            }
         }

         if (trace_.EntryEnabled)
            trace_.Exit("AddReference()");
      }

      internal void RemoveReference(Boolean throwExcpetions)
      {
         if (trace_.EntryEnabled)
            trace_.Entry("RemoveReference(bool)",
                           new Object[] { throwExcpetions });

         lock (thisLock_)
         {
            // The guard keeps surplus RemoveReference calls from driving the count negative or
            // disconnecting a second time.
            if (refCount_ > 0)
            {
               refCount_--;

               if (refCount_ == 0)
               {
                  // Disconnecting inside thisLock_ stops an AddReference from slipping in between
                  // the count reaching zero and the disconnect.
                  wcfNmqi.MQDisconnect();
               }
            }
         }

         if (trace_.EntryEnabled)
            trace_.Exit("RemoveReference(bool)");
      }

      //Uses WcfNmqiBridge to call Nmqi to connect
      private void CreateConnection(String qmgrName,
                                    String connectionName, String ChannelName, Hashtable properties,
                                    String endpointUri, Boolean useCCDT)
      {
         if (trace_.EntryEnabled)
            trace_.Entry("CreateConnection(String,String,String,Hashtable,string,bool)",
            new Object[] { qmgrName, connectionName, ChannelName, properties, endpointUri, useCCDT });

         Exception e = null;

         // A connect failure is captured here and rethrown below as a CommunicationException that
         // carries qmgrName and endpointUri and keeps the original as the inner exception.
         try
         {
            connectedHcon = wcfNmqi.Connect(qmgrName, properties, useCCDT);                
         }
         catch (Exception ae)
         {
            if (trace_.EntryEnabled)
               trace_.catchBlock("CreateConnection(String,String,String,Hashtable,string,bool)", ae);
            e = ae;
         }

         //Throw if the connect failed
         if (e != null)
         {
            Exception ce =
                 WcfMQExceptionHelper.Create(typeof(CommunicationException),
                        "CONNECTION_ERROR_CLNT_QM_WCFCH0328",
                        new Object[] { qmgrName, endpointUri }, this, e, null);

            if (trace_.EntryEnabled)
               trace_.throwBlock("CreateConnection(String,String,String,Hashtable,string,bool)", ce);
            throw ce;
         }

         if (trace_.EntryEnabled)
            trace_.Exit("CreateConnection(String,String,String,Hashtable,string,bool)");
      }

      /// <summary>
      /// Read without taking thisLock_, so the value may already be stale when the caller uses it.
      /// </summary>
      public Int32 ReferenceCount
      {
         get { return refCount_; }
      }

      /// <summary>
      /// Separate from thisLock_, so reference counting never waits behind a long put or get that
      /// holds this lock.
      /// </summary>
      public Object ConnectionLock
      {
         get { return connectionLock; }
      }

      public WcfNmqiBridge WcfNmqi
      {
         get { return wcfNmqi; }
      }

      public NmqiEnvironment NmqiEnv
      {
         get { return nmqiEnvironment; }
      }

      public Hconn ConnectedHconn
      {
         get { return connectedHcon; }
      }
   }
}
