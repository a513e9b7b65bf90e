using System;

namespace com_ibm_rmm_receiver
{
    // Define as a public class for clr.exe compilation
    public class TopicR{
        internal rmmRTopic ptp;
        internal RMReceiver rmr;

        internal TopicR (RMReceiver rmr, rmmRTopic ptp) {
            this.rmr = rmr;
            this.ptp = ptp;
        }

        public String getTopicName() {
            // The caller receives a separate string instance, not the topic's own.
            return String.Copy(ptp.topicName);
        }
    
        public bool setMessageListener(/* inout */ MessageListener listener) {
            AdvancedMessageListener L= new mListener(listener);
            return setAdvancedMessageListener(L);
        }

        /// <summary>
        /// The event listener is registered only if the message listener registration succeeded,
        /// because &amp;&amp; short-circuits. A false result can therefore leave a message listener
        /// registered without an event listener.
        /// </summary>
        public bool setAdvancedMessageListener(/* inout */ AdvancedMessageListener listener) {
            rmmOnMessageCB on_message = new rmmOnMessageCB(listener.onMessage);
            rmmOnEventCB on_event = new rmmOnEventCB(listener.onEvent);
            return rmr.rmmRRegisterMessageListener(ptp, on_message) && 
                   rmr.rmmRRegisterEventListener(ptp, on_event);
        }

        public bool close() {
            return rmr.rmmRCloseTopic(ptp);
        }
    }

    public class StreamSetR{
        internal rmmRTopic ptp;
        internal RMReceiver rmr;

        internal StreamSetR(RMReceiver rmr, rmmRTopic ptp) {
            this.rmr = rmr;
            this.ptp = ptp;
        }

        public bool setMessageListener(/* inout */ MessageListener listener) {
            AdvancedMessageListener L= new mListener(listener);
            return setAdvancedMessageListener(L);
        }

        /// <summary>
        /// The event listener is registered only if the message listener registration succeeded,
        /// because &amp;&amp; short-circuits.
        /// </summary>
        public bool setAdvancedMessageListener(/* inout */ AdvancedMessageListener listener) {
            rmmOnMessageCB on_message = new rmmOnMessageCB(listener.onMessage);
            rmmOnEventCB on_event = new rmmOnEventCB(listener.onEvent);
            return rmr.rmmRRegisterMessageListener(ptp, on_message) && 
                   rmr.rmmRRegisterEventListener(ptp, on_event);
        }

        public bool refreshStreamList() {
            return rmr.rmmRRefreshStreamList(ptp);
        }

        public bool close() {
            return rmr.rmmRCloseTopic(ptp);
        }
    }

    /// <summary>
    /// Adapts a plain MessageListener to the advanced interface.
    /// </summary>
    internal class mListener : AdvancedMessageListener {
        private MessageListener ml;
        internal mListener(MessageListener ml) {
            this.ml = ml;
        }
    
        public void onEvent(Event ev) {
            ml.onEvent(ev);
        }
    
        public void onMessage(Message message) {
            // The payload is copied into an array of exactly the message length starting at 0, so
            // the listener receives its own array rather than a slice of the shared buffer.
            byte[] data= new byte[message.getLength()];
      
            Buffer.BlockCopy(message.getData(), message.getOffset(), data, 0, message.getLength());
            ml.onMessage(data);
        }
    }

    /// <summary>
    /// A fixed table of up to MAX_WHY_BAD diagnostic messages, each with a severity and a hit
    /// counter.
    /// </summary>
    internal class WhyBad {
        private const int MAX_WHY_BAD = 100;
        private int num_why_bad_msgs;
        private int last_why_bad;
        private int[] why_bad;
        private int[] how_bad_isit;
        private string[] why_bad_msgs;
        internal WhyBad () {
            why_bad = new int[MAX_WHY_BAD];
            how_bad_isit = new int[MAX_WHY_BAD];
            why_bad_msgs = new string[MAX_WHY_BAD];
            num_why_bad_msgs=0;
            last_why_bad=0;
        }

        internal int add_why_bad_msg(int severity, String caller, String msg) {
            int retVal;

            // The first call reserves slot 0 for an overflow notice. When the table is full, 0 is
            // returned, so callers that count against the returned index land on that notice.
            if (num_why_bad_msgs == 0) {
                clr_why_bad(num_why_bad_msgs);
                how_bad_isit[num_why_bad_msgs]=1;
                why_bad_msgs[num_why_bad_msgs++]="!! NO MORE PLACE FOR WHY_BAD MASSAGES !!";
            }   
            if (num_why_bad_msgs < MAX_WHY_BAD) {
                clr_why_bad(num_why_bad_msgs);
                why_bad_msgs[num_why_bad_msgs]=caller+": "+msg;
                how_bad_isit[num_why_bad_msgs]=severity;
                retVal = num_why_bad_msgs++;
            }   
            else {
                retVal = 0;  
            }
            return retVal;
        }

        /// <summary>
        /// Only entries whose counter is above zero are listed.
        /// </summary>
        internal string get_why_bad_msgs() {
            String retStr = String.Empty;
            for (int i=0; i < num_why_bad_msgs; i++) {
                if (why_bad[i] > 0) {
                    retStr += String.Format("   why_bad -> {0,9} : {1}\n",
                                why_bad[i], why_bad_msgs[i]);
                }
            }
            return retStr;
        }

        /// <summary>
        /// A negative index clears every counter. Messages and severities stay.
        /// </summary>
        internal void clr_why_bad(int why_bad_ind) {
            if (why_bad_ind < 0) {
                for (int i=0; i < num_why_bad_msgs; i++) {
                    why_bad[i] = 0;
                }
            }
            else {
                why_bad[why_bad_ind]=0;
            }
        }

        internal void set_why_bad(int why_bad_ind) {
            last_why_bad=why_bad_ind;
            why_bad[why_bad_ind]++;
        }

        internal int get_why_bad(int why_bad_ind) {
            return why_bad[why_bad_ind];
        }
    }
    /// <summary>
    /// A fixed window of iSize slots holding buffers ordered by sequence number. The tail (iGet)
    /// sits at absolute number iBase + iGet, and iBase grows by iSize each time the tail wraps.
    /// Each slot has a flag byte.
    /// </summary>
    internal class SortedQ {
        private uint iSize, iGet, iBase;
        private byte[] Flags;
        private Object[] Buffs;
        private Object obj;
        internal SortedQ (uint size, uint initBase) {
            Flags = new byte[size];
            Buffs = new Object[size];
            iSize = size;
            iGet = 0;
            iBase = initBase;
            obj = new Object();
        }

        internal void SQ_set_base(uint initBase) {
            iBase=initBase;
        }

        /// <summary>
        /// The position is an absolute sequence number. iError is 0 when it falls in the window, -1
        /// when it is below the tail and 1 when it is beyond the head; the result is null unless
        /// iError is 0.
        /// </summary>
        internal Object SQ_get_buff(bool iLock, uint aPos, out int iError) {
	        int rPos;
	        Object retBuff= null;

	        if (iLock) {
                myLock();
            }
            if ((iError = calc_pos(aPos, out rPos)) == 0) {
		        retBuff = Buffs[rPos];
            }
	        if (iLock) {
                myUnlock();
            }
	        return retBuff;
        }

        /// <summary>
        /// An empty slot takes buff. An occupied slot keeps its current buffer and returns it,
        /// unless buff is null, which clears the slot. Out of range, the array is left alone and
        /// buff itself comes back, so the caller can compare the result with its own argument to
        /// tell whether the store happened.
        /// </summary>
        internal Object SQ_put_buff(bool iLock, uint aPos, out int iError, Object buff) {
	        int rPos;
            Object oldBuff = buff;

	        if (iLock) {
                myLock();
            }
            if ((iError = calc_pos(aPos, out rPos)) == 0) {
		        if (Buffs[rPos] == null) {
			        Buffs[rPos] = buff;
			        oldBuff = buff;
		        }
		        else {
                    oldBuff = Buffs[rPos];
                    if (buff == null) {
			            Buffs[rPos] = buff;
                    }
		        }
            } 
	        if (iLock) {
                myUnlock();
            }
	        return oldBuff;
        } 

        /// <summary>
        /// Releases the tail slot and its flag and advances the tail. The stored buffer, which may
        /// be null, is handed back to the caller.
        /// </summary>
        internal Object SQ_inc_tail(bool iLock){
	        Object oldBuff = null;

	        if (iLock) {
                myLock();
            }
            oldBuff = Buffs[iGet];
            Buffs[iGet]= null;
            Flags[iGet]= 0;
            // On wrap the absolute base moves by a whole window, so iBase + iGet stays continuous.
            if (++iGet >= iSize) {
                iGet=0;
                iBase+=iSize;
            }
	        if (iLock) {
                myUnlock();
            }
	        return oldBuff;
        }

        /// <summary>
        /// Removes the tail only when it holds a buffer, so delivery stops at the first gap in the
        /// sequence.
        /// </summary>
        internal Object SQ_get_tailPP(bool iLock){
	        Object retBuff = null;

	        if (iLock) {
                myLock();
            }
            if((retBuff = Buffs[iGet])!=null) {
		        // The lock, if wanted, is already held here, so the inner call is made without
		        // locking again.
		        SQ_inc_tail(false);
            }
	        if (iLock) {
                myUnlock();
            }
	        return retBuff;
        }

        /// <summary>
        /// Both flag operations return the flag as it was before the change; the result is 0 when
        /// out of range.
        /// </summary>
        internal byte SQ_AND_flag(bool iLock, uint aPos, out int iError, byte flag) {
	        int rPos;
	        byte retFlag=0;

	        if (iLock) {
                myLock();
            }
            if ((iError = calc_pos(aPos, out rPos)) == 0) {
		        retFlag = Flags[rPos];
		        Flags[rPos] &= flag;
            } 
	        if (iLock) {
                myUnlock();
            }

	        return retFlag;
        }

        internal byte SQ_OR_flag(bool iLock, uint aPos, out int iError, byte flag) {
	        int rPos;
	        byte retFlag=0;

	        if (iLock) {
                myLock();
            }
            if ((iError = calc_pos(aPos, out rPos)) == 0) {
		        retFlag = Flags[rPos];
		        Flags[rPos] |= flag;
            } 
	        if (iLock) {
                myUnlock();
            }
	        return retFlag;
        }

        internal uint SQ_get_tailSN(bool iLock) {
	        if (iLock) {
                myLock();
            }
	        uint retVal = (uint)(iBase + iGet);
	        if (iLock) {
                myUnlock();
            }
	        return retVal;
        }

        internal uint SQ_get_headSN(bool iLock) {
	        if (iLock) {
                myLock();
            }
	        // The highest sequence number the window can currently hold, inclusive.
	        uint retVal = (uint)(iBase + iGet + iSize - 1);
	        if (iLock) {
                myUnlock();
            }
	        return retVal;
        }

        internal void SQ_lock() {
	        myLock();
        }

        internal void SQ_unlock() {
	        myUnlock();
        }

        /// <summary>
        /// Counts occupied slots without taking the lock.
        /// </summary>
        internal int SQ_get_nBuffs() {
	        int i;
	        int numO = 0;

	        for (i = 0; i < iSize; i++) {
		        if (Buffs[i] != null) {
			        numO++;
		        } 
	        }
	        return  numO;
        }

        /// <summary>
        /// Maps an absolute sequence number to an array index. The uint subtraction keeps
        /// sequence-number wraparound: with iBase 0xFFFFFFF0 and aPos 5, rPos is 21.
        /// </summary>
        private int calc_pos(uint aPos, out int rPos) {
            rPos = (int)(aPos - iBase);
            // Positions below the tail have already been consumed, so they are reported as -1.
            if (rPos < iGet) { 
                return -1;
            }
            else if (rPos >= iGet + iSize) { 
                return 1;
            }
            // Worked example: with iSize 8, iGet 6, iBase 100 and aPos 109, rPos is 9, which is
            // inside [6,14), and the slot is 9 - 8 = 1.
            while (rPos >= iSize) {
                rPos-= (int)iSize;
            }
            return 0;
        }

        /// <summary>
        /// Callers that pass iLock false are expected to hold this lock already through SQ_lock.
        /// </summary>
        internal void myLock() {
            System.Threading.Monitor.Enter(obj);
        }

        internal bool myTryLock() {
            return System.Threading.Monitor.TryEnter(obj);
        }

        internal void myUnlock() {
            System.Threading.Monitor.Exit(obj);
        }
    }
    /// <summary>
    /// Pairs a mutex with an auto-reset event. isOn starts at 0.
    /// </summary>
    internal class CondWait {
        internal Object mutex;
        internal System.Threading.AutoResetEvent cond;
        internal int isOn;
        internal CondWait(bool state) {
            mutex = new Object();
            cond = new System.Threading.AutoResetEvent(state);
            isOn = 0;
        }
    }
    internal class rmmRConfig {
        internal int Protocol;
        internal int DataPort;
        internal int LogLevel;
        internal int DebugLevel;
        internal int SocketBufferSizeKBytes;
        internal int MaxMemoryAllowedKBytes;
        internal int PacketBufferSizeBytes;
        internal int PacketBuffers;
        internal int StatisticsPeriodSec;
        internal bool CollectStats;
        internal bool SetLoopbackMode;
        internal string MulticastInterface;
        internal string AdvanceConfigFile;
        internal string PgmOptionSet;
        internal string LogFile;
	internal System.IO.StreamWriter sw_log;
    }
    internal class rmmRAdvConfig {
        internal int NumPRthreads;
        internal int NumMAthreads;
        internal int ThreadPerTopic;
        internal int DataPacketSize;
        internal int RecvPacketSize;
        internal int recvBuffsQsize;
        internal int nackQsize;
        internal int recvQsize;
        internal int rsrvQsize;
        internal int fragQsize;
        internal int HeartbeatTimeoutSec;
        internal int BaseWaitMili;
        internal int LongWaitMili;
        internal int BaseWaitNano;
        internal int LongWaitNano;
        internal int SnapShotCycle;
        internal int MemoryCrisisCycle;
        internal int NackGenerCycle;
        internal int NackTimerCycle;
        internal int NackTimeoutNCF;
        internal int NackTimeoutData;
        internal int NackRetriesNCF;
        internal int NackRetriesData;
        internal int MaxNacksPerCycle;
        internal int MaxSqnPerNack;
        internal int LogLevel;
        internal int DebugLevel;
        internal string LogFile;
	internal System.IO.StreamWriter sw_log;
    }
    internal class GlobalSync {
        internal bool goDN;
        internal bool isON;
        internal int ppOK;
        internal int ngOK;
        internal int ntOK;
        internal int maOK;
        internal int prUP;
        internal int ppUP;
        internal int ngUP;
        internal int ntUP;
        internal int maUP;
        internal Object mutex;
        internal GlobalSync() {
            mutex = new Object();
        }
    }
    internal class rmmRStream {
        internal long sid;
        internal byte[] sid_chr;
        internal string sid_str;
        internal string sIP_str;
        internal rmmRTopic topic;
        internal byte[] topicTag;
        internal int topicLen;
        internal bool reliable;

        internal int HeartBeatTimeOut;
        internal int ChunkSize;
        internal ulong TotPacksIn;
        internal ulong TotPacksOut;
        internal ulong TotPacksLost;
        internal ulong RdataPacks;
        internal ulong DupPacks;
        internal ulong TotNacks;
        internal ulong TotVisits;
        internal ulong[] nak_stat;

        internal uint rxw_trail;
        internal uint rxw_lead;
        internal uint last_spm;
        internal int mtl_offset;

        internal ulong ma_last_time;
        internal ulong ng_last_time;
        internal uint ng_last;
        internal ulong ng_last_tpk;
        internal uint ng_last_spm;
        internal ulong ng_last_spm_time;
        internal bool ng_timer_set;
        internal int ng_sum_toN;
        internal int ng_num_toN;
        internal int ng_sum_toD;
        internal int ng_num_toD;
        internal int NackTimeoutNCF;
        internal int NackTimeoutData;

        internal ushort src_port;
        internal ushort dest_port;
        internal ushort gsi_low;
        internal uint gsi_high;
        internal uint path_nla;
        internal uint src_nla;
        internal uint mc_group;

        internal System.Net.IPEndPoint sa_nk_uni;
        internal System.Net.IPEndPoint sa_nk_mcg;

        internal SortedQ dataQ;
        internal SortedQ nakSQ;
        internal int nakQn;
        internal BuffBox fragQ;

        internal Message msg;
        internal Event ev;
        internal byte[] nak_packet;
    }
    internal class rmmRTopic {
        internal int reliability;
        internal int n_streams;
        internal int maIN;
        internal int maINom;
        internal Object maMutex;

        internal rmmOnMessageCB on_message;
        internal rmmOnEventCB on_event;
        internal rmmAcceptStreamCB accept_stream;
        internal rmmRStream[] Streams;
        internal String topicName;
        internal byte[] topicTag;
        internal int tagLen;
    }
    internal class rmmRinfo {
        internal int rNumTopics;
        internal int rNumStreams;

        internal ulong[] TotPacks;
	internal ulong TotPacksRecv;
        internal ulong TotPacksIn;
        internal ulong TotPacksOut;
        internal ulong TotMaSigs;
	internal ulong TotBytesRecv;
	internal ulong NakTimerCount;
	internal ulong NakAlertCount;

	internal int MemoryAlertLevel;
	internal int MemoryCrisisMode;

        internal int nbad;
        internal int nbUpdate;
        internal int nbPending;
        internal Object nbMutex;
        internal long[] bad_sids;

        internal int HeartBeatTimeOut;
        internal int MaxMemoryAllowed;
        internal int MaxPacketsAllowed;
        internal int DataPacketSize;
        internal int MaxSqnPerNack;
        internal int RecvPacketSize;
        internal int recvBuffsQsize;
        internal int dataBuffsQsize;
        internal int nackStrucQsize;
        internal int dataQsize;
        internal int nackQsize;
        internal int recvQsize;
        internal int rsrvQsize;
        internal int fragQsize;
        internal int pr_wfb;
        internal int pp_wfb;

        internal int ThreadPerTopic;
        internal int NumPRthreads;
        internal int NumMAthreads;
        internal System.Threading.Thread[] prThreadID;
        internal System.Threading.Thread ppThreadID;
        internal System.Threading.Thread ngThreadID;
        internal System.Threading.Thread ntThreadID;
        internal System.Threading.Thread[] maThreadID;
        internal Object maMutex;

        // PGM options 
        internal int hash_type;
        internal byte[] hash_byte;

        internal ushort[] hash_table; 
        internal ushort rmmSig; 
        internal byte PGM_OPT_PRESENT; 
        internal byte PGM_OPT_NET_SIG; 
        internal int SnapShotCycle; 

        internal System.Net.IPAddress HostIP;
        internal String HostAddress;
        internal String HostName;

        internal long[] mc_groups;
        internal int nmc_groups;

        internal MemMan recvBuffsQ;
        internal MemMan dataBuffsQ;
        internal MemMan nackStrucQ;
        internal BuffBox recvQ;
        internal BuffBox rsrvQ;
        internal CondWait recvQcw;
        internal CondWait nakTcw;
	internal CondWait maWcw;
        internal GlobalSync GlobalSync;
        internal int MinSleep;
        internal bool WaitSleeping;

        internal System.Net.Sockets.Socket rSockfd;
        internal System.Net.Sockets.Socket tSockfd;
        internal System.Net.Sockets.Socket mSockfd;

        internal rmmLoggerCB lListener;
        internal rmmLoggerCB dListener;
        internal rmmRConfig rConfig;
        internal rmmRAdvConfig aConfig;
        internal WhyBad why_bad;
        internal Object wb_mutex;
        internal System.IO.StreamWriter stdout;

        internal rmmRTopic[] rTopics;
        internal rmmRStream[] rStreams;
    }
    internal class NackInfo {
        internal uint pSN;
        internal int state;
        internal ulong timer;
        internal ulong NewNakNcfTime;
        internal ulong OldNakNcfTime;
        internal int NcfRetryCount;
        internal int DataRetryCount;
        internal ulong rtt_time;
        internal byte flag;
    }
    internal class FragMsgInfo {
        internal uint msgSN;
        internal uint msgID;
        internal uint totLen;
        internal uint curLen;
        internal byte[] packet;
    }
    /// <summary>
    /// A pool of reusable buffers. At most box_size idle buffers are kept, and at most max_size
    /// buffers exist in total, where 0 means no limit.
    /// </summary>
    internal class MemMan {
        private const int BASE_WAIT_MILI=16;

        private const int MEMORY_ALERT_OFF=0;
        private const int MEMORY_ALERT_MID=1;
        private const int MEMORY_ALERT_HIGH=2;

        private int iBufSize;
        private int iBoxSize;
        private int iMaxSize;
        private int iCurSize;
        private int iCurIdle;
        private Object[] pbb;
        private MM_get_new_buff getNew;
    
        internal MemMan(int buf_size, int box_size, int max_size) {
	        init(buf_size, box_size, max_size, null);
        }

        internal MemMan(int buf_size, int box_size, int max_size, MM_get_new_buff gnb) {
	        init(buf_size, box_size, max_size, gnb);
        }

	    private void init(int buf_size, int box_size, int max_size, MM_get_new_buff gnb) {
	        // Sizes are rounded up to 64 bytes below 1024 and to 256 bytes from 1024 on. For
	        // example, 100 becomes 128 and 1500 becomes 1536.
	        if (buf_size < 1024) {
	            iBufSize = ((buf_size + 63) >> 6) << 6;
	        }
	        else {
	            iBufSize = ((buf_size + 255) >> 8) << 8;
	        }
	        iBoxSize = box_size;
	        iMaxSize = (max_size == 0) ? int.MaxValue : max_size;
	        iCurSize = 0;
	        iCurIdle = 0;
	        pbb = new Object[box_size];
	        if (gnb != null) {
	    	    getNew=gnb;
	        }
	        else {
	    	    getNew=new MM_get_new_buff(get_new_buff);
	        }
	    }

	    private Object get_new_buff(int size) {
	        return new byte[size];
	    }

        /// <summary>
        /// Tries up to MaxTry times, at least once, sleeping BASE_WAIT_MILI ms between tries with
        /// the monitor released. iError is 1 when the limit is reached and 2 when the allocator
        /// returned null; the result is null in both cases.
        /// </summary>
        internal Object MM_get_buff(int MaxTry, out int iError) {
	        Object retBuff = null;

	        while (true) {
                System.Threading.Monitor.Enter(this);
	            if (iCurIdle > 0) {
		            retBuff = pbb[--iCurIdle];
		            iError = 0;
		            break;
	            }
	            else if (iCurSize < iMaxSize) {
                    if ((retBuff = getNew(iBufSize)) != null) {
		                iCurSize++;
		                iError = 0;
		                break;
                    }
                    else {
                        iError= 2;
                    }
	            }
	            else{
                    iError= 1;
                }
	            if (--MaxTry <= 0) {
		            break;
                }
                // The monitor is released before sleeping so that MM_put_buff can return buffers
                // meanwhile. The final Exit after the loop matches the Enter of the last pass.
                System.Threading.Monitor.Exit(this); 
		        System.Threading.Thread.Sleep(BASE_WAIT_MILI);
	        }
            System.Threading.Monitor.Exit(this); 
            return retBuff;
        }

        /// <summary>
        /// Returns null when the buffer is not kept, either because the idle box is full or because
        /// the pool exceeds a lowered maximum. The buffer then stops counting toward the pool size.
        /// </summary>
        internal Object MM_put_buff(Object buff) {
	        Object retBuff = null;

            System.Threading.Monitor.Enter(this);
            try {
	            if ((iCurIdle >= iBoxSize) || (iCurSize > iMaxSize)) {
                    iCurSize--;
                }
                else {
		            pbb[iCurIdle++] = buff;
		            retBuff = buff;
                }
            } finally {
                System.Threading.Monitor.Exit(this); 
            }
	        return retBuff;
        }

        /// <summary>
        /// A positive value sets the limit directly. Otherwise the limit becomes 120/128 of the
        /// current size, so 256 buffers give a limit of 240. Buffers above the limit are shed as
        /// they come back.
        /// </summary>
        internal void MM_dec_size(int new_size) {
            System.Threading.Monitor.Enter(this);
            try {
	            if (new_size > 0) {
		            iMaxSize = new_size;
	            }
	            else {
		            iMaxSize=(120 * iCurSize / 128);
                }
            } finally {
                System.Threading.Monitor.Exit(this); 
            }
        }

        /// <summary>
        /// This and the other getters read without the monitor, so the values can be momentarily
        /// stale.
        /// </summary>
        internal int MM_get_buffs_in_use() {
	        return (iCurSize - iCurIdle);
        }

        internal int MM_get_cur_size() {
	        return iCurSize;
        }

        /// <summary>
        /// The unlimited case (int.MaxValue) is reported as 0, matching the constructor's
        /// convention.
        /// </summary>
        internal int MM_get_max_size() {
	        return (iMaxSize != int.MaxValue) ? iMaxSize : 0;
        }

        internal int MM_get_buf_size() {
	        return iBufSize;
        }

        internal int MM_get_nBuffs() {
	        return iCurIdle;
        }
    }
    /// <summary>
    /// The programmers can have easy way to pack and unpack stream.
    /// this class provide that functions to pack and unpack a packet.
    /// </summary>
    public class BufferAccess {
        private int iPos;
        private System.Text.Encoding encoder;

        /// <summary>
        /// initialize class
        /// </summary>
        public BufferAccess() {
	        iPos = 0;
            encoder = System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// set the current position to a specified position
        /// </summary>
        /// <param name="i">specified position</param>
        public void SetPos(int i) {
	        iPos = i;
        }

        /// <summary>
        /// increment the current position
        /// </summary>
        /// <param name="i">amount of change</param>
        public void IncPos(int i) {
	        iPos += i;
        }

        /// <summary>
        /// decrement the current position
        /// </summary>
        /// <param name="i">amount of change</param>
        public void DecPos(int i) {
	        iPos -= i;
        }

        /// <summary>
        /// get the current position
        /// </summary>
        public int GetPos() {
	        return iPos;
        }

        /// <summary>
        /// unpack a byte from the packet
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        public byte GetByte(byte[] buff) {
            int p = iPos;
            iPos += 1;
            return buff[p];
        }

        /// <summary>
        /// unpack a byte from the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public byte GetByte(byte[] buff, int pos) {
	        pos += iPos;
            return buff[pos];
        }

        /// <summary>
        /// unpack a 16bit unsigned integer from the packet
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        public ushort GetUInt16(byte[] buff) {
            // BitConverter uses host byte order, so these values are not in network order. Use the
            // n-prefixed methods for wire fields.
            int p = iPos;
            iPos += 2;
            return System.BitConverter.ToUInt16(buff, p);
        }

        /// <summary>
        /// unpack a 16bit unsigned integer from the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public ushort GetUInt16(byte[] buff, int pos) {
            pos += iPos;
            return System.BitConverter.ToUInt16(buff, pos);
        }

        /// <summary>
        /// unpack a 32bit unsigned integer from the packet
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        public uint GetUInt32(byte[] buff) {
            int p = iPos;
            iPos += 4;
            return System.BitConverter.ToUInt32(buff, p);
        }

        /// <summary>
        /// unpack a 32bit unsigned integer from the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public uint GetUInt32(byte[] buff, int pos) {
            pos += iPos;
            return System.BitConverter.ToUInt32(buff, pos);
        }

        /// <summary>
        /// unpack a 64bit unsigned integer from the packet
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        public ulong GetUInt64(byte[] buff) {
            int p = iPos;
            iPos += 8;
            return System.BitConverter.ToUInt64(buff, p);
        }

        /// <summary>
        /// unpack a 64bit unsigned integer from the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public ulong GetUInt64(byte[] buff, int pos) {
            pos += iPos;
            return System.BitConverter.ToUInt64(buff, pos);
        }

        /// <summary>
        /// unpack a string from the packet
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="len">length of string</param>
        public string GetString(byte[] buff, int len) {
            int p = iPos;
            iPos += len;
            // The bytes are decoded as UTF-8, and len counts bytes, not characters.
            return encoder.GetString(buff, p, len);
        }

        /// <summary>
        /// unpack a string from the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="len">length of string</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public string GetString(byte[] buff, int len, int pos) {
            pos += iPos;
            return encoder.GetString(buff, pos, len);
        }

        /// <summary>
        /// unpack bytes into user's specified buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="dst">destination buffer to be unpacked</param>
        /// <param name="toI">starting index after unpack</param>
        /// <param name="len">length to be unpacked</param>
        public void GetBytes(byte[] buff, 
                             byte[] dst, int toI, int len) {
            int s = iPos;
            iPos += len;
            Buffer.BlockCopy(buff, s, dst, toI, len);
        }

        /// <summary>
        /// unpack bytes into user's specified buffer
        /// this function do not change the current position
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        /// <param name="dst">destination buffer to be unpacked</param>
        /// <param name="toI">starting index after unpack</param>
        /// <param name="len">length to be unpacked</param>
        public void GetBytes(byte[] buff, int pos, 
                             byte[] dst, int toI, int len) {
            pos += iPos;
            Buffer.BlockCopy(buff, pos, dst, toI, len);
        }

        /// <summary>
        /// unpack a network ordered 16bit unsigned 
        /// integer from the packet to host order
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        public ushort nGetUInt16(byte[] buff) {
            int p = iPos;
            iPos += 2;
	        // The cast through short only selects the 16-bit overload; the bit pattern is kept, so
	        // values above 0x7FFF come back unchanged.
	        return (ushort)System.Net.IPAddress.
                NetworkToHostOrder((short)(System.BitConverter.ToUInt16(buff, p)));
        }

        /// <summary>
        /// unpack a network ordered 16bit unsigned 
        /// integer from the packet to host order
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public ushort nGetUInt16(byte[] buff, int pos) {
            pos += iPos;
	        return (ushort)System.Net.IPAddress.
                NetworkToHostOrder((short)(System.BitConverter.ToUInt16(buff, pos)));
        }

        /// <summary>
        /// unpack a network ordered 32bit unsigned 
        /// integer from the packet to host order
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        public uint nGetUInt32(byte[] buff) {
            int p = iPos;
            iPos += 4;
	        return (uint)System.Net.IPAddress.
                NetworkToHostOrder((int)(System.BitConverter.ToUInt32(buff, p)));
        }

        /// <summary>
        /// unpack a network ordered 32bit unsigned 
        /// integer from the packet to host order
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">packet to be unpacked</param>
        /// <param name="pos">amount to be moved before unpack</param>
        public uint nGetUInt32(byte[] buff, int pos) {
            pos += iPos;
	        return (uint)System.Net.IPAddress.
                NetworkToHostOrder((int)(System.BitConverter.ToUInt32(buff, pos)));
        }

        /// <summary>
        /// pack a byte into the packet
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        public void PutByte(byte v, byte[] buff) {
            int p = iPos;
	        iPos += 1;
	        buff[p]= v;
        }

        /// <summary>
        /// pack a byte into the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        /// <param name="pos">amount to be moved before pack</param>
        public void PutByte(byte v, byte[] buff, int pos) {
            pos += iPos;
            buff[pos] = v;
        }

        /// <summary>
        /// pack a 16bit unsigned integer 
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        public void PutUInt16(ushort v, byte[] buff) {
            int p = iPos;
	        iPos += 2;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(v), 0, 
                                    buff, p, 2);
        }

        /// <summary>
        /// pack a 16bit unsigned integer 
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        /// <param name="pos">amount to be moved before pack</param>
        public void PutUInt16(ushort v, byte[] buff, int pos) {
            pos += iPos;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(v), 0, 
                                    buff, pos, 2);
        }

        /// <summary>
        /// pack a 32bit unsigned integer 
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        public void PutUInt32(uint v, byte[] buff) {
            int p = iPos;
	        iPos += 4;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(v), 0, 
                                    buff, p, 4);
        }

        /// <summary>
        /// pack a 32bit unsigned integer 
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        /// <param name="pos">amount to be moved before pack</param>
        public void PutUInt32(uint v, byte[] buff, int pos) {
            pos += iPos;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(v), 0, 
                                    buff, pos, 4);
        }

        /// <summary>
        /// pack a 64bit unsigned integer 
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        public void PutUInt64(ulong v, byte[] buff) {
            int p = iPos;
	        iPos += 8;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(v), 0, 
                                    buff, p, 8);
        }

        /// <summary>
        /// pack a 64bit unsigned integer 
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        /// <param name="pos">amount to be moved before pack</param>
        public void PutUInt64(ulong v, byte[] buff, int pos) {
            pos += iPos;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(v), 0, 
                                    buff, pos, 8);
        }

        /// <summary>
        /// pack bytes into the packet
        /// </summary>
        /// <param name="buff">buffer to be packed</param>
        /// <param name="src">source buffer to get the value</param>
        /// <param name="frI">starting index to get from src</param>
        /// <param name="len">length to be packed</param>
        public void PutBytes(byte[] buff,
                             byte[] src, int frI, int len) {
            int p = iPos;
            iPos += len;
            System.Buffer.BlockCopy(src, frI, buff, p, len);
        }

        /// <summary>
        /// pack bytes into the packet
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="buff">buffer to be packed</param>
        /// <param name="pos">amount to be moved before pack</param>
        /// <param name="src">source buffer to get the value</param>
        /// <param name="frI">starting index to get from src</param>
        /// <param name="len">length to be packed</param>
        public void PutBytes(byte[] buff, int pos, 
                             byte[] src, int frI, int len) {
            pos += iPos;
            System.Buffer.BlockCopy(src, frI, buff, pos, len);
        }

        /// <summary>
        /// pack a 16bit unsigned integer 
        /// the integer is packed in the Network 
        /// byte order
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        public void nPutUInt16(ushort v, byte[] buff) {
            int p = iPos;
	        iPos += 2;
            // The cast through short picks the 16-bit overload, so exactly 2 bytes are written in
            // network order.
            System.Buffer.BlockCopy(System.BitConverter.GetBytes
                (System.Net.IPAddress.HostToNetworkOrder((short)v)), 0, buff, p, 2);
        }

        /// <summary>
        /// pack a 16bit unsigned integer 
        /// the integer is packed in the Network 
        /// byte order
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        /// <param name="pos">amount to be moved before pack</param>
        public void nPutUInt16(ushort v, byte[] buff, int pos) {
            pos += iPos;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes
                (System.Net.IPAddress.HostToNetworkOrder((short)v)), 0, buff, pos, 2);
        }

        /// <summary>
        /// pack a 32bit unsigned integer 
        /// the integer is packed in the Network 
        /// byte order
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        public void nPutUInt32(uint v, byte[] buff) {
            int p = iPos;
	        iPos += 4;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes
                (System.Net.IPAddress.HostToNetworkOrder((int)v)), 0, buff, p, 4);
        }

        /// <summary>
        /// pack a 32bit unsigned integer 
        /// the integer is packed in the Network 
        /// byte order
        /// this function do not change the current position
        /// in the buffer
        /// </summary>
        /// <param name="v">value to be packed</param>
        /// <param name="buff">buffer to get the value</param>
        /// <param name="pos">amount to be moved before pack</param>
        public void nPutUInt32(uint v, byte[] buff, int pos) {
            pos += iPos;
            System.Buffer.BlockCopy(System.BitConverter.GetBytes
                (System.Net.IPAddress.HostToNetworkOrder((int)v)), 0, buff, pos, 4);
        }
    }
    /// <summary>
    /// A FIFO ring buffer. iRoll becomes iSize once iPut wraps, so iPut + iRoll - iGet is always
    /// the item count even when iPut is behind iGet. iBase counts the items consumed before the
    /// current lap, which gives absolute positions.
    /// </summary>
    internal class BuffBox {
        private int iSize, iPut, iGet, iRoll;
        private uint iBase;
        private Object[] Buffs;
        private Object obj;
        internal BuffBox (int size, uint Base) {
            Buffs = new Object[size];
            iSize = size;
            iPut = 0;
            iGet = 0;
            iRoll = 0;
            iBase = Base;
            obj = new Object();
        }

        internal Object BB_get_buff(bool iLock) {
            Object ret_pb = null;
            if (iLock) {
                myLock();
            }
            if ((iPut + iRoll - iGet) > 0) {
                ret_pb = Buffs[iGet];
                Buffs[iGet] = null;
                // When the reader wraps, the writer has already wrapped, so iRoll drops back to 0
                // and iBase moves on by a full ring.
                if (++iGet >= iSize) {
                    iGet=0;
                    iRoll=0;
                    iBase += (uint)iSize;
                }
            }
            if (iLock) {
                myUnlock();
            }
            return ret_pb;
        }

        /// <summary>
        /// Returns buff when it was stored and null when the ring is full. The caller keeps
        /// ownership of a rejected buffer.
        /// </summary>
        internal Object BB_put_buff(Object buff, bool iLock) {
            Object ret_pb = buff;
            if (iLock) {
                myLock();
            }
            if (iPut + iRoll - iGet < iSize) {
                Buffs[iPut]= buff;
                if (++iPut >= iSize) {
                    iPut=0;
                    iRoll=iSize;
                }
            }
            else {
                ret_pb = null;
            }
            if (iLock) {
                myUnlock();
            }
            return ret_pb;
        }

        internal int BB_get_nBuffs(bool iLock) {
            if (iLock) {
                myLock();
            }
            int nB = iPut + iRoll - iGet;
            if (iLock) {
                myUnlock();
            }
            return nB;
        }    
        
        /// <summary>
        /// rPos is relative to the oldest item, with 0 being the next item BB_get_buff would
        /// return. The item is left in place.
        /// </summary>
        internal Object BB_see_buff_r(int rPos, bool iLock) {
            Object ret_pb = null;
            if (iLock) {
                myLock();
            }
            if ((rPos >= 0) && (rPos < (iPut + iRoll - iGet))) {
                ret_pb = Buffs[(iGet + rPos) % iSize];
            } else {
                ret_pb = null;
            }
            if (iLock) {
                myUnlock();
            }    
            return ret_pb;
        }

        /// <summary>
        /// aPos is absolute, counted from the Base given to the constructor. Only items still
        /// queued are returned.
        /// </summary>
        internal Object BB_see_buff_a(int aPos, bool iLock) {
            int rPos;
            Object ret_pb = null;
            if (iLock) {
                myLock();
            }
            rPos = (int)(aPos - iBase);
            if ((rPos >= iGet) && (rPos < (iPut + iRoll))) {
                ret_pb = Buffs[rPos % iSize];
            } else {
                ret_pb = null;
            }
            if (iLock) {
                myUnlock();
            }    
            return ret_pb;
        }

        internal void BB_lock() {
            myLock();
        }

        internal void BB_unlock() {
            myUnlock();
        }

        internal void myLock() {
            System.Threading.Monitor.Enter(obj);
        }

        internal bool myTryLock() {
            return System.Threading.Monitor.TryEnter(obj);
        }

        internal void myUnlock() {
            System.Threading.Monitor.Exit(obj);
        }
    }
}
