using System;

namespace IBM.XMS.Impl
{
	/// <summary>
  /// Defines some commonly used constants for use with MQ layer.
	/// </summary>
  internal struct MQConstants
  {
    /// <summary>
    /// Report generation options (MQRO_*)
    /// </summary>
    public const int MQRO_EXCEPTION               = 0x01000000;
    /// <summary>
    /// Each stronger report option is a superset of the weaker one. For example, 0x01000000 is
    /// contained in 0x03000000, which is contained in 0x07000000. A bitwise test for the plain
    /// option therefore also matches the WITH_DATA and WITH_FULL_DATA forms.
    /// </summary>
    public const int MQRO_EXCEPTION_WITH_DATA     = 0x03000000;
    public const int MQRO_EXCEPTION_WITH_FULL_DATA= 0x07000000;
    public const int MQRO_EXPIRATION              = 0x00200000;
    public const int MQRO_EXPIRATION_WITH_DATA    = 0x00600000;
    public const int MQRO_EXPIRATION_WITH_FULL_DATA=0x00e00000;
    public const int MQRO_COA                     = 0x00000100;
    public const int MQRO_COA_WITH_DATA           = 0x00000300;
    public const int MQRO_COA_WITH_FULL_DATA      = 0x00000700;
    public const int MQRO_COD                     = 0x00000800;
    public const int MQRO_COD_WITH_DATA           = 0x00001800;
    public const int MQRO_COD_WITH_FULL_DATA      = 0x00003800;
    /// <summary>
    /// Several options here are zero, which marks them as defaults; they cannot be detected with a
    /// bitwise AND.
    /// </summary>
    public const int MQRO_COPY_MSG_ID_TO_CORREL_ID= 0x00000000;
    public const int MQRO_PASS_CORREL_ID          = 0x00000040;
    public const int MQRO_NEW_MSG_ID              = 0x00000000;
    public const int MQRO_PASS_MSG_ID             = 0x00000080;
    public const int MQRO_DEAD_LETTER_Q           = 0x00000000;
    public const int MQRO_DISCARD_MSG             = 0x08000000;
    public const int MQRO_NONE                    = 0x00000000;
    /// <summary>
    /// NAN and PAN use the two lowest bits, separate from all the other report options.
    /// </summary>
    public const int MQRO_NAN                     = 0x00000002;
    public const int MQRO_PAN                     = 0x00000001;

    /// <summary>
    /// Feedback values that can update the ReasonCode of a RFH2
    /// </summary>
    public const int MQFB_NONE                    = 0x00000000;
    /// <summary>
    /// Feedback codes are plain values, not bit flags, so compare them for equality.
    /// </summary>
    public const int MQFB_EXPIRATION              = 0x00000102;
    public const int MQFB_COA                     = 0x00000103;
    public const int MQFB_COD                     = 0x00000104;
    public const int MQFB_PAN                     = 0x00000113;
    public const int MQFB_NAN                     = 0x00000114;

    /// <summary>
    /// Message reporting options.
    /// </summary>
    public const int MQMT_REPORT                  = 4;

    /// <summary>
    /// Define some Lower and Upper Bounds to determine if user has changed value
    /// </summary>
    public const int MQMT_APPL_FIRST              = 65536;
    public const int MQMT_APPL_LAST               = 999999999;

    /// <summary>
    /// Define the Native Encoding of the Queue Manager.
    /// Use this when setting the MQMD for the outgoing message.
    /// </summary>
    public const int MQENC_NATIVE = 546;

    /// <summary>
    /// Bit mask constants for encoding.
    /// </summary>
    public const int MQENC_INTEGER_MASK           = 0x0000000F;
    public const int MQENC_DECIMAL_MASK           = 0x000000F0;
    public const int MQENC_FLOAT_MASK             = 0x00000F00;
    /// <summary>
    /// This constant is uint because 0xFFFFF000 does not fit in int.
    /// </summary>
    public const uint MQENC_RESERVED_MASK           = 0xFFFFF000;

    /// <summary>
    /// Integer encoding constants.
    /// </summary>
    public const int MQENC_INTEGER_UNDEFINED      = 0x00000000;
    public const int MQENC_INTEGER_NORMAL         = 0x00000001;
    public const int MQENC_INTEGER_REVERSED       = 0x00000002;

    /// <summary>
    /// Decimal encoding constants.
    /// </summary>
    public const int MQENC_DECIMAL_UNDEFINED      = 0x00000000;
    public const int MQENC_DECIMAL_NORMAL         = 0x00000010;
    public const int MQENC_DECIMAL_REVERSED       = 0x00000020;

    /// <summary>
    /// Float encoding constants.
    /// </summary>
    public const int MQENC_FLOAT_UNDEFINED        = 0x00000000;
    public const int MQENC_FLOAT_IEEE_NORMAL      = 0x00000100;
    public const int MQENC_FLOAT_IEEE_REVERSED    = 0x00000200;
    public const int MQENC_FLOAT_S390             = 0x00000300;
    public const int MQENC_FLOAT_TNSFLOAT         = 0x00000400;

	}
}
