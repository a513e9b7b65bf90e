/*
 * Producer shadow with no fixed destination. Nothing is opened up front or closed afterwards. Each
 * SendInternal describes the destination chosen in Send and puts with MQPUT1, which opens, puts
 * and closes in one call.
 */
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Client.WMQ.Messages;


using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    class SpiUnidentifiedProducerShadow : ProducerShadow
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageProducer),
                                                                "WMQClient",
                                                                "amqmxmsstd.NLS.CWSMQMessages");


        public SpiUnidentifiedProducerShadow(WmqDestination dest, NmqiEnvironment env, WmqSession session, NmqiMQ mq, Hconn hconn)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SpiUnidentifiedProducerShadow_ctor()");
            }

            // Not identified, so Send takes the destination from each call and overwrites the
            // destination field.
            identified = false;
            destination = dest;
            environment = env;
            this.session = session;
            this.mq = mq;
            this.hconn = hconn;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SpiUnidentifiedProducerShadow_ctor()");
            }
        }

        /// <summary>Close() closes the destination queue that has been opened.
        /// </summary>
        ///
        internal override void Close()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Close()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Close()");
            }
        } // close


        internal override void Initialise()
        { //OPEN - currently done on send...
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Initialise()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Initialise()");
            }

        } // initialise


        internal override void SendInternal(MQMessageDescriptor md, byte[] buffers, int msgLength)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SendInternal(md,buffers, msgLength)");
            }

            // A new descriptor is built for each send, because the destination can differ from the
            // previous send.
            mqod = environment.NewMQOD();

            UpdateMQOD();

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SendInternal(), Invoking MQPUT1() with msgLength = " + msgLength + ", buffers.Length = " + buffers.Length, null);
            }

            // Passes the put options that ComputePMO built in Send just before this call.
            mq.MQPUT1(hconn, mqod, md, pmo, msgLength, buffers, ref cc, ref rc);

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SendInternal(), MQPUT1() returned with rc =" + rc + ", cc = " + cc, null);
            }
            // Any nonzero code throws here, and the probe id XN005005 keeps this failure distinct
            // from the identified shadow's MQPUT.
            CheckNmqiCallSuccess("XMSWMQ2007", destination, "XN005005", cc, rc);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SendInternal(md,buffers, msgLength)");
            }
        }
    }

}
