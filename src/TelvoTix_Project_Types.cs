    /// <summary>
    /// Values match the legacy TCType numbers used by the importer.
    /// </summary>
    public enum EnumTCType : byte
    {
        TON = 1,
        TOFF = 2,
        RTO = 3,
        UP_CNT = 4,
        DN_CNT = 5,
    }

    /// <summary>
    /// Member order sets the numeric codes stored as ContactType, so inserting or reordering
    /// members changes how saved files are read.
    /// </summary>
    public enum EnumContactType : byte
    {
        NO_Contact,
        NC_Contact,
        Output_Contact,
        TC_Contact,
        Short_Contact,
        Short_Output_Contact,
        Jump_Contact,
        Compare_Contact,
        Move_Contact,
        Reset_Contact,
        ReceiveMessage_Contact,
        SendMessage_Contact,
        Math_Contact,
        EventLog_Contact,
        DataConvert_Contact,
        MDI_Contact,
        HomeAxis_Contact,
        Arm_Contact,
        LadderSub_Contact,
        Lookup_Contact,
        MAX_CONTACTS
    }

    /// <summary>
    /// Numeric values are explicit where they skip; parsed address file names are matched to these
    /// names case-insensitively.
    /// </summary>
    public enum FileType : byte
    {
        REG = 0,
        FLT,
        BIN,
        TMR,
        CNT,
        DEV,
        CMF,
        XLK,
        IN = 10,
        OUT = 11,
        CW = 12,
        CB = 13,
        BAR = 14,
        REM_IN = 20,
        REM_OUT = 21,
        REM_CW = 22,
        RXOUT = 23,
        ONLINE = 24,
        RXRPI = 25,
        OFC = 26,
        MCI_FILE = 30,
        AXIS = 31,
        ENC = 32,
        ADC = 33,
        DAC = 34,
        PARAM = 60,
        CONST_BIN = 61,
        CONST_INT32 = 62,
        CONST_FLT = 63,
        EXCEPTION = 254, // 0x000000FE
        NULL = 255, // 0x000000FF
    }

  /// <summary>
  /// BIT0 to BIT31 occupy 0 to 31, so AC and PR follow at 0x20 and 0x21; their names are appended
  /// as text to timer and counter addresses.
  /// </summary>
  public enum FileAttribute : byte
  {
    BIT0,
    BIT1,
    BIT2,
    BIT3,
    BIT4,
    BIT5,
    BIT6,
    BIT7,
    BIT8,
    BIT9,
    BIT10, // 0x0A
    BIT11, // 0x0B
    BIT12, // 0x0C
    BIT13, // 0x0D
    BIT14, // 0x0E
    BIT15, // 0x0F
    BIT16, // 0x10
    BIT17, // 0x11
    BIT18, // 0x12
    BIT19, // 0x13
    BIT20, // 0x14
    BIT21, // 0x15
    BIT22, // 0x16
    BIT23, // 0x17
    BIT24, // 0x18
    BIT25, // 0x19
    BIT26, // 0x1A
    BIT27, // 0x1B
    BIT28, // 0x1C
    BIT29, // 0x1D
    BIT30, // 0x1E
    BIT31, // 0x1F
    AC, // 0x20
    PR, // 0x21
    DN, // 0x22
    TM, // 0x23
    EN, // 0x24
    BFR, // 0x25
    NEW, // 0x26
    OVR, // 0x27
    SZ, // 0x28
    NoAttribute, // 0x29
  }

  /// <summary>
  /// ObroVel is 0; its name is written into send-message contacts on legacy import.
  /// </summary>
  public enum LONProtocol
  {
    ObroVel,
    EthernetIP = 4,
    TCP = 6,
    UDP = 17, // 0x00000011
  }
