using System;

namespace com_ibm_rmm_receiver
{
    public struct PacketConstants
    {
        // pgm header fields
        public const byte IPPROTO_PGM = 113;
        /// <summary>
        /// PGM option type codes carried in the first byte of each option header.
        /// </summary>
        public const byte PGM_OPT_LENGTH = 0x00;
        public const byte PGM_OPT_FRAGMENT = 0x01;      /* fragment */
        public const byte PGM_OPT_NAK_LIST = 0x02;      /* nak_list */
        public const byte PGM_OPT_JOIN = 0x03;          /* late_join */
        public const byte PGM_OPT_REDIRECT = 0X07;      /* redirect */
        public const byte PGM_OPT_SYN = 0x0D;           /* start of session */
        public const byte PGM_OPT_FIN = 0x0E;           /* end of session */
        public const byte PGM_OPT_RST = 0x0F;           /* reset session */
        public const byte PGM_OPT_PARITY_PRM = 0X08;    /* proat */
        public const byte PGM_OPT_PARITY_GRP = 0x09;    /* prmtn */
        public const byte PGM_OPT_CURR_TGSIZE = 0x0A;   /* group size */
        public const byte PGM_OPT_CR = 0x10;            /* congestion report */
        public const byte PGM_OPT_CRQST = 0x11;         /* congestion report request */
        public const byte PGM_OPT_NAK_BO_IVL = 0x04;    /* nak back_off interval */
        public const byte PGM_OPT_NAK_BO_RNG = 0x05;    /* nk back_off range */
        public const byte PGM_OPT_NBR_UNREACH = 0x0B;   /* neighbour unreachable */
        public const byte PGM_OPT_PATH_NLA = 0x0C;      /* path */
        public const byte PGM_OPT_INVALID = 0x7F;       /* invalid */
        /// <summary>
        /// High bit set on the type byte of the last option in the list, so it is tested as a mask.
        /// </summary>
        public const byte PGM_OPT_END = 0x80;           /* end of options */
        /// <summary>
        /// Presence and network-significance bits; CSC and RFC versions use different bit
        /// positions.
        /// </summary>
        public const byte PGM_OPT_PRESENT_CSC = 0x01;   /* present */
        public const byte PGM_OPT_NET_SIG_CSC = 0x02;   /* net sig */
        public const byte PGM_OPT_PRESENT_RFC = 0x80;   /* present */
        public const byte PGM_OPT_NET_SIG_RFC = 0x40;   /* net sig */
        /// <summary>
        /// These share values with other flags and only make sense inside their own field.
        /// </summary>
        public const byte PGM_OPT_VAR_PKTLEN = 0x02;    /* variable packet len */
        public const byte PGM_OPT_PARITY = 0x01;        /* parity */


        /// <summary>
        /// PGM packet type values, read from the type byte at offset 4 of the common header.
        /// </summary>
        public const byte PGM_TYPE_SPM = 0x00;
        public const byte PGM_TYPE_ODATA = 0x04;
        public const byte PGM_TYPE_RDATA = 0x05;
        public const byte PGM_TYPE_NAK = 0x08;
        public const byte PGM_TYPE_NNAK = 0x09;
        public const byte PGM_TYPE_NCF = 0x0A;

        // ptp header fields
        public const byte PTP_TYPE_DATA = 0x01;
        /// <summary>
        /// PTP packet type values, read from the byte at offset 1 of the PTP header.
        /// </summary>
        public const byte PTP_TYPE_CP = 0x02;
        public const byte PTP_TYPE_NACK = 0x03;
        public const byte PTP_TYPE_REPORT = 0x04;
        public const byte LATE_JOIN_OPTION = 0x01;

        /// <summary>
        /// Every option starts with this 4-byte header, so option data begins 4 bytes in.
        /// </summary>
        public const byte PGM_OPT_HDR_LEN = 0x04; // Option Type + Length + Reserved
        public const byte PGM_OPT_LST_PRESENT = 0x80;
        /// <summary>
        /// Receiver-specific option codes, kept clear of the PGM option codes above.
        /// </summary>
        public const byte RMM_OPT_MCAST_ADDR = 0x21;
        public const byte RMM_OPT_TOPIC_NAME = 0x22;

        /// <summary>
        /// Address family identifier written before a network-layer address, here IPv4.
        /// </summary>
        public const byte NLA_AFI = 0x01; // for IPv4 addresses

        // flags for sqn table

        public const byte SQ_FLAG_PP_DATA = 0x01;
        /// <summary>
        /// Per-sequence-number flags are single bits, so several can be set at once in one byte.
        /// </summary>
        public const byte SQ_FLAG_PP_NCF = 0x02;
        public const byte SQ_FLAG_PP_NAK = 0x04;

        public const byte SQ_FLAG_MA = 0x08; // marked for deletion
        public const byte SQ_FLAG_NG = 0x10; // non-global source

        /// <summary>
        /// Version numbers expected in the PGM and PTP headers.
        /// </summary>
        public const byte PGM_VERSION = 0;
        public const byte PTP_VERSION = 5;
    }
}
