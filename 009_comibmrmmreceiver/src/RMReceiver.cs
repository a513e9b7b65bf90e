/*
 * Implements a reliable multicast receiver that takes packets from a raw PGM or UDP socket, tracks
 * each sender stream in a sequence-numbered window, requests missing packets with NAKs and hands
 * complete messages to topic callbacks. getInstance reads the configuration, and _rmmRInit sizes
 * the buffer pools, opens the sockets and starts the workers. PacketReceiver threads fill recvQ,
 * one PacketProcessor parses packets into each stream's dataQ and nakSQ, NAKTimer advances the
 * shared millisecond counter and tends the memory pools, NAKGenerator builds and sends NAKs, and
 * MessageAnnouncer threads deliver messages. API calls that add or remove topics or streams
 * bracket the change with pauseThreads and resumeThreads, which park every worker through the
 * GlobalSync flags. stop sets goDN, wakes or aborts the workers and then closes topics, sockets
 * and log files.
 */
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using System.Text;
using System;
using System.Collections.Specialized;
using System.Management;

namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// One receiver instance: owns the worker threads, the sockets and the shared rInfo state;
    /// created only through getInstance, since the constructor is internal.
    /// </summary>
    public class RMReceiver
    {
        /// <summary>
        /// Reported by getVersion and printed in the start-up banner at the end of _rmmRInit.
        /// </summary>
        internal static string version = "C#-0.8.2";

        /// <summary>
        /// Static, so it serializes getInstance across all receivers in the process, not just one
        /// instance.
        /// </summary>
        internal static Mutex rmmGmutex = new Mutex();
        /// <summary>
        /// Per-instance lock taken by every public operation shown here (join, leave, create,
        /// register, close, refresh, stop), so these never interleave with each other.
        /// </summary>
        internal Mutex rmmRmutex;
        /// <summary>
        /// Templates, types and argument counts indexed by msg_key; must be filled by
        /// init_log_messages before the first rmmLogger call.
        /// </summary>
        internal rmmLogMsgRec rmmLogMsgs;
        /// <summary>
        /// State shared by all worker threads: configs, pools, queues, counters, topics and
        /// streams.
        /// </summary>
        internal rmmRinfo rInfo;
        /// <summary>
        /// When rInfo's configs are not yet set, rmmLogger passes messages to myLogger with no
        /// writer only while this is true, so they are buffered in svMsgs.
        /// </summary>
        internal bool RMM_DEBUG;
        /// <summary>
        /// Cleared by stop; each public operation checks it under rmmRmutex and fails once the
        /// receiver has been stopped.
        /// </summary>
        internal bool isAlive;
        /// <summary>
        /// Buffer for formatted log lines produced before any writer exists; myLogger writes them
        /// out ahead of the next line that has a writer, and keeps at most 256.
        /// </summary>
        internal String[] svMsgs;
        /// <summary>
        /// Count of lines currently held in svMsgs.
        /// </summary>
        internal int nsvM;
        /// <summary>
        /// Spin flag shared by the PacketReceiver threads: 1 while one of them is inside
        /// ReceiveFrom and its counter updates, 0 otherwise.
        /// </summary>
        internal int prIn;
        /// <summary>
        /// Tick count at construction; rmmTime returns milliseconds elapsed since this value.
        /// </summary>
        internal long rmmBaseTime;
        /// <summary>
        /// Listener given to the NameValueCollection form of getInstance; _onLogEvent and
        /// _onDebugEvent forward to it.
        /// </summary>
        private LogEventListener lel;

        /// <summary>
        /// Returns a copy so callers cannot share the static string instance.
        /// </summary>
        public static String getVersion()
        {
            return String.Copy(version);
        }

        /// <summary>
        /// Allocates the fixed tables whose sizes act as hard caps elsewhere: 100 topics, streams
        /// and threads of each kind, 100 rejected stream ids, 1024 multicast groups and a
        /// 65536-entry hash table, one slot per 16-bit key.
        /// </summary>
        internal RMReceiver ()
        {
            rmmRmutex = new Mutex();
            RMM_DEBUG = true;
            isAlive = true;
            svMsgs = new String[256]; nsvM = 0;
            // Called before anything can log, because rmmLogger indexes rmmLogMsgs by message key.
            init_log_messages();
            prIn = 0;
            rInfo = new rmmRinfo();
            // Indexed by the packet type nibble, which the processors mask to 0..15, so 256
            // entries leave ample room.
            rInfo.TotPacks = new ulong[256];
            rInfo.bad_sids = new long[100];
            rInfo.prThreadID = new Thread[100];
            rInfo.maThreadID = new Thread[100];
            // Condition objects used by rmm_wait and rmm_signal: recvQcw between receivers and
            // processor, nakTcw to wake NAKGenerator, maWcw to wake the message announcers.
            rInfo.recvQcw = new CondWait(false);
            rInfo.nakTcw = new CondWait(false);
            rInfo.maWcw = new CondWait(false);
            rInfo.nbMutex = new object();
            rInfo.maMutex = new object();
            rInfo.GlobalSync = new GlobalSync();
            rInfo.why_bad = new WhyBad();
            rInfo.wb_mutex = new object();
            rInfo.hash_byte = new byte[2];
            // hash_table maps a 16-bit key built from one or two bytes of a stream id to an index
            // in rStreams; BuildHashTable fills it and uses 100 as the empty marker.
            rInfo.hash_table = new ushort[65536];
            rInfo.mc_groups = new long[1024];
            rInfo.rTopics = new rmmRTopic[100];
            rInfo.rStreams = new rmmRStream[100];
            // Fallback log writer, used when a configured log file is "std" or cannot be opened.
            rInfo.stdout = new StreamWriter(Console.OpenStandardOutput());
            // Sets the zero point for rmmTime, which _rmmRInit and NAKTimer use for all
            // elapsed-time measurements.
            rmmBaseTime = System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// Builds a receiver from name/value settings and routes log and debug messages to the
        /// given listener; returns null when _rmmRInit fails.
        /// </summary>
        public static RMReceiver getInstance(NameValueCollection config_props, LogEventListener listener)
        {
            String log_tag = "getInstance";
            String[] msgs = new String[2];

            // Held across construction and initialization so two concurrent getInstance calls
            // cannot interleave their socket binding and thread start-up.
            rmm_lock(rmmGmutex);
            RMReceiver receiver = new RMReceiver();

            // At this point rInfo.aConfig is still null, so rmmLogger ignores the level and, with
            // RMM_DEBUG true, myLogger stores the "Entering" line in svMsgs; it is written out
            // ahead of the first later message that reaches a writer.
            msgs[0] = log_tag; receiver.rmmLogger(2, log_tag, msgs, 98);

            rmmRConfig receiver_config = new rmmRConfig();
            // Starts from the read_config_values defaults (PTP over UDP, port 34343 and so on) and
            // overrides them with the matching keys.
            receiver.read_config_values(config_props, receiver_config);
            receiver.lel = listener;
            // Both callbacks copy the arguments and hand them to lel; _rmmRInit stores them as
            // rInfo.lListener and rInfo.dListener.
            rmmLoggerCB lister = new rmmLoggerCB(receiver._onLogEvent);
            rmmLoggerCB dbg_listener = new rmmLoggerCB(receiver._onDebugEvent);
            bool status = receiver._rmmRInit(receiver_config, lister, dbg_listener);
            
            msgs[0] = log_tag; receiver.rmmLogger(2, log_tag, msgs, 99);
            // On failure the caller gets null rather than a partly initialized receiver.
            if (!status) { receiver = null; }
            rmm_unlock(rmmGmutex);
            return receiver;
        }

        /// <summary>
        /// Builds a receiver from files: "receiver.config" in the working directory, else
        /// "rmmRbasic.cfg"; with neither present the built-in defaults of read_config_files apply.
        /// </summary>
        public static RMReceiver getInstance()
        {
            String log_tag = "getInstance";
            String[] msgs = new String[2];

            rmm_lock(rmmGmutex);
            RMReceiver receiver = new RMReceiver();

            msgs[0] = log_tag; receiver.rmmLogger(2, log_tag, msgs, 98);

            rmmRConfig receiver_config = new rmmRConfig();
            FileStream r_fp = receiver.fopen("receiver.config", "r");
            if (r_fp == null)
            {
                r_fp = receiver.fopen("rmmRbasic.cfg", "r");
            }
            // Flag 1 selects only the basic section of read_config_files; a null r_fp leaves the
            // defaults untouched.
            receiver.read_config_files(1, r_fp, receiver_config, null, null);

            // myLogger serves as both the log and the debug listener, writing to the
            // rConfig.sw_log writer that rmmLogger passes in.
            rmmLoggerCB listener = new rmmLoggerCB(receiver.myLogger);

            bool status = receiver._rmmRInit(receiver_config, listener, listener);
            
            msgs[0] = log_tag; receiver.rmmLogger(2, log_tag, msgs, 99);
            if (!status) { receiver = null; }
            rmm_unlock(rmmGmutex);
            return receiver;
        }

        /// <summary>
        /// Initialization order: log writers, advanced config, derived sizes, buffer pools, sleep
        /// calibration, pool warm-up, local interface, sockets, threads, then a wait until every
        /// thread reports it is up. Returns false at the first failure.
        /// </summary>
        internal bool _rmmRInit(rmmRConfig receiver_config, rmmLoggerCB log_listener, rmmLoggerCB debug_listener)
        {
            String log_tag = "_rmmRInit";
            String[] msgs = new String[2];
            int i,j;
            int mp;
            byte[] mbuff;
            byte[][] pmbuffs;

            msgs[0] = log_tag; rmmLogger(2, log_tag, msgs, 98);

            rInfo.rConfig = receiver_config;
            // "std" (case-insensitive) selects standard output; any other value is opened as a
            // file, and a failure to open it falls back to standard output rather than failing
            // init.
            if (String.Compare(rInfo.rConfig.LogFile, "std", true) == 0)
            {
                rInfo.rConfig.sw_log = rInfo.stdout;
            }
            else
            {
                try
                {
                    rInfo.rConfig.sw_log = new StreamWriter(rInfo.rConfig.LogFile);
                }
                catch
                {
                    rInfo.rConfig.sw_log = rInfo.stdout;
                }
            }
            FileStream a_fp = null;
            // The advanced file named in the basic config is tried unless it is null or "none"; if
            // that does not open, "rmmRadvanced.cfg" is tried, and with neither the advanced
            // defaults apply.
            if (rInfo.rConfig.AdvanceConfigFile != null && String.Compare(rInfo.rConfig.AdvanceConfigFile, "none", true) != 0)
            {
                a_fp = fopen(rInfo.rConfig.AdvanceConfigFile, "r");
            }
            if (a_fp == null)
            {
                a_fp = fopen("rmmRadvanced.cfg", "r");
            }
            rInfo.aConfig = new rmmRAdvConfig();
            // Flag 2 selects only the advanced section, which resets aConfig to its defaults
            // before reading a_fp.
            read_config_files(2, null, null, a_fp, rInfo.aConfig);
            if (String.Compare(rInfo.aConfig.LogFile, "std", true) == 0)
            {
                rInfo.aConfig.sw_log = rInfo.stdout;
            }
            else
            {
                try
                {
                    rInfo.aConfig.sw_log = new StreamWriter(rInfo.aConfig.LogFile);
                }
                catch
                {
                    rInfo.aConfig.sw_log = rInfo.stdout;
                }
            }
            // From here rmmLogger has both configs and applies the level filters and listeners
            // instead of buffering.
            rInfo.lListener = log_listener;
            rInfo.dListener = debug_listener;

            // PgmOptionSet is a ';'-separated list; the token "pgmrfc" (any case) selects 0x80 for
            // the option-present and network-significant bits, otherwise 0x01 is used. These masks
            // are tested on byte 5 of incoming PGM headers and written into outgoing NAKs.
            if (FindToken("pgmrfc", rInfo.rConfig.PgmOptionSet, ';', 0))
            {
                rInfo.PGM_OPT_PRESENT = 0x80;
                rInfo.PGM_OPT_NET_SIG = 0x80;
            }
            else
            {
                rInfo.PGM_OPT_PRESENT = 0x01;
                rInfo.PGM_OPT_NET_SIG = 0x01;
            }

            // The data port in network byte order, compared in PacketProcessor_pgm with the
            // destination-port field it reads with GetUInt16, not the network-order reader.
            rInfo.rmmSig = (ushort)IPAddress.HostToNetworkOrder((short)rInfo.rConfig.DataPort);
            rInfo.NumPRthreads = rInfo.aConfig.NumPRthreads;
            rInfo.ThreadPerTopic = rInfo.aConfig.ThreadPerTopic;
            // In thread-per-topic mode no announcers start here; _rmmRCreateTopic starts one as
            // each topic is added.
            if (rInfo.ThreadPerTopic > 0)
            {
                rInfo.NumMAthreads = 0;
            }
            else
            {
                rInfo.NumMAthreads = rInfo.aConfig.NumMAthreads;
            }
            rInfo.DataPacketSize = rInfo.aConfig.DataPacketSize;

            // PTP NAKs carry (start, count) runs, and this caps both each run's count and the
            // batch size NAKGenerator collects; for PGM the advanced value (default 63) is used.
            if (rInfo.rConfig.Protocol != (int)protoRMM.PROTO_PTP_UDP)
            {
                rInfo.MaxSqnPerNack = rInfo.aConfig.MaxSqnPerNack;
            }
            else
            {
                rInfo.MaxSqnPerNack = 1022;
            }
            // A non-negative advanced value wins (0 turns snapshots off); the default -1 derives
            // the period from the basic config, e.g. CollectStats with StatisticsPeriodSec 10
            // gives 10000 ms of NakTimerCount, and without CollectStats gives 0.
            if (rInfo.aConfig.SnapShotCycle >= 0)
            {
                rInfo.SnapShotCycle = rInfo.aConfig.SnapShotCycle;
            }
            else
            {
                rInfo.SnapShotCycle = rInfo.rConfig.CollectStats
                                    ? 1000 * rInfo.rConfig.StatisticsPeriodSec
                                    : 0;
            }
            // Converted to milliseconds to match NakTimerCount and rmmTime.
            rInfo.HeartBeatTimeOut = rInfo.aConfig.HeartbeatTimeoutSec * 1000;
            // Bytes of memory allowed; also the cap on a single reassembled fragmented message in
            // process_frag_msg.
            rInfo.MaxMemoryAllowed = rInfo.rConfig.MaxMemoryAllowedKBytes * 1024;
            // With defaults, 262144 KB = 268435456 bytes divided by 10240-byte data packets gives
            // 26214, plus 10 makes 26224 packets; this count sizes the data pool and each stream's
            // windows.
            rInfo.MaxPacketsAllowed = rInfo.MaxMemoryAllowed / rInfo.DataPacketSize + 10;

            // Set allocation parameters
            if (rInfo.aConfig.RecvPacketSize > 0)
            {
                // An advanced RecvPacketSize above zero wins; otherwise the basic
                // PacketBufferSizeBytes (default 32768) applies.
                rInfo.RecvPacketSize = rInfo.aConfig.RecvPacketSize;
            }
            else
            {
                rInfo.RecvPacketSize = rInfo.rConfig.PacketBufferSizeBytes;
            }
            if (rInfo.aConfig.recvBuffsQsize > 0)
            {
                // Same precedence for the receive-buffer count: advanced if set, else basic
                // PacketBuffers (default 512).
                rInfo.recvBuffsQsize = rInfo.aConfig.recvBuffsQsize;
            }
            else
	        {
	            rInfo.recvBuffsQsize = rInfo.rConfig.PacketBuffers;
	        }

            // The data pool, the NAK element pool and each stream's dataQ and nakSQ capacity all
            // share MaxPacketsAllowed.
            rInfo.dataBuffsQsize = rInfo.MaxPacketsAllowed;
            rInfo.nackStrucQsize = rInfo.MaxPacketsAllowed;
            rInfo.dataQsize = rInfo.MaxPacketsAllowed;

            rInfo.nackQsize = rInfo.aConfig.nackQsize;
            // recvQ capacity: advanced value if positive, otherwise PacketBuffers.
            if (rInfo.aConfig.recvQsize > 0)
            {
                rInfo.recvQsize = rInfo.aConfig.recvQsize;
            }
            else
            {
                rInfo.recvQsize = rInfo.rConfig.PacketBuffers;
            }
            rInfo.rsrvQsize = rInfo.aConfig.rsrvQsize;
            rInfo.fragQsize = rInfo.aConfig.fragQsize;
            // End allocation parameters

            // Setup Memory parameters
            rInfo.rsrvQ          = new BuffBox(rInfo.rsrvQsize, 0);
            // recvQ hands filled receive buffers from the PacketReceiver threads to the
            // PacketProcessor; rsrvQ, created just above, holds a reserve of data buffers for
            // process_data_packet when dataBuffsQ runs dry.
            rInfo.recvQ          = new BuffBox(rInfo.recvQsize, 0);
            // Each receive buffer has 14 extra bytes in front of the received data, where
            // PacketReceiver stores data offset, length, source address (8 bytes) and port.
            rInfo.recvBuffsQ     = new MemMan(rInfo.RecvPacketSize + 14, rInfo.recvBuffsQsize, 0);
            // Pool for payloads copied into stream windows; NAKTimer probes it for the memory
            // alert level and can shrink it during memory crises.
            rInfo.dataBuffsQ     = new MemMan(rInfo.DataPacketSize, rInfo.dataBuffsQsize, rInfo.MaxPacketsAllowed);
            // The NAK pool holds NackInfo objects created by getNewPNK rather than byte arrays;
            // the 64 passed as buffer size is ignored by that factory.
            rInfo.nackStrucQ     = new MemMan(64, rInfo.nackStrucQsize, 0, new MM_get_new_buff(this.getNewPNK));
            //End Memory parameters

            rInfo.WaitSleeping = false;
            // Calculate MinSleep
            ulong act_sleep_start_time = rmmTime();
            // Measures the real cost of a 2 ms sleep averaged over 16 calls; on a clock with 15 ms
            // resolution 16 sleeps take about 240 ms, giving MinSleep 15. NAKTimer lets rmm_wait
            // poll with short sleeps only when MinSleep is below 20.
            for (i = 0; i < 16; i++)
            {
                Thread.Sleep(2);
            }
            rInfo.MinSleep = (int)(rmmTime() - act_sleep_start_time) / 16;
            msgs[0] = String.Format(" MinSleep set to {0}", rInfo.MinSleep); rmmLogger(1, log_tag, msgs, 7);

            // Draws up to recvBuffsQsize receive buffers, parking them in rsrvQ, then returns them
            // all, so those buffers exist before receiving starts; the loop stops early if either
            // the pool or rsrvQ's capacity runs out.
            while (rInfo.rsrvQ.BB_get_nBuffs(false) < rInfo.recvBuffsQsize)
            {
                if ((mbuff = (byte[])rInfo.recvBuffsQ.MM_get_buff(0, out mp)) == null) { break; }
                if (rInfo.rsrvQ.BB_put_buff(mbuff, false) == null) { break; }
            }
            // Empties rsrvQ back into the receive pool so rsrvQ can be refilled with data buffers
            // next.
            while (rInfo.rsrvQ.BB_get_nBuffs(false) > 0)
            {
                if ((mbuff = (byte[])rInfo.rsrvQ.BB_get_buff(false)) != null) { rInfo.recvBuffsQ.MM_put_buff(mbuff); }
            }
            // Fills the reserve with up to rsrvQsize data buffers; these stay parked there until
            // process_data_packet or NAKTimer's crisis handling takes them.
            while (rInfo.rsrvQ.BB_get_nBuffs(false) < rInfo.rsrvQsize)
            {
                if ((mbuff = (byte[])rInfo.dataBuffsQ.MM_get_buff(0, out mp)) == null) { break; }
                if (rInfo.rsrvQ.BB_put_buff(mbuff, false) == null) { break; }
            }
            // Draws up to 1024 more data buffers and hands them straight back, so that many exist
            // in the data pool at start.
            pmbuffs = new byte[1024][];
            for (j = 0; j < 1024; j++)
            {
                if ((mbuff = (byte[])rInfo.dataBuffsQ.MM_get_buff(0, out mp)) == null) { break; }
                pmbuffs[j] = mbuff;
            }
            // The empty-bodied loop returns the buffers in reverse: with j = 3 the condition
            // leaves j at 2 and the increment clause puts pmbuffs[2], then [1], then [0], and
            // stops when j reaches -1.
            for (; j-- > 0; rInfo.dataBuffsQ.MM_put_buff(pmbuffs[j])) ;

            // Resolves HostIP and HostName, which are used for multicast membership, the multicast
            // NAK socket and event sources; failure aborts init.
            if (!get_local_if(rInfo.rConfig.MulticastInterface, out rInfo.HostIP, out rInfo.HostName))
            {
                msgs[0] = String.Format(" Failed to obtain local interface address "); rmmLogger(1, log_tag, msgs, 5); return false;
            }
            rInfo.HostAddress = rInfo.HostIP.ToString();

            // Create Receive Socket
            try
            {
                // For PGM over IP a raw socket receives whole IP packets including the IP header;
                // pgm_raw_socket puts a protocol-113 raw socket under it on Unix. The other
                // protocols receive UDP datagrams.
                if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PGM_IP)
                {
                    rInfo.rSockfd = new Socket(AddressFamily.InterNetwork,  SocketType.Raw, ProtocolType.IP);
                    pgm_raw_socket(rInfo.rSockfd);
                }
                else
                {
                    rInfo.rSockfd = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" receive socket (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 10);
                return false;
            }

            // Loopback is turned off unless SetLoopbackMode is true, so this host does not receive
            // its own multicast sends.
            if (rInfo.rConfig.SetLoopbackMode == false)
            {
                try
                {
                    rInfo.rSockfd.SetSocketOption(SocketOptionLevel.IP,
                             SocketOptionName.MulticastLoopback, 0);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1}) ", "MulticastLoopback", se.Message); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                };
            } // set no loopback


            try
            {
                // Set before Bind so several receivers on one host can bind the same data port.
                rInfo.rSockfd.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1}) ", "SO_REUSEADDR", se.Message); rmmLogger(1, log_tag, msgs, 5);
                return false;
            };


            // SO_RCVBUF
            j = rInfo.rConfig.SocketBufferSizeKBytes * 1024;
            // Halves the requested receive buffer after each refusal, e.g. 4096 KB = 4194304
            // bytes, then 2097152, 1048576, and so on; if the halving reaches 0, or the configured
            // size was 0, init fails.
            while (j > 0)
            {
                try
                {
                    rInfo.rSockfd.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, j);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1} size={2})", "SO_RCVBUF", se.Message, j); rmmLogger(1, log_tag, msgs, 6);
                    j /= 2;
                    continue;
                }
                break;
            }
            if (j == 0)
            {
                msgs[0] = String.Format(" failed to setsockopt {0} ", "SO_RCVBUF"); rmmLogger(1, log_tag, msgs, 5);
                return false;
            }
            // Reads back the size actually granted, which the operating system may adjust, so the
            // log shows the real value.
            j = (int)rInfo.rSockfd.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
            msgs[0] = String.Format(" SO_RCVBUF set to {0}", j); rmmLogger(1, log_tag, msgs, 7);

            // Binds to every local address at DataPort; multicast groups are joined later on this
            // socket by joinMulticastGroup.
            EndPoint localep1 = new IPEndPoint(IPAddress.Any, rInfo.rConfig.DataPort);
            try
            {
                rInfo.rSockfd.Bind(localep1);
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" Failed to bind to port {0} for receive socket (Exception={1})\n",
                        rInfo.rConfig.DataPort, se.Message);
                rmmLogger(1, log_tag, msgs, 11);
                return false;
            }

            // Create Nack Unicast Socket
            try
            {
                // Unicast socket used by both NAK builders to send NAKs; it is the same kind of
                // socket as the receive socket.
                if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PGM_IP)
                {
                    rInfo.tSockfd = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.IP);
                    pgm_raw_socket(rInfo.tSockfd);
                }
                else
                {
                    rInfo.tSockfd = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" Nack unicast socket (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 10);
                return false;
            }

            // Bin to port and addr
            localep1 = new IPEndPoint(IPAddress.Any, 0);
            // Port 0 lets the system pick a free local port for sending NAKs.
            try
            {
                rInfo.tSockfd.Bind(localep1);
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" Failed to bind Nack unicast socket (Exception={0})\n", se.Message); rmmLogger(1, log_tag, msgs, 11);
                return false;
            }

            // Create Nack multicast Socket
            if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PTP_UDP)
            {
                try
                {
                    // PTP over UDP only: a second socket multicasts NAKs to the stream's group
                    // once a control packet has supplied it.
                    rInfo.mSockfd = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" Nack multicast socket (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 10);
                    return false;
                }

                // Bin to port and addr
                localep1 = new IPEndPoint(rInfo.HostIP, 0);
                // Bound to the local interface address so outgoing multicast leaves from HostIP.
                try
                {
                    rInfo.mSockfd.Bind(localep1);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" Failed to bind Nack multicast socket (Exception={0})\n", se.Message); rmmLogger(1, log_tag, msgs, 11);
                    return false;
                }
                // Set multicast interface
                try
                {
                    // The IPv4 address is passed as an integer, the form this option takes for the
                    // outgoing multicast interface.
                    rInfo.mSockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, (int)rInfo.HostIP.Address);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1}) ", "IP_MULTICAST_IF", se.Message); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                }
                // Disable loopback
                try
                {
                    rInfo.mSockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, 0);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1}) ", "IP_MULTICAST_LOOP", se.Message); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                }
                // Set TTL
                try
                {
                    // A time-to-live of 1 keeps multicast NAKs on the local subnet.
                    rInfo.mSockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" 1 (Exception={0}) ", se.Message); rmmLogger(1, log_tag, msgs, 13);
                    return false;
                }
            }
            // Create threads
            for (i = 0; i < rInfo.NumPRthreads && i < 100; i++)
            {
                try
                {
                    // At most 100 receiver threads start, the size of prThreadID; each runs
                    // PacketReceiver on the shared rSockfd.
                    rInfo.prThreadID[i] = new Thread(new ThreadStart(this.PacketReceiver));
                    rInfo.prThreadID[i].Start();
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to create PacketReceiver thread (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                }
            }

            try
            {
                // Exactly one processor thread runs, with the parser matching the configured
                // protocol.
                if (rInfo.rConfig.Protocol != (int)protoRMM.PROTO_PTP_UDP)
                {
                    rInfo.ppThreadID = new Thread(new ThreadStart(this.PacketProcessor_pgm));
                }
                else
                {
                    rInfo.ppThreadID = new Thread(new ThreadStart(this.PacketProcessor_ptp));
                }

                rInfo.ppThreadID.Start();
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" failed to create PacketProcessor thread (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 5);
                return false;
            }
            try
            {
                // NAKTimer drives NakTimerCount, which NAKGenerator and check_nak_element use as
                // their clock.
                rInfo.ntThreadID = new Thread(new ThreadStart(this.NAKTimer));
                rInfo.ntThreadID.Start();
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" failed to create NAKTimer thread (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 5);
                return false;
            }
            try
            {
                rInfo.ngThreadID = new Thread(new ThreadStart(this.NAKGenerator));
                rInfo.ngThreadID.Start();
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" failed to create NAKGenerator thread (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 5);
                return false;
            }
            // Zero announcer threads start here in thread-per-topic mode, because NumMAthreads was
            // set to 0 above.
            for (i = 0; i < rInfo.NumMAthreads && i < 100; i++)
            {
                try
                {
                    rInfo.maThreadID[i] = new Thread(new ThreadStart(this.MessageAnnouncer));
                    rInfo.maThreadID[i].Start();
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to create MessageAnnouncer thread (Exception={0})", se.Message); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                }
            }
            // Wait for all threads to go up
            msgs[0] = String.Format(" Waiting for threads to go up..."); rmmLogger(1, log_tag, msgs, 7);
            // Polls until each worker has announced itself through its GlobalSync counter or flag;
            // the counts must match exactly, so a worker that exits early keeps this loop waiting.
            while (rInfo.GlobalSync.maUP != rInfo.NumMAthreads ||
                    rInfo.GlobalSync.prUP != rInfo.NumPRthreads ||
                    rInfo.GlobalSync.ppUP != 1 ||
                    rInfo.GlobalSync.ntUP != 1 ||
                    rInfo.GlobalSync.ngUP != 1
                  )
            {
                Thread.Sleep(rInfo.aConfig.BaseWaitMili);
            }
            msgs[0] = String.Format(" All threads are up!"); rmmLogger(1, log_tag, msgs, 7);
            // Logs the effective configuration at level 1 under the Info template, once all
            // threads are running.
            msgs[0] = String.Format(" RMM Receiver (Version {0})is initialyzed on {1} {2} ", version, rInfo.HostName, rInfo.HostAddress); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" ---> Basic config params: "); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" Protocol          = {0,10}  ", rInfo.rConfig.Protocol); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" DataPort          = {0,10}  ", rInfo.rConfig.DataPort); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" LogLevel          = {0,10}  ", rInfo.rConfig.LogLevel); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" DebugLevel        = {0,10}  ", rInfo.rConfig.DebugLevel); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" SocketBufferSize  = {0,10}  ", rInfo.rConfig.SocketBufferSizeKBytes); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MaxMemoryAllowed  = {0,10}  ", rInfo.rConfig.MaxMemoryAllowedKBytes); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MulticastInterface    = {0}", rInfo.rConfig.MulticastInterface); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" AdvanceConfigFile = {0}", rInfo.rConfig.AdvanceConfigFile); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" ---> Advanced config params: "); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NumPRthreads      = {0,10}  ", rInfo.aConfig.NumPRthreads); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NumMAthreads      = {0,10}  ", rInfo.aConfig.NumMAthreads); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" ThreadPerTopic    = {0,10}  ", rInfo.aConfig.ThreadPerTopic); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" DataPacketSize    = {0,10}  ", rInfo.aConfig.DataPacketSize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" RecvPacketSize    = {0,10}  ", rInfo.RecvPacketSize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" HeartbeatTimeout  = {0,10}  ", rInfo.aConfig.HeartbeatTimeoutSec); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" BaseWaitMili      = {0,10}  ", rInfo.aConfig.BaseWaitMili); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" LongWaitMili      = {0,10}  ", rInfo.aConfig.LongWaitMili); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" BaseWaitNano      = {0,10}  ", rInfo.aConfig.BaseWaitNano); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" LongWaitNano      = {0,10}  ", rInfo.aConfig.LongWaitNano); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" SnapShotCycle     = {0,10}  ", rInfo.SnapShotCycle); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MemoryCrisisCycle = {0,10}  ", rInfo.aConfig.MemoryCrisisCycle); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NackGenerCycle    = {0,10}  ", rInfo.aConfig.NackGenerCycle); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NackTimerCycle    = {0,10}  ", rInfo.aConfig.NackTimerCycle); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NackTimeoutNCF    = {0,10}  ", rInfo.aConfig.NackTimeoutNCF); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NackTimeoutData   = {0,10}  ", rInfo.aConfig.NackTimeoutData); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NackRetriesNCF    = {0,10}  ", rInfo.aConfig.NackRetriesNCF); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" NackRetriesData   = {0,10}  ", rInfo.aConfig.NackRetriesData); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MaxNacksPerCycle  = {0,10}  ", rInfo.aConfig.MaxNacksPerCycle); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MaxSqnPerNack     = {0,10}  ", rInfo.aConfig.MaxSqnPerNack); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" LogLevel          = {0,10}  ", rInfo.aConfig.LogLevel); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" DebugLevel        = {0,10}  ", rInfo.aConfig.DebugLevel); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" LogFile           = {0}", rInfo.aConfig.LogFile); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" ---> Internal config params: "); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" DataPacketSize    = {0,10}  ", rInfo.DataPacketSize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MaxMemoryAllowed  = {0,10}  ", rInfo.MaxMemoryAllowed); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MaxPacketsAllowed = {0,10}  ", rInfo.MaxPacketsAllowed); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" MaxSqnPerNack     = {0,10}  ", rInfo.MaxSqnPerNack); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" recvBuffsQsize    = {0,10}  ", rInfo.recvBuffsQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" dataBuffsQsize    = {0,10}  ", rInfo.dataBuffsQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" nackStrucQsize    = {0,10}  ", rInfo.nackStrucQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" dataQsize         = {0,10}  ", rInfo.dataQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" nackQsize         = {0,10}  ", rInfo.nackQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" recvQsize         = {0,10}  ", rInfo.recvQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" rsrvQsize         = {0,10}  ", rInfo.rsrvQsize); rmmLogger(1, log_tag, msgs, 7);
            msgs[0] = String.Format(" fragQsize         = {0,10}  ", rInfo.fragQsize); rmmLogger(1, log_tag, msgs, 7);

            // Logs "Leaving" at level 2 as a debug message, shown only when a debug level allows
            // it.
            msgs[0] = log_tag; rmmLogger(2, log_tag, msgs, 99);
            return true;
        }

        /// <summary>
        /// Joins a group on the receive socket; mc_groups[0..nmc_groups) is kept sorted so
        /// membership can be found by binary search. Joining a group already joined logs a message
        /// and still returns true.
        /// </summary>
        public bool joinMulticastGroup(String mc_group)
        {
            const String log_tag = "joinMulticastGroup";
            String[] msgs = new String[2];

            rmm_lock(rmmRmutex);
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 98);
            if (!isAlive)
            {
                msgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, log_tag, msgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            IPAddress mcg;
            try
            {
                mcg = IPAddress.Parse(mc_group);
            }
            catch (Exception se)
            {
                msgs[0] = String.Format(" failed to parse mc_group ->{0}<- to ip address!(Exception={1})", mc_group, se.Message); rmmLogger(1, log_tag, msgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            // find mc_group index
            int idx = -1;
            if (rInfo.nmc_groups > 0)
            {
                // The address is a long and mc_groups is long[], so the binary search compares raw
                // IPv4 values; an exception is treated as not found.
                try { idx = Array.BinarySearch(rInfo.mc_groups, 0, rInfo.nmc_groups, mcg.Address); }
                catch { idx = -1; }
            }
            if (idx >= 0)
            {
                msgs[0] = String.Format(" Already joined to {0} !", mc_group); rmmLogger(1, log_tag, msgs, 5);
            }
            else
            {
                // 1024 is the length of mc_groups allocated in the constructor.
                if (rInfo.nmc_groups >= 1024)
                {
                    msgs[0] = String.Format(" Max number of allowed mc_groups ({0}) reached!", 1024); rmmLogger(1, log_tag, msgs, 5);
                    rmm_unlock(rmmRmutex);
                    return false;
                }

            MulticastOption mcastoption;
                try
                {
                // Membership is requested on HostIP, the interface chosen by get_local_if.
                mcastoption = new MulticastOption(mcg, rInfo.HostIP);
                rInfo.rSockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastoption);
                }
                catch (Exception se)
                {
                msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1})", "IP_ADD_MEMBERSHIP", se.Message); rmmLogger(1, log_tag, msgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            // Appending and re-sorting keeps the array ordered, which the BinarySearch calls in
            // join and leave rely on.
            rInfo.mc_groups[rInfo.nmc_groups++] = mcg.Address; 
            Array.Sort(rInfo.mc_groups, 0, rInfo.nmc_groups);
            }
            msgs[0] = log_tag; rmmLogger(2, log_tag, msgs, 99);
            rmm_unlock(rmmRmutex);
            return true;
        }

        /// <summary>
        /// Drops membership of a joined group; a group not joined logs a message and returns true.
        /// </summary>
        public bool leaveMulticastGroup(String mc_group)
        {
            const String log_tag = "leaveMulticastGroup";
            String[] msgs = new String[2];

            rmm_lock(rmmRmutex);
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 98);
            if (!isAlive)
            {
                msgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, log_tag, msgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            IPAddress mcg;
            try
            {
                mcg = IPAddress.Parse(mc_group);
            }
            catch
            {
                msgs[0] = String.Format(" failed to parse mc_group ->{0}<- to ip address!", mc_group); rmmLogger(1, log_tag, msgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            // Find mc_group index
            int idx = -1;
            if (rInfo.nmc_groups > 0)
            {
                try { idx = Array.BinarySearch(rInfo.mc_groups, 0, rInfo.nmc_groups, mcg.Address); }
                catch { idx = -1; }
            }
            if (idx < 0)
            {
                msgs[0] = String.Format(" Not joined to {0} !", mc_group); rmmLogger(1, log_tag, msgs, 5);
            }
            else
            {
                MulticastOption mcastoption;
                try
                {
                    mcastoption = new MulticastOption(mcg, rInfo.HostIP);
                    rInfo.rSockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcastoption);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to setsockopt {0} (Exception={1})", "IP_DROP_MEMBERSHIP", se.Message); rmmLogger(1, log_tag, msgs, 5);
                    rmm_unlock(rmmRmutex);
                    return false;
                }
                // Moves the last entry into the freed slot and re-sorts: removing a from [a, b, c]
                // gives [c, b], then [b, c].
                rInfo.mc_groups[idx] = rInfo.mc_groups[--rInfo.nmc_groups];
                Array.Sort(rInfo.mc_groups, 0, rInfo.nmc_groups);
            }
            msgs[0] = log_tag; rmmLogger(2, log_tag, msgs, 99);
            rmm_unlock(rmmRmutex);
            return true;
        }

        /// <summary>
        /// One flag sets both reliability and ordering.
        /// </summary>
        public TopicR createTopicReceiver(String topic_name, bool reliable) 
        {
            return createTopicReceiver(topic_name, reliable, reliable);
        }

        /// <summary>
        /// Maps the two flags to a level: not reliable gives NONE whatever ordered says, reliable
        /// without ordering gives RELIABLE, both give RELIABLE_ORDERED.
        /// </summary>
        public TopicR createTopicReceiver(String topic_name, bool reliable, bool ordered)
        {
            int reliability_level = (!reliable ? (int)reliablityLevel.RELIABILITY_NONE :
                                                 (!ordered ? (int)reliablityLevel.RELIABILITY_RELIABLE :
                                                 (int)reliablityLevel.RELIABILITY_RELIABLE_ORDERED));
            return createTopicReceiver(topic_name, reliability_level);
        }

        /// <summary>
        /// Creates a named topic under rmmRmutex, refusing a name already in use, and wraps it in a
        /// TopicR; returns null on any failure.
        /// </summary>
        internal TopicR createTopicReceiver(String topic_name, int reliability_level)
        {
            const String cTR = "createTopicReceiver";
            String[] cTMsgs = new String[2];

            rmm_lock(rmmRmutex);
            cTMsgs[0] = cTR; rmmLogger(1, cTR, cTMsgs, 98);
            if (!isAlive)
            {
                cTMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, cTR, cTMsgs, 5);
                rmm_unlock(rmmRmutex);
                return null;
            }
            // Name comparison is case-sensitive and ordinal by culture rules of String.Compare, so
            // "A" and "a" are different topics.
            for (int i = 0; i < rInfo.rNumTopics; i++)
            {
                rmmRTopic ptp = rInfo.rTopics[i];
                if (ptp != null && String.Compare(ptp.topicName, topic_name) == 0)
                {
                    cTMsgs[0] = String.Format(" an rmmRTopic with topicName ->{0}<- has already been created!!!", topic_name);
                    rmmLogger(1, cTR, cTMsgs, 5);
                    rmm_unlock(rmmRmutex);
                    return null;
                }
            }
            // Workers are parked while the topic table changes, so announcers and the processor
            // never walk rTopics mid-update.
            pauseThreads();
            rmmRTopic nptp = _rmmRCreateTopic(topic_name, reliability_level);
            resumeThreads();

            TopicR tr;
            if (nptp == null)
            {
                tr = null;
            }
            else
            {
                tr = new TopicR(this, nptp);
            }
            
            cTMsgs[0] = cTR; rmmLogger(2, cTR, cTMsgs, 99);
            rmm_unlock(rmmRmutex);
            return tr;
        }

        /// <summary>
        /// One flag sets both reliability and ordering, as for topics.
        /// </summary>
        public StreamSetR createStreamSetReceiver(StreamSelector selector, bool reliable)
        {
            return createStreamSetReceiver(selector, reliable, reliable);
        }

        public StreamSetR createStreamSetReceiver(StreamSelector selector, bool reliable, bool ordered)
        {
            // Wraps the selector so find_streamset and rmmRRefreshStreamList can ask it whether to
            // accept each new stream.
            rmmAcceptStreamCB acceptStream = new rmmAcceptStreamCB(selector.acceptStream);
            int reliability_level = (!reliable ? (int)reliablityLevel.RELIABILITY_NONE :
                                                 (!ordered ? (int)reliablityLevel.RELIABILITY_RELIABLE :
                                                 (int)reliablityLevel.RELIABILITY_RELIABLE_ORDERED));
            return createStreamSetReceiver(acceptStream, reliability_level);
        }

        /// <summary>
        /// A stream set is a topic with an empty name whose accept_stream callback chooses streams
        /// by tag, id, address and port.
        /// </summary>
        internal StreamSetR createStreamSetReceiver(rmmAcceptStreamCB ss, int reliability_level)
        {
            const String cTR = "createStreamSetReceiver";
            String[] cTMsgs = new String[2];
            rmmRTopic nptp = null;

            rmm_lock(rmmRmutex);
            cTMsgs[0] = cTR; rmmLogger(1, cTR, cTMsgs, 98);
            if (!isAlive)
            {
                cTMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, cTR, cTMsgs, 5);
                rmm_unlock(rmmRmutex);
                return null;
            }
            pauseThreads();
            // accept_stream is set while workers are still paused, so the processor cannot see the
            // new topic without its callback.
            if ((nptp = _rmmRCreateTopic(String.Empty, reliability_level)) != null)
            {
                nptp.accept_stream = ss;
            }
            resumeThreads();
            StreamSetR ssr;
            if (nptp == null)
            {
                ssr = null;
            }
            else
            {
                ssr = new StreamSetR(this, nptp);
            }

            cTMsgs[0] = cTR; rmmLogger(2, cTR, cTMsgs, 99);
            rmm_unlock(rmmRmutex);
            return ssr;
        }

        /// <summary>
        /// Adds a topic to rTopics; the callers shown hold rmmRmutex and have paused the workers.
        /// Returns null at 100 topics, for names longer than 250 characters, or when an announcer
        /// thread cannot start.
        /// </summary>
        internal rmmRTopic _rmmRCreateTopic(String topic_name, int reliability_level)
        {
            rmmRTopic ptp = null;
            const String cTR = "_rmmRCreateTopic";
            String[] cTMsgs = new String[2];

            if (rInfo.rNumTopics >= 100)
            {
                cTMsgs[0] = String.Format(" no place for more rTopics: {0}", 100); rmmLogger(1, cTR, cTMsgs, 5);
                return null;
            }
            if (topic_name != null && topic_name.Length > 250)
            {
                cTMsgs[0] = String.Format(" TopicNmame is too long {0} {1}", topic_name.Length, 250); rmmLogger(1, cTR, cTMsgs, 5);
                return null;
            }

            // on_message and on_event start null and are set later through the Register methods;
            // find_topic ignores a topic until on_message is set.
            ptp = new rmmRTopic();
            ptp.reliability = reliability_level;
            ptp.n_streams   = 0;
            ptp.on_message  = null;
            ptp.on_event    = null;
            ptp.accept_stream = null;
            ptp.Streams     = new rmmRStream[100];
            ptp.maMutex = new object();
             
            // topicTag holds the UTF-8 bytes of the name and tagLen their count; a null name
            // leaves them unset.
            if (topic_name != null)
            {
                Encoding topicEncoder = System.Text.Encoding.UTF8;
                ptp.topicName = String.Copy(topic_name);
                ptp.topicTag = topicEncoder.GetBytes(topic_name);
                ptp.tagLen = ptp.topicTag.Length;
                
            }

            // Appended at the end; _rmmRCloseTopic removes entries by moving the last one into the
            // gap, so the order of rTopics is not stable.
            rInfo.rTopics[rInfo.rNumTopics++] = ptp;
            if (rInfo.ThreadPerTopic > 0)
            {
                // Starts announcers until there is one per topic, capped at 100; e.g. adding a
                // second topic with one thread running starts exactly one more.
                while (rInfo.NumMAthreads < 100 && rInfo.NumMAthreads < rInfo.rNumTopics)
                {
                    try
                    {
                        rInfo.maThreadID[rInfo.NumMAthreads] = new Thread(new ThreadStart(this.MessageAnnouncer));
                        rInfo.maThreadID[rInfo.NumMAthreads].Start();
                        rInfo.NumMAthreads++;
                    }
                    catch (Exception se)
                    {
                        cTMsgs[0] = String.Format(" failed to create MessageAnnouncer thread (Exception={0})", se.Message); rmmLogger(1, cTR, cTMsgs, 5);
                        return null;
                    }
                }

                // Waits until the new announcers have incremented maUP, so the thread count
                // matches NumMAthreads before the caller resumes the workers.
                while (rInfo.GlobalSync.maUP < rInfo.NumMAthreads)
                {
                    Thread.Sleep(rInfo.aConfig.BaseWaitMili);
                }
            }
            return ptp;
        }

        /// <summary>
        /// Sets a topic's message listener once; a second call fails. The topic must be one of the
        /// first rNumTopics entries of rTopics.
        /// </summary>
        internal bool rmmRRegisterMessageListener(rmmRTopic ptp, rmmOnMessageCB om)
        {
            const String rmmRRMS = "rmmRRegisterMessageListener";
            String[] rmmRRMsgs = new String[2];

            rmm_lock(rmmRmutex);
            rmmRRMsgs[0] = rmmRRMS; rmmLogger(1, rmmRRMS, rmmRRMsgs, 98);
            if (!isAlive)
            {
                rmmRRMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, rmmRRMS, rmmRRMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            // LastIndexOf with a start index searches backwards from rNumTopics - 1 to 0, exactly
            // the used part of rTopics.
            if (ptp == null || rInfo.rNumTopics <= 0
               || Array.LastIndexOf(rInfo.rTopics, ptp, rInfo.rNumTopics - 1) < 0)
            {
                rmmRRMsgs[0] = String.Format(" unrecognized topic! "); rmmLogger(1, rmmRRMS, rmmRRMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            if (ptp.on_message != null)
            {
                rmmRRMsgs[0] = String.Format(" Message Listener already set! "); rmmLogger(1, rmmRRMS, rmmRRMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            ptp.on_message = om;
            // Clears the rejected-stream list and bumps nbUpdate: streams turned away before this
            // topic had a listener get another chance, and a rejection the processor decided
            // before this change is not recorded, because reject_stream compares nbPending with
            // nbUpdate.
            lock (rInfo.nbMutex) { rInfo.nbUpdate++; rInfo.nbad = 0; }
            rmmRRMsgs[0] = rmmRRMS; rmmLogger(2, rmmRRMS, rmmRRMsgs, 99);
            rmm_unlock(rmmRmutex);
            return true;
        }

        /// <summary>
        /// Sets a topic's event listener once; later calls fail while one is set.
        /// </summary>
        internal bool rmmRRegisterEventListener(Object ptp0, rmmOnEventCB oe)
        {
            const String rmmRRMS = "rmmRRegisterMessageListener";
            String[] rmmRRMsgs = new String[2];

            rmm_lock(rmmRmutex);
            rmmRRMsgs[0] = rmmRRMS; rmmLogger(1, rmmRRMS, rmmRRMsgs, 98);
            if (!isAlive)
            {
                rmmRRMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, rmmRRMS, rmmRRMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            rmmRTopic ptp = (rmmRTopic)ptp0;
            if (ptp == null || rInfo.rNumTopics <= 0
                || Array.LastIndexOf(rInfo.rTopics, ptp, rInfo.rNumTopics - 1) < 0)
            {
                rmmRRMsgs[0] = String.Format(" unrecognized topic! "); rmmLogger(1, rmmRRMS, rmmRRMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            if (ptp.on_event != null)
            {
                rmmRRMsgs[0] = String.Format(" Event Listener already set! "); rmmLogger(1, rmmRRMS, rmmRRMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            ptp.on_event = oe;
            rmmRRMsgs[0] = rmmRRMS; rmmLogger(2, rmmRRMS, rmmRRMsgs, 99);
            rmm_unlock(rmmRmutex);
            return true;
        }

        /// <summary>
        /// Validates the topic under rmmRmutex, then removes it and its streams with the workers
        /// paused.
        /// </summary>
        internal bool rmmRCloseTopic(Object ptp0)
        {
            const String rmmRCTS = "rmmRCloseTopic";
            String[] rmmRCTMsgs = new String[2];

            rmm_lock(rmmRmutex);
            rmmRCTMsgs[0] = rmmRCTS; rmmLogger(1, rmmRCTS, rmmRCTMsgs, 98);
            if (!isAlive)
            {
                rmmRCTMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, rmmRCTS, rmmRCTMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            rmmRTopic ptp = (rmmRTopic)ptp0;
            if (ptp == null || rInfo.rNumTopics <= 0
               || Array.LastIndexOf(rInfo.rTopics, ptp, rInfo.rNumTopics - 1) < 0)
            {
                rmmRCTMsgs[0] = String.Format(" unrecognized topic! "); rmmLogger(1, rmmRCTS, rmmRCTMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            pauseThreads();
            bool status = _rmmRCloseTopic(ptp);
            resumeThreads();

            rmmRCTMsgs[0] = rmmRCTS; rmmLogger(2, rmmRCTS, rmmRCTMsgs, 99);
            rmm_unlock(rmmRmutex);
            return status;
        }

        /// <summary>
        /// Deletes the topic's streams and removes it from rTopics by moving the last topic into
        /// its slot; returns false for a topic not in the table.
        /// </summary>
        internal bool _rmmRCloseTopic(rmmRTopic ptp)
        {
            const String rmmRCTS = "_rmmRCloseTopic";
            String[] rmmRCTMsgs = new String[2];

            int index;
            if (ptp == null || rInfo.rNumTopics <= 0 ||
               (index = Array.LastIndexOf(rInfo.rTopics, ptp, rInfo.rNumTopics - 1)) < 0)
            {
                rmmRCTMsgs[0] = String.Format(" unrecognized topic! "); rmmLogger(1, rmmRCTS, rmmRCTMsgs, 5);
                return false;
            }
            // Walks from the top because delete_stream fills a removed slot with the last stream:
            // the entry at i is always the last one when deleted, so each stream is visited once.
            for (int i = (int)ptp.n_streams - 1; i >= 0; i--)
            {
                rmmRStream pst;
                if ((pst = ptp.Streams[i]) != null)
                { 
                    delete_stream(pst);
                }
            }
            // The freed last slot is cleared so rTopics beyond rNumTopics holds no stale
            // reference.
            rInfo.rTopics[index] = rInfo.rTopics[--rInfo.rNumTopics];
            rInfo.rTopics[rInfo.rNumTopics] = null;
            // In thread-per-topic mode the target thread count follows the topic count; surplus
            // announcers exit after the next pause when they see maUP above NumMAthreads.
            if (rInfo.ThreadPerTopic > 0)
            {
                rInfo.NumMAthreads = rInfo.rNumTopics;
            }
            return true;
        }

        /// <summary>
        /// Asks the topic's accept_stream callback again about each of its current streams, deletes
        /// those now refused and clears the rejected list so earlier refusals are asked again too.
        /// </summary>
        internal bool rmmRRefreshStreamList(rmmRTopic ptp)
        {
            const String rmmRRSLS = "rmmRRefreshStreamList";
            String[] rmmRRSLSMsgs = new String[2];

            rmm_lock(rmmRmutex);
            rmmRRSLSMsgs[0] = rmmRRSLS; rmmLogger(1, rmmRRSLS, rmmRRSLSMsgs, 98);
            if (!isAlive)
            {
                rmmRRSLSMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, rmmRRSLS, rmmRRSLSMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            if (ptp == null || rInfo.rNumTopics <= 0
               || Array.LastIndexOf(rInfo.rTopics, ptp, rInfo.rNumTopics - 1) < 0)
            {
                rmmRRSLSMsgs[0] = String.Format(" unrecognized topic! "); rmmLogger(1, rmmRRSLS, rmmRRSLSMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            pauseThreads();
            int i;
            for (i = (int)ptp.n_streams - 1; i >= 0; i--)
            {
                rmmRStream pst;
                if ((pst = ptp.Streams[i]) != null)
                {
                    // src_nla holds the source IPv4 address as a uint; the port is converted from
                    // network order before the callback sees it.
                    IPAddress addr = new IPAddress((long)pst.src_nla);
                    int port = (int)(ushort)IPAddress.NetworkToHostOrder((short)pst.src_port);
                    if (!ptp.accept_stream(pst.topicTag, pst.topicLen, pst.sid, addr, port))
                    {
                        delete_stream(pst);
                    }
                }
            }
            // Emptying nbad lets previously rejected stream ids be evaluated again on their next
            // packet.
            lock(rInfo.nbMutex) {rInfo.nbUpdate++; rInfo.nbad = 0;}
            resumeThreads();

            rmmRRSLSMsgs[0] = rmmRRSLS; rmmLogger(2, rmmRRSLS, rmmRRSLSMsgs, 99);
            rmm_unlock(rmmRmutex);
            return true;
        }
        
        /// <summary>
        /// Shuts the receiver down once; a second call logs and returns false. Order matters: flag
        /// the workers, close the receive socket, wake waiting threads, abort stragglers, close
        /// topics with a closing event, then release sockets and log files.
        /// </summary>
        public bool stop()
        {
            const String rmmRSs = "RMReceiver.stop";
            String[] rmmRSsMsgs = new String[2];

            rmm_lock(rmmRmutex);
            rmmRSsMsgs[0] = rmmRSs; rmmLogger(1, rmmRSs, rmmRSsMsgs, 98);
            if (!isAlive)
            {
                rmmRSsMsgs[0] = String.Format(" This instance of RMReceiver has already been stopped!"); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
                rmm_unlock(rmmRmutex);
                return false;
            }
            // goDN is the shutdown flag every worker loop tests.
            isAlive = false;
            rInfo.GlobalSync.goDN = true;
            rmmRSsMsgs[0] = String.Format(" Start waiting for threads to stop..."); rmmLogger(1, rmmRSs, rmmRSsMsgs, 7);
            Thread.Sleep(rInfo.aConfig.BaseWaitMili);
            try
            {
                // Closing the receive socket makes a ReceiveFrom blocked in a PacketReceiver fail,
                // so that thread returns to its loop and sees goDN.
                rInfo.rSockfd.Shutdown(SocketShutdown.Receive);
                rInfo.rSockfd.Close();
            }
            catch (Exception se)
            {
                rmmRSsMsgs[0] = String.Format(" Failed to close socket rSockfd (errno={0})", se.Message); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
            }
            rInfo.rSockfd = null;

            // Waits at most 50 rounds of BaseWaitMili, about 450 ms with the default 9 ms, for
            // every worker to clear its up-counter.
            int n = 50;
            while (n-- > 0 &&
                   (rInfo.GlobalSync.maUP != 0 ||
                    rInfo.GlobalSync.prUP != 0 ||
                    rInfo.GlobalSync.ppUP != 0 ||
                    rInfo.GlobalSync.ntUP != 0 ||
                    rInfo.GlobalSync.ngUP != 0))
            {
                // Wakes threads parked in rmm_wait on each condition so they can see goDN and
                // leave their loops.
                rmm_signal(rInfo.recvQcw);
                rmm_signal(rInfo.maWcw);
                rmm_signal(rInfo.nakTcw);
                Thread.Sleep(rInfo.aConfig.BaseWaitMili);
            }
            // Threads still marked up after the grace period are aborted and joined for up to 5 s
            // each by stopThread.
            if (rInfo.GlobalSync.ppUP > 0 && !stopThread(rInfo.ppThreadID))
            {
                rmmRSsMsgs[0] = String.Format(" failed to stop PacketProcessor thread "); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
            }
            if (rInfo.GlobalSync.ngUP > 0 && !stopThread(rInfo.ngThreadID))
            {
                rmmRSsMsgs[0] = String.Format(" failed to stop NAKGenerator thread "); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
            }
            if (rInfo.GlobalSync.ntUP > 0 && !stopThread(rInfo.ntThreadID))
            {
                rmmRSsMsgs[0] = String.Format(" failed to stop NAKTimer thread "); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
            }
            if (rInfo.GlobalSync.maUP > 0)
            {
                n = 0;
                for (; n < rInfo.NumMAthreads; n++)
                {
                    if (!stopThread(rInfo.maThreadID[n]))
                    {
                        rmmRSsMsgs[0] = String.Format(" failed to stop MessageAnnouncer thread "); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
                    }
                }
            }
            if (rInfo.GlobalSync.prUP > 0)
            {
                n = 0;
                for (; n < rInfo.NumPRthreads; n++)
                {
                    if (!stopThread(rInfo.prThreadID[n]))
                    {
                        rmmRSsMsgs[0] = String.Format(" failed to stop PacketReceiver thread "); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
                    }
                }
            }
            rmmRSsMsgs[0] = String.Format(" All thread have stopped!"); rmmLogger(1, rmmRSs, rmmRSsMsgs, 7);
            
            rmmRTopic ptp;
            // One EVENT_CLOSING event is built and sent to each topic that has an event listener,
            // before the topic is closed.
            Event ev = new Event();
            ev.type = 6; //EVENT_CLOSING
            ev.source = new IPEndPoint(rInfo.HostIP, 0);
            ev.nparams = 1;
            ev.event_params = new String[1];
            ev.event_params[0] = String.Format(" Receiver is closing...");
            // Walks from the last topic down because _rmmRCloseTopic moves the last topic into the
            // freed slot.
            n = rInfo.rNumTopics - 1;
            for (; n >= 0; n--)
            {
                if ((ptp = rInfo.rTopics[n]) != null)
                {
                    if (ptp.on_event != null) { ptp.on_event(ev); }
                    if (!_rmmRCloseTopic(ptp))
                    {
                        rmmRSsMsgs[0] = String.Format(" Failed to close topic "); rmmLogger(1, rmmRSs, rmmRSsMsgs, 5);
                    }
                }
            }

            if (rInfo.rSockfd != null) rInfo.rSockfd.Close();
            rInfo.tSockfd.Close();
            if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PTP_UDP) rInfo.mSockfd.Close();
            // Log writers are closed unless they are the shared standard output writer.
            if (rInfo.rConfig.sw_log != rInfo.stdout) rInfo.rConfig.sw_log.Close();
            if (rInfo.aConfig.sw_log != rInfo.stdout) rInfo.aConfig.sw_log.Close();
            rmmRSsMsgs[0] = rmmRSs; rmmLogger(2, rmmRSs, rmmRSsMsgs, 99);
            rmm_unlock(rmmRmutex);
            return true;
        }

        /// <summary>
        /// Receiver thread loop: take a buffer from recvBuffsQ, receive one packet after the
        /// 14-byte prefix, validate the IP header for PGM over IP, write the prefix, queue the
        /// buffer in recvQ and wake the processor.
        /// </summary>
        internal void PacketReceiver()
        {
            int msg_len, msg_off, iBad_read_fb, iBad_recv, iBad_psize, iBad_hsize, iBad_prot, iBad_csum, iBad_queue;
            ushort PackOff, PackLen;
            byte[] packet;
            WhyBad wb;
            BufferAccess ba = new BufferAccess();

            const String log_tag = "PacketReceiver";
            String[] msgs = new String[2];

            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = String.Copy(log_tag);
            }
            // Several receiver threads may start together, so the up-counter is updated
            // atomically.
            Interlocked.Increment(ref rInfo.GlobalSync.prUP);
            wb = rInfo.why_bad;
            // why_bad is shared by all workers, so registering the counter names is done under
            // wb_mutex; each call returns the index later passed to set_why_bad.
            lock (rInfo.wb_mutex)
            {
                iBad_read_fb = wb.add_why_bad_msg(0, log_tag, "get_buff failed");
                iBad_recv = wb.add_why_bad_msg(0, log_tag, "recvfrom failed");
                iBad_psize = wb.add_why_bad_msg(0, log_tag, "Bad packet size");
                iBad_hsize = wb.add_why_bad_msg(0, log_tag, "Bad packet size in header");
                iBad_prot = wb.add_why_bad_msg(0, log_tag, "Bad IP protocol");
                iBad_csum = wb.add_why_bad_msg(0, log_tag, "Bad CheckSum");
                iBad_queue = wb.add_why_bad_msg(0, log_tag, "RecvQ full");
            }
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 0);

            // Prefix layout written below: data offset (2), data length (2), source address (8),
            // source port (2), 14 bytes in all.
            ushort LLHeader_len = 14;
            int PacketSize = rInfo.RecvPacketSize - LLHeader_len;
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            EndPoint sa = remoteEndPoint;

            while (!rInfo.GlobalSync.goDN)
            {
                // With the pool empty, the thread records the reason and sleeps BaseWaitMili
                // between retries, giving up when shutdown begins.
                while ((packet = (byte[])rInfo.recvBuffsQ.MM_get_buff(0, out msg_len)) == null)
                {
                    wb.set_why_bad(iBad_read_fb);
                    if (rInfo.GlobalSync.goDN) break;
                    Thread.Sleep(rInfo.aConfig.BaseWaitMili);
                }
                if (rInfo.GlobalSync.goDN)
                {
                    // A buffer obtained just as shutdown began goes back to the pool so it is not
                    // lost.
                    if (packet != null) rInfo.recvBuffsQ.MM_put_buff(packet);
                    break;
                }

                while (Interlocked.CompareExchange(ref prIn, 1, 0) == 1) Thread.Sleep(5);
                // The spin on prIn just above lets one receiver at a time call ReceiveFrom and
                // update the shared counters; the finally releases it even on the continue path
                // after a receive error.
                try
                {
                    unchecked
                    {
                        // pr_wfb counts receivers waiting on the socket; NAKTimer reads it to
                        // decide whether to cycle a buffer through an empty receive pool.
                        rInfo.pr_wfb++;
                        try
                        {
                            // Data lands at offset 14 and at most RecvPacketSize - 14 bytes are
                            // read; sa is overwritten with the sender's address. For PGM over IP
                            // the bytes include the IP header.
                            msg_off = rInfo.rSockfd.ReceiveFrom(packet, LLHeader_len, PacketSize, SocketFlags.None, ref sa);
                        }
                        catch (Exception se)
                        {
                            msgs[0] = String.Format(" recvfrom error {0}", se.Message); rmmLogger(1, log_tag, msgs, 97);
                            wb.set_why_bad(iBad_recv);
                            rInfo.recvBuffsQ.MM_put_buff(packet);
                            // continue inside the try still runs the finally, so prIn is released.
                            continue;
                        }
                        rInfo.pr_wfb--;
                        rInfo.TotPacksRecv++;
                        // The statistics counters sit in an unchecked block and wrap instead of
                        // throwing on overflow.
                        rInfo.TotBytesRecv += (ulong)msg_off;
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref prIn, 0);
                }

                if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PGM_IP)
                {
                    // A raw PGM packet must at least hold the 20-byte minimal IP header.
                    if (msg_off < 20) // IP header size
                    {
                        msgs[0] = String.Format(" Bad Packet ; length less than IP-Header ; {0} {1} ", msg_off, 20); rmmLogger(1, log_tag, msgs, 97);
                        wb.set_why_bad(iBad_psize);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    ba.SetPos(LLHeader_len);
                    // The low nibble of the first IP byte counts 32-bit words, so 0x45 gives 5 × 4
                    // = 20 bytes; the PGM header then starts at 14 + 20 = 34 and its length is the
                    // received size minus 20.
                    PackOff = (ushort)((ba.GetByte(packet, 0) & 0x0F) << 2);
                    PackLen = (ushort)(msg_off - PackOff);
                    PackOff += LLHeader_len;
                    // Byte 9 of the IP header is the protocol number; anything other than PGM's
                    // 113 is dropped.
                    if (ba.GetByte(packet, 9) != 113)
                    {
                        msgs[0] = String.Format(" Bad Packet ; not PGM protocol (113) ; {0} {1}", ba.GetByte(packet, 9), 113); rmmLogger(1, log_tag, msgs, 97);
                        wb.set_why_bad(iBad_prot);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                }
                else
                {
                    // For UDP the payload follows the prefix directly and its length is the
                    // datagram size.
                    PackOff = LLHeader_len;
                    PackLen = (ushort)msg_off;
                }
                // Writes the prefix at the start of the buffer; both processors read offset and
                // length from here and the stream-set lookup reads the address and port.
                ba.SetPos(0);
                ba.PutUInt16(PackOff, packet);
                ba.PutUInt16(PackLen, packet);
                remoteEndPoint = (IPEndPoint)sa;
                // The Address property is the IPv4 address as a long and fills the 8-byte address
                // field.
                ba.PutUInt64((ulong)remoteEndPoint.Address.Address, packet);
                ba.PutUInt16((ushort)remoteEndPoint.Port, packet);
                // A full recvQ makes the thread wait on recvQcw until the processor frees room; on
                // shutdown the buffer returns to the pool instead.
                while (rInfo.recvQ.BB_put_buff(packet, true) == null)
                {
                    if (rInfo.GlobalSync.goDN)
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        break;
                    }
                    wb.set_why_bad(iBad_queue);
                    rmm_wait(rInfo.recvQcw);
                }
                // Wakes a processor waiting for packets on the same condition used for the
                // full-queue wait.
                rmm_signal(rInfo.recvQcw);
            }
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 1);
            Interlocked.Decrement(ref rInfo.GlobalSync.prUP);
        }

        /// <summary>
        /// Processor for PGM packets: for each queued buffer it checks the checksum, builds the
        /// stream id, creates a stream for the first acceptable ODATA, RDATA or SPM of an unknown
        /// sender, synchronizes the window on the first ODATA, then handles data, NAK/NCF and SPM
        /// packets.
        /// </summary>
        internal void PacketProcessor_pgm()
        {
            ushort offset, pkt_len, src_port, dest_port, topic_name_len, gsi_low;
            uint spm_sqn, high_sn, low_sn, seq, trail, gsi_high, sip;
            int n, pos, c_srch, iBad_recvQ, iBad_pktype, iBad_rmmsig, iBad_csum, iBad_opt, iBad_lwindow, iBad_rwindow, iBad_dataQ, iBad_rsrv, iNO_rsrv, iBad_bigmem, iBad_putdataQ;

            // Room for the NAK's own sequence number plus the entries of its NAK list option;
            // get_sqn_from_nak stops at this length.
            uint[] sqn_list = new uint[67];

            long last_session;
            // Eight bytes built per packet: the 6-byte global source id at header offset 8
            // followed by the sender's 2-byte port; in a NAK the two port fields are swapped, so
            // the port comes from offset 2 instead of 0.
            byte[] perm_list = new byte[8];
            // Room for a topic name of up to 250 bytes plus one.
            byte[] topic_name = new byte[251];
            rmmRTopic ptp = null;
            rmmRStream pst = null;

            NackInfo pnk;
            byte[] packet;
            String topicName;
            byte bitflag, version;
            byte[] pkt_flag = new byte[16];
            byte pkt_type, opt_type;
            IPAddress src_ip;

            WhyBad wb;
            BufferAccess ba = new BufferAccess();
            const string log_tag = "PacketProcessor";
            string[] msgs = new String[2];

            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = String.Copy(log_tag);
            }
            rInfo.GlobalSync.ppUP = 1;

            // Types with flag 1 may come from an unknown sender without being counted as bad; of
            // these only ODATA, RDATA and SPM go on to create a stream.
            pkt_flag[(int)pktType.SPM      ] = 1;
            pkt_flag[(int)pktType.ODATA    ] = 1;
            pkt_flag[(int)pktType.RDATA    ] = 1;
            pkt_flag[(int)pktType.NAK      ] = 1;
            pkt_flag[9                     ] = 0;
            pkt_flag[(int)pktType.NAKNCF   ] = 1;

            wb = rInfo.why_bad;

            lock (rInfo.wb_mutex)
            {
                iBad_recvQ = wb.add_why_bad_msg(0, log_tag, "RecvQ empty");
                iBad_pktype = wb.add_why_bad_msg(0, log_tag, "Bad Packet type");
                iBad_rmmsig = wb.add_why_bad_msg(0, log_tag, "Bad RMM signature");
                iBad_csum = wb.add_why_bad_msg(0, log_tag, "Bad CheckSum");
                iBad_opt = wb.add_why_bad_msg(0, log_tag, "Bad PGM Option");
                iBad_lwindow = wb.add_why_bad_msg(0, log_tag, "Left  of rWindow range");
                iBad_rwindow = wb.add_why_bad_msg(0, log_tag, "Right of rWindow range");
                iBad_dataQ = wb.add_why_bad_msg(0, log_tag, "Failed to allocate buffer from dataQ");
                iBad_rsrv = wb.add_why_bad_msg(0, log_tag, "Failed to allocate buffer from rsrvQ");
                iNO_rsrv = wb.add_why_bad_msg(0, log_tag, "Odata beyond rsrvQ size");
                iBad_bigmem = wb.add_why_bad_msg(0, log_tag, "Failed to allocate BIG buffer");
                iBad_putdataQ = wb.add_why_bad_msg(0, log_tag, "Failed to put packet in dataQ");
            }

            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 0);

            while (true)
            {
                // pp_get_buffer blocks for the next packet and returns null once shutdown begins,
                // which ends this loop.
                if ((packet = pp_get_buffer(wb, iBad_recvQ)) == null) break;

                ba.SetPos(0);
                // offset and pkt_len come from the prefix written by PacketReceiver; ba is then
                // positioned at the PGM header.
                offset = ba.GetUInt16(packet);
                pkt_len = ba.GetUInt16(packet);
                ba.SetPos(offset);

                /* find pkt type */
                pkt_type = ba.GetByte(packet, 4);
                // The PGM packet type is the low nibble of header byte 4, so it always indexes
                // within TotPacks and pkt_flag.
                pkt_type &= 0x0F;

                rInfo.TotPacks[pkt_type]++;

                // Over raw IP the packet's own checksum is verified; checksum returns 0 when the
                // stored field makes the ones'-complement sum come out right.
                if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PGM_IP && checksum(packet, offset, pkt_len) != 0)
                {
                    msgs[0] = String.Format(" Bad checksum "); rmmLogger(1, log_tag, msgs, 97);
                    wb.set_why_bad(iBad_csum);
                    rInfo.recvBuffsQ.MM_put_buff(packet);
                    continue;
                }

                // The first 6 bytes of perm_list take the global source id at header offset 8.
                ba.GetBytes(packet, 8, perm_list, 0, 6);
                if (pkt_type == (byte)pktType.NAK)
                {
                    ba.GetBytes(packet, 2, perm_list, 6, 2);
                }
                else
                {
                    ba.GetBytes(packet, 0, perm_list, 6, 2);
                }
                // The negative offset cancels ba's current position, so the 8 bytes are read from
                // the start of perm_list.
                last_session = (long)ba.GetUInt64(perm_list, -ba.GetPos());  // Convert perm_list to gsi

                // Known streams skip straight to processing; an unknown sender must pass the
                // checks below before a stream is created for it.
                if ((pst = find_stream(last_session)) == null)
                {
                    // Recently rejected senders are dropped without further parsing.
                    if (find_rejected_stream(last_session))
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    if (pkt_flag[(int)pkt_type] == 0)
                    {
                        msgs[0] = String.Format(" Bad Packet type ; {0,2:x} ", pkt_type); rmmLogger(1, log_tag, msgs, 97);
                        wb.set_why_bad(iBad_pktype);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    dest_port = ba.GetUInt16(packet, 2);
                    // The destination port must equal the configured data port, held in rmmSig in
                    // network order.
                    if (dest_port != rInfo.rmmSig)
                    {
                        msgs[0] = String.Format(" Bad Packet ; dest_port diff than expected ; {0} {1}", dest_port, rInfo.rmmSig); rmmLogger(1, log_tag, msgs, 97);
                        wb.set_why_bad(iBad_rmmsig);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    // Data packets carry their own sequence number at offset 16 and the trail at
                    // 20 behind a 24-byte header; SPMs carry the trail at 20 and the lead at 24
                    // behind 36 bytes. NAK and NCF from unknown senders are dropped.
                    if (pkt_type == (byte)pktType.ODATA || pkt_type == (byte)pktType.RDATA)
                    {
                        high_sn = ba.nGetUInt32(packet, 16);
                        low_sn = ba.nGetUInt32(packet, 20);

                        ba.IncPos(24);
                    }
                    else if (pkt_type == (byte)pktType.SPM)
                    {
                        high_sn = ba.nGetUInt32(packet, 24);
                        low_sn = ba.nGetUInt32(packet, 20);

                        ba.IncPos(36);
                    }
                    else
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    // The first option after the header must be OPT_LENGTH, or the sender is
                    // rejected.
                    if (ba.GetByte(packet, 0) != (byte)optType.OPT_LENGTH)
                    {
                        msgs[0] = String.Format(" Bad Packet ; 1st opt not PGM_OPT_LENGTH ; {0} {1}", ba.GetByte(packet, 0), (byte)optType.OPT_LENGTH); rmmLogger(1, log_tag, msgs, 97);
                        wb.set_why_bad(iBad_opt);
                        reject_stream(last_session);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    // Walks up to 16 options looking for OPT_NAMES, whose name length is its
                    // option length minus 4; topic_name_len starts at 251 so a walk that ends
                    // without the option leaves it above 250 and the sender is rejected.
                    n = 0;
                    topic_name_len = 251;
                    do
                    {
                        // Each pass skips the current option by its length byte, starting with
                        // OPT_LENGTH itself.
                        ba.IncPos(ba.GetByte(packet, 1));
                        if ((ba.GetByte(packet, 0) & 0x7F) == (byte)optType.OPT_NAMES)
                        {
                            if ((topic_name_len = (ushort)(ba.GetByte(packet, 1) - 4)) > 250)
                            {
                                msgs[0] = String.Format(" TopicNmame is too long {0} {1}", topic_name_len, 250); rmmLogger(1, log_tag, msgs, 5);
                                break;
                            }
                            ba.IncPos(4);
                            break;
                        }
                    } while (++n < 16 && (ba.GetByte(packet, 0) & 0x80) == 0);

                    // Too many options, or a missing or too-long name, rejects the sender.
                    if (n >= 16 || topic_name_len > 250)
                    {
                        reject_stream(last_session);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    // Records the listener generation before matching topics, so reject_stream can
                    // tell if listeners changed meanwhile.
                    lock (rInfo.nbMutex) { rInfo.nbPending = rInfo.nbUpdate; }
                    ba.GetBytes(packet, 0, topic_name, 0, (int)topic_name_len);
                    // The same bytes are read both as raw tag bytes for stream sets and as a
                    // string for exact topic matching.
                    topicName = ba.GetString(packet, (int)topic_name_len);

                    // An exact topic name with a listener wins; otherwise stream-set topics are
                    // asked, with the source address and port from the prefix.
                    if ((ptp = find_topic(topicName)) == null)
                    {
                        ba.SetPos(4);
                        src_ip = new IPAddress((long)ba.GetUInt64(packet));
                        src_port = ba.GetUInt16(packet);

                        ptp = find_streamset(topic_name, topic_name_len, last_session, src_ip, src_port);
                    }
                    if (ptp == null)
                    {
                        msgs[0] = String.Format(" Stream not requested: {0}", last_session); rmmLogger(1, log_tag, msgs, 7);
                        reject_stream(last_session);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    msgs[0] = String.Format(" New Stream recognized {0} {1} {2} ", last_session, low_sn, high_sn); rmmLogger(1, log_tag, msgs, 7);
                    pst = null;
                    // Counting itself as parked first lets pauseThreads' wait on ppOK == 1 succeed
                    // while this thread is the one pausing; the non-blocking pause avoids waiting
                    // on an API call that holds GlobalSync.mutex while waiting for this thread.
                    rInfo.GlobalSync.ppOK++;
                    if (pauseThreads(false))
                    {
                        ba.SetPos(4);
                        // The 8-byte prefix address is narrowed to its low 32 bits, the IPv4
                        // address.
                        sip = (uint)ba.GetUInt64(packet);

                        ba.SetPos(offset);
                        src_port = ba.GetUInt16(packet, 0);
                        dest_port = ba.GetUInt16(packet, 2);
                        gsi_high = ba.GetUInt32(packet, 8);
                        gsi_low = ba.GetUInt16(packet, 12);
                        // The window starts at the newer of trail and sequence number in
                        // wraparound order, e.g. trail 90 with packet 105 starts at 105, so older
                        // packets are not requested.
                        trail = (XgtY(low_sn, high_sn) ? low_sn : high_sn);
                        pst = create_stream(last_session, topic_name, topic_name_len, sip, ptp, ba, src_port,
                            dest_port, gsi_high, gsi_low, trail, high_sn);
                        rInfo.GlobalSync.ppOK--;
                        resumeThreads();
                    }
                    else
                    {
                        rInfo.GlobalSync.ppOK--;
                        msgs[0] = String.Format(" Failed to lock rmmRmutex "); rmmLogger(1, log_tag, msgs, 97);
                    }
                    // If the pause could not be taken or create_stream failed, the packet is
                    // dropped; a later packet from the sender tries again.
                    if (pst == null)
                    {
                        msgs[0] = String.Format(" Failed to create stream "); rmmLogger(1, log_tag, msgs, 6);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    // EVENT_NEW carries the "New Stream recognized" text still in msgs.
                    if (ptp.on_event != null)
                    {
                        pst.ev.type = 10; /* EVENT_NEW */
                        pst.ev.nparams = 1;
                        pst.ev.event_params = msgs;
                        ptp.on_event(pst.ev);
                    }
                }
                // mtl_offset 0 marks a stream whose window is not yet synchronized: the first
                // ODATA sets the base, RDATA, NAK and NCF are ignored until then, and SPMs are
                // still processed.
                if (pst.mtl_offset == 0)
                {
                    if (pkt_type == (byte)pktType.ODATA)
                    {
                        ba.SetPos(offset);
                        pos = ba.GetPos();

                        // Options are required; the total length in OPT_LENGTH's bytes 2-3 skips
                        // all of them at once.
                        if ((ba.GetByte(packet, 5) & rInfo.PGM_OPT_PRESENT) != 0)
                        {
                            high_sn = ba.nGetUInt32(packet, 16);

                            ba.IncPos(24);

                            if (ba.GetByte(packet, 0) != (byte)optType.OPT_LENGTH)
                            {
                                msgs[0] = String.Format(" Bad Packet ; {0} {1} ", ba.GetByte(packet, 0), (byte)optType.OPT_LENGTH); rmmLogger(1, log_tag, msgs, 5);
                                rInfo.recvBuffsQ.MM_put_buff(packet);
                                continue;
                            }
                            ba.IncPos(ba.nGetUInt16(packet, 2));
                        }
                        else
                        {
                            msgs[0] = String.Format(" Bad Packet ; {0} {1} ", 5, rInfo.PGM_OPT_PRESENT); rmmLogger(1, log_tag, msgs, 5);
                            reject_stream(last_session);
                            rInfo.recvBuffsQ.MM_put_buff(packet);
                            continue;
                        }
                        // A single version byte follows the options and must be 0.
                        version = ba.GetByte(packet);
                        if (version != 0)
                        {
                            msgs[0] = String.Format(" Bad Packet ; Version Conflict: exp {0} , rec {1}", version, (byte)0); rmmLogger(1, log_tag, msgs, 5);
                            reject_stream(last_session);
                            rInfo.recvBuffsQ.MM_put_buff(packet);
                            continue;
                        }
                        // The window, and dataQ's base, start at this packet's sequence number.
                        pst.rxw_lead = high_sn;
                        pst.rxw_trail = high_sn;
                        pst.dataQ.SQ_set_base(high_sn);
                        // Bytes from the start of the PGM header to the payload, e.g. a 24-byte
                        // header, 16 bytes of options and the version byte give 41;
                        // process_data_packet strips this many bytes from each data packet.
                        pst.mtl_offset = ba.GetPos() - pos;
                    }
                    else if (pkt_type != (byte)pktType.SPM)
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                }
                switch (pkt_type)
                {
                    case (byte)pktType.ODATA:
                    case (byte)pktType.RDATA:
                        {
                            // RDATA counts as a repair; both kinds then go through the same window
                            // handling.
                            if (pkt_type == (byte)pktType.RDATA)
                            {
                                pst.RdataPacks++;
                            }
                            ba.SetPos(offset);
                            high_sn = ba.nGetUInt32(packet, 16);
                            low_sn = ba.nGetUInt32(packet, 20);
                            // low_sn is the sender's trail and high_sn this packet's sequence
                            // number, matching process_data_packet's rxw_trail and rxw_lead
                            // parameters.
                            process_data_packet(pst, log_tag, msgs, ba, low_sn, high_sn, offset, pkt_len, packet, wb,
                                                iBad_lwindow, iBad_rwindow, iBad_dataQ, iBad_rsrv, iNO_rsrv, iBad_bigmem, iBad_putdataQ);
                            break;
                        }
                    case (byte)pktType.NAK:
                    case (byte)pktType.NAKNCF:
                        {
                            // NAKs and NCFs heard from other hosts suppress this receiver's own
                            // NAKs for the same sequence numbers; unreliable streams ignore them.
                            if (pst.reliable)
                            {
                                // An NCF means the sender confirmed the request (wait for data); a
                                // NAK means another receiver asked (back off).
                                bitflag = (pkt_type == (byte)pktType.NAKNCF) ? (byte)na_flag.TIME_NCF : (byte)na_flag.TIME_NAK;
                                n = get_sqn_from_nak(packet, offset, sqn_list, ba);
                                pst.nakSQ.SQ_lock(); /* w/o this some NAKs will be lost :( */
                                while (n-- > 0)
                                {
                                    seq = sqn_list[n];
                                    if ((pnk = (NackInfo)pst.nakSQ.SQ_get_buff(false, seq, out c_srch)) != null)
                                    {
                                        // check_nak_element compares this time with OldNakNcfTime
                                        // to notice the new NAK or NCF.
                                        pnk.NewNakNcfTime = rInfo.NakTimerCount;
                                        pnk.flag = bitflag;
                                    }
                                    else
                                    {
                                        // With no NackInfo yet, the flag is stored in the nakSQ
                                        // slot; NAKGenerator reads it when it creates the element
                                        // and starts in the matching state.
                                        pst.nakSQ.SQ_OR_flag(false, seq, out c_srch, bitflag);
                                    }
                                }
                                pst.nakSQ.SQ_unlock();
                            }
                            break;
                        }
                    case (byte)pktType.SPM:
                        {
                            // SPMs advance the trail and lead, update the NAK target and carry
                            // options for the group and shutdown.
                            ba.SetPos(offset);
                            spm_sqn = ba.nGetUInt32(packet, 16);
                            low_sn = ba.nGetUInt32(packet, 20);
                            high_sn = ba.nGetUInt32(packet, 24);
                            // A trail that passes the dataQ tail means packets before it are lost;
                            // e.g. trail 100, SPM trail 120, tail 110 wakes the announcers so they
                            // skip the gap, then the trail becomes 120.
                            if (XgtY(low_sn, pst.rxw_trail))
                            {
                                if (XgtY(low_sn, pst.dataQ.SQ_get_tailSN(false)))
                                {
                                    rmm_signal(rInfo.maWcw);
                                    rInfo.TotMaSigs++;
                                    msgs[0] = String.Format(" Stream {0}: Trail advanced beyond Tail SP {1} {2} ", pst.sid_str, pst.dataQ.SQ_get_tailSN(false), low_sn); rmmLogger(1, log_tag, msgs, 6);
                                }
                                pst.rxw_trail = low_sn;
                            }
                            // The lead only moves forward in wraparound order.
                            if (XltY(pst.rxw_lead, high_sn))
                            {
                                pst.rxw_lead = high_sn;
                            }
                            // Only an SPM newer than the last one updates the NAK destination.
                            if (XltY(pst.last_spm, spm_sqn))
                            {
                                pst.path_nla = ba.GetUInt32(packet, 32);   // PGM_PATH_NLA_OFFSET = 32
                            }
                            pst.last_spm = spm_sqn;
                            ba.IncPos(36);

                            // A malformed option chain rejects the sender's id; the existing
                            // stream is kept.
                            if (ba.GetByte(packet, 0) != (byte)optType.OPT_LENGTH)
                            {
                                msgs[0] = String.Format(" Bad SPM Packet ; {0} {1} ; ", ba.GetByte(packet, 0), (byte)optType.OPT_LENGTH); rmmLogger(1, log_tag, msgs, 5);
                                wb.set_why_bad(iBad_opt);
                                reject_stream(last_session);
                                break;
                            }
                            // Walks options until one has the end bit 0x80 set or a zero length
                            // byte, which would otherwise repeat the same option forever.
                            do
                            {
                                ba.IncPos(ba.GetByte(packet, 1));
                                opt_type = ba.GetByte(packet, 0);
                                if ((opt_type & 0x7F) == (byte)optType.OPT_JOIN)
                                {
                                    // The first OPT_JOIN fills in the group, the reliable flag and
                                    // the heartbeat timeout; later ones are ignored once mc_group
                                    // is set.
                                    if (pst.mc_group == 0)
                                    {
                                        pos = ba.GetPos();
                                        ba.IncPos(4);

                                        // The byte four past the option start is the address
                                        // length and must be 4 for an IPv4 group.
                                        n = ba.GetByte(packet);
                                        if (n != 4)
                                        {
                                            msgs[0] = String.Format(" Invalid length ({0}) for mc_group in SPM", n); rmmLogger(1, log_tag, msgs, 5);
                                        }
                                        else
                                        {
                                            pst.mc_group = ba.GetUInt32(packet);
                                            pst.reliable = (ba.GetByte(packet) != 0);
                                            // Read from the option as is and compared in
                                            // NAKGenerator with elapsed milliseconds.
                                            pst.HeartBeatTimeOut = ba.nGetUInt16(packet);
                                            ptp = pst.topic;
                                            // A topic needing reliability with an unreliable
                                            // stream raises EVENT_CONFLICT to the listener; a
                                            // reliable stream on a topic without reliability is
                                            // downgraded, so no NAKs are sent for it.
                                            if (ptp.reliability != (int)reliablityLevel.RELIABILITY_NONE && pst.reliable == false)
                                            {
                                                msgs[0] = String.Format(" Stream is not reliable while topic require reliability! "); 
                                                if (ptp.on_event != null)
                                                {
                                                    pst.ev.type = 4; //EVENT_CONFLICT
                                                    pst.ev.nparams = 1;
                                                    pst.ev.event_params = msgs;
                                                    ptp.on_event(pst.ev);
                                                }
                                            }
                                            else if (ptp.reliability == (int)reliablityLevel.RELIABILITY_NONE && pst.reliable == true)
                                            {
                                                msgs[0] = String.Format(" Stream is reliable while topic does not require reliability! "); rmmLogger(1, log_tag, msgs, 7);
                                                pst.reliable = false;
                                            }
                                            // Restores the position to the option start so the
                                            // walk continues from this option's length byte.
                                            ba.SetPos(pos);
                                        }
                                    }
                                }
                                else if ((opt_type & 0x7F) == (byte)optType.OPT_END)
                                {
                                    // OPT_END announces that the sender is closing; the stream is
                                    // kept and the listener gets EVENT_SHUTDOWN.
                                    msgs[0] = String.Format(" Stream is about to shutdown!! "); rmmLogger(1, log_tag, msgs, 7);
                                    ptp = pst.topic;
                                    if (ptp.on_event != null)
                                    {
                                        pst.ev.type = 5; //EVENT_SHUTDOWN
                                        pst.ev.nparams = 1;
                                        pst.ev.event_params = msgs;
                                        ptp.on_event(pst.ev);
                                    }
                                }
                            } while ((opt_type & 0x80) == 0 && ba.GetByte(packet, 1) != 0);
                            break;
                        }
                    default:
                        {
                            msgs[0] = String.Format(" Bad Packet Type; {0,2:x} ", pkt_type); rmmLogger(1, log_tag, msgs, 5);
                            break;
                        }
                }
                // The receive buffer goes back to its pool after every handled packet; data
                // already copied into dataQ lives in separate buffers.
                rInfo.recvBuffsQ.MM_put_buff(packet);
            } /* while(TRUE) */

            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 1);
            rInfo.GlobalSync.ppUP = 0;
        }

        /// <summary>
        /// Processor for the PTP format over UDP. The header is a version byte (5), a type byte, an
        /// 8-byte stream id, then sequence numbers, an option count and a length-prefixed topic
        /// name; types 1 data, 2 control and 3 NAK are handled.
        /// </summary>
        internal void PacketProcessor_ptp()
        {
            ushort offset, pkt_len, src_port, dest_port, gsi_low, topic_name_len, mc_ptlen;
            uint high_sn, low_sn, seq, nseq, gsi_high, trail, sip;
            int c_srch, pkt_end_off, iBad_recvQ, iBad_pktype, iBad_rmmsig, iBad_csum, iBad_opt, iBad_lwindow, iBad_rwindow, iBad_dataQ, iBad_rsrv, iNO_rsrv, iBad_bigmem, iBad_putdataQ;

            byte[] topic_name = new byte[251];
            long last_session;
            byte bitflag, pkt_type, n_options, urgentOn, cp_type;
            rmmRTopic ptp = null;
            rmmRStream pst = null;
            NackInfo pnk;
            byte[] packet;
            String topicName;
            String mc_str;
            IPAddress mc_ip, src_ip;

            byte[] pkt_flag = new byte[16];
            WhyBad wb;
            BufferAccess ba = new BufferAccess();
            const string log_tag = "PacketProcessor";
            string[] msgs = new String[2];

            rInfo.GlobalSync.ppUP = 1;
            // Data and control may come from unknown senders; NAK is allowed past this check but
            // dropped below, type 4 and other unflagged types count as bad.
            pkt_flag[1] = 1;    /* data */
            pkt_flag[2] = 1;    /* control */
            pkt_flag[3] = 1;    /* NAK */
            pkt_flag[4] = 0;

            wb = rInfo.why_bad;

            lock (rInfo.wb_mutex)
            {
                iBad_recvQ = wb.add_why_bad_msg(0, log_tag, "RecvQ empty");
                iBad_pktype = wb.add_why_bad_msg(0, log_tag, "Bad Packet type");
                iBad_rmmsig = wb.add_why_bad_msg(0, log_tag, "Bad RMM signature");
                iBad_csum = wb.add_why_bad_msg(0, log_tag, "Bad CheckSum");
                iBad_opt = wb.add_why_bad_msg(0, log_tag, "Bad PGM Option");
                iBad_lwindow = wb.add_why_bad_msg(0, log_tag, "Left  of rWindow range");
                iBad_rwindow = wb.add_why_bad_msg(0, log_tag, "Right of rWindow range");
                iBad_dataQ = wb.add_why_bad_msg(0, log_tag, "Failed to allocate buffer from dataQ");
                iBad_rsrv = wb.add_why_bad_msg(0, log_tag, "Failed to allocate buffer from rsrvQ");
                iNO_rsrv = wb.add_why_bad_msg(0, log_tag, "Odata beyond rsrvQ size");
                iBad_bigmem = wb.add_why_bad_msg(0, log_tag, "Failed to allocate BIG buffer");
                iBad_putdataQ = wb.add_why_bad_msg(0, log_tag, "Failed to put packet in dataQ");
            }

            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 0);
            while (true)
            {
                if ((packet = pp_get_buffer(wb, iBad_recvQ)) == null) break;

                ba.SetPos(0);
                offset = ba.GetUInt16(packet);
                pkt_len = ba.GetUInt16(packet);
                ba.SetPos(offset);
                pkt_type = ba.GetByte(packet, 1);
                pkt_type &= 0x0F;

                rInfo.TotPacks[pkt_type]++;

                // The stream id is taken directly from header bytes 2-9.
                last_session = (long)ba.GetUInt64(packet, 2);
                if ((pst = find_stream(last_session)) == null)
                {
                    if (find_rejected_stream(last_session))
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    if (pkt_flag[(int)pkt_type] == 0)
                    {
                        msgs[0] = String.Format(" Bad Packet type ; {0,2:x} ", pkt_type); rmmLogger(1, log_tag, msgs, 97);
                        wb.set_why_bad(iBad_pktype);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    // A different version byte rejects the sender.
                    if (ba.GetByte(packet, 0) != 5)
                    {
                        msgs[0] = String.Format(" Bad Packet ; Version Conflict: exp {0} , rec {1}", ba.GetByte(packet, 0), (byte)5); rmmLogger(1, log_tag, msgs, 5);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        reject_stream(last_session);
                        continue;
                    }
                    // Only data and control packets can create a stream.
                    if (pkt_type != 1 && pkt_type != 2)
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    // Skips version, type and stream id to reach the lead and trail.
                    ba.IncPos(10);
                    high_sn = ba.nGetUInt32(packet);
                    low_sn = ba.nGetUInt32(packet);
                    // The option count must be zero in this format.
                    if (ba.GetByte(packet) != 0)
                    {
                        msgs[0] = String.Format(" Bad Packet ; n_options not zero!"); rmmLogger(1, log_tag, msgs, 5);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        reject_stream(last_session);
                        continue;
                    }
                    // The topic name length is a network-order 16-bit field; above 250 the sender
                    // is rejected.
                    topic_name_len = ba.nGetUInt16(packet);
                    if (topic_name_len > 250)
                    {
                        msgs[0] = String.Format(" TopicNmame is too long {0} {1}", topic_name_len, 250); rmmLogger(1, log_tag, msgs, 5);
                        reject_stream(last_session);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    // Same listener-generation snapshot as in PacketProcessor_pgm.
                    lock (rInfo.nbMutex) { rInfo.nbPending = rInfo.nbUpdate; }
                    ba.GetBytes(packet, 0, topic_name, 0, topic_name_len);
                    topicName = ba.GetString(packet, topic_name_len);

                    // Topic match first, then stream sets, exactly as for PGM.
                    if ((ptp = find_topic(topicName)) == null)
                    {
                        ba.SetPos(4);
                        src_ip = new IPAddress((long)ba.GetUInt64(packet));
                        src_port = ba.GetUInt16(packet);

                        ptp = find_streamset(topic_name, topic_name_len, last_session, src_ip, src_port);
                    }
                    if (ptp == null)
                    {
                        msgs[0] = String.Format(" Stream not requested: {0,16:x}", last_session); rmmLogger(1, log_tag, msgs, 6);
                        reject_stream(last_session);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }

                    msgs[0] = String.Format(" New Stream recognized {0,16:x} {1} {2} ", last_session, low_sn, high_sn); rmmLogger(1, log_tag, msgs, 7);
                    pst = null;
                    // Same parking trick as PacketProcessor_pgm: counting itself parked lets its
                    // own pauseThreads call succeed.
                    rInfo.GlobalSync.ppOK++;
                    if (pauseThreads(false))
                    {
                        ba.SetPos(4);
                        sip = (uint)ba.GetUInt64(packet);
                        // The source port comes from the prefix (the UDP source port), read as
                        // network order.
                        src_port = ba.nGetUInt16(packet);

                        ba.SetPos(offset);
                        dest_port = ba.GetUInt16(packet, 2);
                        // Header bytes 4-9; create_stream uses gsi_low as the port for unicast
                        // NAKs.
                        gsi_high = ba.GetUInt32(packet, 4);
                        gsi_low = ba.GetUInt16(packet, 8);
                        // Window start is the newer of the two sequence numbers, as in the PGM
                        // parser.
                        trail = (XgtY(low_sn, high_sn) ? low_sn : high_sn);
                        pst = create_stream(last_session, topic_name, topic_name_len, sip, ptp, ba, src_port,
                            dest_port, gsi_high, gsi_low, trail, high_sn);
                        rInfo.GlobalSync.ppOK--;
                        resumeThreads();
                    }
                    else
                    {
                        rInfo.GlobalSync.ppOK--;
                        msgs[0] = String.Format(" Failed to lock rmmRmutex "); rmmLogger(1, log_tag, msgs, 97);
                    }
                    if (pst == null)
                    {
                        msgs[0] = String.Format(" Failed to create stream "); rmmLogger(1, log_tag, msgs, 6);
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                    if (ptp.on_event != null)
                    {
                        pst.ev.type = 10; /* EVENT_NEW */
                        pst.ev.nparams = 1;
                        pst.ev.event_params = msgs;
                        ptp.on_event(pst.ev);
                    }
                }
                // The first data packet synchronizes the window; control packets are processed
                // before that, other types are dropped.
                if (pst.mtl_offset == 0)
                {
                    if (pkt_type == 1)
                    {
                        ba.SetPos(offset);
                        ba.IncPos(10);
                        high_sn = ba.nGetUInt32(packet);
                        low_sn = ba.nGetUInt32(packet);
                        n_options = ba.GetByte(packet);

                        if (n_options != 0)
                        {
                            msgs[0] = String.Format(" Bad Packet ; n_options not zero {0:x} ", n_options); rmmLogger(1, log_tag, msgs, 5);
                            reject_stream(last_session);
                            rInfo.recvBuffsQ.MM_put_buff(packet);
                            continue;
                        }
                        topic_name_len = ba.nGetUInt16(packet);
                        pst.rxw_lead = high_sn;
                        pst.rxw_trail = high_sn;
                        pst.dataQ.SQ_set_base(high_sn);
                        // Payload offset is header 10, sequence numbers 8, option count 1, name
                        // length 2 and the name: "abc" gives 10 + 8 + 1 + 2 + 3 = 24.
                        pst.mtl_offset = ba.GetPos() + topic_name_len - offset;
                    }
                    else if (pkt_type != 2)
                    {
                        rInfo.recvBuffsQ.MM_put_buff(packet);
                        continue;
                    }
                }
                switch (pkt_type)
                {
                    case 1: /* data */
                        {
                            // Sequence numbers follow the 10-byte header; lead comes first, then
                            // trail.
                            ba.SetPos(offset + 10);
                            high_sn = ba.nGetUInt32(packet);
                            low_sn = ba.nGetUInt32(packet);
                            process_data_packet(pst, log_tag, msgs, ba, low_sn, high_sn, offset, pkt_len, packet, wb,
                                iBad_lwindow, iBad_rwindow, iBad_dataQ, iBad_rsrv, iNO_rsrv, iBad_bigmem, iBad_putdataQ);
                            break;
                        }
                    case 3: /* NAK */
                        {
                            // NAKs from other receivers suppress this receiver's NAKs for the same
                            // ranges, but only for reliable streams.
                            if (pst.reliable)
                            {
                                bitflag = (byte)na_flag.TIME_NAK;
                                ba.SetPos(offset + 10);
                                // The NAK body after the header is a list of (start, count) pairs
                                // running to the packet end.
                                pkt_end_off = offset + pkt_len;
                                nseq = 0;
                                pst.nakSQ.SQ_lock();
                                while (ba.GetPos() < pkt_end_off)
                                {
                                    seq = ba.nGetUInt32(packet);
                                    // Each run is capped at MaxSqnPerNack; e.g. (500, 3) marks
                                    // 500, 501 and 502.
                                    nseq = Math.Min(ba.nGetUInt32(packet), (uint)rInfo.MaxSqnPerNack);
                                    while (nseq-- > 0)
                                    {
                                        if ((pnk = (NackInfo)pst.nakSQ.SQ_get_buff(false, seq, out c_srch)) != null)
                                        {
                                            pnk.NewNakNcfTime = rInfo.NakTimerCount;
                                            pnk.flag = bitflag;
                                        }
                                        else
                                        {
                                            pst.nakSQ.SQ_OR_flag(false, seq, out c_srch, bitflag);
                                        }
                                        ++seq;
                                    }
                                }
                                pst.nakSQ.SQ_unlock();
                            }
                            break;
                        }
                    case 2: /* control */
                        {
                            // Control packets advance trail and lead just as SPMs do.
                            ba.SetPos(offset + 10);
                            high_sn = ba.nGetUInt32(packet);
                            low_sn = ba.nGetUInt32(packet);
                            // A trail past the dataQ tail means loss, so the announcers are woken
                            // to skip the gap.
                            if (XgtY(low_sn, pst.rxw_trail))
                            {
                                if (XgtY(low_sn, pst.dataQ.SQ_get_tailSN(false)))
                                {
                                    rmm_signal(rInfo.maWcw);
                                    rInfo.TotMaSigs++;
                                    msgs[0] = String.Format(" Stream {0}: Trail advanced beyond Tail SP {1} {2} ", pst.sid_str, pst.dataQ.SQ_get_tailSN(false), low_sn); rmmLogger(1, log_tag, msgs, 6);
                                }
                                pst.rxw_trail = low_sn;
                            }
                            if (XltY(pst.rxw_lead, high_sn))
                            {
                                pst.rxw_lead = high_sn;
                            }
                            // Counting control packets here lets NAKGenerator's heartbeat check
                            // see activity even when no data arrives.
                            pst.last_spm++;

                            // A nonzero byte here is logged and the rest of the packet is skipped.
                            urgentOn = ba.GetByte(packet);
                            if (urgentOn != 0)
                            {
                                msgs[0] = String.Format(" Bad CP Packet ; n_options not zero {0:x} ", urgentOn); rmmLogger(1, log_tag, msgs, 97);
                            }
                            else
                            {
                                topic_name_len = ba.nGetUInt16(packet);
                                // The control type sits three bytes past the end of the topic
                                // name.
                                cp_type = ba.GetByte(packet, topic_name_len + 3);
                                if (cp_type == (byte)cpType.CP_END)
                                {
                                    msgs[0] = String.Format(" Stream is about to shutdown!! "); rmmLogger(1, log_tag, msgs, 7);
                                    ptp = pst.topic;
                                    if (ptp.on_event != null)
                                    {
                                        pst.ev.type = 5; //EVENT_SHUTDOWN
                                        pst.ev.nparams = 1;
                                        pst.ev.event_params = msgs;
                                        ptp.on_event(pst.ev);
                                    }
                                }
                                else if (pst.mc_group == 0)
                                {
                                    // Until a group is known, each control packet is read for
                                    // heartbeat timeout, reliability and group address.
                                    ba.IncPos(topic_name_len);
                                    // The heartbeat field is in seconds and is stored in
                                    // milliseconds.
                                    pst.HeartBeatTimeOut = ba.nGetUInt16(packet) * 1000;
                                    pst.reliable = (ba.GetByte(packet) != 0);
                                    ptp = pst.topic;

                                    // Same conflict handling as for PGM: EVENT_CONFLICT when the
                                    // topic needs reliability, silent downgrade in the reverse
                                    // case.
                                    if (ptp.reliability != (int)reliablityLevel.RELIABILITY_NONE && pst.reliable == false)
                                    {
                                        msgs[0] = String.Format(" Stream is not reliable while topic require reliability! "); 
                                        if (ptp.on_event != null)
                                        {
                                            pst.ev.type = 4; //EVENT_CONFLICT
                                            pst.ev.nparams = 1;
                                            pst.ev.event_params = msgs;
                                            ptp.on_event(pst.ev);
                                        }
                                    }
                                    else if (ptp.reliability == (int)reliablityLevel.RELIABILITY_NONE && pst.reliable == true)
                                    {
                                        msgs[0] = String.Format(" Stream is reliable while topic does not require reliability! "); rmmLogger(1, log_tag, msgs, 7);
                                        pst.reliable = false;
                                    }
                                    ba.IncPos(1);   // now points to mc_address_length
                                    // The group address is a length-prefixed text address.
                                    mc_ptlen = ba.nGetUInt16(packet);
                                    mc_str = ba.GetString(packet, mc_ptlen);
                                    try
                                    {
                                        mc_ip = IPAddress.Parse(mc_str);
                                        pst.mc_group = (uint)mc_ip.Address;
                                        // Once set, mc_group makes buildNsendNAK_ptp also
                                        // multicast each NAK to this address on DataPort.
                                        pst.sa_nk_mcg.Address = mc_ip;
                                    }
                                    catch
                                    {
                                        msgs[0] = String.Format(" Failed to parse mc_address ({0}) in control packet ", mc_str); rmmLogger(1, log_tag, msgs, 5);
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            msgs[0] = String.Format(" Bad Packet Type {0,2:x} ", pkt_type); rmmLogger(1, log_tag, msgs, 5);
                            break;
                        }
                }
                rInfo.recvBuffsQ.MM_put_buff(packet);
            } /* while(TRUE) */

            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 1);
            rInfo.GlobalSync.ppUP = 0;
        }

        /// <summary>
        /// Blocks the processor until recvQ yields a packet and any pause is over; returns null
        /// once shutdown begins.
        /// </summary>
        internal byte[] pp_get_buffer(WhyBad wb, int iBad_recvQ)
        {
            // While waiting, the processor counts as parked so pauseThreads from an API call can
            // go ahead.
            rInfo.GlobalSync.ppOK = 1;
            rInfo.pp_wfb++;
            byte[] packet;
            while ((packet = (byte[])rInfo.recvQ.BB_get_buff(true)) == null)
            {
                if (rInfo.GlobalSync.goDN) break;
                wb.set_why_bad(iBad_recvQ);
                rmm_wait(rInfo.recvQcw);
            }
            // recvQcw is shared by both directions, so taking a packet also wakes a receiver
            // waiting for room in a full recvQ.
            rmm_signal(rInfo.recvQcw);
            if (rInfo.GlobalSync.goDN)
            {
                if (packet != null) rInfo.recvBuffsQ.MM_put_buff(packet);
                return null;
            }
            rInfo.GlobalSync.ppOK = 0;
            // Parks while a pause is in progress; the outer loop catches a new pause raised
            // between the inner loop's exit and clearing ppOK.
            while (rInfo.GlobalSync.isON)
            {
                rInfo.GlobalSync.ppOK = 1;
                while (rInfo.GlobalSync.isON)
                {
                    Thread.Sleep(rInfo.aConfig.BaseWaitMili);
                }
                rInfo.GlobalSync.ppOK = 0;
            }
            rInfo.pp_wfb--;
            return packet;
        }

        /// <summary>
        /// Stores one data packet in the stream window: advances the trail, drops duplicates and
        /// out-of-window packets, copies the payload into a data buffer, inserts it in dataQ, wakes
        /// the announcers, and moves the lead forward.
        /// </summary>
        internal void process_data_packet(rmmRStream pst, String myName, String[] LogMsg, BufferAccess ba, uint rxw_trail, uint rxw_lead,
                                          ushort PackOff, ushort PackLen, byte[] packet, WhyBad wb, int iBad_lout, int iBad_rout,
                                          int iBad_mem0, int iBad_mem1, int iBad_mem2, int iBad_mem3, int iBad_mem4)
        {
            int c_srch;
            byte[] pack;
            /* slide trailing edge of the window */
            if (XltY(pst.rxw_trail, rxw_trail))
            {
                if (XgtY(rxw_trail, pst.dataQ.SQ_get_tailSN(false)))
                {
                    LogMsg[0] = String.Format(" Stream {0}: Trail advanced beyond Tail !! {1} {2} ", pst.sid_str, pst.dataQ.SQ_get_tailSN(false), rxw_trail); rmmLogger(1, myName, LogMsg, 6);
                }
                // The sender's trail only moves forward; the log above only reports that it passed
                // the dataQ tail.
                pst.rxw_trail = rxw_trail;
            }
            // c_srch reports where the sequence number falls: 0 inside the window, -1 left of it,
            // other values right of it.
            pack = (byte[])pst.dataQ.SQ_get_buff(false, rxw_lead, out c_srch);
            if (c_srch == 0)
            {
                if (pack != null)
                {
                    /* Already have the packet - ignore it */
                    pst.DupPacks++;
                    // A packet already present is counted as a duplicate and not copied again.
                    return;
                }
            }
            else if (c_srch == -1) /* too far to left */
            {
                // A packet left of the window is older than anything still kept and is dropped.
                LogMsg[0] = String.Format(" Packet is left of rWindow range ({0} {1} {2})", pst.dataQ.SQ_get_tailSN(false), rxw_lead, pst.dataQ.SQ_get_headSN(false)); rmmLogger(1, myName, LogMsg, 97);
                wb.set_why_bad(iBad_lout);
                return;
            }
            else /* too far to right */
            {
                // A packet right of the window cannot be stored; only the lead is advanced so NAK
                // generation can see the gap later.
                LogMsg[0] = String.Format(" Packet is right of rWindow range ({0} {1} {2})", pst.dataQ.SQ_get_tailSN(false), rxw_lead, pst.dataQ.SQ_get_headSN(false)); rmmLogger(1, myName, LogMsg, 97);
                wb.set_why_bad(iBad_rout);
                if (XltY(pst.rxw_lead, rxw_lead))
                {
                    pst.rxw_lead = rxw_lead;
                }
                return;
            }

            /* Create a new buffer for packet from rsrvQ or backup buffers */
            if ((PackLen <= rInfo.DataPacketSize))
            {
                // Packets that fit DataPacketSize use the pool; when it is empty a reserve buffer
                // is used only for packets close to the tail: with tail 1000 and 1024 reserve
                // buffers, sequence 1500 gets one but 2100 does not.
                if ((pack = (byte[])rInfo.dataBuffsQ.MM_get_buff(0, out c_srch)) == null)
                {
                    wb.set_why_bad(iBad_mem0);
                    if ((int)(rxw_lead - pst.dataQ.SQ_get_tailSN(false)) < rInfo.rsrvQ.BB_get_nBuffs(false))
                    {
                        if ((pack = (byte[])rInfo.rsrvQ.BB_get_buff(true)) == null)
                        {
                            wb.set_why_bad(iBad_mem1);
                        }
                    }
                    else
                    {
                        wb.set_why_bad(iBad_mem2);
                    }
                }
            }
            else if ((pack = new byte[PackLen]) == null)
            {
                // Packets larger than DataPacketSize get a buffer of their own exact size.
                wb.set_why_bad(iBad_mem3);
            }
            if (pack != null)
            {
                // Strips the transport header: the stored payload starts mtl_offset bytes further
                // and is that much shorter.
                PackLen -= (ushort)(pst.mtl_offset);
                PackOff += (ushort)(pst.mtl_offset);
                ba.SetPos(0);
                // The new buffer begins with the 2-byte payload length, which the parseMTL
                // functions read first.
                ba.PutUInt16(PackLen, pack);
                ba.PutBytes(pack, packet, (int)PackOff, (int)PackLen);
                byte[] x;
                // SQ_put_buff returns the buffer stored at that slot: null on failure, another
                // buffer when a copy arrived first, this buffer on success.
                if ((x = (byte[])pst.dataQ.SQ_put_buff(true, rxw_lead, out c_srch, pack)) == null)
                {
                    wb.set_why_bad(iBad_mem4);
                    rInfo.dataBuffsQ.MM_put_buff(pack);
                    pack = null;
                }
                else
                {
                    if (pack != x)
                    {
                        rInfo.dataBuffsQ.MM_put_buff(pack);
                        pst.DupPacks++;
                    }
                    else
                    {
                        // A newly stored packet wakes an announcer and is counted for the
                        // throughput and chunk calculations in NAKTimer.
                        rmm_signal(rInfo.maWcw);
                        rInfo.TotMaSigs++;
                        rInfo.TotPacksIn++;
                        pst.TotPacksIn++;
                    }
                }
            }
            // Moves the lead forward to this packet; raising NakAlertCount wakes NAKGenerator's
            // wait loop before its next timed cycle.
            if (XgtY(rxw_lead, pst.rxw_lead))
            {
                pst.rxw_lead = rxw_lead;
                if (pack == null || XgtY(rxw_lead, pst.rxw_lead + 1))
                {
                    rInfo.NakAlertCount++;
                }
            }
        }

        /// <summary>
        /// Timer thread ticking every NackTimerCycle ms: advances NakTimerCount, wakes
        /// NAKGenerator, nudges starved pools and waiters, tracks memory alerts, refills the
        /// reserve, recomputes per-stream chunk sizes, takes snapshots and corrects clock drift
        /// once per second.
        /// </summary>
        internal void NAKTimer()
        {
            int i, n_hops, hops_per_sec, sleep_ms, tick, spm_period, tput_period, drift, tmk, alert;
            ulong SpmAlertTime = 0;
            ulong RecoveryCkTime = 0;
            ulong SnapShotTime = 0;
            ulong ThroughPutTime = 0;
            ulong[] timeStamp = new ulong[2];
            ulong totPktsIn, lastPktsRecv;
            byte[] mbuff;
            rmmRStream pst;
            NackInfo pnk;
            WhyBad wb;
            const string log_tag = "NAKTimer";
            string[] msgs = new String[2];

            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = String.Copy(log_tag);
            }
            rInfo.GlobalSync.ntUP = 1;
            wb = rInfo.why_bad;

            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 0);
            lock (rInfo.wb_mutex) { tmk = wb.add_why_bad_msg(0, log_tag, "Timer updated"); }
            n_hops = 0;
            // With the default 9 ms cycle: 1000 / 9 = 111 ticks per second, SPM probing every 27
            // ms and throughput checks every 54 ms.
            hops_per_sec = 1000 / rInfo.aConfig.NackTimerCycle;
            sleep_ms = rInfo.aConfig.NackTimerCycle;
            rInfo.NakTimerCount = (ulong)rInfo.aConfig.NackTimerCycle;
            tick = rInfo.aConfig.NackTimerCycle;
            spm_period = 3 * rInfo.aConfig.NackTimerCycle;
            tput_period = 6 * rInfo.aConfig.NackTimerCycle;
            lastPktsRecv = rInfo.TotPacksRecv;
            timeStamp[0] = rmmTime();
            while (!rInfo.GlobalSync.goDN)
            {
                // Counts as parked while sleeping, so pauseThreads need not wait for this thread.
                rInfo.GlobalSync.ntOK = 1;
                Thread.Sleep(sleep_ms);
                rInfo.GlobalSync.ntOK = 0;
                // Parks for the duration of a pause; the outer loop catches a pause raised again
                // before ntOK is cleared.
                while (rInfo.GlobalSync.isON)
                {
                    rInfo.GlobalSync.ntOK = 1;
                    while (rInfo.GlobalSync.isON)
                    {
                        Thread.Sleep(rInfo.aConfig.BaseWaitMili);
                    }
                    rInfo.GlobalSync.ntOK = 0;
                }
                // NakTimerCount advances by the nominal tick, not by measured time; the drift
                // correction below keeps it near real milliseconds.
                rInfo.NakTimerCount += (ulong)tick;
                rmm_signal(rInfo.nakTcw);

                // Checked only while receivers wait and the receive pool reports nothing free; a
                // buffer obtained here goes straight back to the pool, where the waiting thread's
                // next MM_get_buff can take it.
                if (rInfo.pr_wfb > 0 && rInfo.recvBuffsQ.MM_get_nBuffs() == 0)
                {
                    if ((mbuff = (byte[])rInfo.recvBuffsQ.MM_get_buff(0, out alert)) != null)
                    {
                        rInfo.recvBuffsQ.MM_put_buff(mbuff);
                    }
                }
                if (rInfo.pp_wfb > 0 && rInfo.dataBuffsQ.MM_get_nBuffs() == 0)
                {
                    if ((mbuff = (byte[])rInfo.dataBuffsQ.MM_get_buff(0, out alert)) != null)
                    {
                        rInfo.dataBuffsQ.MM_put_buff(mbuff);
                    }
                }
                // isOn above zero means NAKGenerator waits on nakTcw; the NAK element pool gets
                // the same treatment.
                if (rInfo.nakTcw.isOn > 0 && rInfo.nackStrucQ.MM_get_nBuffs() == 0)
                {
                    if ((pnk = (NackInfo)rInfo.nackStrucQ.MM_get_buff(0, out alert)) != null)
                    {
                        rInfo.nackStrucQ.MM_put_buff(pnk);
                    }
                }
                // A waiting processor with packets in recvQ is signalled again, since rmm_signal
                // pulses only when a waiter is registered and a wake-up could otherwise be missed.
                if (rInfo.pp_wfb > 0 && rInfo.recvQ.BB_get_nBuffs(false) > 0)
                {
                    rmm_signal(rInfo.recvQcw);
                }

                // Probes the data pool every spm_period ms; the out value of MM_get_buff becomes
                // MemoryAlertLevel.
                if (SpmAlertTime < rInfo.NakTimerCount)
                {
                    SpmAlertTime += (ulong)spm_period;
                    if ((mbuff = (byte[])rInfo.dataBuffsQ.MM_get_buff(0, out alert)) != null)
                    {
                        rInfo.dataBuffsQ.MM_put_buff(mbuff);
                    }
                    rInfo.MemoryAlertLevel = alert;
                }
                // Crisis mode lasts MemoryCrisisCycle ms (default 100) after an alert, then
                // clears; check_nak_element holds back NAKs far from the tail while it is set.
                if (rInfo.MemoryCrisisMode > 0)
                {
                    if (RecoveryCkTime < rInfo.NakTimerCount)
                    {
                        rInfo.MemoryCrisisMode = 0;
                    }
                }
                else if (rInfo.MemoryAlertLevel > 0)
                {
                    // Above level 1 the data pool is shrunk by one and a reserve buffer is given
                    // back to it.
                    if (rInfo.MemoryAlertLevel > 1)
                    {
                        rInfo.dataBuffsQ.MM_dec_size(0);
                        if ((mbuff = (byte[])rInfo.rsrvQ.BB_get_buff(true)) != null)
                        {
                            rInfo.dataBuffsQ.MM_put_buff(mbuff);
                        }
                    }
                    rInfo.MemoryCrisisMode = rInfo.MemoryAlertLevel;
                    RecoveryCkTime = rInfo.NakTimerCount + (ulong)rInfo.aConfig.MemoryCrisisCycle;
                }
                // Refills the reserve from the data pool up to rsrvQsize; a buffer rsrvQ refuses
                // goes back to the pool.
                while (rInfo.rsrvQ.BB_get_nBuffs(false) < rInfo.rsrvQsize)
                {
                    if ((mbuff = (byte[])rInfo.dataBuffsQ.MM_get_buff(0, out alert)) == null) break;
                    if (rInfo.rsrvQ.BB_put_buff(mbuff, true) == null)
                    {
                        rInfo.dataBuffsQ.MM_put_buff(mbuff);
                        break;
                    }
                }

                // Every tput_period ms, sets each stream's ChunkSize from its share of undelivered
                // packets: with backlogs 300 and 100 out of 400, two streams get 1 + 128 × 300 /
                // 400 = 97 and 1 + 128 × 100 / 400 = 33.
                if (ThroughPutTime < rInfo.NakTimerCount)
                {
                    ThroughPutTime += (ulong)tput_period;
                    totPktsIn = 0;
                    for (i = 0; i < rInfo.rNumStreams; i++)
                    {
                        pst = rInfo.rStreams[i];
                        totPktsIn += pst.TotPacksOut;
                    }
                    rInfo.TotPacksOut = totPktsIn;
                    if ((totPktsIn = rInfo.TotPacksIn - rInfo.TotPacksOut) > 0)
                    {
                        rmm_signal(rInfo.maWcw);
                        for (i = 0; i < rInfo.rNumStreams; i++)
                        {
                            pst = rInfo.rStreams[i];
                            pst.ChunkSize = 1 + 64 * rInfo.rNumStreams * (int)(pst.TotPacksIn - pst.TotPacksOut) / (int)totPktsIn;
                        }
                    }
                }
                // Snapshots run only when SnapShotCycle is positive, once per cycle of
                // NakTimerCount.
                if (rInfo.SnapShotCycle > 0 && SnapShotTime < rInfo.NakTimerCount)
                {
                    SnapShotTime += (ulong)rInfo.SnapShotCycle;
                    SnapShot();
                }

                // About once a second compares real elapsed time with ticks × hops: 111 hops of 9
                // ms expect 999 ms; 1110 ms measured gives drift 111, tick grows by 1 to 10 and
                // the counter jumps by 111.
                if (++n_hops >= hops_per_sec)
                {
                    timeStamp[1] = rmmTime();
                    drift = (int)(timeStamp[1] - timeStamp[0]) - hops_per_sec * tick;
                    tick += drift / hops_per_sec;
                    if (drift > 0)
                    {
                        rInfo.NakTimerCount += (ulong)drift;
                        wb.set_why_bad(tmk);
                        msgs[0] = String.Format(" Counter updated by {0} msecs ({1} {2})", drift, tick, rInfo.aConfig.NackTimerCycle); rmmLogger(2, log_tag, msgs, 97);
                    }
                    // Enables polling waits when Thread.Sleep is fine-grained (MinSleep < 20) and
                    // more than 1000 packets per second arrived; rmm_wait then sleeps 5 ms instead
                    // of blocking on the monitor.
                    rInfo.WaitSleeping = (rInfo.MinSleep < 20) &&
                                         (1000 * (rInfo.TotPacksRecv - lastPktsRecv) / (timeStamp[1] - timeStamp[0]) > 1000);

                    lastPktsRecv = rInfo.TotPacksRecv;
                    timeStamp[0] = timeStamp[1];
                    n_hops = 0;
                }
            }
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 1);
            rInfo.GlobalSync.ntUP = 0;
        }

        /// <summary>
        /// Factory for nackStrucQ; the requested size is ignored.
        /// </summary>
        internal Object getNewPNK(int size)
        {
            return new NackInfo();
        }

        /// <summary>
        /// NAK thread: wakes when NakTimerCount passes the next cycle or NakAlertCount changes,
        /// then per stream checks the heartbeat, frees NAK elements behind the window, creates
        /// elements for missing packets, adapts timeouts and sends NAKs for the elements
        /// check_nak_element marks ready.
        /// </summary>
        internal void NAKGenerator()
        {
            int n, j, k, t0, cap, retCode, nfreed;
            ulong elapsed;
            ulong TimerLastTime = 0, chkAlertLastTime = 0;
            uint s_last, t_last, t_head;
            uint[] sqn_list = null;
            byte bitflag, tflag;
            rmmRTopic ptp;
            rmmRStream pst;
            NackInfo pnk;
            buildNsendNAKdelegate bns;
            BufferAccess ba;

            const string log_tag = "NAKGenerator";
            string[] msgs = new String[2];
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 0);
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = String.Copy(log_tag);
            }
            rInfo.GlobalSync.ngUP = 1;
            ba = new BufferAccess();
            // The NAK wire format follows the configured protocol.
            if (rInfo.rConfig.Protocol != (int)protoRMM.PROTO_PTP_UDP)
            {
                bns = new buildNsendNAKdelegate(this.buildNsendNAK_pgm);
            }
            else
            {
                bns = new buildNsendNAKdelegate(this.buildNsendNAK_ptp);
            }
            // The list holds one batch; a non-positive MaxSqnPerNack ends the thread at once with
            // ngUP reset to 0.
            if (rInfo.MaxSqnPerNack > 0)
            {
                sqn_list = new uint[rInfo.MaxSqnPerNack + 4];
            }
            else
            {
                msgs[0] = String.Format(" Fail to allocate memory for 'nak_sqn_list'!!! Exiting..."); rmmLogger(1, log_tag, msgs, 5);
                rInfo.GlobalSync.ngUP = 0;
                return;
            }

            // Either flag, NAK heard or NCF heard, carries over into a newly created element.
            bitflag = (byte)na_flag.TIME_NCF | (byte)na_flag.TIME_NAK;
            while (true)
            {
                // Counts as parked while waiting, so pauseThreads need not wait for this thread.
                rInfo.GlobalSync.ngOK = 1;
                // Keeps waiting while neither the next timed cycle nor a new alert has arrived and
                // shutdown has not begun.
                do
                {
                    rmm_wait(rInfo.nakTcw);
                } while ((TimerLastTime >= rInfo.NakTimerCount) &&
                         (chkAlertLastTime >= rInfo.NakAlertCount) &&
                         (!rInfo.GlobalSync.goDN));
                if (rInfo.GlobalSync.goDN) break;

                rInfo.GlobalSync.ngOK = 0;
                while (rInfo.GlobalSync.isON)
                {
                    rInfo.GlobalSync.ngOK = 1;
                    while (rInfo.GlobalSync.isON)
                    {
                        Thread.Sleep(rInfo.aConfig.BaseWaitMili);
                    }
                    rInfo.GlobalSync.ngOK = 0;
                }

                chkAlertLastTime = rInfo.NakAlertCount;
                // The next timed cycle starts NackGenerCycle ms (default 32) from now.
                TimerLastTime = rInfo.NakTimerCount + (ulong)rInfo.aConfig.NackGenerCycle;

                for (j = 0; j < rInfo.rNumStreams; j++)
                {
                    pst = rInfo.rStreams[j];
                    pst.ng_last_time = rInfo.NakTimerCount;
                    // No new packets and no new SPM or control packet since the last cycle starts
                    // or continues the stream's idle timer.
                    if (pst.TotPacksIn == pst.ng_last_tpk && pst.last_spm == pst.ng_last_spm)
                    {
                        if (pst.ng_timer_set == false)
                        {
                            pst.ng_timer_set = true;
                            pst.ng_last_spm_time = rmmTime();
                        }
                        else
                        {
                            elapsed = rmmTime() - pst.ng_last_spm_time;
                            // The stream is dropped only when idle longer than both the receiver's
                            // and the stream's heartbeat timeout.
                            if (elapsed > (ulong)(long)rInfo.HeartBeatTimeOut && elapsed > (ulong)(long)pst.HeartBeatTimeOut)
                            {
                                // Counts itself parked so its own non-blocking pause succeeds; if
                                // the pause is refused the stream is checked again next cycle.
                                rInfo.GlobalSync.ngOK++;
                                if (pauseThreads(false))
                                {
                                    delete_stream(pst);
                                    rInfo.GlobalSync.ngOK--;
                                    resumeThreads();
                                    msgs[0] = String.Format(" Deleting Stream {0} : HeartBeatTimeOut ", pst.sid_str); rmmLogger(1, log_tag, msgs, 7);
                                    ptp = pst.topic;
                                    if (ptp.on_event != null)
                                    {
                                        pst.ev.type = 2; /* EVENT_OUTOF */
                                        pst.ev.nparams = 1;
                                        pst.ev.event_params = msgs;
                                        ptp.on_event(pst.ev);
                                    }
                                    // delete_stream reorders rStreams, so the scan stops here for
                                    // this cycle.
                                    break;
                                }
                                rInfo.GlobalSync.ngOK--;
                                continue;
                            }
                        }
                    }
                    else
                    {
                        pst.ng_timer_set = false;
                    }
                    pst.ng_last_spm = pst.last_spm;
                    pst.ng_last_tpk = pst.TotPacksIn;
                    // NAKs need a reliable stream, a known NAK target and a synchronized window.
                    if (pst.reliable == false || pst.path_nla == 0 || pst.mtl_offset == 0)
                    {
                        continue;
                    }
                    // Anything before the later of the dataQ tail and the sender's trail is
                    // delivered or unrecoverable, so its NAK elements are returned to the pool.
                    t_last = pst.dataQ.SQ_get_tailSN(false);
                    if (XltY(t_last, pst.rxw_trail))
                    {
                        t_last = pst.rxw_trail;
                    }
                    nfreed = 0;
                    for (s_last = pst.nakSQ.SQ_get_tailSN(false); XltY(s_last, t_last); s_last++)
                    {
                        if ((pnk = (NackInfo)pst.nakSQ.SQ_inc_tail(true)) != null)
                        {
                            rInfo.nackStrucQ.MM_put_buff(pnk);
                            ++nfreed;
                        }
                    }
                    // nakQn counts the elements held in nakSQ; nak_stat[2] counts elements dropped
                    // because the trail passed them.
                    pst.nakQn -= nfreed;
                    pst.nak_stat[2] += (ulong)nfreed;

                    // Slides the nakSQ tail over empty slots up to ng_last, stopping at the first
                    // slot that holds an element or falls outside the queue.
                    for (s_last = pst.nakSQ.SQ_get_tailSN(false); XltY(s_last, pst.ng_last); s_last++)
                    {
                        if ((pnk = (NackInfo)pst.nakSQ.SQ_get_buff(false, s_last, out n)) != null || n != 0) break;
                        pst.nakSQ.SQ_inc_tail(true);
                    }
                    // Scanning resumes after ng_last, the last sequence already examined, so each
                    // sequence number is considered once.
                    t_last = pst.nakSQ.SQ_get_tailSN(false);
                    if (XltY(t_last, pst.ng_last + 1))
                    {
                        t_last = pst.ng_last + 1;
                    }
                    // Gaps are looked for up to the lead but no further than nakSQ's head.
                    t_head = pst.nakSQ.SQ_get_headSN(false);
                    if (XgtY(t_head, pst.rxw_lead))
                    {
                        t_head = pst.rxw_lead;
                    }
                    // Creates an element for each missing sequence number, stopping at the first
                    // one outside dataQ, when nakQn reaches nackQsize (default 2048) or when the
                    // pool is empty.
                    for (s_last = t_last; !XgtY(s_last, t_head) && pst.nakQn < rInfo.nackQsize; ++s_last)
                    {
                        if (pst.dataQ.SQ_get_buff(false, s_last, out n) != null)
                        {
                            continue;
                        }
                        if (n != 0)
                        {
                            break;
                        }
                        if ((pnk = (NackInfo)rInfo.nackStrucQ.MM_get_buff(5, out n)) == null) break;
                        pnk.pSN = s_last;
                        pnk.state = 0;
                        pnk.rtt_time = rInfo.NakTimerCount;
                        // OR-ing in 0 reads the slot's stored flag without changing it; a flag
                        // from an overheard NAK or NCF starts the element in back-off.
                        tflag = pst.nakSQ.SQ_OR_flag(false, pnk.pSN, out n, 0);
                        if ((tflag & bitflag) != 0)
                        {
                            pnk.NewNakNcfTime = rInfo.NakTimerCount;
                            pnk.flag = tflag;
                        }
                        if (pst.nakSQ.SQ_put_buff(false, s_last, out n, pnk) == null)
                        {
                            rInfo.nackStrucQ.MM_put_buff(pnk);
                            break;
                        }
                        pst.nakQn++;
                        pst.nak_stat[0]++;
                    }
                    // Records the last sequence number examined, whatever stopped the loop.
                    pst.ng_last = s_last - 1;

                    // After 500 samples the NCF timeout moves toward twice the average response,
                    // weighted 15 to 85 and clamped to a quarter to four times the configured
                    // value: average 50 with current 200 gives (1500 + 17000) / 100 = 185.
                    if (pst.ng_num_toN > 500)
                    {
                        int new_val = 4 * (pst.ng_sum_toN / pst.ng_num_toN) / 2;
                        new_val = (15 * new_val + 85 * pst.NackTimeoutNCF) / 100;
                        if (new_val > 4 * rInfo.aConfig.NackTimeoutNCF)
                        {
                            new_val = 4 * rInfo.aConfig.NackTimeoutNCF;
                        }
                        else
                        {
                            if (new_val < rInfo.aConfig.NackTimeoutNCF / 4)
                            {
                                new_val = rInfo.aConfig.NackTimeoutNCF / 4;
                            }
                        }
                        msgs[0] = String.Format(" NackTimeoutNCF  changed from {0} to {1}", pst.NackTimeoutNCF, new_val); rmmLogger(1, log_tag, msgs, 97);
                        pst.NackTimeoutNCF = new_val;
                        pst.ng_num_toN = 0;
                        pst.ng_sum_toN = 0;
                    }
                    // The data timeout adapts the same way, using the samples of time to data
                    // arrival.
                    if (pst.ng_num_toD > 500)
                    {
                        int new_val = 4 * (pst.ng_sum_toD / pst.ng_num_toD) / 2;
                        new_val = (15 * new_val + 85 * pst.NackTimeoutData) / 100;
                        if (new_val > 4 * rInfo.aConfig.NackTimeoutData)
                        {
                            new_val = 4 * rInfo.aConfig.NackTimeoutData;
                        }
                        else
                        {
                            if (new_val < rInfo.aConfig.NackTimeoutData / 4)
                            {
                                new_val = rInfo.aConfig.NackTimeoutData / 4;
                            }
                        }
                        msgs[0] = String.Format(" NackTimeoutData changed from {0} to {1}", pst.NackTimeoutData, new_val); rmmLogger(1, log_tag, msgs, 97);
                        pst.NackTimeoutData = new_val;
                        pst.ng_num_toD = 0;
                        pst.ng_sum_toD = 0;
                    }

                    t0 = 0;
                    // At most MaxNacksPerCycle elements are checked per stream per cycle.
                    if ((cap = pst.nakQn) > rInfo.aConfig.MaxNacksPerCycle)
                    {
                        cap = rInfo.aConfig.MaxNacksPerCycle;
                    }

                    t_last = pst.nakSQ.SQ_get_tailSN(false);
                    t_head = pst.nakSQ.SQ_get_headSN(false);
                    // Visits elements from nakSQ's tail toward its head; return 1 queues the
                    // sequence for sending, -1 removes the element, 0 leaves it waiting.
                    for (s_last = t_last, k = 0; XltY(s_last, t_head) && k < cap; s_last++)
                    {
                        if ((pnk = (NackInfo)pst.nakSQ.SQ_get_buff(false, s_last, out n)) != null)
                        {
                            ++k;
                            retCode = check_nak_element(pnk, pst);
                            switch (retCode)
                            {
                                case 0:
                                    {
                                        break;
                                    }
                                case 1:
                                    {
                                        // Elements that already tried once count as retransmission
                                        // requests in nak_stat[6].
                                        if (pnk.NcfRetryCount + pnk.DataRetryCount > 0)
                                        {
                                            pst.nak_stat[6]++; // for ReTrans rfc3208 13.4.1
                                        }
                                        sqn_list[t0++] = pnk.pSN;
                                        // A full batch is sent immediately and the list starts
                                        // over.
                                        if (t0 >= rInfo.MaxSqnPerNack)
                                        {
                                            if (!bns(pst, t0, sqn_list, ba))
                                            {
                                                msgs[0] = String.Format(" Failed to send NAK !! "); rmmLogger(1, log_tag, msgs, 5);
                                            }
                                            t0 = 0;
                                        }
                                        break;
                                    }
                                case -1:
                                    {
                                        // Clears the slot before returning the element to the pool
                                        // so nakSQ holds no reference to it.
                                        pst.nakSQ.SQ_put_buff(true, pnk.pSN, out n, null);
                                        rInfo.nackStrucQ.MM_put_buff(pnk);
                                        pst.nakQn--;
                                        break;
                                    }
                                default:
                                    {
                                        msgs[0] = String.Format(" Invalid return code from check_nak_element: {0} \n", retCode); rmmLogger(1, log_tag, msgs, 97);
                                        break;
                                    }
                            }
                        }
                    }


                    // Sends whatever partial batch remains for this stream.
                    if (t0 > 0)
                    {
                        if (!bns(pst, t0, sqn_list, ba))
                        {
                            msgs[0] = String.Format(" Failed to send NAK !! "); rmmLogger(1, log_tag, msgs, 5);
                        }
                        t0 = 0;
                    }
                }
            }
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 1);
            rInfo.GlobalSync.ngUP = 0;
        }

        /// <summary>
        /// Decides one NAK element's fate: returns 1 to send now, 0 to keep waiting, -1 to discard.
        /// States: 0 ready to send, 1 backing off until an NCF, 2 waiting for data after an NCF.
        /// </summary>
        internal int check_nak_element(NackInfo pnk, rmmRStream pst)
        {
            int c_srch;
            byte mFlag = (byte)na_flag.TIME_NAK | (byte)na_flag.TIME_NCF;
            const string log_tag = "check_nak_element";
            string[] msgs = new String[2];

            // The data arrived, so the element is done; if no retry happened its round trip feeds
            // the data timeout average.
            if (pst.dataQ.SQ_get_buff(false, pnk.pSN, out c_srch) != null)
            {
                if (pnk.NcfRetryCount + pnk.DataRetryCount == 0)
                {
                    pst.ng_sum_toD += (int)(rInfo.NakTimerCount - pnk.rtt_time);
                    pst.ng_num_toD++;
                }
                pst.nak_stat[1]++;
                return -1;
            }
            // The sequence number is outside dataQ's window, so the element is discarded.
            if (c_srch != 0)
            {
                pst.nak_stat[2] += 1;
                return -1;
            }
            // The sender's trail passed this sequence number, so it can no longer be repaired.
            if (XltY(pnk.pSN, pst.rxw_trail))
            {
                msgs[0] = String.Format(" trail advanced: {0} ; ", pnk.pSN); rmmLogger(1, log_tag, msgs, 97);
                pst.nak_stat[2] += 1;
                return -1;
            }

            /* new NCF flagged NAK */
            if (pnk.OldNakNcfTime < pnk.NewNakNcfTime)
            {
                // A NAK or NCF heard since the last check: an NCF moves to state 2 and, on a first
                // try, feeds the NCF timeout average; a NAK from another receiver puts a ready
                // element into back-off so this host does not repeat it.
                pnk.OldNakNcfTime = pnk.NewNakNcfTime;
                if ((pnk.flag & mFlag) != 0)
                {
                    pnk.timer = pnk.NewNakNcfTime;
                    if ((pnk.flag & (byte)na_flag.TIME_NCF) != 0)
                    {
                        pnk.state = 2;
                        if (pnk.NcfRetryCount + pnk.DataRetryCount == 0)
                        {
                            pst.ng_sum_toN += (int)(rInfo.NakTimerCount - pnk.rtt_time);
                            pst.ng_num_toN++;
                        }
                    }
                    else if (pnk.state == 0)
                    {
                        pnk.state = 1;
                    }
                }
            }
            // During a memory crisis, elements farther past the dataQ tail than the reserve could
            // hold are left waiting.
            if (rInfo.MemoryCrisisMode != 0 &&
               (int)(pnk.pSN - pst.dataQ.SQ_get_tailSN(false)) > rInfo.rsrvQ.BB_get_nBuffs(false))
            {
                return 0;
            }

            switch (pnk.state)
            {
                // Ready: send now, start the back-off timer and restart the round-trip
                // measurement.
                case 0:
                    {
                        pnk.state = 1; /* NAK_BACK_OFF_STATE */
                        pnk.timer = rInfo.NakTimerCount;
                        pnk.rtt_time = rInfo.NakTimerCount;
                        return 1; /* NAK_PKT_READY */
                    }
                // No NCF within NackTimeoutNCF: retry; the count is tested before incrementing, so
                // with the default 256 the element gives up at the 258th timeout.
                case 1:
                    {
                        if (rInfo.NakTimerCount - pnk.timer >= (ulong)(long)pst.NackTimeoutNCF)
                        {
                            if (pnk.NcfRetryCount++ > rInfo.aConfig.NackRetriesNCF)
                            {
                                pst.nak_stat[3]++; /* NAK_FAILURE */
                                return -1;
                            }
                            pnk.state = 0; /* NAK_TX_RDY */
                        }
                        return 0;
                    }
                // No data within NackTimeoutData after an NCF: retry up to NackRetriesData with
                // the same counting rule, then give up.
                case 2:
                    {
                        if (rInfo.NakTimerCount - pnk.timer >= (ulong)(long)pst.NackTimeoutData)
                        {
                            if (pnk.DataRetryCount++ > rInfo.aConfig.NackRetriesData)
                            {
                                pst.nak_stat[4]++; /* NAK_FAILURE */
                                return -1;
                            }
                            pnk.state = 0; /* NAK_TX_RDY */
                        }
                        return 0;
                    }
                default:
                    {
                        msgs[0] = String.Format(" Invalid Nak state !!!! ({0})", pnk.state); rmmLogger(1, log_tag, msgs, 5);
                        return -1;
                    }
            }
        }

        /// <summary>
        /// Thread entry for announcers: counts itself up, runs the delivery loop, and decrements
        /// maUP itself only when the loop ended by shutdown; a thread retired as surplus has
        /// already decremented it under maMutex.
        /// </summary>
        internal void MessageAnnouncer()
        {
            bool ret;
            const string log_tag = "MessageAnnouncer";
            string[] msgs = new String[2];

            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = String.Copy(log_tag);
            }
            Interlocked.Increment(ref rInfo.GlobalSync.maUP);
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 0);
            ret = _MessageAnnouncer();
            msgs[0] = log_tag; rmmLogger(1, log_tag, msgs, 1);
            if (!ret)
            {
                Interlocked.Decrement(ref rInfo.GlobalSync.maUP);
            }
        }

        /// <summary>
        /// Delivery loop: parks during pauses, retires when there are more announcers than
        /// NumMAthreads, claims topics one at a time through maIN and hands each stream's stored
        /// packets to the protocol parser, then waits on maWcw when nothing was delivered.
        /// </summary>
        internal bool _MessageAnnouncer()
        {
            int j, t_tail, t, t0, t1, w_chunck, c_srch;
            uint s_tail = 0;
            byte[] mbuff;
            rmmRTopic ptp;
            rmmRStream pst;
            parseMTLdelegate parseMTL;
            BufferAccess ba = new BufferAccess();
            const String log_tag = "MessageAnnouncer";
            String[] msgs = new String[2];

            if (rInfo.rConfig.Protocol != (int)protoRMM.PROTO_PTP_UDP)
            {
                parseMTL = new parseMTLdelegate(this.parseMTL_pgm);
            }
            else
            {
                parseMTL = new parseMTLdelegate(this.parseMTL_ptp);
            }
            while (!rInfo.GlobalSync.goDN)
            {
                while (rInfo.GlobalSync.isON)
                {
                    // Several announcers can park at once, so maOK is changed atomically;
                    // pauseThreads waits until it equals maUP.
                    Interlocked.Increment(ref rInfo.GlobalSync.maOK);
                    while (rInfo.GlobalSync.isON)
                    {
                        if (rInfo.GlobalSync.goDN)
                        {
                            return false;
                        }
                        Thread.Sleep(rInfo.aConfig.BaseWaitMili);
                    }
                    Interlocked.Decrement(ref rInfo.GlobalSync.maOK);

                    // After a pause that lowered NumMAthreads, the first threads to get here
                    // retire until maUP matches it.
                    lock (rInfo.maMutex)
                    {
                        if (rInfo.GlobalSync.maUP > rInfo.NumMAthreads)
                        {
                            rInfo.GlobalSync.maUP--;
                            return true;
                        }
                    }
                }

                t = 0;
                for (j = 0; j < rInfo.rNumTopics; j++)
                {
                    // CompareExchange sets maIN to 1 only if it was 0 and returns the old value,
                    // so each topic is served by one announcer at a time and others skip it.
                    if ((ptp = rInfo.rTopics[j]) != null && Interlocked.CompareExchange(ref ptp.maIN, 1, 0) != 1)
                    {
                        for (t1 = 0; t1 < ptp.n_streams; t1++)
                        {
                            if ((pst = ptp.Streams[t1]) == null || pst.mtl_offset == 0)
                            {
                                continue;
                            }
                            pst.ma_last_time = rInfo.NakTimerCount;
                            t0 = 0;
                            t_tail = 0;
                            // With several topics ChunkSize limits deliveries per stream per visit
                            // so one busy stream cannot starve the rest; with one topic there is
                            // no limit.
                            if (rInfo.rNumTopics > 1)
                            {
                                w_chunck = pst.ChunkSize;
                            }
                            else
                            {
                                w_chunck = Int32.MaxValue;
                            }
                            // Ordered delivery takes packets strictly from the tail in sequence.
                            if (pst.reliable == true && ptp.reliability == (int)reliablityLevel.RELIABILITY_RELIABLE_ORDERED)
                            {
                                while (t0 < w_chunck)
                                {
                                    // Takes the packet at the tail when present and hands it to
                                    // the parser, which returns the buffer to the data pool.
                                    if ((mbuff = (byte[])pst.dataQ.SQ_get_tailPP(true)) != null)
                                    {
                                        parseMTL(ptp, pst, mbuff, ba);
                                        t0++;
                                    }
                                    else
                                    {
                                        // At an empty tail slot: stop and wait for a repair while
                                        // the tail is not behind the trail; otherwise the packet
                                        // is unrecoverable, the tail moves on and the loss is
                                        // counted.
                                        s_tail = pst.dataQ.SQ_get_tailSN(false);
                                        if (!XltY(s_tail, pst.rxw_trail)) break;
                                        pst.dataQ.SQ_inc_tail(true);
                                        t_tail += 1;
                                    }
                                }
                            }
                            else
                            {
                                // Unordered delivery passes any present packet from the tail up to
                                // the lead.
                                s_tail = pst.dataQ.SQ_get_tailSN(false);
                                for (; !XgtY(s_tail, pst.rxw_lead) && t0 < w_chunck; s_tail++)
                                {
                                    if ((mbuff = (byte[])pst.dataQ.SQ_get_buff(true, s_tail, out c_srch)) != null)
                                    {
                                        // SQ_OR_flag returns the flags before setting MARKED, so a
                                        // packet that stays in place behind a gap is delivered
                                        // only once.
                                        if ((pst.dataQ.SQ_OR_flag(true, s_tail, out c_srch, (byte)na_flag.MARKED) & (byte)na_flag.MARKED) == 0)
                                        {
                                            parseMTL(ptp, pst, mbuff, ba);
                                            t0++;
                                        }
                                        // The tail only advances when the delivered packet sits at
                                        // the tail; later packets stay in place, marked, until the
                                        // gap before them is resolved.
                                        if (s_tail == pst.dataQ.SQ_get_tailSN(false))
                                        {
                                            pst.dataQ.SQ_inc_tail(true);
                                        }
                                    }
                                    else
                                    {
                                        // An empty slot behind the trail is skipped, and counted
                                        // as lost when the tail advance finds no buffer there.
                                        if (XltY(s_tail, pst.rxw_trail))
                                        {
                                            if (pst.dataQ.SQ_inc_tail(true) == null)
                                            {
                                                t_tail += 1;
                                            }
                                        }
                                    }
                                }
                            }
                            t += t0;
                            // TotPacksOut feeds NAKTimer's chunk-size calculation.
                            pst.TotPacksOut += (ulong)t0;
                            pst.TotVisits += 1;
                            // Losses are counted, logged as a warning and reported to the listener
                            // as EVENT_LOST with the count in intField.
                            if (t_tail > 0)
                            {
                                pst.TotPacksLost += (ulong)t_tail;
                                msgs[0] = String.Format(" Stream {0}: Unrecoverable packet loss of {1} packets ({2} {3} {4})",
                                                pst.sid_str, t_tail, s_tail, pst.rxw_trail, pst.rxw_lead); rmmLogger(1, log_tag, msgs, 6);
                                if (ptp.on_event != null)
                                {
                                    pst.ev.type = 1; //EVENT_LOST
                                    pst.ev.intField = t_tail;
                                    pst.ev.nparams = 1;
                                    pst.ev.event_params = msgs;
                                    ptp.on_event(pst.ev);
                                }

                            }
                        }
                        // Releases the topic claim so another announcer may serve it.
                        Interlocked.Exchange(ref ptp.maIN, 0);
                    }
                }
                // Nothing was delivered across all topics, so the thread waits for a signal from
                // new data, a trail advance or a pause.
                if (t == 0)
                {
                    rmm_wait(rInfo.maWcw);
                }
            }
            return false;
        }

        /// <summary>
        /// Creates and registers a stream for a new sender; the processors call it with the workers
        /// paused. Returns null at 100 streams.
        /// </summary>
        internal rmmRStream create_stream(long sid, byte[] topicTag, int topicLen, uint sip, rmmRTopic ptp, BufferAccess ba, ushort src_port,
            ushort dst_port, uint gsi_high, ushort gsi_low, uint rxw_trail, uint rxw_lead)
        {
            rmmRStream pst;
            char[] HexaDigit = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            byte[] HexBuf = new byte[16];

            const string log_tag = "create_stream";
            string[] msgs = new String[2];

            if (rInfo.rNumStreams >= 100)
            {
                msgs[0] = String.Format(" No more place for new streams!!!"); rmmLogger(1, log_tag, msgs, 5);
                return null;
            }
            pst = new rmmRStream();
            pst.sid = sid;
            pst.topicTag = new byte[topicLen];
            Buffer.BlockCopy(topicTag, 0, pst.topicTag, 0, topicLen);
            pst.topicLen = topicLen;
            pst.sid_chr = new byte[8];
            pst.nak_stat = new ulong[8];
            pst.nak_packet = new byte[8192];
            ba.SetPos(0);
            // sid_chr holds the 8 bytes of the stream id; sid_str is their lowercase hex, high
            // nibble first, so byte 0x3A becomes "3a" and the string has 16 characters.
            ba.PutUInt64((ulong)sid, pst.sid_chr);
            int i, j;
            for (i = 0, j = 0; i < 8; i++)
            {
                HexBuf[j++] = (byte)HexaDigit[pst.sid_chr[i] / 16];
                HexBuf[j++] = (byte)HexaDigit[pst.sid_chr[i] % 16];
            }
            ba.SetPos(0);
            pst.sid_str = ba.GetString(HexBuf, 16);
            pst.topic = ptp;
            // Streams start reliable unless their topic asks for no reliability; SPM or control
            // packets may change this.
            pst.reliable = (ptp.reliability == (int)reliablityLevel.RELIABILITY_NONE ? false : true);

            pst.TotPacksIn = 0;
            pst.TotPacksOut = 0;
            // Initial per-visit delivery limit until NAKTimer recomputes it from backlogs.
            pst.ChunkSize = 64;
            pst.NackTimeoutNCF = rInfo.aConfig.NackTimeoutNCF;
            pst.NackTimeoutData = rInfo.aConfig.NackTimeoutData;
            pst.rxw_trail = rxw_trail;
            pst.rxw_lead = rxw_lead;

            pst.src_port = src_port;
            pst.dest_port = dst_port;
            pst.gsi_high = gsi_high;
            pst.gsi_low = gsi_low;
            pst.src_nla = sip;
            if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PTP_UDP)
            {
                // For PTP, NAKs go straight to the source address; for PGM the target arrives
                // later in an SPM's path address.
                pst.path_nla = sip;
            }
            rmmLogger(1, log_tag, msgs, 5);
            // Unicast NAK target: source address and gsi_low as port, converted from network
            // order.
            pst.sa_nk_uni = new IPEndPoint((long)pst.src_nla, (int)(ushort)IPAddress.NetworkToHostOrder((short)pst.gsi_low));
            pst.sIP_str = pst.sa_nk_uni.Address.ToString();
            // Multicast NAK target: address 0 until a PTP control packet provides the group, on
            // the data port.
            pst.sa_nk_mcg = new IPEndPoint((long)0, rInfo.rConfig.DataPort);
            /* Create receive window and rxw_min tail (rxw_trail); init so first
             * packet received will be base */
            pst.dataQ = new SortedQ((uint)rInfo.dataQsize, pst.rxw_trail);
            // dataQ and nakSQ share size and base, so a sequence number maps to matching slots in
            // both.
            if (pst.dataQ == null)
            {
                msgs[0] = String.Format(" failed to allocate SortedQ for dataQ"); rmmLogger(1, log_tag, msgs, 5);
                return null;
            }
            /* create nak sorted queue */
            pst.nakSQ = new SortedQ((uint)rInfo.dataQsize, pst.rxw_trail);
            if (pst.nakSQ == null)
            {
                msgs[0] = String.Format(" failed to allocate SortedQ for nakSQ"); rmmLogger(1, log_tag, msgs, 5);
                return null;
            }
            /* fragQ */
            pst.fragQ = new BuffBox(rInfo.fragQsize, 0);
            // fragQ holds partially reassembled fragmented messages for process_frag_msg.
            if (pst.fragQ == null)
            {
                msgs[0] = String.Format(" failed to allocate BufferBox for fragQ"); rmmLogger(1, log_tag, msgs, 5);
                return null;
            }
            /* add to the list of streams */
            rInfo.rStreams[rInfo.rNumStreams++] = pst;
            // The stream is now visible to find_stream, NAKGenerator, NAKTimer and the topic's
            // announcers.
            ptp.Streams[ptp.n_streams++] = pst;
            // One Message and one Event per stream are reused for every callback, so listeners
            // must copy anything they keep.
            pst.msg = new Message();
            pst.msg.source = pst.sa_nk_uni;
            ba.SetPos(0);
            pst.msg.topic_name = ba.GetString(topicTag, topicLen);
            pst.ev = new Event();
            pst.ev.source = pst.sa_nk_uni;
            pst.ev.topicTag = new byte[topicLen];
            Buffer.BlockCopy(pst.topicTag, 0, pst.ev.topicTag, 0, topicLen);
            pst.ev.streamId = pst.sid;


            // Rebuilt on each change so find_stream's hash lookup matches the new rStreams order.
            BuildHashTable();
            return pst;
        }

        /// <summary>
        /// Removes a stream from its topic and from rStreams, takes its counts out of the global
        /// totals, returns its queued data buffers in ordered mode and its NAK elements, and
        /// rebuilds the hash; callers hold the worker pause.
        /// </summary>
        internal void delete_stream(rmmRStream pst)
        {
            int t, s_tail;
            uint Tail, Head, idx;
            byte[] mbuff;
            NackInfo pnk;

            rmmRTopic ptp = pst.topic;
            for (t = 0; t < ptp.n_streams; t++)
            {
                // Removal moves the last entry into the gap, which callers that walk lists
                // downward rely on.
                if (ptp.Streams[t] == pst)
                {
                    ptp.Streams[t] = ptp.Streams[--ptp.n_streams];
                    break;
                }
            }
            for (t = 0; t < rInfo.rNumStreams; t++)
            {
                if (rInfo.rStreams[t] == pst)
                {
                    rInfo.rStreams[t] = rInfo.rStreams[--rInfo.rNumStreams];
                    break;
                }
            }
            // Subtracting keeps the global in-minus-out backlog consistent for the remaining
            // streams.
            rInfo.TotPacksIn  -= pst.TotPacksIn;
            rInfo.TotPacksOut -= pst.TotPacksOut;
            // In ordered mode the remaining window up to the lead is drained back into the data
            // pool.
            if (pst.reliable == true && ptp.reliability == (int)reliablityLevel.RELIABILITY_RELIABLE_ORDERED)
            {
                while (XltY(pst.dataQ.SQ_get_tailSN(false), pst.rxw_lead))
                {
                    if ((mbuff = (byte[])pst.dataQ.SQ_inc_tail(false)) != null)
                    {
                        rInfo.dataBuffsQ.MM_put_buff(mbuff);
                    }
                }
            }
            Tail = pst.nakSQ.SQ_get_tailSN(false);

            // Every NAK element still held between nakSQ's tail and head is returned to the pool.
            for (Head = pst.nakSQ.SQ_get_headSN(false), idx = Tail; XltY(idx, Head); ++idx)
            {
                if ((pnk = (NackInfo)pst.nakSQ.SQ_get_buff(false, idx, out s_tail)) != null)
                {
                    rInfo.nackStrucQ.MM_put_buff(pnk);
                }
            }
            BuildHashTable();
        }

        /// <summary>
        /// First k-combination of 0..n-1, stored in descending order: k = 2 gives [1, 0].
        /// </summary>
        internal void nCk_first(int n, int k, int[] v)
        {
            int i;
            for (i = 0; i < k; i++)
            {
                v[i] = k - 1 - i;
            }
        }

        /// <summary>
        /// Steps to the next descending combination and returns false after the last: for n = 8, k
        /// = 2 the order is [1,0], [2,0] … [7,0], [2,1], [3,1] … [7,6], 28 pairs; for k = 1 it is
        /// [0] … [7].
        /// </summary>
        internal bool nCk_next(int n, int k, int[] v)
        {
            int i = 0;
            while (i >= 0 && i < k)
            {
                if (++v[i] < n)
                {
                    if (i > 0)
                    {
                        v[i - 1] = v[i];
                    }
                    --i;
                }
                else
                {
                    ++i;
                }
            }
            return i < 0;
        }

        /// <summary>
        /// With 4 or more streams, looks for one byte position, then a pair of positions, of
        /// sid_chr whose values differ for every stream, and builds a table from that 16-bit key to
        /// stream index; failing both, hash_type stays HASH_NONE and find_stream searches linearly.
        /// </summary>
        internal void BuildHashTable()
        {
            int i, j, k;
            int[] kv = new int[8];
            ushort hentry;
            byte[] hac = new byte[2];

            rInfo.hash_type = (int)hashType.HASH_NONE;
            if (rInfo.rNumStreams < 4)
            {
                return;
            }
            for (k = 1; k < 3; k++)
            {
                nCk_first(8, k, kv);
                do
                {
                    for (i = 0; i < 65536; i++)
                    {
                        // 100 marks an empty slot, since stream indexes stay below 100.
                        rInfo.hash_table[i] = 100;
                    }
                    for (i = 0; i < rInfo.rNumStreams; i++)
                    {
                        // With one byte the second stays 0, so the key is that byte's value.
                        hac[0] = 0;
                        hac[1] = 0;
                        for (j = 0; j < k; j++)
                        {
                            hac[j] = rInfo.rStreams[i].sid_chr[kv[j]];
                        }
                        hentry = BitConverter.ToUInt16(hac, 0);
                        // A collision means these positions do not separate the streams, so the
                        // next combination is tried.
                        if (rInfo.hash_table[(int)hentry] != 100)
                        {
                            break;
                        }
                        rInfo.hash_table[(int)hentry] = (ushort)i;
                    }
                    if (i >= rInfo.rNumStreams)
                    {
                        rInfo.hash_type = k;
                        for (j = 0; j < k; j++)
                        {
                            rInfo.hash_byte[j] = (byte)kv[j];
                        }
                        return;
                    }
                } while (nCk_next(8, k, kv));
            }
        }

        /// <summary>
        /// Looks up a stream by id, by hash when a table exists and linearly otherwise; returns
        /// null if none matches.
        /// </summary>
        internal rmmRStream find_stream(long sid)
        {
            int i;
            if (rInfo.hash_type > 0)
            {
                int j;
                ushort hentry;
                byte[] hac = new byte[2];

                byte[] sid_perm_list = BitConverter.GetBytes(sid);
                for (j = 0; j < rInfo.hash_type; j++)
                {
                    hac[j] = sid_perm_list[rInfo.hash_byte[j]];
                }
                hentry = BitConverter.ToUInt16(hac, 0);

                // The bound check rules out the empty marker, and the id check rules out an
                // unknown id that happens to share a stream's key.
                if ((i = rInfo.hash_table[(int)hentry]) < rInfo.rNumStreams && rInfo.rStreams[i].sid == sid)
                {
                    return rInfo.rStreams[i];
                }
            }
            else
            {
                for (i = 0; i < rInfo.rNumStreams; i++)
                {
                    if (rInfo.rStreams[i].sid == sid)
                    {
                        return rInfo.rStreams[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Records a refused stream id unless a listener changed since the processor read nbUpdate;
        /// the list holds 100 ids and, when full, drops the oldest by shifting.
        /// </summary>
        internal void reject_stream(long sid)
        {
            int i;
            lock (rInfo.nbMutex)
            {
                if (rInfo.nbPending == rInfo.nbUpdate)
                {
                    if (rInfo.nbad < 100)
                    {
                        rInfo.bad_sids[rInfo.nbad++] = sid;
                    }
                    else
                    {
                        for (i = 0; i < rInfo.nbad - 1; i++)
                        {
                            rInfo.bad_sids[i] = rInfo.bad_sids[i + 1];
                        }
                        rInfo.bad_sids[i] = sid;
                    }
                }
            }
        }

        /// <summary>
        /// Searches newest first; the processors consult this before parsing packets from unknown
        /// senders.
        /// </summary>
        internal bool find_rejected_stream(long sid)
        {
            int i;
            for (i = rInfo.nbad - 1; i >= 0; i--)
            {
                if (rInfo.bad_sids[i] == sid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact, newest-first name match among topics that have a message listener.
        /// </summary>
        internal rmmRTopic find_topic(String topicName)
        {
            int i;
            for (i = rInfo.rNumTopics - 1; i >= 0; i--)
            {
                rmmRTopic ptp = rInfo.rTopics[i];
                if (ptp != null && ptp.on_message != null && ptp.topicName != null && String.Compare(ptp.topicName, topicName) == 0)
                {
                    return ptp;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks stream-set topics with a message listener, newest first; the first whose callback
        /// accepts the stream takes it.
        /// </summary>
        internal rmmRTopic find_streamset(byte[] topicTag, int topicLen, long sid, IPAddress addr, int port)
        {
            int i;
            for (i = rInfo.rNumTopics - 1; i >= 0; i--)
            {
                rmmRTopic ptp = rInfo.rTopics[i];
                if (ptp != null && ptp.on_message != null && ptp.accept_stream != null && ptp.accept_stream(topicTag, topicLen, (long)sid, addr, port)) 
                { 
                    return ptp;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the sequence numbers of one PGM NAK or NCF: the one at offset 16 plus those in
        /// an OPT_NAK_LIST option, which holds (length - 4) / 4 entries, e.g. length 12 gives 2
        /// more for 3 in all. Parsing stops at the list's length or a malformed OPT_LENGTH.
        /// </summary>
        internal int get_sqn_from_nak(byte[] buff, int PackOff, uint[] sqn_list, BufferAccess ba)
        {
            byte opt_type, opt_len;
            int i, j, opt_tlen, num_sqn, num_nak_list;
            const string log_tag = "get_sqn_from_nak";
            string[] msgs = new String[2];

            ba.SetPos(PackOff);
            num_nak_list = 0;
            sqn_list[num_nak_list++] = ba.nGetUInt32(buff, 16);
            if ((ba.GetByte(buff, 5) & rInfo.PGM_OPT_PRESENT) != 0)
            {
                ba.IncPos(36);
                opt_type = ba.GetByte(buff, 0);
                opt_len = ba.GetByte(buff, 1);
                if (opt_type != (byte)optType.OPT_LENGTH || opt_len != 4)
                {
                    msgs[0] = String.Format(" Bad Packet ; {0} {1} {2} ", opt_type, (byte)optType.OPT_LENGTH, opt_len); rmmLogger(1, log_tag, msgs, 5);
                    return num_nak_list;
                }
                i = 0;
                do
                {
                    ba.IncPos(opt_len);
                    opt_type = ba.GetByte(buff, 0);
                    opt_len = ba.GetByte(buff, 1);
                    if ((opt_type & 0x7F) == 2)      /* OPT_NAK_LIST */
                    {
                        opt_tlen = opt_len;
                        num_sqn = (opt_tlen - 4) / 4;
                        ba.IncPos(sizeof(int));
                        for (j = 0; j < num_sqn && num_nak_list < sqn_list.Length; j++)
                        {
                            sqn_list[num_nak_list++] = ba.nGetUInt32(buff);
                        }
                    }
                } while (i++ < 16 && ((opt_type & 0x80) == 0));
            }
            return num_nak_list;
        }

        /// <summary>
        /// Blocking form, used by API calls under rmmRmutex.
        /// </summary>
        internal bool pauseThreads()
        {
            return pauseThreads(true);
        }

        /// <summary>
        /// Takes GlobalSync.mutex (or gives up at once when not blocking), raises isON and waits
        /// until every worker reports itself parked; the mutex stays held until resumeThreads.
        /// Returns false only when the non-blocking attempt fails.
        /// </summary>
        internal bool pauseThreads(bool block)
        {
            if (block)
            {
                Monitor.Enter(rInfo.GlobalSync.mutex);
            }
            else
            {
                if (!Monitor.TryEnter(rInfo.GlobalSync.mutex))
                {
                    return false;
                }
            }
            rInfo.GlobalSync.isON = true;
            while (!(rInfo.GlobalSync.maOK == rInfo.GlobalSync.maUP &&
                     rInfo.GlobalSync.ppOK == 1 &&
                     rInfo.GlobalSync.ntOK == 1 &&
                     rInfo.GlobalSync.ngOK == 1))
            {
                // Announcers sleeping in rmm_wait are not counted as parked, so they are woken
                // repeatedly until they reach their parking loop.
                rmm_signal(rInfo.maWcw);
                Thread.Sleep(rInfo.aConfig.BaseWaitMili);
            }
            return true;
        }

        /// <summary>
        /// Clears the pause and gives the workers a moment to leave their parking loops before
        /// another pause can begin.
        /// </summary>
        internal void resumeThreads()
        {
            rInfo.GlobalSync.isON = false;
            Thread.Sleep(rInfo.aConfig.BaseWaitMili); // Guarantee all workers are at rmm_wait
            Monitor.Exit(rInfo.GlobalSync.mutex);
        }

        /// <summary>
        /// Aborts a running thread and waits up to 5 s for it to end; returns true for a thread
        /// that already finished.
        /// </summary>
        internal bool stopThread(Thread threadID)
        {
            const String log_tag = "StopThread";
            String[] msgs = new String[2];

            if (threadID.IsAlive)
            {
                msgs[0] = String.Copy(threadID.Name); rmmLogger(1, log_tag, msgs, 1);
                try
                {
                    threadID.Abort();
                }
                catch (Exception se)
                {
                    if (threadID.IsAlive == true)
                    {
                        msgs[0] = String.Format(" failed to cancel {0} thread (Exception={1})", threadID.Name, se.Message); rmmLogger(1, log_tag, msgs, 5);
                        return false;
                    }
                };
                try
                {
                    return threadID.Join(5000);
                }
                catch (Exception se)
                {
                    msgs[0] = String.Format(" failed to join {0} thread (Exception={1})", threadID.Name, se.Message); rmmLogger(1, log_tag, msgs, 5); return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Routes one message: LOG keys pass when the level is within the advanced LogLevel
        /// (written by myLogger) and within the basic LogLevel (sent to the log listener); DEBUG
        /// keys use the DebugLevel pair and the debug listener; other keys are written unfiltered.
        /// Before the configs exist, messages are buffered while RMM_DEBUG is set.
        /// </summary>
        internal void rmmLogger(int level, String caller, String[] msgs, int msg_key)
        {
            if (rInfo != null && rInfo.aConfig != null && rInfo.rConfig != null)
            {
                if (rmmLogMsgs.type[msg_key] == (int)logType.LOG)
                {
                    if (level <= rInfo.aConfig.LogLevel)
                    {
                        myLogger(msg_key, rmmLogMsgs.nargs[msg_key], msgs, caller, rInfo.aConfig.sw_log);
                    }
                    if (level <= rInfo.rConfig.LogLevel && rInfo.lListener != null)
                    {
                        rInfo.lListener(msg_key, rmmLogMsgs.nargs[msg_key], msgs, caller, rInfo.rConfig.sw_log);
                    }
                }
                else if (rmmLogMsgs.type[msg_key] == (int)logType.DEBUG)
                {
                    if (level <= rInfo.aConfig.DebugLevel)
                    {
                        myLogger(msg_key, rmmLogMsgs.nargs[msg_key], msgs, caller, rInfo.aConfig.sw_log);
                    }
                    if (level <= rInfo.rConfig.DebugLevel && rInfo.dListener != null)
                    {
                        rInfo.dListener(msg_key, rmmLogMsgs.nargs[msg_key], msgs, caller, rInfo.rConfig.sw_log);
                    }
                }
                else
                {
                    myLogger(msg_key, rmmLogMsgs.nargs[msg_key], msgs, caller, rInfo.aConfig.sw_log);
                }
            }
            else
            {
                if (RMM_DEBUG)
                {
                    myLogger(msg_key, rmmLogMsgs.nargs[msg_key], msgs, caller, null);
                }
            }
        }

        /// <summary>
        /// Builds one multi-line report in msgs[0] covering pool usage, packet counts, diagnostic
        /// counters and each stream's window and NAK statistics, then logs it as an Info message at
        /// level 1.
        /// </summary>
        internal void SnapShot()
        {
            int i;
            ulong t, h, j, k, A, p;
            rmmRTopic ptp;
            rmmRStream pst;

            const string log_tag = "SnapShot";
            string[] msgs = new String[2];

            WhyBad wb = rInfo.why_bad;
            DateTime now = DateTime.Now;
            string nowTime = now.ToString("yyy.MM.dd.HH.mm.ss.fff");
            msgs[0] = "\n";
            msgs[0] += String.Format("| ----------------> Start SnapShot Report <----------- {0}\n", nowTime);
            msgs[0] += String.Format("| Topics: {0} , Streams: {1} , Rejected: {2} , PRthreads: {3} , MAthreads: {4} , HashType: {5} , ma_idle: {6} , pr_wfp: {7}\n",
                rInfo.rNumTopics, rInfo.rNumStreams, rInfo.nbad, rInfo.NumPRthreads, rInfo.NumMAthreads, rInfo.hash_type,
                rInfo.maWcw.isOn, rInfo.pr_wfb);
            A = rInfo.TotPacksRecv;
            k = rInfo.TotPacksIn;
            t = rInfo.TotPacksOut;
            h = k - t;
            j = rInfo.TotMaSigs;
            // Average received packet size, 0 when nothing has been received.
            p = (ulong)(rInfo.TotPacksRecv > 0 ? (long)(rInfo.TotBytesRecv / rInfo.TotPacksRecv) : 0);
            msgs[0] += String.Format("| Throuput: TotPacksIn: {0,8} {1,8} , TotPackOut: {2,8} , TotInQs: {3,6} , TotSignals: {4,8} , PackSize: {5,5}\n", A, k, t, h, j, p);
            // Receive buffers are counted as idle in the pool plus queued in recvQ.
            k = (ulong)rInfo.recvBuffsQ.MM_get_nBuffs();
            t = (ulong)rInfo.recvQ.BB_get_nBuffs(false);
            A = k + t;
            h = (ulong)rInfo.recvBuffsQ.MM_get_buf_size();
            j = (ulong)rInfo.recvBuffsQ.MM_get_max_size();
            msgs[0] += String.Format("| recvBuffs  : Allocated : {0,5} , Idle: {1,5} , InUse: {2,4} , BuffSize: {3,5} , MaxBuffs : {4,6}\n", A, k, t, h, j);
            // Data buffers in use are those allocated minus those idle.
            A = (ulong)rInfo.dataBuffsQ.MM_get_cur_size();
            k = (ulong)rInfo.dataBuffsQ.MM_get_nBuffs();
            t = A - k;
            h = (ulong)rInfo.dataBuffsQ.MM_get_buf_size();
            j = (ulong)rInfo.dataBuffsQ.MM_get_max_size();
            msgs[0] += String.Format("| dataBuffs  : Allocated : {0,5} , Idle: {1,5} , InUse: {2,4} , BuffSize: {3,5} , MaxBuffs : {4,6}\n", A, k, t, h, j);
            k = (ulong)rInfo.nackStrucQ.MM_get_nBuffs();
            // NAK elements in use are the sum of each stream's nakQn.
            t = 0;
            for (i = 0; i < rInfo.rNumStreams; i++)
            {
                pst = rInfo.rStreams[i];
                t += (ulong)pst.nakQn;
            }
            A = k + t;
            h = (ulong)rInfo.nackStrucQ.MM_get_buf_size();
            j = (ulong)rInfo.nackStrucQ.MM_get_max_size();
            msgs[0] += String.Format("| nackElmnts : Allocated : {0,5} , Idle: {1,5} , InUse: {2,4} , BuffSize: {3,5} , MaxBuffs : {4,6}\n", A, k, t, h, j);
            // Per-type counts are shown only for PGM, whose type numbers they use.
            if (rInfo.rConfig.Protocol != (int)protoRMM.PROTO_PTP_UDP)
            {
                A = rInfo.TotPacks[(int)pktType.SPM];
                k = rInfo.TotPacks[(int)pktType.ODATA];
                t = rInfo.TotPacks[(int)pktType.RDATA];
                h = rInfo.TotPacks[(int)pktType.NAK];
                j = rInfo.TotPacks[(int)pktType.NAKNCF];
                msgs[0] += String.Format("| PackCount: SPM: {0} , ODATA: {1} , RDATA: {2} , NAK: {3} , NCF: {4} , Tot: {5}\n", A, k, t, h, j, A + k + t + h + j);
            }
            msgs[0] += String.Format("----> Diagnostic Events <----");
            msgs[0] += wb.get_why_bad_msgs();
            msgs[0] += String.Format("-----------------------------");
            for (i = 0; i < rInfo.rNumStreams; i++)
            {
                pst = rInfo.rStreams[i];
                ptp = pst.topic;

                msgs[0] += String.Format("|       -------> StreamID: {0} Topic: {1} (maIN: {2}:{3})<-----\n", pst.sid_str, ptp.topicName, ptp.maIN, ptp.maINom);
                A = pst.TotPacksIn;
                k = pst.TotPacksOut;
                t = pst.TotVisits;
                h = pst.TotPacksLost;
                j = pst.ma_last_time;
                msgs[0] += String.Format("| Throuput: TotPacksIn: {0,8} , TotPackOut: {1,8} , TotMaVisits: {2,8} , TotPacksLost: {3,6} , LastTime: {4}\n", A, k, t, h, j);
                A = pst.TotNacks;
                if (A > 0)
                {
                    // Average number of sequence numbers per NAK sent; nak_stat[5] totals them.
                    k = pst.nak_stat[5] / pst.TotNacks;
                }
                else
                {
                    k = 0;
                }
                t = pst.RdataPacks;
                h = pst.DupPacks;
                j = pst.nak_stat[6];
                p = pst.ng_last_time;
                msgs[0] += String.Format("| Throuput: NAKs: {0,6} , ChunkSize: {1,2} , RdataPacks: {2}, DupPacks: {3}, ReTrans: {4} , LastTime: {5}\n", A, k, t, h, j, p);
                A = pst.rxw_trail;
                k = pst.rxw_lead;
                t = pst.rxw_lead - pst.rxw_trail;
                h = pst.last_spm;
                msgs[0] += String.Format("| tWindow : Trail: {0,8} , Lead: {1,8} , Size: {2,6}, SPM: {3,6}\n", A, k, t, h);
                A = pst.dataQ.SQ_get_tailSN(false);
                k = pst.dataQ.SQ_get_headSN(false);
                t = pst.nakSQ.SQ_get_tailSN(false);
                msgs[0] += String.Format("| rWindow : Tail : {0,8} , Head: {1,8} , Size: {2,6} , nackTail: {3,8}\n", A, k, k - A, t);
                A = (ulong)pst.dataQ.SQ_get_nBuffs();
                k = (ulong)pst.nakQn;
                t = (ulong)pst.fragQ.BB_get_nBuffs(false);
                msgs[0] += String.Format("| Queues  : Data : {0,5} , NAKs: {1,5} , Frag: {2,5}\n", A, k, t);
                A = pst.nak_stat[0];
                k = pst.nak_stat[1];
                t = pst.nak_stat[2];
                h = pst.nak_stat[3];
                j = pst.nak_stat[4];
                // The TO columns print the stream's current adaptive NCF and data timeouts.
                h = (ulong)pst.NackTimeoutNCF;
                j = (ulong)pst.NackTimeoutData;
                msgs[0] += String.Format("| Nacks   : Created: {0,6} , dataOK: {1,6} , Trail: {2,6} , TO_ncf: {3,6} , TO_data: {4,6}\n", A, k, t, h, j);
            }
            msgs[0] += String.Format("| ----------------> End   SnapShot Report <----------- {0}", nowTime);
            rmmLogger(1, log_tag, msgs, 7);
        }

        /// <summary>
        /// Bit 1 of flag resets the basic config to defaults and reads r_fp; bit 2 does the same
        /// for the advanced config and a_fp. Lines starting with '#' are skipped, the rest must be
        /// key=value; keys match case-insensitively, and unknown keys or bad values are logged and
        /// leave the earlier value.
        /// </summary>
        internal void read_config_files(int flag, FileStream r_fp, rmmRConfig r_config, FileStream a_fp, rmmRAdvConfig a_config)
        {
            String line;
            String[] tokens;
            FileStream fp;
            StreamReader file;
            const String log_tag = "read_config_file";
            String[] msgs = new String[2];

            // Defaults applied before the file is read, so a missing file or key keeps these
            // values.
            if ((flag & 0x0001) != 0)
            {
                r_config.Protocol = (int)protoRMM.PROTO_PGM_IP;
                r_config.DataPort = 34343;
                r_config.LogLevel = 1;
                r_config.DebugLevel = 0;
                r_config.SocketBufferSizeKBytes    = 4096;
                r_config.MaxMemoryAllowedKBytes    = 262144;
                r_config.PacketBufferSizeBytes     = 32768;
                r_config.PacketBuffers             = 512;
                r_config.StatisticsPeriodSec       = 10;
                r_config.CollectStats              = false;
                r_config.SetLoopbackMode           = false;
                r_config.MulticastInterface            = "NONE";
                r_config.AdvanceConfigFile         = "None";
                r_config.PgmOptionSet              = "NONE";
                r_config.LogFile                   = "std";

                if ((fp = r_fp) != null)
                {
                    file = new StreamReader(fp);
                    while (true)
                    {
                        try
                        {
                            line = file.ReadLine();
                        }
                        catch (Exception ex)
                        {
                            msgs[0] = String.Format(" Error trying to read from basic config file :{0} ", ex.Message);
                            rmmLogger(1, log_tag, msgs, 6);
                            break;
                        }
                        if (line == null) break;
                        // A '#' only marks a comment at the very start of the line.
                        if (line.StartsWith("#")) continue;
                        if (line.Length > 0)
                        {
                            line.Trim();
                            // Splitting on '=' rejects any line whose value itself contains '='.
                            tokens = line.Split('=');
                            if (tokens.Length != 2)
                            {
                                msgs[0] = String.Format(" bad line in basic config file :{0} {1} ", line, tokens.Length); rmmLogger(1, log_tag, msgs, 6);
                                continue;
                            }
                            tokens[0] = tokens[0].Trim();
                            tokens[1] = tokens[1].Trim();

                            try
                            {
                                if (String.Compare(tokens[0], "PROTOCOL", true) == 0)
                                {
                                    // An unknown protocol name keeps the previous value.
                                    if (String.Compare(tokens[1], "PGM_IP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PGM_IP;
                                    if (String.Compare(tokens[1], "PGM_UDP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PGM_UDP;
                                    if (String.Compare(tokens[1], "PTP_UDP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PTP_UDP;
                                    continue;
                                }
                                else if (String.Compare(tokens[0], "DATAPORT", true) == 0) { r_config.DataPort = int.Parse(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "LOGLEVEL", true) == 0)
                                {
                                    // Level names map NONE to 0, BASIC to 1 and MAXIMAL to 2;
                                    // other names keep the previous level.
                                    if (String.Compare(tokens[1], "NONE", true) == 0) r_config.LogLevel = 0;
                                    else if (String.Compare(tokens[1], "BASIC", true) == 0) r_config.LogLevel = 1;
                                    else if (String.Compare(tokens[1], "MAXIMAL", true) == 0) r_config.LogLevel = 2;
                                    continue;
                                }
                                else if (String.Compare(tokens[0], "DEBUGLEVEL", true) == 0)
                                {
                                    if (String.Compare(tokens[1], "NONE", true) == 0) r_config.DebugLevel = 0;
                                    else if (String.Compare(tokens[1], "BASIC", true) == 0) r_config.DebugLevel = 1;
                                    else if (String.Compare(tokens[1], "MAXIMAL", true) == 0) r_config.DebugLevel = 2;
                                    continue;
                                }
                                else if (String.Compare(tokens[0], "SOCKETBUFFERSIZEKBYTES", true) == 0) { r_config.SocketBufferSizeKBytes = int.Parse(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "MAXMEMORYALLOWEDKBYTES", true) == 0) { r_config.MaxMemoryAllowedKBytes = int.Parse(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "PacketBufferSizeBytes", true) == 0) { r_config.PacketBufferSizeBytes = int.Parse(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "PacketBuffers", true) == 0) { r_config.PacketBuffers = int.Parse(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "StatisticsPeriodSec", true) == 0) { r_config.StatisticsPeriodSec = int.Parse(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "CollectStats", true) == 0) { r_config.CollectStats = (String.Compare(tokens[1], "TRUE", true) == 0); continue; }
                                else if (String.Compare(tokens[0], "SetLoopbackMode", true) == 0) { r_config.SetLoopbackMode = (String.Compare(tokens[1], "TRUE", true) == 0); continue; }
                                else if (String.Compare(tokens[0], "MULTICASTINTERFACE", true) == 0) { r_config.MulticastInterface = String.Copy(tokens[1].ToUpper()); continue; }
                                else if (String.Compare(tokens[0], "ADVANCECONFIGFILE", true) == 0) { r_config.AdvanceConfigFile = String.Copy(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "LOGFILE", true) == 0) { r_config.LogFile = String.Copy(tokens[1]); continue; }
                                else if (String.Compare(tokens[0], "PGMOPTIONSET", true) == 0) { r_config.PgmOptionSet = String.Copy(tokens[1]); continue; }
                                else
                                {
                                    msgs[0] = String.Format(" Unrecognized parameter in basic config file: line={0}; token1={1}; token2={2}", line, tokens[0], tokens[1]); rmmLogger(1, log_tag, msgs, 6);
                                    continue;
                                }
                            }
                            catch
                            {
                                // int.Parse failures land here, so a non-numeric value keeps the
                                // default.
                                msgs[0] = String.Format(" Invalid parameter value in basic config file :line={0}; token1={1}; token2={2}", line, tokens[0], tokens[1]); rmmLogger(1, log_tag, msgs, 6);
                                continue;
                            }
                        }
                    }
                    // Closing the reader also closes the FileStream passed in.
                    file.Close();
                }
            }
            if ((flag & 0x0002) != 0)
            {
                a_config.NumPRthreads      = 1;
                a_config.NumMAthreads      = 1;
                a_config.ThreadPerTopic    = 1;
                a_config.DataPacketSize    = 10240;
                a_config.RecvPacketSize    = 0;
                a_config.recvBuffsQsize = 0;
                a_config.nackQsize = 2048;
                a_config.recvQsize = 0;
                a_config.rsrvQsize = 1024;
                a_config.fragQsize = 1024;
                a_config.HeartbeatTimeoutSec = 20;
                a_config.BaseWaitMili = 9;
                a_config.LongWaitMili = 256;
                // The nanosecond forms are derived from the millisecond values and recomputed
                // whenever those keys are read.
                a_config.BaseWaitNano = 1000000 * a_config.BaseWaitMili;
                a_config.LongWaitNano = 1000000 * a_config.LongWaitMili;
                // -1 asks _rmmRInit to derive the snapshot period from the basic statistics
                // settings.
                a_config.SnapShotCycle = -1;
                a_config.MemoryCrisisCycle = 100;
                a_config.NackGenerCycle = 32;
                a_config.NackTimerCycle = 9;
                a_config.NackTimeoutNCF = 200;
                a_config.NackTimeoutData = 500;
                a_config.NackRetriesNCF = 256;
                a_config.NackRetriesData = 512;
                a_config.MaxNacksPerCycle = 512;
                a_config.MaxSqnPerNack = 63;
                a_config.LogLevel = 0;
                a_config.DebugLevel = 0;
                a_config.LogFile = "std";
                if ((fp = a_fp) != null)
                {
                    file = new StreamReader(fp);
                    while (true)
                    {
                        try
                        {
                            line = file.ReadLine();
                        }
                        catch (Exception ex)
                        {
                            msgs[0] = String.Format(" Error trying to read from advanced config file :{0} ", ex.Message); rmmLogger(1, log_tag, msgs, 6);
                            break;
                        }
                        if (line == null) break;
                        if (line.StartsWith("#")) continue;
                        line.Trim();
                        tokens = line.Split('=');
                        if (tokens.Length != 2)
                        {
                            msgs[0] = String.Format(" bad line in advanced config file :{0} l={1}", line, tokens.Length); rmmLogger(1, log_tag, msgs, 6);
                            continue;
                        }
                        tokens[0] = tokens[0].Trim();
                        tokens[1] = tokens[1].Trim();
                        try
                        {
                            // A key seen twice keeps its last value, as each match simply
                            // overwrites.
                            if (String.Compare(tokens[0], "NUMPRTHREADS", true) == 0) { a_config.NumPRthreads = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NUMMATHREADS", true) == 0) { a_config.NumMAthreads = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "THREADPERTOPIC", true) == 0) { a_config.ThreadPerTopic = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "DATAPACKETSIZE", true) == 0) { a_config.DataPacketSize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "RECVPACKETSIZE", true) == 0) { a_config.RecvPacketSize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "RECVBUFFSQSIZE", true) == 0) { a_config.recvBuffsQsize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKQSIZE", true) == 0) { a_config.nackQsize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "RECVQSIZE", true) == 0) { a_config.recvQsize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "RSRVQSIZE", true) == 0) { a_config.rsrvQsize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "FRAGQSIZE", true) == 0) { a_config.fragQsize = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "HEARTBEATTIMEOUTSEC", true) == 0) { a_config.HeartbeatTimeoutSec = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "BASEWAITMILI", true) == 0)
                            {
                                a_config.BaseWaitMili = int.Parse(tokens[1]);
                                a_config.BaseWaitNano = 1000000 * a_config.BaseWaitMili;
                                continue;
                            }
                            else if (String.Compare(tokens[0], "LONGWAITMILI", true) == 0)
                            {
                                a_config.LongWaitMili = int.Parse(tokens[1]);
                                a_config.LongWaitNano = 1000000 * a_config.LongWaitMili;
                                continue;
                            }
                            else if (String.Compare(tokens[0], "SNAPSHOTCYCLE", true) == 0) { a_config.SnapShotCycle = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "MEMORYCRISISCYCLE", true) == 0) { a_config.MemoryCrisisCycle = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKGENERCYCLE", true) == 0) { a_config.NackGenerCycle = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKTIMERCYCLE", true) == 0) { a_config.NackTimerCycle = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKTIMEOUTNCF", true) == 0) { a_config.NackTimeoutNCF = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKTIMEOUTDATA", true) == 0) { a_config.NackTimeoutData = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKRETRIESNCF", true) == 0) { a_config.NackRetriesNCF = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "NACKRETRIESDATA", true) == 0) { a_config.NackRetriesData = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "MAXNACKSPERCYCLE", true) == 0) { a_config.MaxNacksPerCycle = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "MAXSQNPERNACK", true) == 0) { a_config.MaxSqnPerNack = int.Parse(tokens[1]); continue; }
                            else if (String.Compare(tokens[0], "LOGLEVEL", true) == 0)
                            {
                                if (String.Compare(tokens[1], "NONE", true) == 0) a_config.LogLevel = 0;
                                else if (String.Compare(tokens[1], "BASIC", true) == 0) a_config.LogLevel = 1;
                                else if (String.Compare(tokens[1], "MAXIMAL", true) == 0) a_config.LogLevel = 2;
                                continue;
                            }
                            else if (String.Compare(tokens[0], "DEBUGLEVEL", true) == 0)
                            {
                                if (String.Compare(tokens[1], "NONE", true) == 0) a_config.DebugLevel = 0;
                                else if (String.Compare(tokens[1], "BASIC", true) == 0) a_config.DebugLevel = 1;
                                else if (String.Compare(tokens[1], "MAXIMAL", true) == 0) a_config.DebugLevel = 2;
                                continue;
                            }
                            else if (String.Compare(tokens[0], "LOGFILE", true) == 0) { a_config.LogFile = String.Copy(tokens[1]); continue; }
                            else
                            {
                                msgs[0] = String.Format(" Unrecognized parameter in advanced config file: line={0}; token1={1}; token2={2}", line, tokens[0], tokens[1]); rmmLogger(1, log_tag, msgs, 6);
                                continue;
                            }
                        }
                        catch
                        {
                            msgs[0] = String.Format(" Invalid parameter value in advanced config file :line={0}; token1={1}; token2={2}", line, tokens[0], tokens[1]); rmmLogger(1, log_tag, msgs, 6);
                            continue;
                        }
                    }
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Fills the basic config from a NameValueCollection; its defaults differ from the file
        /// path: PTP over UDP, 3000 KB socket buffer, statistics and loopback on, and
        /// "rmmRadvanced.cfg" as the advanced file. There is no LOGFILE key here.
        /// </summary>
        internal void read_config_values(System.Collections.Specialized.NameValueCollection config_props, rmmRConfig r_config)
        {
            int i, n;
            String[] tokens = new String[2];
            const String log_tag = "read_config_values";
            String[] msgs = new String[2];

            r_config.Protocol = (int)protoRMM.PROTO_PTP_UDP;
            r_config.DataPort                      = 34343;
            r_config.LogLevel                      = 1;
            r_config.DebugLevel                    = 0;
            r_config.SocketBufferSizeKBytes        = 3000;
            r_config.MaxMemoryAllowedKBytes        = 262144;
            r_config.PacketBufferSizeBytes         = 32768;
            r_config.PacketBuffers                 = 512;
            r_config.StatisticsPeriodSec           = 10;
            r_config.CollectStats                  = true;
            r_config.SetLoopbackMode               = true;
            r_config.MulticastInterface            = "NONE";
            r_config.AdvanceConfigFile             = "rmmRadvanced.cfg";
            r_config.PgmOptionSet                  = "NONE";

            n = config_props.Count;
            for (i = 0; i < n; i++)
            {
                tokens[0] = config_props.GetKey(i);
                tokens[1] = config_props.Get(i);
                try
                {
                    if (String.Compare(tokens[0], "PROTOCOL", true) == 0)
                    {
                        if (String.Compare(tokens[1], "PGM_IP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PGM_IP;
                        if (String.Compare(tokens[1], "PGM_UDP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PGM_UDP;
                        if (String.Compare(tokens[1], "PTP_UDP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PTP_UDP;
                        continue;
                    }
                    else if (String.Compare(tokens[0], "PROTOCOLTYPE", true) == 0)
                    {
                        // PROTOCOLTYPE accepts slash-separated names as an alternative to
                        // PROTOCOL.
                        if (String.Compare(tokens[1], "PGM/IP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PGM_IP;
                        if (String.Compare(tokens[1], "PGM/UDP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PGM_UDP;
                        if (String.Compare(tokens[1], "PTP/UDP", true) == 0) r_config.Protocol = (int)protoRMM.PROTO_PTP_UDP;
                        continue;
                    }
                    else if (String.Compare(tokens[0], "DATAPORT", true) == 0) { r_config.DataPort = int.Parse(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "LOGLEVEL", true) == 0)
                    {
                        if (String.Compare(tokens[1], "NONE", true) == 0) r_config.LogLevel = 0;
                        else if (String.Compare(tokens[1], "BASIC", true) == 0) r_config.LogLevel = 1;
                        else if (String.Compare(tokens[1], "MAXIMAL", true) == 0) r_config.LogLevel = 2;
                        continue;
                    }
                    else if (String.Compare(tokens[0], "DEBUGLEVEL", true) == 0)
                    {
                        if (String.Compare(tokens[1], "NONE", true) == 0) r_config.DebugLevel = 0;
                        else if (String.Compare(tokens[1], "BASIC", true) == 0) r_config.DebugLevel = 1;
                        else if (String.Compare(tokens[1], "MAXIMAL", true) == 0) r_config.DebugLevel = 2;
                        continue;
                    }
                    else if (String.Compare(tokens[0], "SOCKETBUFFERSIZEKBYTES", true) == 0) { r_config.SocketBufferSizeKBytes = int.Parse(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "MAXMEMORYALLOWEDKBYTES", true) == 0) { r_config.MaxMemoryAllowedKBytes = int.Parse(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "PacketBufferSizeBytes", true) == 0) { r_config.PacketBufferSizeBytes = int.Parse(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "PacketBuffers", true) == 0) { r_config.PacketBuffers = int.Parse(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "StatisticsPeriodSec", true) == 0) { r_config.StatisticsPeriodSec = int.Parse(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "CollectStats", true) == 0) { r_config.CollectStats = (String.Compare(tokens[1], "TRUE", true) == 0); continue; }
                    else if (String.Compare(tokens[0], "SetLoopbackMode", true) == 0) { r_config.SetLoopbackMode = (String.Compare(tokens[1], "TRUE", true) == 0); continue; }
                    else if (String.Compare(tokens[0], "MULTICASTINTERFACE", true) == 0) { r_config.MulticastInterface = String.Copy(tokens[1].ToUpper()); continue; }
                    else if (String.Compare(tokens[0], "ADVANCECONFIGFILE", true) == 0) { r_config.AdvanceConfigFile = String.Copy(tokens[1]); continue; }
                    else if (String.Compare(tokens[0], "PGMOPTIONSET", true) == 0) { r_config.PgmOptionSet = String.Copy(tokens[1]); continue; }
                    else
                    {
                        msgs[0] = String.Format(" Unrecognized parameter in NameValueCollection config_props: Key={0}; Value={1}", tokens[0], tokens[1]); rmmLogger(1, log_tag, msgs, 6);
                        continue;
                    }
                }
                catch
                {
                    // int.Parse failures and null values fall through here and keep the default.
                    msgs[0] = String.Format(" Invalid parameter value in NameValueCollection config_props :Key={0}; Value={1}", tokens[0], tokens[1]); rmmLogger(1, log_tag, msgs, 6);
                    continue;
                }
            }
        }

        /// <summary>
        /// Opens for reading with "r" or writing with "w"; any other mode or any I/O error yields
        /// null.
        /// </summary>
        internal FileStream fopen(String path, String mode)
        {
            FileStream f = null;

            try
            {
                if (String.Compare(mode, "r") == 0)
                {
                    f = File.OpenRead(path);
                }
                else if (String.Compare(mode, "w") == 0)
                {
                    f = File.OpenWrite(path);
                }
            }
            catch
            {
                f = null;
            }
            return f;
        }

        /// <summary>
        /// Fills the message tables: each template takes the timestamp as {0}, one or two
        /// arguments, and the caller last; nargs tells myLogger which form to format and type
        /// selects the level filter in rmmLogger.
        /// </summary>
        internal void init_log_messages()
        {
            rmmLogMsgs = new rmmLogMsgRec();
            rmmLogMsgs.type = new int[100];
            rmmLogMsgs.severity = new int[100];
            rmmLogMsgs.nargs = new int[100];
            rmmLogMsgs.msg = new String[100];
            rmmLogMsgs.svMsgs = new String[256];
            rmmLogMsgs.nsvM      = 0;

            rmmLogMsgs.msg[0]                    = "{0}| RMM Info: Starting RMM Service: {1} |({2})\n";
            rmmLogMsgs.msg[1]                    = "{0}| RMM Info: Stopping RMM Service: {1} |({2})\n";
            rmmLogMsgs.msg[7]                    = "{0}| RMM Info: {1} |({2})\n";
            rmmLogMsgs.msg[8]                    = "{0}| RMM Info: Nack for {1} packet(s) sent to {2} |({3})\n";
            rmmLogMsgs.msg[9]                    = "{0}| RMM Info: Clean memory buffer: Erasing {1} packet(s) |({2})\n";
            rmmLogMsgs.msg[14]                   = "{0}| RMM Info: received control information from: {1}. Data: {2} |({3})\n";
            rmmLogMsgs.msg[6]                    = "{0}| RMM Warning: {1} |({2})\n";
            rmmLogMsgs.msg[2]                    = "{0}| RMM Error: File not found: {1} |({2})\n";
            rmmLogMsgs.msg[3]                    = "{0}| RMM Error: Missing configuration entry: {1} |({2})\n";
            rmmLogMsgs.msg[4]                    = "{0}| RMM Error: Bad agrument. Parameter {1}, value: {2} |({3})\n";
            rmmLogMsgs.msg[5]                    = "{0}| RMM Error: {1} |({2})\n";
            rmmLogMsgs.msg[10]                   = "{0}| RMM Error: Socket creation failed for:{1} |({2})\n";
            rmmLogMsgs.msg[11]                   = "{0}| RMM Error: Multicast interface setting to {1} failed |({2})\n";
            rmmLogMsgs.msg[12]                   = "{0}| RMM Error: Service {1} interrupted |({2})\n";
            rmmLogMsgs.msg[13]                   = "{0}| RMM Error: Failed to set TimeToLive to: {1} |({2})\n";
            rmmLogMsgs.msg[15]                   = "{0}| RMM Error: bad control data received {1}. Expecting: {2} |({3})\n";
            rmmLogMsgs.msg[97]                   = "{0}| RMM Debug: {1} |({2})\n";
            rmmLogMsgs.msg[98]                   = "{0}| RMM Debug: Entering {1} |({2})\n";
            rmmLogMsgs.msg[99]                   = "{0}| RMM Debug: Leaving  {1} |({2})\n";

            rmmLogMsgs.type[0]                   = (int)logType.LOG;
            rmmLogMsgs.type[1]                   = (int)logType.LOG;
            rmmLogMsgs.type[7]                   = (int)logType.LOG;
            rmmLogMsgs.type[8]                   = (int)logType.LOG;
            rmmLogMsgs.type[9]                   = (int)logType.LOG;
            rmmLogMsgs.type[14]                  = (int)logType.LOG;
            rmmLogMsgs.type[6]                   = (int)logType.LOG;
            rmmLogMsgs.type[2]                   = (int)logType.LOG;
            rmmLogMsgs.type[3]                   = (int)logType.LOG;
            rmmLogMsgs.type[4]                   = (int)logType.LOG;
            rmmLogMsgs.type[5]                   = (int)logType.LOG;
            rmmLogMsgs.type[10]                  = (int)logType.LOG;
            rmmLogMsgs.type[11]                  = (int)logType.LOG;
            rmmLogMsgs.type[12]                  = (int)logType.LOG;
            rmmLogMsgs.type[13]                  = (int)logType.LOG;
            rmmLogMsgs.type[15]                  = (int)logType.LOG;
            rmmLogMsgs.type[97]                  = (int)logType.DEBUG;
            rmmLogMsgs.type[98]                  = (int)logType.DEBUG;
            rmmLogMsgs.type[99]                  = (int)logType.DEBUG;

            rmmLogMsgs.severity[0]               = 3;
            rmmLogMsgs.severity[1]               = 3;
            rmmLogMsgs.severity[7]               = 3;
            rmmLogMsgs.severity[8]               = 3;
            rmmLogMsgs.severity[9]               = 3;
            rmmLogMsgs.severity[14]              = 3;
            rmmLogMsgs.severity[6]               = 3;
            rmmLogMsgs.severity[2]               = 3;
            rmmLogMsgs.severity[3]               = 3;
            rmmLogMsgs.severity[4]               = 3;
            rmmLogMsgs.severity[5]               = 3;
            rmmLogMsgs.severity[10]              = 3;
            rmmLogMsgs.severity[11]              = 3;
            rmmLogMsgs.severity[12]              = 3;
            rmmLogMsgs.severity[13]              = 3;
            rmmLogMsgs.severity[15]              = 3;
            rmmLogMsgs.severity[97]              = 3;
            rmmLogMsgs.severity[98]              = 3;
            rmmLogMsgs.severity[99]              = 3;

            rmmLogMsgs.nargs[0]                  = 1;
            rmmLogMsgs.nargs[1]                  = 1;
            rmmLogMsgs.nargs[7]                  = 1;
            rmmLogMsgs.nargs[8]                  = 2;
            rmmLogMsgs.nargs[9]                  = 1;
            rmmLogMsgs.nargs[14]                 = 2;
            rmmLogMsgs.nargs[6]                  = 1;
            rmmLogMsgs.nargs[2]                  = 1;
            rmmLogMsgs.nargs[3]                  = 1;
            rmmLogMsgs.nargs[4]                  = 2;
            rmmLogMsgs.nargs[5]                  = 1;
            rmmLogMsgs.nargs[10]                 = 1;
            rmmLogMsgs.nargs[11]                 = 1;
            rmmLogMsgs.nargs[12]                 = 1;
            rmmLogMsgs.nargs[13]                 = 1;
            rmmLogMsgs.nargs[15]                 = 2;
            rmmLogMsgs.nargs[97]                 = 1;
            rmmLogMsgs.nargs[98]                 = 1;
            rmmLogMsgs.nargs[99]                 = 1;
        }

        /// <summary>
        /// Splits inString on the delimiter and compares each piece with token, ignoring case when
        /// cs is 0: "NONE;pgmrfc" contains "pgmrfc".
        /// </summary>
        internal bool FindToken(string token, string inString, char delimiter, int cs)
        {
            string[] pieces;
            int i;
            bool ignoreCase = (cs == 0);
            pieces = inString.Split(delimiter);
            for (i = 0; i < pieces.Length; i++)
            {
                if (String.Compare(pieces[i], token, ignoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        // Mono on Linux: raw protocol 0 is refused by the kernel (Mono falls back to IP-in-IP) and Mono
        // refuses protocol 113, so a PGM raw socket from libc is put on the socket's descriptor.
        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "socket", SetLastError = true)]
        static extern int libc_socket(int domain, int type, int protocol);
        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "dup2", SetLastError = true)]
        static extern int libc_dup2(int oldfd, int newfd);
        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "close")]
        static extern int libc_close(int fd);

        /// <summary>
        /// On Unix opens a raw AF_INET socket for protocol 113 and uses dup2 to put it on the
        /// descriptor behind s, so the managed Socket reads PGM packets; the extra descriptor is
        /// then closed. A failure throws, which _rmmRInit reports as a socket creation error; other
        /// platforms keep the socket as created.
        /// </summary>
        internal static void pgm_raw_socket(Socket s)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix) return;
            int fd = libc_socket(2 /* AF_INET */, 3 /* SOCK_RAW */, 113);
            if (fd < 0 || libc_dup2(fd, (int)s.Handle) < 0)
            {
                int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                if (fd >= 0) libc_close(fd);
                throw new Exception(String.Format("PGM raw socket (errno={0})", err));
            }
            libc_close(fd);
        }

        /// <summary>
        /// Chooses the local IPv4 address: lists IP-enabled adapters through a WMI query and
        /// returns the first non-loopback IPv4 address, or exactly the requested one when try_this
        /// names an address. Returns false when nothing matches.
        /// </summary>
        internal bool get_local_if(String try_this, out IPAddress addr, out String name)
        {
            IPAddress mif = IPAddress.None;
            const String log_tag = "get_local_if";
            String[] msgs = new String[2];

            addr = IPAddress.Any;
            name = String.Empty;

            if (try_this != null && (String.Compare(try_this, "none", true) != 0))
            {
                try
                {
                    mif = IPAddress.Parse(try_this);
                    string host = Dns.GetHostName();
                }
                catch
                {
                    msgs[0] = String.Format(" failed to parse given local interface ->{0}<- to ip address!", try_this); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                }
            }

            String query = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection objectCollection = searcher.Get();
            bool found = false;
            foreach (ManagementObject mo in objectCollection)
            {
                name = mo["DNSHostName"].ToString();
                String[] ipPropertyArray = (String[])mo["IPAddress"];
                foreach (String s in ipPropertyArray)
                {
                    addr = IPAddress.Parse(s);
                    if (addr.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr))
                    {
                        // IPAddress.None stands for "no address requested", in which case the
                        // first candidate is taken.
                        if (mif.Address == IPAddress.None.Address) found = true;
                        else found = mif.Address == addr.Address;
                        if (found) break;
                    }
                }
                if (found) break;
            }
            if (found) return true;

            if (mif.Address != IPAddress.None.Address)
            {
                msgs[0] = String.Format(" The given interface ({0}) is not one of the local ip addresses!", try_this); rmmLogger(1, log_tag, msgs, 5);
            }
            return false;
        }

        /// <summary>
        /// Internet ones'-complement checksum over len bytes from off: 16-bit words are summed in
        /// host order, an odd last byte is padded with zero, carries are folded in (0x23456 becomes
        /// 0x3458) and the result is complemented, so a correct packet yields 0.
        /// </summary>
        internal ushort checksum(byte[] buff, int off, int len)
        {
            uint sum = 0;
            int n, i;

            for (i = off + len - 2 - (len & 1), n = off; n <= i; n += 2)
            {
                sum += (uint)BitConverter.ToUInt16(buff, n);
            }

            /* handle odd-lengthed data */
            if ((len & 1) != 0)
            {
                // The odd byte is padded with a zero byte to form the final word.
                byte[] tmp = new byte[2];
                tmp[0] = buff[off + len - 1];
                tmp[1] = 0;
                sum += (uint)BitConverter.ToUInt16(tmp, 0);
            }

            while ((sum >> 16) != 0)
            {
                sum = (sum >> 16) + (sum & 0xFFFF);
            }
            ushort sum16 = (ushort)sum;
            return (ushort)~sum16;
        }        
        // Mutex workaround
        internal static bool rmm_lock(Mutex m)
        {
            // Blocks until the mutex is owned by the calling thread.
            return m.WaitOne();
        }

        internal static bool rmm_trylock(Mutex m)
        {
            // A zero timeout returns at once, true only if the mutex was free.
            return m.WaitOne(0, false);
        }

        /// <summary>
        /// ReleaseMutex throws when the calling thread does not own the mutex; that case returns
        /// false instead.
        /// </summary>
        internal static bool rmm_unlock(Mutex m)
        {
            try
            {
                m.ReleaseMutex();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for a pulse on cw, counting itself in isOn so rmm_signal knows someone waits; in
        /// WaitSleeping mode it sleeps 5 ms instead, so callers recheck their condition in a loop
        /// either way.
        /// </summary>
        internal void rmm_wait(CondWait cw)
        {
            if (rInfo.WaitSleeping)
            {
                Thread.Sleep(5);
            }
            else
            {
                Monitor.Enter(cw.mutex);
                cw.isOn++;
                Monitor.Wait(cw.mutex); 
                cw.isOn--;
                Monitor.Exit(cw.mutex);
            }
        }

        /// <summary>
        /// isOn is read before the lock is taken, so the pulse is skipped when no waiter has
        /// registered; Pulse wakes one waiter.
        /// </summary>
        internal void rmm_signal(CondWait cw)
        {
            if (cw.isOn > 0)
            {
                Monitor.Enter(cw.mutex);
                Monitor.Pulse(cw.mutex);
                Monitor.Exit(cw.mutex);
            }
        }

        /// <summary>
        /// Only if the lock is free at once: pulses when maxOn or more waiters are registered,
        /// otherwise joins them and waits.
        /// </summary>
        internal void rmm_cond_wait(CondWait cw, int maxOn)
        {
            if (Monitor.TryEnter(cw.mutex))
            {
                if (cw.isOn >= maxOn)
                {
                    Monitor.Pulse(cw.mutex);
                }
                else
                {
                    cw.isOn++;
                    Monitor.Wait(cw.mutex);
                    cw.isOn--;
                }
                Monitor.Exit(cw.mutex);
            }
        }

        /// <summary>
        /// Adds one fragment to its partially built message: rotates through fragQ to find the
        /// entry with msgID, re-queuing the others unless the trail has moved more than 4096 past
        /// their start; creates a new entry for a new id, copies the bytes at msg_off, and delivers
        /// the message once curLen reaches totLen.
        /// </summary>
        internal bool process_frag_msg(rmmRTopic ptp, rmmRStream pst, byte[] packet, int pack_off, uint msgLen, uint msgID, uint msgSN, uint totLen, uint msg_off)
        {
            int j;
            FragMsgInfo fmi;
            const String log_tag = "process_frag_msg";
            String[] msgs = new String[2];

            fmi = null;

            j = pst.fragQ.BB_get_nBuffs(false);
            while (j-- > 0)
            {
                // Each entry taken off is either the match, kept in fmi, or put back at the end,
                // so the loop visits each queued entry at most once.
                if ((fmi = (FragMsgInfo)pst.fragQ.BB_get_buff(false)) == null)
                {
                    msgs[0] = String.Format(" Failed to get buffer from fragQ!! "); rmmLogger(1, log_tag, msgs, 5);
                }
                else
                {
                    if (fmi.msgID == msgID)
                    {
                        break;
                    }
                    // Entries whose start the trail has left more than 4096 sequence numbers
                    // behind are not put back, which discards them.
                    if (XltY(pst.rxw_trail, fmi.msgSN + 4 * 1024))
                    {
                        pst.fragQ.BB_put_buff(fmi, false);
                    }
                }
            }
            // j ends at -1 only when no entry matched, so a new message is started.
            if (j < 0)
            {
                // A message larger than MaxMemoryAllowed is refused before allocating its buffer.
                if ((long)totLen > (long)rInfo.MaxMemoryAllowed)
                {
                    msgs[0] = String.Format(" Fragmented message length {0} exceeds allowed memory {1} ", totLen, rInfo.MaxMemoryAllowed); rmmLogger(1, log_tag, msgs, 5);
                    return false;
                }
                fmi = new FragMsgInfo();
                fmi.msgSN = msgSN;
                fmi.msgID = msgID;
                fmi.totLen = totLen;
                fmi.curLen = 0;
                fmi.packet = new byte[totLen];
            }
            if (fmi != null)
            {
                // The copy must fit both the source packet and the message buffer; a bad fragment
                // puts an existing entry back and returns false.
                if (pack_off < 0 ||
                    (ulong)pack_off + (ulong)msgLen > (ulong)packet.Length ||
                    (ulong)msg_off + (ulong)msgLen > (ulong)fmi.packet.Length)
                {
                    msgs[0] = String.Format(" Bad fragment ; off {0} len {1} total {2} ", msg_off, msgLen, fmi.packet.Length); rmmLogger(1, log_tag, msgs, 5);
                    if (j >= 0 && pst.fragQ.BB_put_buff(fmi, false) == null)
                    {
                        msgs[0] = String.Format(" Failed to put buffer in fragQ!! "); rmmLogger(1, log_tag, msgs, 5);
                    }
                    return false;
                }
                Buffer.BlockCopy(packet, pack_off, fmi.packet, (int)msg_off, (int)msgLen);
                fmi.curLen += msgLen;
                if (fmi.curLen == fmi.totLen)
                {
                    // The completed message is delivered from its own buffer and is not re-queued.
                    pst.msg.msg_off = 0;
                    pst.msg.msg_len = (int)fmi.totLen;
                    pst.msg.msg_buf = fmi.packet;
                    ptp.maINom++;
                    ptp.on_message(pst.msg);
                    ptp.maINom--;
                }
                else if (pst.fragQ.BB_put_buff(fmi, false) == null)
                {
                    msgs[0] = String.Format(" Failed to put buffer in fragQ!! "); rmmLogger(1, log_tag, msgs, 5);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits a stored PGM payload: after the 2-byte stored length come a message count and a
        /// tag byte. Tag 0 means count messages, each with a 2-byte length, delivered in place; any
        /// other tag means one fragment with id, total length, offset and fragment length.
        /// </summary>
        internal void parseMTL_pgm(rmmRTopic ptp, rmmRStream pst, byte[] packet, BufferAccess ba)
        {
            byte mtag;
            uint msgID, totLen, msg_off;
            ushort Nmsgs, msgLen;
            const String log_tag = "parseMTL";
            String[] msgs = new String[2];

            ba.SetPos(0);

            ba.GetUInt16(packet);
            Nmsgs = ba.nGetUInt16(packet);

            mtag = ba.GetByte(packet);
            if (mtag == 0)
            {
                while (Nmsgs > 0)
                {     /* regular multi-message packet */
                    msgLen = ba.nGetUInt16(packet);
                    pst.msg.msg_off = ba.GetPos();
                    pst.msg.msg_len = msgLen;
                    pst.msg.msg_buf = packet;
                    ptp.maINom++;
                    ptp.on_message(pst.msg);
                    ptp.maINom--;
                    ba.IncPos(msgLen);
                    Nmsgs--;
                }
            }
            else
            {
                if (Nmsgs != 1)
                {
                    msgs[0] = String.Format(" Bad Packet ; {0} ", Nmsgs); rmmLogger(1, log_tag, msgs, 5);
                }
                else
                {
                    msgID = ba.nGetUInt32(packet);
                    totLen = ba.nGetUInt32(packet);
                    msg_off = ba.nGetUInt32(packet);
                    msgLen = ba.nGetUInt16(packet);  //in fragment
                    // The message id doubles as its starting sequence number for the age check in
                    // process_frag_msg.
                    process_frag_msg(ptp, pst, packet, ba.GetPos(), msgLen, msgID, msgID, totLen, msg_off);
                }
            }
            // The buffer returns to the data pool right after the callbacks, so msg_buf is valid
            // only during on_message.
            rInfo.dataBuffsQ.MM_put_buff(packet);
        }

        /// <summary>
        /// Splits a stored PTP payload: count byte, count + 1 boundary offsets, flags for a
        /// continued and a newly started fragment with their headers, then a continuation, whole
        /// messages and a starting fragment in that order. With MTL [40, 140, 200, 260] and both
        /// flags set: a 40-byte continuation, two messages of 100 and 60 bytes, and a fragment to
        /// the end.
        /// </summary>
        internal void parseMTL_ptp(rmmRTopic ptp, rmmRStream pst, byte[] packet, BufferAccess ba)
        {
            int i, nDirect;
            uint contTotLen = 0, contOff = 0, newTotLen = 0;
            ushort totLen, msgLen;
            ushort contID = 0, newID = 0;
            ushort[] MTL = new ushort[256];
            ba.SetPos(0);

            // The length stored by process_data_packet, which excludes its own 2 bytes.
            totLen = ba.GetUInt16(packet);
            byte Nmsgs = ba.GetByte(packet);
            nDirect = Nmsgs;
            for (i = 0; i <= Nmsgs; i++)   /* MTL: start,end,end,end... */
            {
                MTL[i] = ba.nGetUInt16(packet);
            }
            byte contOn = ba.GetByte(packet);   // continues a fragmented message
            byte newOn = ba.GetByte(packet);    // starts a fragmented message

            if (contOn != 0)
            {
                contID = ba.nGetUInt16(packet);
                contTotLen = ba.nGetUInt32(packet);
                contOff = ba.nGetUInt32(packet);
            }
            if (newOn != 0)
            {
                newID = ba.nGetUInt16(packet);
                newTotLen = ba.nGetUInt32(packet);
                // A starting fragment takes the last boundary slot, so one fewer whole message is
                // delivered.
                nDirect--;
            }
            if (contOn != 0)
            {
                if (Nmsgs == 0)
                {
                    // totLen + 2 is the end of the buffer, so without boundaries the continuation
                    // runs to the end.
                    msgLen = (ushort)(totLen + 2 - ba.GetPos());
                }
                else
                {
                    msgLen = MTL[0];
                }
                // The stream's current lead stands in for the message's start sequence number.
                process_frag_msg(ptp, pst, packet, ba.GetPos(), msgLen, contID, pst.rxw_lead, contTotLen, contOff);
                ba.IncPos(msgLen);
            }
            for (i = 0; i < nDirect; i++)
            {
                msgLen = (ushort)(MTL[i + 1] - MTL[i]);
                pst.msg.msg_off = ba.GetPos();
                pst.msg.msg_len = msgLen;
                pst.msg.msg_buf = packet;
                ptp.maINom++;
                ptp.on_message(pst.msg);
                ptp.maINom--;
                ba.IncPos(msgLen);
            }
            if (newOn != 0)  // fragment begining
            {
                msgLen = (ushort)(totLen + 2 - ba.GetPos());
                process_frag_msg(ptp, pst, packet, ba.GetPos(), msgLen, newID, pst.rxw_lead, newTotLen, 0);
            }
            // As in parseMTL_pgm, the buffer goes back to the data pool after delivery.
            rInfo.dataBuffsQ.MM_put_buff(packet);
        }

        /// <summary>
        /// Builds and sends a PGM NAK to the stream's path address: the first NAK sequence at
        /// offset 16 and, for more than one, an OPT_LENGTH and an OPT_NAK_LIST carrying the rest.
        /// Returns false without a path address or when the send fails.
        /// </summary>
        internal bool buildNsendNAK_pgm(rmmRStream pst, int n, uint[] sqn_list, BufferAccess ba)
        {
            int j, opt_tlen;
            ushort opt_len;
            byte flags;
            byte[] packet;
            const String log_tag = "buildNsendNAK";
            String[] msgs = new String[2];

            if (pst.path_nla == 0)
            {
                return false;
            }
            // Each stream reuses its own NAK buffer; the fixed fields below are written until the
            // first NAK succeeds.
            packet = pst.nak_packet;

            ba.SetPos(0);
            if (pst.TotNacks == 0)
            {
                ba.PutUInt16(pst.dest_port, packet, 0);
                ba.PutUInt16(pst.src_port, packet, 2);
                ba.PutByte((byte)pktType.NAK, packet, 4);
                ba.PutUInt32(pst.gsi_high, packet, 8);
                ba.PutUInt16(pst.gsi_low, packet, 12);
                ba.nPutUInt16((ushort)1, packet, 20);
                ba.PutUInt32(pst.src_nla, packet, 24);
                ba.nPutUInt16((ushort)1, packet, 28);
                ba.PutUInt32(pst.mc_group, packet, 32);
            }
            // NAKs go to the path address learned from SPMs, replacing the endpoint's address in
            // place.
            pst.sa_nk_uni.Address.Address = (long)pst.path_nla;
            // Flags, checksum and the option fields are reset on each call, as a previous NAK may
            // have set them.
            ba.PutByte((byte)0, packet, 5);
            ba.PutUInt16((ushort)0, packet, 6);
            ba.PutUInt16((ushort)0, packet, 14);
            ba.nPutUInt32(sqn_list[0], packet, 16);
            opt_tlen = 36;
            if (n > 1)            /* nak list packet */
            {
                // Option bytes: 4 for OPT_LENGTH, 4 for the list header and 4 per extra sequence;
                // n = 3 gives 16 and a packet of 36 + 16 = 52 bytes.
                opt_len = (ushort)(4 * (n + 1));
                flags = (byte)(rInfo.PGM_OPT_PRESENT | rInfo.PGM_OPT_NET_SIG);
                ba.PutByte(flags, packet, 5);
                ba.IncPos(36);
                ba.PutByte((byte)optType.OPT_LENGTH, packet, 0);
                ba.PutByte((byte)4, packet, 1);
                ba.nPutUInt16(opt_len, packet, 2);
                opt_tlen += opt_len;
                ba.IncPos(4);
                // The end bit marks the NAK list as the last option.
                flags = (byte)((byte)optType.OPT_NAK_LIST | 0x80);
                ba.PutByte(flags, packet, 0);
                ba.PutByte((byte)(opt_len - 4), packet, 1);
                ba.nPutUInt16((ushort)0, packet, 2);
                ba.IncPos(4);

                for (j = 1; j < n; j++)
                {
                    ba.nPutUInt32(sqn_list[j], packet);
                }
            }
            if (rInfo.rConfig.Protocol == (int)protoRMM.PROTO_PGM_IP)
            {
                ba.SetPos(0);
                // Computed over the whole NAK with the checksum field zeroed above, then stored at
                // offset 6.
                ba.PutUInt16(checksum(packet, 0, opt_tlen), packet, 6);
            }
            msgs[0] = String.Format("{0}", n); msgs[1] = String.Copy(pst.sIP_str);
            rmmLogger(2, log_tag, msgs, 8);
            try
            {
                if (rInfo.tSockfd.SendTo(packet, opt_tlen, SocketFlags.None, pst.sa_nk_uni) != opt_tlen) return false;
            }
            catch
            {
                return false;
            }

            pst.TotNacks++;
            pst.nak_stat[5] += (ulong)n;
            return true;
        }

        /// <summary>
        /// Builds and sends a PTP NAK: the 10-byte header, then the sorted sequence list compressed
        /// into (start, count) runs; sent unicast to the source and, once the group is known,
        /// multicast to it as well.
        /// </summary>
        internal bool buildNsendNAK_ptp(rmmRStream pst, int n, uint[] sqn_list, BufferAccess ba)
        {
            int i, len;
            uint nn;
            byte[] packet;
            const String log_tag = "buildNsendNAK";
            String[] msgs = new String[2];

            if (pst.path_nla == 0)
            {
                return false;
            }

            if (n <= 0)
            {
                return false;
            }

            packet = pst.nak_packet;

            // The header is written only until the first NAK succeeds; later calls write runs
            // straight after it at offset 10.
            if (pst.TotNacks == 0)               // Fixed
            {
                ba.SetPos(0);
                ba.PutByte((byte)protType.PROT_VERSION, packet);
                ba.PutByte((byte)3, packet);    /* NAK */
                ba.PutUInt16(pst.dest_port, packet);
                ba.PutUInt32(pst.gsi_high, packet);
                ba.PutUInt16(pst.gsi_low, packet);
            }
            else
            {
                ba.SetPos(10);
            }
            // Run compression: [10, 11, 12, 20] becomes (10, 3) then (20, 1); each break in
            // consecutive numbers writes the run that just ended.
            nn = 1;
            for (i = 1; i < n; i++)
            {
                if (sqn_list[i] != sqn_list[i - 1] + 1)
                {
                    ba.nPutUInt32(sqn_list[i - nn], packet);
                    ba.nPutUInt32(nn, packet);
                    nn = 1;
                }
                else
                {
                    nn++;
                }
            }
            // Writes the final run, which the loop leaves pending.
            if (nn > 0)
            {
                ba.nPutUInt32(sqn_list[i - nn], packet);
                ba.nPutUInt32(nn, packet);

            }
            len = ba.GetPos();
            msgs[0] = String.Format("{0}", n); msgs[1] = String.Copy(pst.sIP_str);
            rmmLogger(2, log_tag, msgs, 8);
            try
            {
                if (rInfo.tSockfd.SendTo(packet, len, SocketFlags.None, pst.sa_nk_uni) != len) return false;
            }
            catch
            {
                return false;
            }
            // Once a control packet supplied the group, the same NAK is also multicast so other
            // receivers hear it and suppress duplicates.
            if (pst.mc_group != 0)
            {
                try
                {
                    if (rInfo.mSockfd.SendTo(packet, len, SocketFlags.None, pst.sa_nk_mcg) != len) return false;
                }
                catch
                {
                    return false;
                }
            }
            pst.TotNacks++;
            pst.nak_stat[5] += (ulong)n;
            return true;

        }

        /// <summary>
        /// Milliseconds since construction; ticks are 100 ns, hence the division by 10000.
        /// </summary>
        internal ulong rmmTime()
        {
            return (ulong)((DateTime.Now.Ticks - rmmBaseTime) / 10000);
        }


        /// <summary>
        /// Formats a message with a timestamp and the caller; with a writer, any lines buffered
        /// earlier are written first, then this one, and the writer is flushed; without one, the
        /// line is kept in svMsgs up to 256 and later ones are dropped.
        /// </summary>
        internal void myLogger(int msg_key, int nargs, String[] msgs, String caller, StreamWriter sw)
        {
            int i;
            String buff;

            DateTime now = DateTime.Now;
            String nowTime = now.ToString("yyy.MM.dd.HH.mm.ss.fff");

            if (nargs == 1)
            {
                buff = String.Format(rmmLogMsgs.msg[msg_key], nowTime, msgs[0], caller);
            }
            else
            {
                buff = String.Format(rmmLogMsgs.msg[msg_key], nowTime, msgs[0], msgs[1], caller);
            }
            lock (svMsgs)
            {
                if (sw != null)
                {
                    for (i = 0; i < nsvM; i++)
                    {
                        sw.Write(svMsgs[i]);
                    }
                    nsvM = 0;
                    sw.Write(buff);
                    sw.Flush();
                }
                else if (nsvM < 256)
                {
                    svMsgs[nsvM++] = String.Copy(buff);
                }
            }
        }

        /// <summary>
        /// Wraparound comparison of 32-bit sequence numbers: x is before y when x - y has its top
        /// bit set, so 0xFFFFFFFE counts as before 3.
        /// </summary>
        internal bool XltY(uint x, uint y)
        {
            return ((uint)(x - y) & 0x80000000) != 0;
        }

        /// <summary>
        /// x is after y when y - x has its top bit set.
        /// </summary>
        internal bool XgtY(uint x, uint y)
        {
            return ((uint)(y - x) & 0x80000000) != 0;
        }

        /// <summary>
        /// Copies only the nargs arguments the template uses and hands them to the
        /// LogEventListener; the writer argument is not used.
        /// </summary>
        internal void _onLogEvent(int msg_key, int nargs, String[] msgs, String caller, StreamWriter sw) /* CB */
        {
            String[] args = new String[nargs];
            for (int i = 0; i < nargs; i++)
            {
                args[i] = msgs[i];
            }
            lel.onLogEvent(msg_key, args, null, caller);
        }

        /// <summary>
        /// Same argument copy for debug messages, forwarded to the listener's debug method.
        /// </summary>
        internal void _onDebugEvent(int msg_key, int nargs, String[] msgs, String caller, StreamWriter sw) /* CB */
        {
            String[] args = new String[nargs];
            for (int i = 0; i < nargs; i++)
            {
                args[i] = msgs[i];
            }
            lel.onDebugEvent(msg_key, args, caller, caller);
        }
    }
}
