using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;
using QueueManager.Client;

namespace IBM.WMQ.Nmqi
{
    /// <summary>
    /// Recovery of the units of work a queue manager holds in doubt, for WmqDotnetXAMonitor:
    /// connect with the monitor's properties, ask the queue manager for its in-doubt units and
    /// hand each to System.Transactions' recovery, which tells their outcome.
    /// </summary>
    public class MQTransactionRecovery
    {
        /// <summary>
        /// One recovery pass for one address. properties holds the monitor's keys:
        /// connectionName ("host(port)" or "host"), channelName, queueManagerName, userId.
        /// </summary>
        public void InitializeForRecovery(Hashtable properties)
        {
            string connectionName = ((string)properties["connectionName"]).Trim();
            int open = connectionName.IndexOf('(');
            Hashtable connectProperties = new Hashtable();
            connectProperties[MQC.HOST_NAME_PROPERTY] = open < 0 ? connectionName : connectionName.Substring(0, open);
            connectProperties[MQC.PORT_PROPERTY] = open < 0 ? MQEnvironment.Port : int.Parse(connectionName.Substring(open + 1).TrimEnd(')'));
            connectProperties[MQC.CHANNEL_PROPERTY] = properties["channelName"];
            if (properties["userId"] != null)
            {
                connectProperties[MQC.USER_ID_PROPERTY] = properties["userId"];
            }
            string qmName = (string)properties["queueManagerName"] ?? "";

            CommonServices.TraceText("Recovery for '" + qmName + "' at " + connectionName);
            MQQueueManager qMgr = new MQQueueManager(qmName, connectProperties);
            try
            {
                byte[][] units;
                WireResult result = ((ManagedHconn)qMgr.hconn).Wire.InquireInDoubt(out units);
                if (result.CompCode != MQC.MQCC_OK)
                {
                    throw new MQException(result.CompCode, result.Reason);
                }
                CommonServices.TraceText(units.Length + " unit(s) in doubt on " + qMgr.Name);
                if (units.Length > 0)
                {
                    // The queue manager is the resource manager; its id stays the same from run to run.
                    Guid resourceManager = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(qMgr.Name.Trim())));
                    foreach (byte[] unit in units)
                    {
                        TransactionManager.Reenlist(resourceManager, unit, new RecoveredUnit(qMgr.Name, unit));
                    }
                    TransactionManager.RecoveryComplete(resourceManager);
                }
            }
            finally
            {
                qMgr.Disconnect();
            }
        }

        /// <summary>A unit handed to recovery: the transaction manager tells it its outcome.</summary>
        private sealed class RecoveredUnit : IEnlistmentNotification
        {
            private readonly string qmName;
            private readonly string unitId;

            internal RecoveredUnit(string qmName, byte[] unit)
            {
                this.qmName = qmName;
                unitId = BitConverter.ToString(unit);
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                preparingEnlistment.Prepared();
            }

            public void Commit(Enlistment enlistment)
            {
                CommonServices.TraceText("Unit " + unitId + " on " + qmName + ": committed");
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                CommonServices.TraceText("Unit " + unitId + " on " + qmName + ": backed out");
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                CommonServices.TraceText("Unit " + unitId + " on " + qmName + ": still in doubt");
                enlistment.Done();
            }
        }
    }
}
