namespace IBM.WMQ.WCF {
    using System.Runtime.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WmqEncoding", Namespace="http://schemas.datacontract.org/2004/07/IBM.WMQ.WCF")]
    public enum WmqEncoding {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_NATIVE = 546,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_MASK = 15,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_MASK = 240,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_MASK = 3840,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_UNDEFINED = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_NORMAL = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_INTEGER_REVERSED = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_UNDEFINED = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_NORMAL = 16,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_DECIMAL_REVERSED = 32,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_UNDEFINED = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_IEEE_NORMAL = 256,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_IEEE_REVERSED = 512,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_S390 = 768,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MQENC_FLOAT_TNS = 1024,
    }
}
