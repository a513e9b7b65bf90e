/*
 * Rewrites message selector identifiers into message field paths. The static constructor fills a
 * shared table once before first use. Resolve then maps names beginning with JMS through that
 * table and puts every other name under the user folder, changing the identifier in place. Pushing
 * and restoring context are not supported and throw.
 */
using System;
using System.Collections;
using IBM.WMQ.PCF;
using IBM.XMS.Match;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// Class XMSResolver
    /// </summary>
    internal sealed class XMSResolver : IResolver
    {
        /// <summary> Map of JMS property names to match selector facts </summary>
        private static Hashtable fields;

        /*
     * @see IBM.XMS.Match.Resolver#resolve(IBM.XMS.Match.Identifier)
     */
        public ISelector Resolve(Identifier id, IPositionAssigner positionAssigner)
        {
            String mapped = null;

            // A user property such as color goes to the else branch and becomes
            // Root.MQRFH2.usr.color.
            if (id.Name.StartsWith("JMS"))
            {
                mapped = (String)fields[id.Name];
                // The Hashtable indexer returns null for a missing key, so an unlisted name such
                // as JMSPriority is renamed XMS_ERROR instead of throwing.
                if (mapped == null)
                    id.Name = "XMS_ERROR";
                else
                    id.Name = mapped;
            }
            else
                id.Name = "Root.MQRFH2.usr." + id.Name;

            // The same identifier object is returned as the selector.
            return id;
        }

        /*
     * @see IBM.XMS.Match.Resolver#pushContext(object, IBM.XMS.Match.Identifier)
     */
        public Object pushContext(Object a, Identifier b)
        {
            throw XMSErrUtils.NewException(typeof(IllegalStateException), "UNSUPPORTED_FUNC_CWSMQ0008",
                null, null, this, null, null);
        }

        /*
     * @see IBM.XMS.Match.Resolver#restoreContext(object)
     */
        public void restoreContext(Object a)
        {
            throw XMSErrUtils.NewException(typeof(IllegalStateException), "UNSUPPORTED_FUNC_CWSMQ0008",
                null, null, this, null, null);
        }

        /// <summary>
        /// Static initialization - build the map
        /// </summary>
        static XMSResolver()
        {
            // Capacity 11 matches the eleven entries, and Add throws on a duplicate key, so each
            // name can appear only once.
            fields = new Hashtable(11);
            fields.Add("JMSMessageID", "Root.MQMD.MsgId");
            fields.Add("JMSCorrelationID", "Root.MQRFH2.jms.Cid");
            fields.Add("JMSType", "Root.MQRFH2.mcd.Type");
            fields.Add("JMSXGroupID", "Root.MQRFH2.jms.Gid");
            fields.Add("JMSXUserID", "Root.MQMD.UserIdentifier");
            fields.Add("JMSXAppID", "Root.MQMD.PutApplicationName");
            fields.Add("JMSXDeliveryCount", "Root.MQMD.BackoutCount");
            fields.Add("JMS_IBM_Format", "Root.MQRFH2.Format");
            fields.Add("JMS_IBM_MsgType", "Root.MQMD.MsgType");
            fields.Add("JMS_IBM_Feedback", "Root.MQMD.Feedback");
            fields.Add("JMS_IBM_PutApplType", "Root.MQMD.PutApplType");
        }
    }
}
