namespace com_ibm_rmm_receiver
{
    // The receiver's internal enumerations. Values follow ApiConstants, BasicConstants and
    // PacketConstants where the code names one; the others only need the properties noted.

    /// <summary>Wire protocol (ApiConstants.RMM_PGM_IP/RMM_PGM_UDP/RMM_PTP_UDP).</summary>
    internal enum protoRMM
    {
        PROTO_PGM_IP = 0,
        PROTO_PGM_UDP = 1,
        PROTO_PTP_UDP = 2
    }

    /// <summary>Delivery mode of a topic (BasicConstants.RMM_UNRELIABLE/RELIABLE_NOT_ORDERED/RELIABLE_ORDERED).</summary>
    internal enum reliablityLevel
    {
        RELIABILITY_NONE = 0,
        RELIABILITY_RELIABLE = 1,
        RELIABILITY_RELIABLE_ORDERED = 2
    }

    /// <summary>PGM packet type, the low nibble of header byte 4 (PacketConstants.PGM_TYPE_*).</summary>
    internal enum pktType
    {
        SPM = 0x00,
        ODATA = 0x04,
        RDATA = 0x05,
        NAK = 0x08,
        NAKNCF = 0x0A
    }

    /// <summary>PGM option type, compared after masking the end bit 0x80 (PacketConstants.PGM_OPT_LENGTH,
    /// PGM_OPT_NAK_LIST, PGM_OPT_JOIN, PGM_OPT_FIN, RMM_OPT_TOPIC_NAME).</summary>
    internal enum optType
    {
        OPT_LENGTH = 0x00,
        OPT_NAK_LIST = 0x02,
        OPT_JOIN = 0x03,
        OPT_END = 0x0E,
        OPT_NAMES = 0x22
    }

    /// <summary>Per-sequence-number flag bits, ORed together (PacketConstants.SQ_FLAG_PP_NCF/PP_NAK/MA).</summary>
    internal enum na_flag
    {
        TIME_NCF = 0x02,
        TIME_NAK = 0x04,
        MARKED = 0x08
    }

    /// <summary>Kind of a log message key; keys with no kind (0) are always written.</summary>
    internal enum logType
    {
        LOG = 1,
        DEBUG = 2
    }

    /// <summary>Stream lookup: find_stream hashes only when hash_type is above zero.</summary>
    internal enum hashType
    {
        HASH_NONE = 0
    }

    /// <summary>First byte of a PTP packet (PacketConstants.PTP_VERSION).</summary>
    internal enum protType
    {
        PROT_VERSION = 5
    }

    /// <summary>PTP control packet type byte; CP_END announces that the source is shutting down.</summary>
    internal enum cpType
    {
        CP_END = 1
    }
}
