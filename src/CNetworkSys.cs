/*
 * Runs the game's peer-to-peer session layer on top of CNetworkBase: hosting and joining sessions,
 * answering and sending host queries, measuring ping to derive an automatic input lag, chat, and
 * HTTP calls to a web server for the session list, keep-alive and reputation. Packets arrive off
 * the main thread through ProcessFreeMessage and ProcessMessage. These answer pings and host
 * queries at once and queue everything else. Process, run on the main thread, drains those queues
 * in a fixed order and then sends. Nearly all state is static and shared by both sides, with the
 * queues and the threaded send packet guarded by locks, while web calls and timed waits run as
 * coroutines started through CToo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class CNetworkSys : CNetworkBase
{
    /// <summary>
    /// Mixed constants: chat sizing, preset chat numbers and menu ids. es_MaxChatLine sizes the
    /// chat arrays. e_PresetChat_Unblocked and e_PresetChat_Blocked are the 40 and 41 that
    /// AddPresetChat and the block message build from the literal 40 plus a 0/1 index.
    /// </summary>
    public enum EMisc
    {
        e_Trial_Yes, e_Trial_Accepted, e_Trial_No,

        es_MaxChatLine = 16,
        es_MaxChatLineLength = 128,

        e_PresetChat_Unblocked = 40, e_PresetChat_Blocked, e_PresetChat_Screenshot, 
        e_IdMisc_Game = 0, e_IdMisc_Pause, e_IdMisc_Menu, e_IdMisc_Loading, e_IdMisc_ConnectionLost, e_IdMisc_TrialEnd, e_IdMisc_Away, e_IdMisc_NbSys
    }

    /// <summary>
    /// Member order matters, because ConnectionLost, BanClient and PeerConnected compare statuses
    /// with &lt; and &lt;=. For example, everything up to e_InitDone counts as "no session", and
    /// e_HostWaiting through e_Connected counts as "before the game".
    /// </summary>
    public enum EStatus
    {
        e_None = -1,
        e_InitDone, e_HostWaiting, e_Connecting, e_ConnectionLost, e_NoGlobalServer, e_Connected, e_Playing, e_Max
    }

    public enum EAutoLag
    {
        e_AL_Delay, e_AL_Prediction
    }

    private enum ENatSearch
    {
        e_StillNot, e_Started, e_Done
    }

	//-----------------------------

    public enum EId
    {
        /// <summary>
        /// Message ids must fit the 3-bit id field of SMessageHeader, so at most 8 values. The
        /// numeric values of e_Id_Ping and e_Id_Init are also matched inside chat messages against
        /// the chat sub-codes below.
        /// </summary>
        e_Id_Ping, e_Id_LastInit, e_Id_Init, e_Id_Chat, e_Id_MaxSys,

        /// <summary>
        /// Header split: 3 id bits leave 13 count bits, so e_Id_CountMask is 8191 and message
        /// counts wrap at 8192.
        /// </summary>
        es_Id_Bit      = 3,
        e_Id_CountBit  = 16 - es_Id_Bit,
        e_Id_CountMask = (1 << e_Id_CountBit) - 1,
        e_Id_CountMax  = 4096,

        //--------

        es_KeepAliveRun = 240,
        /// <summary>
        /// Seconds between global server contacts: es_KeepAliveRun while a game is running, this
        /// value while a host is waiting. KeepWebSessionAlive also throttles on es_KeepAliveRun.
        /// </summary>
        es_KeepAliveWait = 60,
        es_MaxHostedGame = 60,
        es_MaxGlobalServer = 300,
        es_MaxPings = 200,

        es_NameSize = 128,
        es_ScoreSize = 48,

        es_MaxPeer = 8,
        es_MaxBannedIp = 1024,
        //--------

        e_Id_ChatNormal = 0,
        /// <summary>
        /// Chat sub-codes written as the byte after an e_Id_Chat header. The receiver switches on
        /// the same byte cast to EId, so 0 arrives as e_Id_Ping and 2 as e_Id_Init.
        /// </summary>
        e_Id_ChatPreset = 1,
        e_Id_ChatTyping = 2,
        e_Id_ChatBlockUnBlock = 3,
    }

    /// <summary>
    /// 16-bit header at the front of every session message: id in the low 3 bits, a running count
    /// in the upper 13. Example: Id e_Id_Chat (3) with Count 5 gives 3 | (5 &lt;&lt; 3) = 43.
    /// </summary>
    public struct SMessageHeader
    {
        public enum EDec
        {
            e_Id    = 0,
            e_Count = (int) EId.es_Id_Bit
        }

        public enum EFlag
        {
            e_Id    = ((1 << (int) EId.es_Id_Bit) - 1) << (int) EDec.e_Id,
            e_Count = ((1 << (int) EId.e_Id_CountBit) - 1) << (int) EDec.e_Count
        }

		public UInt16 Header;

		/// <summary>
		/// Asserts the id fits in 3 bits. Header is zeroed first because a struct constructor must
		/// assign every field before the property setters may run.
		/// </summary>
		public SMessageHeader(EId MyId, int MyCount = -1)
		{
			CAssert.Check((int) MyId < (1 << (int) EId.es_Id_Bit));
			Header = 0;
			Id = MyId;
			if (MyCount == -1)
			{
				// Without an explicit count, the shared static m_MessageCount is stamped and
				// advanced. The Count setter masks it, so it wraps to 0 after 8191.
				Count = m_MessageCount++;
			}
			else
			{
				Count = MyCount;
			}
		}

		/// <summary>
		/// Wraps a raw header, for example one peeked from a packet, so Id and Count can be read.
		/// </summary>
		public SMessageHeader(UInt16 pHeader = 0)
		{
			Header = pHeader;
		}

		public EId Id
		{
			get
			{
				return (EId) ((Header & (int) EFlag.e_Id) >> (int) EDec.e_Id);
			}
			set
			{
				// Keeps only the count bits, then ORs in the new id masked to 3 bits, so setting
				// the id never disturbs the count.
				Header &= (UInt16) EFlag.e_Count;
				Header |= (UInt16) (((int) value << (int) EDec.e_Id) & (int) EFlag.e_Id);
			}
		}

		public int Count
		{
			get
			{
				return (Header & (int) EFlag.e_Count) >> (int) EDec.e_Count;
			}
			set
			{
				// Keeps the id bits and ORs in the shifted count. Values of 8192 and above lose
				// their high bits, which gives the wrap-around.
				Header &= (UInt16) EFlag.e_Id;
				Header |= (UInt16) ((value << (int) EDec.e_Count) & (int) EFlag.e_Count);
			}
		}

		public static int GetSize()
		{
			return sizeof (UInt16);
		}

		public static implicit operator UInt16 (SMessageHeader ImpliedObject)
		{
			return ImpliedObject.Header;
		}
	}

	//-----------------------------

	public class CBitArrayDesc
    {
        /// <summary>
        /// Layout of packed fields inside one uint: per field its largest value, its bit offset and
        /// its in-place mask. m_TotalBit is the next free bit.
        /// </summary>
        public byte[] m_ValueMax;
        public byte[] m_Decal;
        public int[] m_Flag;
        public int m_TotalBit;

        public CBitArrayDesc(int NbValue)
        {
            m_ValueMax = new byte[NbValue];
            m_Decal = new byte[NbValue];
            m_Flag = new int[NbValue];
            m_TotalBit = 0;
        }

        /// <summary>
        /// Mask of NbBit ones starting at bit Decal. Example: GetFlag(9, 9) = 511 &lt;&lt; 9 =
        /// 0x3FE00.
        /// </summary>
        public static int GetFlag(int NbBit, int Decal)
        {
            return ((1 << NbBit)-1) << Decal;
        }

        /// <summary>
        /// Fields are laid out in call order, each right after the previous one. Nothing checks
        /// that m_TotalBit stays within 32.
        /// </summary>
        public void AddValue(int Index, int NbBit)
        {
            m_ValueMax[Index] = (byte) ((1 << NbBit) - 1);
            m_Decal[Index] = (byte) m_TotalBit;
            m_Flag[Index] = GetFlag(NbBit, m_Decal[Index]);
            m_TotalBit += NbBit;
        }
    }

    /// <summary>
    /// Packed field storage driven by a CBitArrayDesc. The implicit conversions let it pass as a
    /// plain uint, for example into URL parameters or TryParseHex.
    /// </summary>
    public struct SBitArray
    {
        public uint m_All;

        public SBitArray(uint All = 0)
        {
            m_All = All;
        }

        public static implicit operator uint(SBitArray i)
        {
            return i.m_All;
        }

        public static implicit operator int(SBitArray i)
        {
            return (int) i.m_All;
        }

        public static implicit operator SBitArray (uint All)
        {
            return new SBitArray(All);
        }

        /// <summary>
        /// Clears the field's bits, then ORs in the shifted value. Masking with the flag drops any
        /// bits of an oversize value past the field width, so neighbouring fields stay untouched.
        /// </summary>
        public void Set(CBitArrayDesc Desc, int Index, int Value)
        {
            CAssert.Check(Value <= Desc.m_ValueMax[Index]);

            m_All &= (uint) ~Desc.m_Flag[Index];
            m_All |= (uint) ((Value << Desc.m_Decal[Index]) & Desc.m_Flag[Index]);
        }

        /// <summary>
        /// Masks the field and shifts it back down to bit 0.
        /// </summary>
        public int Get(CBitArrayDesc Desc, int Index)
        {
            return (int) ((m_All & Desc.m_Flag[Index]) >> Desc.m_Decal[Index]);
        }
    }

   public class CGameInfoSys
    {
        /// <summary>
        /// Field widths in EValue order. Offsets come out as Trial 0, PlayerCfg 2, NbSet 5,
        /// SkillMode 7, Court 9, GamePerSet 18, Processed 21, ControlMode 22, Preview 24, Tiredness
        /// 27, which is 28 bits in total.
        /// </summary>
        private static readonly int[] m_NbBitPerValue = new int[10]
     {
         2,                                                 // Trial mode
         3,                                                 // player cfg
         2,                                                 // Number of set
         2,                                                 // Skill mode
         9,                                                 // Court
         3,                                                 // Game Per Set
         1,                                                 // Processed
         2,                                                 // Control mode
         3,                                                 // Preview
         1,                                                 // Tiredness
     };

        public enum EValue
        {
            e_Trial, e_PlayerCfg, e_NbSet, e_SkillMode, e_Court, e_GamePerSet, e_Processed, e_ControlMode, e_Preview, e_Tiredness,
            e_Nb
        }

        private static CBitArrayDesc m_BitArrayDesc;

        public CGameInfoSys(uint a = 0)
        {
            // The shared descriptor is built once, on the first construction through this
            // constructor. The static m_GameInfo initializer triggers that when the class is set
            // up.
            if (m_BitArrayDesc == null)
            {
                m_BitArrayDesc = new CBitArrayDesc((int)EValue.e_Nb);
                CAssert.Check(m_NbBitPerValue.Length == (int) EValue.e_Nb);
                for (int i = 0; i < m_NbBitPerValue.Length; ++i)
                {
                    m_BitArrayDesc.AddValue(i, m_NbBitPerValue[i]);
                }
            }
            All = a;
        }

        /// <summary>
        /// Copies all fields. This constructor does not build the descriptor, so Get and Set on the
        /// copy rely on one built earlier by the other constructor.
        /// </summary>
        public CGameInfoSys(CGameInfoSys Other)
        {
            All = Other.All;
            NbGame = Other.NbGame;
            Elo = Other.Elo;
            GiveUpRate = Other.GiveUpRate;
            Reputation = Other.Reputation;
        }

        public SBitArray All;
        public UInt16 NbGame, Elo;
        public sbyte GiveUpRate, Reputation;

        //-----------------------------

        public void Set(EValue Value, int n)
        {
            All.Set(m_BitArrayDesc, (int) Value, n);
        }

        public int Get(EValue Value)
        {
            return All.Get(m_BitArrayDesc, (int) Value);
        }
    }

    /// <summary>
    /// Host details carried in e_HostInfo replies. Write and Read must stay field-for-field in the
    /// same order. Subclasses can extend both through the virtual methods and NewHostedGameAppInfo.
    /// </summary>
    public class SHostAppDataSys
    {
        public int m_MaxPlayer           = 0;
        public int m_CurrentNbPlayer     = 0;
        public UInt32 m_GameBuild        = 0;
        public bool m_Full = false;
        public string m_ModName;

        public SHostAppDataSys()
        {
        }

        public virtual void Clear()
        {
            m_GameBuild = 0;
            m_Full = false;
        }

        /// <summary>
        /// A build of 0 means no e_HostInfo data was read into this instance, or it was cleared.
        /// </summary>
        public bool IsSet()
        {
            return m_GameBuild != 0;
        }

        /// <summary>
        /// Sends the peer count plus one for this host, the maximum players, the running game build
        /// rather than m_GameBuild, and the mod name. Counts go as single bytes.
        /// </summary>
        public virtual void Write(CSendingPacket Message)
        {
            Message.AddByte((byte) (CNetworkRoot.m_NbPeer + 1));
            Message.AddByte((byte) CNetworkRoot.m_NwMaxPlayer);
            Message.AddUint(CGameSys.m_GameBuild);
            Message.AddString(m_ModName);
        }

        public virtual void Read(CPacket Message)
        {
            m_CurrentNbPlayer = Message.GetByte();
            m_MaxPlayer = Message.GetByte();
            m_GameBuild = Message.GetUInt();
            m_ModName = Message.GetString();
            // Full only when a maximum is given. For example, a current of 2 against a max of 2 is
            // full, while a max of 0 never is.
            m_Full = m_MaxPlayer > 0 && m_CurrentNbPlayer >= m_MaxPlayer;
        }
    }

    /// <summary>
    /// One entry of m_HostedGame, a host that answered a host query, with its measured ping and the
    /// index of its CServerList entry (-1 if none).
    /// </summary>
    public class SHostedGame
    {
        public string m_Address;
        public string m_SessionName;
        public int m_Ping;
        public int m_ServerListIndex;
        public SHostAppDataSys m_AppInfo;
        public SHostedGame()
        {
        }

        /// <summary>
        /// m_AppInfo must already be set, which Init does for every slot.
        /// </summary>
        public void Clear()
        {
            m_Address = m_SessionName = string.Empty;
            m_Ping = 0;
            m_ServerListIndex = -1;
            m_AppInfo.Clear();
        }
    }

    /// <summary>
    /// One row of the global server list filled by GetServerListSub. HostedGameIndex links back
    /// into m_HostedGame and is -1 while the host hasn't answered. The CantEnter flags are kept by
    /// SetCantEnter.
    /// </summary>
    public class CServerList
    {
        public string Address, Name, TagLine, Score;
        public UInt16 Port, OpponentElo;
        public Int16 MaxPing;
        public int HostedGameIndex;
        public bool CantEnterPing, CantEnterNever;
        public double m_StartPingMs;
        public UInt32 m_PublicId;
        public CGameInfoSys GameInfo = new CGameInfoSys(0);
        public CServerList()
        {
        }

        public bool IsRunning()
        {
            // A running game is listed with the address "0" instead of a real one, which also
            // keeps it out of address rewriting and host queries.
            return Address == "0";
        }
    }

    public class SPeer
    {
        public string m_Address, m_Name;
        public object m_NetObj;
        public SPeer()
        {
        }

        /// <summary>
        /// A slot is free while its address is null. PeerDisconnected sets it back to null.
        /// </summary>
        public bool IsUsed()
        {
            return m_Address != null;
        }
    }

    //-----------------------------

    public class CNetworkProvider
    {
        public string m_Name, m_Ip;
        public CNetworkProvider()
        {
        }
    }

    //-----------------------------

	public class CPingComparer : System.Collections.IComparer
    {
        public CPingComparer()
        {
        }

        /// <summary>
        /// Descending order: returns j - i, so [30, 80, 50] sorts to [80, 50, 30]. Boxed ints are
        /// expected.
        /// </summary>
        public int Compare(object pi, object pj)
        {
            int i = (int) pi, j = (int) pj;
            return j - i;
        }
    }

	/// <summary>
	/// Send-time and delivery-time record for a guaranteed message, queued by MessageDelivered and
	/// consumed on the main thread.
	/// </summary>
	public class CMessageTracking : CChainElement
	{
		public EId	m_MessageId;
		public double		m_StartTimeMs;
		public double		m_ReceiveTimeMs;
		public object	m_Peer;

		public CMessageTracking(EId Id)
		{
			m_MessageId		= Id;
			m_StartTimeMs	= CToo.GetMilliseconds();
		}

		public CMessageTracking(CMessageTracking Other)
		{
			m_MessageId		= Other.m_MessageId;
			m_StartTimeMs	= Other.m_StartTimeMs;
			m_ReceiveTimeMs	= Other.m_ReceiveTimeMs;
			m_Peer			= Other.m_Peer;
		}

		/// <summary>
		/// Round trip in milliseconds from construction to delivery, once m_ReceiveTimeMs is set.
		/// </summary>
		public double GetPing()
		{
			return m_ReceiveTimeMs - m_StartTimeMs;
		}
	}

	public delegate void d_OnServerContacted(bool Success, object UserObj = null);
	public delegate void d_OnServerListReceived(int NbWaitingServer);

	public static EStatus m_Status;

	public static EMisc m_OtherPeerState = EMisc.e_Trial_Yes;

    public static bool
        m_Hosting,
        m_ChatBlocked,
        m_OtherBlockMyChat,
        m_SoleEnum,
        m_WarnedTooManyHost,
        m_HideServer,
        m_Pinging,
        m_ChatUpdated,
        m_NoTrial,
        m_PrevChatInputting,
        m_InputItemOk,
        m_PublicHost = true;


    public static int
        m_OnlineId = 0,
        m_Port = 4321,                                         // We prefer using the same port as the server
        m_UsedPort = 4321,
        m_OpenedPort = -1,
        m_MessageCount = 0,
        m_NbLagFrame,
        m_MaxChatLine = 0,
        m_ManualHostRequest = -1,
        m_NbDpServiceProvider = -1,
        m_PushThroughTestPortMin = 55000, m_PushThroughTestPortMax = m_PushThroughTestPortMin + 1000,
        m_PushThroughPort = 0,
        m_SessionId,
        m_PublicId,
        m_NbDesync,
        m_OpponentId,
        m_OpponentElo,
        m_MaxPing,
        m_NbHostedGame,
        m_NbVisibleServer,
        m_ChatLineLength,
        m_NbGlobalServer,
        m_MaxFrameLag,
        m_NbRunningGame,
        m_NbPushThroughIPv6FailInARow
        ;
    public static CGameInfoSys
        m_GameInfo = new CGameInfoSys(0);

    /// <summary>
    /// Byte echoed back by hosts in e_HostInfo. Bumping it marks older replies as stale for ping
    /// measurement. It wraps at 256.
    /// </summary>
    public static byte
        m_HostRequestRunFlag;
    public static UInt32 m_EmailCode = 0;
    public static string
        m_SessionName,
        m_Score,
        m_pServerUrl,
        m_pKeepSessionAliveUrl,
        m_pServerListUrl,
        m_pChatLogUrl,
        m_KeyCode,
        m_pChatEntry;
    public static CTooFile m_ChatLogFp;
    public static double
            m_LastContactTime,
            m_HostTime,
            m_LastPingTime = 0,
            m_LastPingedServerTime,
            m_LastPushThroughTime = -100;
    public static float
        m_PushThroughKeepAliveDelay = 9;
    /// <summary>
    /// Hosts that answered, 150 slots. Only the first m_NbHostedGame are valid, kept in ascending
    /// ping order by SortHost.
    /// </summary>
    public static SHostedGame[]
        m_HostedGame = CArray.New<SHostedGame>(150, true);
    /// <summary>
    /// Server list rows sized es_MaxGlobalServer. Only the first m_NbGlobalServer are valid, and -1
    /// marks a failed list fetch.
    /// </summary>
    public static CServerList[]
        m_ServerList = CArray.New<CServerList>((int) EId.es_MaxGlobalServer, true);
    public static CChainList
        m_FreeMessages = new CChainList(),
        m_Messages = new CChainList();
    public static CCfg
        m_pNbServerCfg,
        m_pHostCountCfg;
    public static CTooIni.CEntry
        m_pHostEntry;

    /// <summary>
    /// Connected peers, 3 slots. m_NbPeer in CNetworkRoot counts the used ones.
    /// </summary>
    public static SPeer[]    m_Peer = CArray.New<SPeer>(3, true);

    /// <summary>
    /// Chat buffer: index 0 is the line being typed, 1 upward the history with 1 newest, and index
    /// es_MaxChatLine holds the other side's typing text.
    /// </summary>
    public static string[] m_Chat = new string[(int) EMisc.es_MaxChatLine + 2];
    public static bool[] m_ChatPeerLocal = new bool[(int) EMisc.es_MaxChatLine];
    public static double[] m_ChatTime = new double[(int) EMisc.es_MaxChatLine];
    /// <summary>
    /// Ping history with the newest at 0 and -1 marking unused entries (see ResetStat).
    /// m_WorkingPing is scratch space for sorting.
    /// </summary>
    public static int[]
        m_AllPings = new int[(int) EId.es_MaxPings],
        m_WorkingPing = new int[(int) EId.es_MaxPings];

    public static EAutoLag m_AutoLagMode = EAutoLag.e_AL_Delay;

    /// <summary>
    /// m_Sending is used from the main thread. m_SendingThreaded is used from the receive callbacks
    /// and is always locked there, since replies can overlap.
    /// </summary>
    public static CSendingPacket
        m_Sending = new CSendingPacket(0),
        m_SendingThreaded = new CSendingPacket(0);

    public static CGameSys.CIniEntry m_ChatTyping;

    private const int es_MaxPing = 200;

    //-----------------------------

    public static CNetworkProvider[] m_NetworkProvider;

	/// <summary>
	/// Caller callback and object held across the asynchronous global server contact started by
	/// HostSession, then forwarded by OnServerContacted.
	/// </summary>
	private static CNetworkSys.d_OnServerContacted m_ChainingOnServerContacted;
    static object m_UserObj;
    public static SHostAppDataSys m_pHostAppData;
	private const int es_NatSearchTimeOut = 5;
	/// <summary>
	/// ConnectionTestSub waits only while this is e_Started. It starts as e_Done.
	/// </summary>
	private static ENatSearch m_NatSearched = ENatSearch.e_Done;

    private static int
        m_Ping,
        m_PingAvr,
        m_AutoLag;
    /// <summary>
    /// Byte count received at the first GetPings after ResetStat, used as the baseline for the
    /// received percentage. -1 means no baseline is taken yet.
    /// </summary>
    private static long m_NbLostPacketOnConnect;

    /// <summary>
    /// Token names in the order the global server sends them when a waiting host contacts it. Each
    /// is stored under NW_Intern.
    /// </summary>
    private static string[] m_ServerGlobalInfoEntry = new string[]
    {
        "PublicId", "NbRunningGame", "NbWaitingGame", "NbTotalGame", "AvrWait", "MinWait", "MaxWait",
        "NbNewPlayerGame", "ClubLevel", "JuniorLevel", "ProLevel", "MasterLevel", "PointDiffDiv",
        "WinningExpDiv", "ConvergSpeed", "ReturnDifficulty", "CounterBalance", "NbConnectedPlayers"
    };
    /// <summary>
    /// Per token: -1 stores the value as is, 0..2 picks a wait statistic shown as time, and -2
    /// stops the cursor, so every later token is stored as is.
    /// </summary>
    private static int[] m_ServerGlobalInfo_TimeStat = new int[] { -1, -1, -1, -1, 0, 1, 2, -2 };
    private static string[] m_WaitStatEntry = new string[] { "AvrWait", "MinWait", "MaxWait" };
    //-----------------------------

    public bool Init()
    {
        bool Return = true;

        // Trial and modded together refuse network init before any state is touched.
        if (CGameSys.m_Modded && CGameSys.m_Trial)
            return false;

        for (int i=0; i<m_Chat.Length; ++i)
		{
            m_Chat[i] = string.Empty;
		}
        // The typing line and the other player's typing text are cleared in the ini so menus show
        // nothing stale.
        m_ChatTyping = CGameSys.TrackEntry("NW_Intern", "Chat00");
        m_ChatTyping.SetValue(string.Empty);
		CToo.m_Ini.SetValue("NW_Intern", "ChatOtherTyping", string.Empty);

		m_PushThroughKeepAliveDelay = CToo.m_Ini.GetFloat("Network", "PushThroughKA", 9);
		m_pServerUrl = CToo.m_Ini.GetString("Network", "ServerUrl", null);
		m_pServerListUrl = CToo.m_Ini.GetString("Network", "ServerListUrl", null);
		m_pKeepSessionAliveUrl = CToo.m_Ini.GetString("Network", "KeepSessionAliveUrl", null);
		m_pChatLogUrl = CToo.m_Ini.GetString("Network", "ChatLogUrl", null);

        // Runs before the app data is created. NewHostedGameAppInfo is virtual, so a subclass
        // decides the data type for all 150 slots and for m_pHostAppData.
        base.Init();
        for (int i=0; i<m_HostedGame.Length; ++i)
        {
            m_HostedGame[i].m_AppInfo = NewHostedGameAppInfo();
        }
        m_pHostAppData = NewHostedGameAppInfo();

        InitRouter();

        return Return;
    }

    /// <summary>
    /// Factory for host app data, overridden to carry extra fields in e_HostInfo.
    /// </summary>
    public virtual SHostAppDataSys NewHostedGameAppInfo()
    {
        return new SHostAppDataSys();
    }

    /// <summary>
    /// Ends the web session first with a forced, inactive keep-alive, then optionally closes the
    /// network session and the base layer, ending in e_None.
    /// </summary>
    public static void Uninit(bool CloseConnection = true)
    {
        if (m_SessionId != 0)
        {
            KeepWebSessionAlive(false, true);
            m_SessionId = 0;
        }
        m_OnlineId = 0;

        if (CloseConnection)
            CloseSession();

        CNetworkBase.Uninit();

        m_Status = EStatus.e_None;
    }

    /// <summary>
    /// Linear search over the addresses gathered by GetNbServiceProvider. m_NetworkProvider is
    /// filled only there, so that must have run first.
    /// </summary>
    public static bool IsLocalIp(string Ip)
    {
        for (int i = 0; i < m_NetworkProvider.Length; ++i)
        {
            if (m_NetworkProvider[i].m_Ip == Ip)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counts usable local addresses once, sizes the provider array to that count, then fills it in
    /// a second pass. The -1 sentinel makes later calls return the cached count.
    /// </summary>
    public static int GetNbServiceProvider()
    {
        if (m_NbDpServiceProvider < 0)
        {
            Debug.Log("=====> Network init <=====\n");
            m_NbDpServiceProvider = GetAllLocalIP(System.Net.NetworkInformation.NetworkInterfaceType.Ethernet);
            m_NetworkProvider = CArray.New<CNetworkProvider>(m_NbDpServiceProvider, true);
            GetAllLocalIP(System.Net.NetworkInformation.NetworkInterfaceType.Ethernet, m_NetworkProvider);
        }
        return m_NbDpServiceProvider;
    }

    /// <summary>
    /// Counts every IPv4 or IPv6 unicast address on interfaces that are up, so one interface with
    /// two addresses gives two entries. With Output it also fills names and addresses in the same
    /// order.
    /// </summary>
    private static int GetAllLocalIP(System.Net.NetworkInformation.NetworkInterfaceType Type, CNetworkProvider[] Output = null)
    {
        int NbProvider = 0;

        foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
			{
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
				{
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork              // IP v4
                    ||  ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)            // IP v6
                    {
                        if (Output != null)
                        {
                            CNetworkProvider Current	= Output[NbProvider];
                            Current.m_Name				= ni.Name;
                            Current.m_Ip				= ip.Address.ToString();
                            Debug.LogFormat("\tService Provider {0}: {1} - {2} - {3}",
                                NbProvider, Current.m_Name, ip.Address.AddressFamily, Current.m_Ip);
                        }
                        NbProvider++;
                    }
				}
			}
        }
        // Both passes must see the same interfaces, or the fill pass would not match the array
        // size.
        CAssert.Check(Output == null || NbProvider == Output.Length);

        return NbProvider;
    }

    /// <summary>
    /// Runs in the receive path. Banned senders are dropped. Host queries and connection tests are
    /// answered immediately, while other messages get a receive time stamp for ping measurement.
    /// Every accepted message is rewound and queued for ProcessFreeMessageOnMainThread.
    /// </summary>
    public override bool ProcessFreeMessage(CPacket Message)
    {
        if (CNetworkRoot.IsBannedAddress(Message.m_FromAddress))
            return false;

        bool B = true;
		// Saved so the id byte read below can be undone before queueing. The main thread re-reads
		// it.
		int Offset = Message.GetOffset();

		CNetworkRoot.EFreeMessage Id = (CNetworkRoot.EFreeMessage) Message.GetByte();
        switch (Id)
        {
            case CNetworkRoot.EFreeMessage.e_HostQuery:
            case CNetworkRoot.EFreeMessage.e_ConnectionTest:
                // Reply e_HostInfo: echo the requester's run flag byte, then the session name,
                // then a bool telling whether app data follows.
                lock (m_SendingThreaded)
                {
					m_SendingThreaded.Start(CNetworkRoot.EFreeMessage.e_HostInfo);
                    m_SendingThreaded.AddByte(Message.GetByte());
                    m_SendingThreaded.AddString(m_SessionName);
                    m_SendingThreaded.AddBool(m_pHostAppData != null);
                    if (m_pHostAppData != null)
                        m_pHostAppData.Write(m_SendingThreaded);
                    m_SendingThreaded.Send(Message.m_FromAddress);
                }
                break;
            // Includes e_HostInfo, so its m_ReceivedTimeMs is taken here rather than when the main
            // thread gets to it, which keeps queue delay out of the ping.
            default:
                Message.m_ReceivedTimeMs = CToo.GetMilliseconds();
                break;

            // The payload is an address string. This side sends e_AskMyHostInfo to it so that host
            // will query this one.
            case CNetworkRoot.EFreeMessage.e_PushThroughFor:
                lock (m_SendingThreaded)
                {
					m_SendingThreaded.Start(CNetworkRoot.EFreeMessage.e_AskMyHostInfo);
                    m_SendingThreaded.Send(Message.GetString());
                }
                break;
        }
        // B is never cleared in the code here, so every non-banned message is queued.
        if (B)
        {
            Message.SetOffset(Offset);
            lock (m_FreeMessages)
            {
                m_FreeMessages.Add(Message);
            }
        }
        return B;
    }

	//-----------------------------

	public static void ProcessFreeMessageOnMainThread(CPacket Message, int ProcessFlag)
    {
        // Packets already freed by an earlier pass over the same queue are skipped.
        if (!Message.IsAvailable())
            return;

        int Offset = Message.GetOffset();
        CNetworkRoot.EFreeMessage Id = (CNetworkRoot.EFreeMessage) Message.GetByte();

		// Bit Id of ProcessFlag chooses the ids handled in this pass. Others are rewound and left
		// for the next pass in Process, unfreed.
		if ((ProcessFlag & (1 << (int)Id)) == 0)
        {
            Message.SetOffset(Offset);
            return;
        }

        switch (Id)
        {
            case CNetworkRoot.EFreeMessage.e_HostQuery:
                // A connection setting of -2 suppresses recording when the last host query came
                // in.
                if (CToo.m_Ini != null && CToo.m_Ini.GetInt("NW_Intern", "Connection") != -2)
                    CToo.m_Ini.SetValue("NW_Intern", "HostQueryTime", CToo.m_SystemTime);
                break;

            case CNetworkRoot.EFreeMessage.e_HostInfo:
                int i;
                int FoundNumInServerList = -1;
                byte HostRequestRunFlag = Message.GetByte();
                bool ServerIsChanged = false;
                // A reply carrying the run flag of a manual GetNbHostedGame call is accepted
                // without a server-list match. Other replies must come from a listed server.
                bool ManualHostRequest = HostRequestRunFlag == m_ManualHostRequest;

                if (!ManualHostRequest)
                {
                    // First pass compares full address strings. If nothing matched and the sender
                    // is IPv4, the second pass compares only the part before the first ':' on both
                    // sides, so a reply from another port still matches.
                    for (int IpMode = 0; IpMode < 2; ++ IpMode)
                    {
                        string AddressToUse = IpMode == 0 ? Message.m_FromAddress : GetOnlyIPv4(Message.m_FromAddress);
                        for (i = 0; i < m_ServerList.Length; ++i)
                        {
                            CServerList Current	= m_ServerList[i];
                            string AddressOfCurrent = IpMode == 0 ? Current.Address : GetOnlyIPv4(Current.Address);
                            if (AddressOfCurrent	== AddressToUse)
                            {
                                FoundNumInServerList = i;
                                break;
                            }
                        }

                        // Leaves after the first pass on a hit or for non-IPv4 senders. After the
                        // second pass it leaves anyway.
                        if (i < m_ServerList.Length || !IsIpV4(Message.m_FromAddress))
                            break;
                    }
                    // An unlisted sender for a non-manual request is ignored. The break leaves the
                    // switch and the packet is still freed.
                    if (FoundNumInServerList < 0)
                        break;
                }

                CServerList pServer = FoundNumInServerList >= 0 ? m_ServerList[FoundNumInServerList] : null;

                // Looks for an existing hosted game from the same address. i equal to
                // m_NbHostedGame means a new host.
                for (i = 0; i < m_NbHostedGame; i++)
                {
                    if (Message.m_FromAddress == m_HostedGame[i].m_Address)
                        break;
                }

                // Clamped so a full table still yields a valid slot object. That slot is not
                // filled below, but the ping update may still write to it.
                SHostedGame HostedGame	= m_HostedGame[Mathf.Min(i, m_HostedGame.Length-1)];

                // With all slots used, new hosts are dropped and a warning is logged once per run.
                if (m_NbHostedGame >= m_HostedGame.Length)
                {
                    if (m_WarnedTooManyHost == false)
                    {
                        Debug.LogWarningFormat("Warning: too many hosts (Max = {0})\n", m_HostedGame.Length);
                        m_WarnedTooManyHost = true;
                    }
                }
                else
                {
                    // New host: the link between server row and hosted game is made both ways, and
                    // the app data is read only when the sender said it is present.
                    if (i == m_NbHostedGame)
                    {
                        HostedGame.Clear();
                        HostedGame.m_Address			= Message.m_FromAddress;
                        HostedGame.m_ServerListIndex	= FoundNumInServerList;
                        if (pServer != null)
                        {
                            pServer.HostedGameIndex = m_NbHostedGame;
                            ServerIsChanged = true;
                        }
                        HostedGame.m_SessionName	= Message.GetString();
                        if (Message.GetBool())
                            HostedGame.m_AppInfo.Read(Message);
                        
                        ++ m_NbHostedGame;

                        // Manual requests also update the menu entry for this host and the
                        // displayed host count.
                        if (ManualHostRequest)
                        {
                            if (m_pHostEntry != null)
                                CMenuManagerSys.SetEntryNum(HostedGame.m_SessionName, m_pHostEntry, m_NbHostedGame - 1);
                            if (m_pHostCountCfg != null)
                                m_pHostCountCfg.SetValue(m_NbHostedGame);
                        }
                    }
                    else
                    {
                        // A repeat answer from a host already linked to this server still counts
                        // as a change, so the ping below can re-sort it.
                        if (pServer != null && i == pServer.HostedGameIndex)
                        {
                            ServerIsChanged = true;
                        }
                        CAssert.Check(FoundNumInServerList < 0 || i == pServer.HostedGameIndex);
                    }
                }

                // Ping is taken only while a measurement is open (m_StartPingMs > 0) and the reply
                // carries the current run flag. Replies to an older, superseded query are left
                // out.
                if (pServer != null && pServer.m_StartPingMs > 0 && m_HostRequestRunFlag == HostRequestRunFlag)
                {
                    // Rounded to the nearest ms: sent at 1000.2 and received at 1042.9 gives
                    // (int)(42.7 + 0.5) = 43. The start is zeroed so a second reply can't measure
                    // again.
                    HostedGame.m_Ping = (int)(Message.m_ReceivedTimeMs - pServer.m_StartPingMs + 0.5);
                    pServer.m_StartPingMs = 0;
                }

                // Re-sorts the host by its new ping and refreshes the server's enterable state.
                if (ServerIsChanged)
                    SortHost(i, FoundNumInServerList);

                break;

            case CNetworkRoot.EFreeMessage.e_AskMyHostInfo:
                // A listed host asks to be queried, matched the same two-pass way as e_HostInfo.
                // If a ping is still open for it, the timer restarts and a new query goes straight
                // back to the sender.
                for (int IpMode = 0; IpMode < 2; ++IpMode)
                {
                    string AddressToUse = IpMode == 0 ? Message.m_FromAddress : GetOnlyIPv4(Message.m_FromAddress);
                    for (i = 0; i < m_ServerList.Length; ++i)
                    {
                        CServerList Current	= m_ServerList[i];
                        string AddressOfCurrent = IpMode == 0 ? Current.Address : GetOnlyIPv4(Current.Address);
                        if (AddressOfCurrent	== AddressToUse)
                        {
                            if (Current.m_StartPingMs > 0)
                            {
                                Current.m_StartPingMs = CToo.GetMilliseconds();
								m_Sending.Start(CNetworkRoot.EFreeMessage.e_HostQuery);
                                m_Sending.AddByte(m_HostRequestRunFlag);
                                m_Sending.Send(Message.m_FromAddress);
                            }
                            break;
                        }
                    }

                    if (i < m_ServerList.Length || !IsIpV4(Message.m_FromAddress))
                        break;
                }
                break;
        }

        // Reached for every handled id, including ignored e_HostInfo replies, so the packet is
        // released once it is processed.
        Message.Free();
    }

    /// <summary>
    /// Any dot counts as IPv4. Bracketed IPv6 text normally has none.
    /// </summary>
    public static bool IsIpV4(string Address)
    {
        return Address.Contains(".");
    }

    /// <summary>
    /// Text before the first ':', so "a.b.c.d:port" becomes "a.b.c.d".
    /// </summary>
    public static string GetOnlyIPv4(string Address)
    {
        return CToo.GetToken(Address, ':')[0];
    }

    //-----------------------------

    public virtual void ProcessTrackingMessageOnMainThread(CMessageTracking Message)
    {
		// Delivery confirmations of e_Id_LastInit switch the sender into play. Other ids are
		// ignored.
		switch (Message.m_MessageId)
		{
			case EId.e_Id_LastInit:
				OnLastInitReceived(Message);
				break;
		}
	}

    /// <summary>
    /// Receive path for session messages. A ping request outside play is answered here at once and
    /// not queued. Everything else, including ping answers, is queued for
    /// ProcessMessageOnMainThread.
    /// </summary>
    public override bool ProcessMessage(CPacket Packet)
    {
		// Peeks the header without consuming it, so the main thread reads it again from the start.
		SMessageHeader Message = new SMessageHeader(Packet.PeekUshort());

		switch (Message.Id)
        {
            case EId.e_Id_Ping:
                // During play, pings are neither stamped nor answered and only get queued.
                if (m_Status != EStatus.e_Playing)
                {
                    Packet.m_ReceivedTimeMs = CToo.GetMilliseconds();
                    // Count 0 is a request: it is answered with Count 1, sent non-sequentially.
                    // Count 1 is an answer, stamped above and kept for the main thread.
                    if (Message.Count < 1)
                    {
                        lock (m_SendingThreaded)
                        {
							m_SendingThreaded.Start(EId.e_Id_Ping, Message.Count + 1);
                            m_SendingThreaded.Send(ESendMethod.e_NonSequential);
                        }
                        return false;
                    }
                }
                break;
        }

        lock(m_Messages)
        {
            m_Messages.Add(Packet);
        }

        return true;
    }

    /// <summary>
    /// Consumes the header and dispatches. Every packet is freed at the end.
    /// </summary>
    public virtual void ProcessMessageOnMainThread(CPacket Packet)
    {
		SMessageHeader Message = new SMessageHeader(Packet.GetUshort());

        switch (Message.Id)
        {
            // The host's lag frames and random state arrive together. Applying both before
            // e_Playing keeps both sides on the same lag and random sequence.
            case EId.e_Id_LastInit:
                m_NbLagFrame	= Packet.GetByte();
                CGameSys.m_Random.Receive(Packet);
                m_Status		= EStatus.e_Playing;
                break;

            case EId.e_Id_Chat:
                // The sub-code byte is cast to EId: 0 (e_Id_ChatNormal) lands on e_Id_Ping, 2
                // (e_Id_ChatTyping) on e_Id_Init, and 1 (e_Id_ChatPreset) on default.
                switch ((EId)Packet.GetByte())
                {
                    // A full remote line: shown as remote, time-stamped, not re-sent.
                    case EId.e_Id_Ping:
                        AddChatLine(Packet.GetString(), 1, true, false);
                        break;

                    case EId.e_Id_Init:
                        string EnteredText	= Packet.GetString();
                        // The other player's typing text goes to the typing slot with a ">>"
                        // prefix, or is cleared when they erased it.
                        m_Chat[(int) EMisc.es_MaxChatLine]	= EnteredText.Length > 0 ? ">>" + EnteredText : string.Empty;
                        CToo.m_Ini.SetValue("NW_Intern", "ChatOtherTyping", m_Chat[(int) EMisc.es_MaxChatLine]);
                        break;

                    // Toggles the local record of whether the other side blocked this player's
                    // chat. The notice is shown only while this player hasn't blocked chat
                    // themselves.
                    case EId.e_Id_ChatBlockUnBlock:
                        OtherBlockChat(!m_OtherBlockMyChat);
                        if (!m_ChatBlocked)
                            AddPresetChat(40 + CToo.Index(m_OtherBlockMyChat), true);
                        break;

                    // A preset arrives as its number and is shown from local text.
                    default:
                        AddPresetChat(Packet.GetByte(), true);
                        break;
                }
                break;

            // Ping = time of this answer minus when GetPings sent the request, rounded to whole
            // ms.
            case EId.e_Id_Ping:
                if (m_Status != EStatus.e_Playing && Message.Count == 1)
                {
                    Pinging((int) (Packet.m_ReceivedTimeMs - m_LastPingTime + 0.5));
                }
                break;
        }
        Packet.Free();
    }

    /// <summary>
    /// One main-thread tick: receive, drain the free message queue in two passes, then delivery
    /// confirmations, then session messages, then refresh chat menus and optionally send. Each
    /// queue is walked from GetLast backwards and then cleared under its lock.
    /// </summary>
    public void Process(bool DoSending = true)
    {
        ReceiveMessagesAndEvents();

        lock (m_FreeMessages)
        {
            CPacket Current = m_FreeMessages.GetLast() as CPacket;
            while (Current != null)
            {
                // -0x09 sets every bit except bit 3, so this pass handles every free message id
                // except 3. The second pass, with 0x08, handles only id 3, after all others.
                ProcessFreeMessageOnMainThread(Current, -0x09);
                Current = Current.m_Prev as CPacket;
            }
			Current = m_FreeMessages.GetLast() as CPacket;
            while (Current != null)
            {
                ProcessFreeMessageOnMainThread(Current, 0x08);
                Current = Current.m_Prev as CPacket;
            }
            m_FreeMessages.Clear();
        }

        // Delivery confirmations are handled before session messages of the same tick.
        lock (m_TrackingMessages)
		{
			CMessageTracking Current = m_TrackingMessages.GetLast() as CMessageTracking;
			while (Current != null)
			{
				ProcessTrackingMessageOnMainThread(Current);
				Current = Current.m_Prev as CMessageTracking;
			}
			m_TrackingMessages.Clear();
		}


        lock (m_Messages)
        {
            CPacket Current = m_Messages.GetLast() as CPacket;
            while (Current != null)
            {
                ProcessMessageOnMainThread(Current);
                Current = Current.m_Prev as CPacket;
            }
            m_Messages.Clear();
        }

        // The chat menu is rebuilt at most once per tick, however many lines were added.
        if (m_ChatUpdated)
        {
            m_ChatUpdated = false;
            if (m_pChatEntry.Length > 0)
                CMenuManagerSys.ClearCfg("NW_Intern", m_pChatEntry, null, true, m_MaxChatLine + 1);
        }

        if (DoSending)
            SendMessages();
    }

    //-----------------------------

    private static void OnServerContacted(bool Success, object UserObj = null)
    {
		// A failed contact marks the status e_NoGlobalServer before the stored caller callback is
		// told, with the user object saved by HostSession rather than the one passed in.
		if (!Success)
		{
			m_Status = EStatus.e_NoGlobalServer;
		}
		if (m_ChainingOnServerContacted != null)
		{
			m_ChainingOnServerContacted(Success, m_UserObj);
		}
	}

	//-----------------------------

    private static void OpenPortInRouter(int Port)
    {
    }

    private static void InitRouter()
    {
    }

    private static void CloseRouterPort()
    {
    }

	//-----------------------------

	public static bool HostSession(string pSessionName, bool Private, bool NoTrial, int MaxPing,
			d_OnServerContacted OnHostSessionResult, object UserObj)
	{
		// Opens the listening port, switches to e_HostWaiting and, for public hosts, announces the
		// session to the global server. OnHostSessionResult is called exactly once: after the web
		// contact for public hosts, otherwise immediately with the start result.
		if (m_pHostAppData != null)
		{
			m_pHostAppData.m_GameBuild = CGameSys.m_GameBuild;
			m_pHostAppData.m_ModName = CToo.m_Ini.GetString("Intern", "Mod", "-1");
		}

		// A null name falls back to a fixed lobby name.
		m_SessionName = pSessionName ?? "Northwind Lobby";

        Debug.LogFormat("\tGoing to Open Port: {0}", m_Port);
        // Start may bind a port other than m_Port. The one actually used goes to m_UsedPort and is
        // what is advertised.
        bool Result = Start(m_Port, out m_UsedPort);
	    bool OnServerContactedEventToCome = false;

		if (Result)
		{
			if (m_UsedPort != m_Port)
			{
				OpenPortInRouter(m_UsedPort);
			}

			Debug.LogFormat("\tHosting session started on port {0} (with OverRide IP = {1})\n",
                m_UsedPort, CToo.m_Ini.GetString("Network", "OverrideIp"));
            CToo.m_Ini.SetValue("NW_Intern", "Other", "...");
            m_Status = EStatus.e_HostWaiting;
            m_Hosting = true;
            m_PublicHost = !Private;
			m_NoTrial = NoTrial;
			m_PublicId = 0;
			m_OpponentId = 0;
			// Max ping is at least two frames' time. With 16 ms frames, a requested 20 becomes 32.
			m_MaxPing = Mathf.Max((int) (CGameSys.m_TimeByFrame * 2), MaxPing);
            m_Score = "...";
            m_OpponentElo = 0;
            CGameSys.ResetTime();
            m_HostTime = CToo.m_SystemTime;

			// Only public hosts contact the global server. OnServerContacted will forward the
			// result to the caller.
			if (m_PublicHost)
			{
				m_ChainingOnServerContacted = OnHostSessionResult;
				m_UserObj = UserObj;
				GlobalServerContact(true, OnServerContacted);
				OnServerContactedEventToCome = true;
			}
		}

		if (!OnServerContactedEventToCome && OnHostSessionResult != null)
		{
			OnHostSessionResult(Result, UserObj);
		}

        return Result;
    }

    public static void ConnectionTest(CCfg pResult, CInterpreter.CTreeLeafIni PushedThrough, string Ip, int Port, string pUrl)
    {
        // Runs ConnectionTestSub as a coroutine. pResult receives -1 (no answer), 0 (unreachable),
        // 1 (reachable) or 2.
        CToo.StartCoroutine(ConnectionTestSub(pResult, PushedThrough, Ip, Port, pUrl));
    }

    /// <summary>
    /// Endless coroutine sending a single push-through every 0.2 s, stopped by ConnectionTestSub
    /// once the test URL has answered.
    /// </summary>
    public static IEnumerator PokeServer()
    {
		var Waiting = new WaitForSeconds(0.2f);
		while (true)
		{
			yield return Waiting;
			PushThrough(true, false);
		}
	}

	/// <summary>
	/// Asks the test URL whether this machine can be reached on m_UsedPort. On a negative answer it
	/// retries once through a push-through port while poking that server. The answer is a ping,
	/// with -3 a special case.
	/// </summary>
	public static IEnumerator ConnectionTestSub(CCfg pResult, CInterpreter.CTreeLeafIni PushedThrough, string Ip, int Port, string pUrl, int FromPort = 0)
    {
        Coroutine PokingServer = null;
        // The Port argument is replaced by the port actually bound.
        Port = m_UsedPort;
        // Retry only: waits up to 3 s for a public id, adds fp and id to the URL in hex, and keeps
        // poking during the request.
        if (FromPort != 0)
        {
            double StartTime = CToo.m_Time;
            while (m_PublicId == 0 && CToo.m_Time - StartTime < 3)
            {
                yield return null;
            }

            pUrl += string.Format("&fp={0:X}&id={1:X}", FromPort, m_PublicId);

            PokingServer = CToo.StartCoroutine(PokeServer());
        }

		// Fills {0} with the IP and {1} with the port in the URL template.
		pUrl = string.Format(pUrl, Ip, Port);
        long StartMs = CToo.GetMilliseconds();
        // Waits at most 6000 ms while a NAT search is running.
        while (m_NatSearched == ENatSearch.e_Started && CToo.GetMilliseconds() - StartMs < 6000)
        {
            yield return null;
        }

		// On the first try, an existing push-through port is passed as fp, minus one.
		string FinalUrl = FromPort == 0 && m_PushThroughPort != 0 ? pUrl + string.Format("&fp={0:X}", m_PushThroughPort - 1) : pUrl;

		// OnUrlLoaded stores the finished request in m_Www, which is read just after.
		yield return CInternet.LoadUrlAsync(FinalUrl, OnUrlLoaded);

		if (PokingServer != null)
            CToo.StopCoroutine(PokingServer);
        string pData = CToo.GetText(m_Www);
        // A transport error or empty body reports -1.
        if (CInternet.GotError(m_Www) || string.IsNullOrEmpty(pData))
        {
            pResult.SetValue(-1);
        }
        else
        {
            int Ping = CToo.ParseInt(pData);
            CToo.m_Ini.SetValue("NW_Intern", "MgPing", Ping);
			// -3 switches the connection test setting off (-1) and reports 2.
			if (Ping == -3)
			{
				CToo.m_Ini.SetValue("Network", "ConnectionTest", -1);
                pResult.SetValue(2);
			}
			else if (Ping < 0 && FromPort <= 0)
			{
				// Picks the push-through port, pokes every push-through host at once, then reruns
				// the test with FromPort set. In that rerun a negative answer reports 0.
				FromPort = InitPushThroughPort();
				PushThrough(true, true);
				yield return ConnectionTestSub(pResult, PushedThrough, Ip, Port, pUrl, FromPort);
			}
            else
            {
                // 1 when reachable. PushedThrough is true only when that took the push-through
                // retry.
                pResult.SetValue(CToo.Index(Ping >= 0));
                if (PushedThrough != null)
                    PushedThrough.m_Cfg.SetValue(Ping >= 0 && FromPort != 0);
            }
        }
    }

	/// <summary>
	/// Chooses the port once, uniformly in 55000..56000: Random.Range excludes its int maximum,
	/// hence the +1. Later calls return the same port.
	/// </summary>
	public static int InitPushThroughPort()
	{
		if (m_PushThroughPort == 0)
		{
			m_PushThroughPort = UnityEngine.Random.Range(m_PushThroughTestPortMin, m_PushThroughTestPortMax + 1);
			Debug.LogFormat("\tServer Push-Through Port = {0} (={0:X})", m_PushThroughPort);
		}
		return m_PushThroughPort;
	}

	/// <summary>
	/// Keeps the NAT mapping open: sends e_PokingServer with the public id to up to three
	/// configured hosts at the push-through port. Returns the port, or 0 when none was chosen.
	/// </summary>
	public static int PushThrough(bool Force = false, bool TryAll = true)
	{
		if (m_PushThroughPort != 0)
        {
	        // At most once per m_PushThroughKeepAliveDelay seconds (9 by default) unless forced.
	        if (CToo.m_Time - m_LastPushThroughTime > m_PushThroughKeepAliveDelay || Force)
			{
				// TryAll sends to all three hosts, otherwise only to the first. Hosts come from
				// PushThroughHost0..2 in the ini, with built-in defaults.
				for (int i = 0; i < (TryAll ? 3 : 1); ++i)
				{
					if (i == 2 && m_NbPushThroughIPv6FailInARow >= 3)
					{
						// Might have point in retrying for IPv6, so let wait something happen before resahing
					}
					else
					{
						m_Sending.Start(CNetworkRoot.EFreeMessage.e_PokingServer);
						m_Sending.AddInt(m_PublicId);
						string pDestAddress = CToo.m_Ini.GetString("Network", "PushThroughHost" + i, i == 0 ? "www.northwind.example" : (i == 1 ? "203.0.113.72" : "2001:db8:2:5a48::"));
						// Only the third host, the IPv6 one by its default, tracks consecutive
						// send failures. After three in a row it is skipped until the counter is
						// reset.
						bool Success = m_Sending.Send(pDestAddress + ":" + m_PushThroughPort);
						if (i == 2)
						{
							if (Success)
							{
								m_NbPushThroughIPv6FailInARow = 0;
							}
							else
							{
								m_NbPushThroughIPv6FailInARow++;
							}
						}
					}
				}
				// The timer restarts even if every send failed.
				m_LastPushThroughTime = CToo.m_Time;
			}
		}
        return m_PushThroughPort;
	}

	/// <summary>
	/// Starts a ping round and writes current link stats into the action's cfg params: index 0
	/// average ping, 2 percent of bytes received against sent, any other the auto lag.
	/// </summary>
	public static void GetPings(CMenuItem.SAction Action)
    {
        // && binds before ||: it returns while a ping sent under 3000 ms ago is unanswered, when
        // there is no peer, or when not e_Connected. An answer lost for 3 s lets a new ping go
        // out.
        if (m_Pinging && CToo.GetMilliseconds() < m_LastPingTime + 3000 || CNetworkRoot.m_NbPeer <= 0 || m_Status != EStatus.e_Connected)
            return;
        m_Pinging = true;
        m_LastPingTime = CToo.GetMilliseconds();

        // Shows the last measured ping before the new request leaves.
        Action.pCfg.SetValue(m_Ping);

		long AllBytesSent = 0;
        long AllBytesReceived = 0;
        for (int i = 0; i < m_Peer.Length; ++i)
		{
            long BytesSent, BytesReceived;
            if (m_Peer[i].IsUsed() && GetConnectionInfo(m_Peer[i].m_NetObj, out BytesSent, out BytesReceived))
            {
                AllBytesSent += BytesSent;
                AllBytesReceived += BytesReceived;
            }
        }
        // The first call after ResetStat takes the bytes already received as a baseline, so the
        // percentage covers only traffic since then.
        if (m_NbLostPacketOnConnect == -1)
            m_NbLostPacketOnConnect = AllBytesReceived;
        AllBytesReceived -= m_NbLostPacketOnConnect;
        // Example: 5000 bytes sent, 4900 received since the baseline gives 98. No bytes sent gives
        // 0.
        float Percent = AllBytesSent != 0 ? AllBytesReceived * 100.0f / AllBytesSent : 0;

        for (int i = 0; i < Action.pCfg.m_NbParam; ++i)
        {
            CInterpreter.CTreeLeafIni Tree = Action.pCfg.GetParam(i).m_Tree as CInterpreter.CTreeLeafIni;
            if (Tree != null)
            {
                Tree.m_Cfg.SetValue(i == 2 ? Percent : i == 0 ? m_PingAvr : m_AutoLag);
            }
        }

        // Count 0 marks a request. The peer answers with Count 1 in ProcessMessage, which ends in
        // Pinging.
        m_Sending.Start(EId.e_Id_Ping, 0);
        m_Sending.Send(ESendMethod.e_NonSequential);
    }

    /// <summary>
    /// Records one ping, recomputes the rounded average, and derives m_AutoLag in ms: a high
    /// percentile of the history converted to frames, plus frames for a sharp drop among the
    /// largest values, with an extra margin in prediction mode.
    /// </summary>
    public static void Pinging(int Ping)
    {
        m_Pinging = false;
        m_Ping = Ping;
        // Shifts history right by one and drops the oldest, so index 0 is always the newest.
        Array.Copy(m_AllPings, 0, m_AllPings, 1, m_AllPings.Length-1);
        m_AllPings[0] = m_Ping;
        m_PingAvr = 0;
        int i;
        // Stops at the first -1, so only real samples count, at most es_MaxPings.
        for (i=0; i<m_AllPings.Length; ++i)
        {
            if (m_AllPings[i] < 0)
                break;
            m_PingAvr += m_AllPings[i];
            m_WorkingPing[i] = m_AllPings[i];
        }

        if (i > 0)
        {
            int j;
            int Count = i;
            int SumPointMs = m_PingAvr;
            // Rounded integer average: 3 samples summing to 100 give (100 + 2) / 3 = 34.
            m_PingAvr = (m_PingAvr + ((Count + 1) / 2)) / Count;
            // Largest first, so low indices hold the worst pings.
            Array.Sort(m_WorkingPing, 0, Count, m_PingComparer);
            int FirstBigDrop = -1;
            // Searches the top 40% of samples. FirstBigDrop ends as the last index whose ping is
            // under half of the one before it, for example [300, 90, 80, ...] gives 1.
            int DropSearchEnd = Count * 4 / 10;
            for (j=1; j<DropSearchEnd; ++j)
            {
                if (m_WorkingPing[j] < m_WorkingPing[j-1] / 2)
                    FirstBigDrop = j;
            }

            // Percentile index shrinks as samples grow: 20 samples give 0.032 + 0.03 = 0.062 and
            // index round(1.24) = 1, while 100 or more give 0.03. A big drop raises the index past
            // the outliers.
            float Pct = Mathf.Max(0, (400 - Count * 4) * 0.0001f) + 0.03f;
            i = Mathf.RoundToInt(Count * Pct);
            if (FirstBigDrop != -1)
                i = Mathf.Max(i, FirstBigDrop);

            // Half the round trip in frames, rounded up, with m_TimeByFrame used as ms per frame.
            // Example with 16: a 100 ms ping gives (50 + 15) / 16 = 4.06, so 4 frames.
            m_AutoLag = Mathf.RoundToInt((m_WorkingPing[i] * 0.5f + CGameSys.m_TimeByFrame - 1)  / CGameSys.m_TimeByFrame);

            // Adds about 2 * drop / searchEnd frames, rounded: with 20 samples (end 8) and drop at
            // 3, (6 + 4) / 8 = 1 frame. The result is then stored back in ms.
            if (FirstBigDrop != -1)
                m_AutoLag += (FirstBigDrop * 2 + DropSearchEnd / 2) / DropSearchEnd;
            m_AutoLag = Mathf.RoundToInt(m_AutoLag * CGameSys.m_TimeByFrame);

            // Delay mode keeps the value above. Prediction widens it: 64 ms becomes 64 * 1.25 + 50
            // = 130, that is 8 frames at 16 ms, then 128 ms.
            switch (m_AutoLagMode)
            {
                case EAutoLag.e_AL_Prediction:
                    int FinalCalulatedAutoLag = Mathf.RoundToInt(m_AutoLag / CGameSys.m_TimeByFrame);
                    // Above 12 frames the margin is limited to the computed frames plus 2, but
                    // never below 12.
                    m_AutoLag = (int) (m_AutoLag * 1.25f + 50);
                    m_AutoLag = Mathf.RoundToInt(m_AutoLag / CGameSys.m_TimeByFrame);
                    if (m_AutoLag > 12)
                        m_AutoLag = Mathf.Min(Mathf.Max(12, FinalCalulatedAutoLag + 2), m_AutoLag);
                    // With little history, a total under 4000 ms, it is capped at 15 frames.
                    if (SumPointMs < 4000)
                        m_AutoLag = Mathf.Min(15, m_AutoLag);
                    m_AutoLag = Mathf.RoundToInt(m_AutoLag * CGameSys.m_TimeByFrame);

                    break;
            }
        }
    }

    /// <summary>
    /// Only once connected or later: bans every used peer's address up to its last ':', which drops
    /// the port, so reconnects from other ports are refused too.
    /// </summary>
    public static void BanClient()
    {
        if ((int) m_Status < (int) EStatus.e_Connected)
            return;

        if (CNetworkRoot.m_Banned == null)
        {
            CNetworkRoot.m_Banned = new CChainList();
        }

        for (int i=0; i<m_Peer.Length; ++i)
        {
            if (m_Peer[i].IsUsed())
                CNetworkRoot.m_Banned.Add(new CNetworkRoot.CBanned(m_Peer[i].m_Address.Substring(0, m_Peer[i].m_Address.LastIndexOf(':'))));
        }
    }

    /// <summary>
    /// Host side: chooses the lag, sends it with the random state as e_Id_LastInit, and enters play
    /// only when delivery is confirmed through MessageDelivered, Process and OnLastInitReceived.
    /// </summary>
    public static void SetLag(int Lag)
    {
        // Negative picks the auto lag. Otherwise the lag is at least half the auto lag plus one:
        // with auto 64 ms, a request of 20 becomes 33.
        Lag = Lag < 0 ? m_AutoLag : Mathf.Max(Lag, (m_AutoLag + 1) / 2 + 1);
        // Converted to frames (33 ms at 16 ms per frame gives 2) and capped by m_MaxFrameLag when
        // that is non-zero. It must fit the single byte sent.
        m_NbLagFrame = Mathf.RoundToInt(Lag / CGameSys.m_TimeByFrame);
        if (m_MaxFrameLag != 0 && m_NbLagFrame > m_MaxFrameLag)
            m_NbLagFrame = m_MaxFrameLag;
		m_Sending.Start(EId.e_Id_LastInit);
		m_Sending.AddByte((byte) m_NbLagFrame);
        CGameSys.m_Random.Send(m_Sending);
        // Guaranteed delivery with a tracking record, so the host switches to e_Playing only after
        // the peer received the lag and random state.
        m_Sending.SendWithDeliveryEvent(ESendMethod.e_GuaranteedNonSequential, new CMessageTracking(EId.e_Id_LastInit));
    }

    /// <summary>
    /// Delivery confirmation of e_Id_LastInit: the host now plays too, matching the receiver's
    /// switch in ProcessMessageOnMainThread.
    /// </summary>
    public static void OnLastInitReceived(CMessageTracking Message)
    {
        m_Status = EStatus.e_Playing;

    }

	//-----------------------------

    private static string SecondToTime(int NbSecond)
    {
        // Hours without padding, minutes and seconds padded: 3725 gives "1:02:05".
        return string.Format("{0}:{1:00}:{2:00}", NbSecond / 3600, NbSecond / 60 % 60, NbSecond % 60);
    }

    /// <summary>
    /// Numeric format string per URL parameter mode, indexed by the mode's value. String mode never
    /// uses it.
    /// </summary>
    private static string[] m_UrlOutputMode = new string[]{"X", "0", "0"};

        /// <summary>
        /// Appends "?code=value" for the first parameter and "&amp;code=value" after that. Strings
        /// are URL-escaped and numbers formatted per mode.
        /// </summary>
        public static string AddUrlParam(string Url, SUrlParam Param, bool First)
    {
        Url += First ? '?' : '&';
        string Value = Param.Mode == EUrlParam.e_UP_Str ? CToo.EscapeURL(Param.String) : Param.Value.ToString(m_UrlOutputMode[(int) Param.Mode]);
        Url += string.Format("{0}={1}", Param.Code, Value);
        return Url;
    }

    /// <summary>
    /// Public hosts report their state through GlobalServerContactSub. Everyone else only refreshes
    /// the web session, if any.
    /// </summary>
    public static void GlobalServerContact(bool StateChanged = false, d_OnServerContacted OnServerContacted = null, SUrlParam[] pUserParam = null)
    {
		// A waiting host also keeps its push-through mapping alive, throttled inside PushThrough.
		if (m_Status == EStatus.e_HostWaiting)
		{
			PushThrough();
		}

		if (!m_Hosting || !m_PublicHost)
        {
			if (m_SessionId != 0)
				KeepWebSessionAlive(true, StateChanged);
            return;
        }

        CToo.StartCoroutine(GlobalServerContactSub(StateChanged, OnServerContacted, pUserParam));
    }

    private static IEnumerator GlobalServerContactSub(bool StateChanged = false, d_OnServerContacted OnServerContacted = null, SUrlParam[] pUserParam = null)
    {
		// State sent to the server: 1 while connecting, connected or playing, 0 while a host
		// waits, -1 otherwise, for example after CloseSession.
		int State = m_Status == EStatus.e_Playing || m_Status == EStatus.e_Connecting || m_Status == EStatus.e_Connected ? 1 : m_Status == EStatus.e_HostWaiting ? 0 : -1;
        // Nothing to report for -1 without a public id. This counts as success.
        if (State == -1 && m_PublicId <= 0)
        {
			if (OnServerContacted != null)
				OnServerContacted(true);
			yield break;
        }

        // Unless the state changed, contacts are throttled to every 240 s in a game and every 60 s
        // while waiting. A skipped contact still reports success.
        float Delay = State == 1 ? (int) EId.es_KeepAliveRun : (int) EId.es_KeepAliveWait;
        if (!StateChanged && CToo.m_SystemTime < m_LastContactTime + Delay)
        {
            if (OnServerContacted != null)
                OnServerContacted(true);
            yield break;
        }
        m_LastContactTime = CToo.m_SystemTime;

        string OverrideIp = CToo.m_Ini != null ? CToo.m_Ini.GetString("Network", "OverrideIp") : string.Empty;
        string TagLine = CToo.m_Ini != null ? CToo.m_Ini.GetString("Network", "TagLine") : string.Empty;
        // "-1" is the ini's unset value and is sent as an empty string.
        if (OverrideIp.Equals("-1"))
            OverrideIp = string.Empty;
        if (TagLine.Equals("-1"))
            TagLine = string.Empty;
        // Query parameters in a fixed order. Ids, counts and the packed game info go as hex, the
        // state as decimal, names and tag lines escaped.
        SUrlParam[] GlobalParam =
        {
                new SUrlParam {Code = "id", Value = m_PublicId,			Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "oid",Value = m_OnlineId,			Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "s",	Value = State,				Mode = EUrlParam.e_UP_Dec},
                new SUrlParam {Code = "p",	Value = m_UsedPort,			Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "n",	String = m_SessionName,		Mode = EUrlParam.e_UP_Str},
                new SUrlParam {Code = "g",	Value = m_GameInfo.All,		Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "mp",	Value = m_MaxPing,			Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "sid",Value = m_SessionId,		Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "kc", String = m_KeyCode,			Mode = EUrlParam.e_UP_Str},
                new SUrlParam {Code = "emc", Value = (int) m_EmailCode,	Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "elo", Value = m_GameInfo.Elo,	Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "nbg", Value = m_GameInfo.NbGame,	Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "gur",Value = m_GameInfo.GiveUpRate, Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "ip",	String = OverrideIp,		Mode = EUrlParam.e_UP_Str},
                new SUrlParam {Code = "tl",	String = TagLine,			Mode = EUrlParam.e_UP_Str},
                new SUrlParam {Code = "sc",	String = m_Score,			Mode = EUrlParam.e_UP_Str},
                new SUrlParam {Code = "oe",	Value = m_OpponentElo,		Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "oi",	String = GetOtherIp(),		Mode = EUrlParam.e_UP_Str},
                new SUrlParam {Code = "od",	Value = m_OpponentId,		Mode = EUrlParam.e_UP_Hex},
                new SUrlParam {Code = "nd",	Value = m_NbDesync,			Mode = EUrlParam.e_UP_Hex}
        };

        string Url = m_pServerUrl;
        // Global parameters first, so only the very first one gets '?'. Caller parameters, if any,
        // follow with '&'.
        for (int i = 0; i < 2; ++i)
        {
            if (i != 0 && pUserParam == null)
                break;

            SUrlParam[] Param = i != 0 ? pUserParam : GlobalParam;
            for (int j = 0; j < Param.Length; j++)
            {
                Url = AddUrlParam(Url, Param[j], i + j == 0);
            }
        }

        UnityWebRequest Www = UnityWebRequest.Get(Url);
        yield return CInternet.SendRequest(Www);

        string pData = Www.downloadHandler.text;
        if (CInternet.GotError(Www) || string.IsNullOrEmpty(pData))
        {
            if (OnServerContacted != null)
                OnServerContacted(false);
            yield break;
        }

        // A reply counts only if it contains the marker line. Its first token is the public id in
        // hex, kept only when it parses.
        if (pData.Contains("\nMG-on"))
        {
            int Offset = 0;
			string LineAsToken = CToo.GetString(pData, ref Offset);
            uint Value;
            if (CToo.TryParseHex(LineAsToken, out Value))
            {
                m_PublicId = (int) Value;
            }

			// A waiting host re-reads the reply from the start against m_ServerGlobalInfoEntry, so
			// the first token lands under PublicId as well.
			if (State == 0)
			{
				int GstIndex = 0;
				Offset = 0;
				for (int i = 0; i < m_ServerGlobalInfoEntry.Length; ++i)
				{
					LineAsToken = CToo.GetString(pData, ref Offset);
					uint Value2;
					CToo.TryParseHex(LineAsToken, out Value2);
					// Wait statistics are shown as h:mm:ss. A server value of 0 falls back to 15,
					// 10 or 20 minutes for average, min and max, so 0 average shows "0:15:00".
					if (m_ServerGlobalInfo_TimeStat[GstIndex] >= 0)
					{
						if (Value2 == 0)
						{
							switch(m_ServerGlobalInfo_TimeStat[i])
							{
								case 0: Value2 = 15; break;
								case 1: Value2 = 10; break;
								case 2: Value2 = 20; break;
							}
							Value2 *= 60;
						}
						CToo.m_Ini.SetValue("NW_Intern", m_WaitStatEntry[m_ServerGlobalInfo_TimeStat[i]], SecondToTime((int) Value2));
					}
					else
					{
						CToo.m_Ini.SetValue("NW_Intern", m_ServerGlobalInfoEntry[i], (ulong) Value2);
					}

					// The cursor stops advancing at the -2 entry, so every later token, from
					// NbNewPlayerGame on, is stored as a plain number.
					if (m_ServerGlobalInfo_TimeStat[GstIndex] >= -1)
						GstIndex++;
				}
			}

            // With a web session, the next line carries the refreshed session id and the
            // opponent's reputation. An empty reputation is stored as -1000.
            if (m_SessionId != 0)
            {
                Offset = CToo.GoToNextLine(pData, Offset); 
				LineAsToken = CToo.GetString(pData, ref Offset); ParseSessionId(LineAsToken);
				LineAsToken = CToo.GetString(pData, ref Offset);
				CToo.m_Ini.SetValue("NW_Intern", "OppReputation", LineAsToken.Length > 0 ? CToo.ParseInt(LineAsToken) : -1000);
            }
        }
        if (m_PublicId <= 0)
            m_PublicId = 0;             // Negative Public Id cause pb with enumerators
        if (OnServerContacted != null)
        {
            // Success means the server gave a positive public id. A failed request is reported as
            // false before this point.
            OnServerContacted(m_PublicId > 0);
        }
    }

    /// <summary>
    /// Completion callback for CInternet.LoadUrlAsync. Readers of m_Www must wait for the load to
    /// finish.
    /// </summary>
    private static void OnUrlLoaded(UnityWebRequest www)
    {
        m_Www = www;
    }

    //-----------------------------

    private static UnityWebRequest m_Www;
    static Coroutine
        m_GetServerListRoutine=null,
        m_PingingServerRoutine=null,
        m_JoiningSession=null;

    /// <summary>
    /// Cancels any running fetch before starting a new one, so only one coroutine writes the server
    /// list at a time.
    /// </summary>
    public static void GetServerList(CCfg pNbServerCfg, bool Hide, CNetworkSys.d_OnServerListReceived OnServerListReceived)
    {
        CancelServerListAsyncOp();
        m_GetServerListRoutine = CToo.StartCoroutine(GetServerListSub(pNbServerCfg, Hide, OnServerListReceived));
    }

    /// <summary>
    /// Downloads the global server list and parses one server per line until the "* " summary line,
    /// filling m_ServerList. On error m_NbGlobalServer is -1 and the callback is not called.
    /// </summary>
    public static IEnumerator GetServerListSub(CCfg pNbServerCfg, bool Hide, d_OnServerListReceived OnServerListReceived)
    {
        m_NbRunningGame = 0;
        m_NbGlobalServer = m_NbVisibleServer = 0;
        m_HideServer = Hide;			// Will hide non playable server if set
        m_pNbServerCfg = pNbServerCfg;
        if (m_pNbServerCfg != null)
			m_pNbServerCfg.SetValue(0);

        SUrlParam[] Param = new SUrlParam[] {
			new SUrlParam {Code = "ip",Value = 0,				Mode = EUrlParam.e_UP_Str,
				String = CToo.m_Ini.GetString("Network", "OverrideIp")},
			new SUrlParam {Code = "p",Value = m_UsedPort,		Mode = EUrlParam.e_UP_Hex},
			new SUrlParam {Code = "kc",String = m_KeyCode,		Mode = EUrlParam.e_UP_Str},
			new SUrlParam {Code = "emc", Value = (int) m_EmailCode, Mode = EUrlParam.e_UP_Hex}
		};

		// Parameters carry the override IP, the bound port, the key code and the email code.
		yield return CInternet.LoadUrlAsync(m_pServerListUrl, OnUrlLoaded, Param);

		string pData = CToo.GetText(m_Www);
        if (CInternet.GotError(m_Www) || pData == null || !pData.Contains("\nMG-on"))
        {
            m_NbGlobalServer = -1;					// Error, no Global Server Contacted!
            m_GetServerListRoutine = null;
            yield break;
        }
        else
        {
            m_NbVisibleServer = 0;
            int NextLine = 0;
            int Offset = 0;
            // Offset jumps to each line start. CToo.GetString then walks the fields of that line
            // in a fixed order.
            while (NextLine >= 0)
            {
                Offset = NextLine;
                NextLine = CToo.GoToNextLine(pData, Offset);
                // The summary line ends the server rows, and its values are read after the loop.
                if (string.Compare(pData, Offset, "* ", 0, 2) == 0)     // Last Line = summary
                {
                    break;
                }
                if (m_NbGlobalServer >= m_ServerList.Length)           // Max Size
                    break;
                CServerList Server = m_ServerList[m_NbGlobalServer];
                ++m_NbGlobalServer;
				// Field order per line: address, port, name, game info, max ping, Elo, games, tag
				// line, score, opponent Elo, give-up rate, reputation, public id. Numbers are hex.
				Server.Address = CToo.GetString(pData, ref Offset);
				string Value = CToo.GetString(pData, ref Offset);
				CToo.TryParseHex(Value, out Server.Port);
                Server.Name = CToo.GetString(pData, ref Offset);
                Value = CToo.GetString(pData, ref Offset);
                CToo.TryParseHex(Value, out Server.GameInfo.All.m_All);
                Value = CToo.GetString(pData, ref Offset);
				CToo.TryParseHex(Value, out Server.MaxPing);
                Value = CToo.GetString(pData, ref Offset);
                CToo.TryParseHex(Value, out Server.GameInfo.Elo);
                Value = CToo.GetString(pData, ref Offset);
                CToo.TryParseHex(Value, out Server.GameInfo.NbGame);
                Server.TagLine = CToo.GetString(pData, ref Offset);
                // Backslashes become slashes and the bullet character gets yellow rich-text
                // colour.
                Server.Score = CToo.GetString(pData, ref Offset).Replace('\\', '/').Replace("•", "<color=yellow>•</color>");
                Value = CToo.GetString(pData, ref Offset);
				CToo.TryParseHex(Value, out Server.OpponentElo);
                Value = CToo.GetString(pData, ref Offset);
                CToo.TryParseHex(Value, out Server.GameInfo.GiveUpRate);
                Value = CToo.GetString(pData, ref Offset);
                CToo.TryParseHex(Value, out Server.GameInfo.Reputation);
				Server.m_PublicId = 0;
				Value = CToo.GetString(pData, ref Offset);
				CToo.TryParseHex(Value, out Server.m_PublicId);

				Server.HostedGameIndex = -1;
                // Both flags start true so that SetCantEnter, which adds the change of
                // CantEnterPing to m_NbVisibleServer, counts a server as visible only once it
                // turns enterable.
                Server.CantEnterNever = Server.CantEnterPing = true;
                if (Server.IsRunning())
                {
                    ++m_NbRunningGame;
                }
                else
                {
					// An address without exactly three dots is bracketed as IPv6 before ":port" is
					// added, so later ':' splitting can tell the port apart.
					if (CToo.CountChar(Server.Address, '.') != 3)
						Server.Address = '[' + Server.Address + ']';		// Not Ipv4 => put into [] (IPv6 format)
                    Server.Address = Server.Address + ':' + Server.Port;
                    SetCantEnter(Server);
                }
            }

			// Summary values in the order the server sends them, each hex, stored under NW_Intern.
			string[] Entry = new string[]
			{
				"NbRunningGame",		"MaxRunningGame",		"LatestRequest",		"TotalRequest",
				"NbNewPlayerGame",		"ClubLevel",		"JuniorLevel",		"ProLevel",		"MasterLevel",	"PointDiffDiv",
				"WinningExpDiv",		"ConvergSpeed",		"ReturnDifficulty",		"MaxRunningGameMonth",
				"CounterBalance",	"NbConnectedPlayers"
			};
			string Token = CToo.GetString(pData, ref Offset);					// Summary tag
			for (int i=0; i<Entry.Length; ++i)
			{
				string Value = CToo.GetString(pData, ref Offset);
				uint Value2;
				CToo.TryParseHex(Value, out Value2);
				CToo.m_Ini.SetValue("NW_Intern", Entry[i], (ulong) Value2);
			}
		}

        if (m_pNbServerCfg != null)
            m_pNbServerCfg.SetValue(m_HideServer ? m_NbVisibleServer : m_NbGlobalServer);

        // The callback gets the number of waiting, non-running servers.
        if (OnServerListReceived != null)
            OnServerListReceived(m_NbGlobalServer - m_NbRunningGame);

		m_GetServerListRoutine = null;
    }

    /// <summary>
    /// Stops an unfinished list download. The count is clamped to the table size, while -1, the
    /// error mark, is kept.
    /// </summary>
    public static void CancelServerListAsyncOp()
    {
        CAssert.Check(m_NbGlobalServer == -1 || m_NbGlobalServer < m_ServerList.Length);
        m_NbGlobalServer = Mathf.Min(m_NbGlobalServer, m_ServerList.Length);

        if (m_GetServerListRoutine != null)
        {
            CToo.StopCoroutine(m_GetServerListRoutine);
            m_GetServerListRoutine = null;
        }
    }

    /// <summary>
    /// Restarts the ping coroutine, so only one ping pass runs.
    /// </summary>
    public static void PingServerList(CCfg pNbServerCfg, int Num, bool Hide)
    {
        if (m_PingingServerRoutine != null)
        {
            CToo.StopCoroutine(m_PingingServerRoutine);
            m_PingingServerRoutine = null;
        }
        m_PingingServerRoutine = CToo.StartCoroutine(PingServerListSub(pNbServerCfg, Num, Hide));
    }

    /// <summary>
    /// Queries hosts for ping and app data, either every listed server (Num &lt; 0) or one server
    /// picked by its display index. Replies come back through e_HostInfo. CheckIfServersAnswered
    /// re-sends to silent servers.
    /// </summary>
    public static IEnumerator PingServerListSub(CCfg pNbServerCfg, int Num, bool Hide)
    {
        // Waits for any list download to finish, and at least 0.03 s since the last full pass.
        while (m_GetServerListRoutine != null || CToo.m_SystemTime < m_LastPingedServerTime + 0.03)
        {
            yield return null;
        }

        int Start, End;
        // Full pass: unlinks every server from its hosted game, recomputes its flags, empties the
        // hosted list and opens the socket before querying servers 0 to m_NbGlobalServer - 1.
        if (Num < 0)
        {
			m_HideServer = Hide;        	// Will hide non playable server if set
			m_pNbServerCfg = pNbServerCfg;
			if (m_NbGlobalServer <= 0)		// Not at 1st call because we didn't get global server yet
				yield break;
			for (int i=0; i<m_NbGlobalServer; ++i)
			{
				m_ServerList[i].HostedGameIndex = -1;
				SetCantEnter(m_ServerList[i]);
			}

			if (m_pNbServerCfg != null)
				m_pNbServerCfg.SetValue(m_HideServer ? m_NbVisibleServer : m_NbGlobalServer);
			m_NbHostedGame = 0;
            m_LastPingedServerTime = CToo.m_SystemTime;

			Num = 0;
			End = m_NbGlobalServer - 1;
			StartSocket();
		}
		else
		{
			// Single pass: the display index is mapped to its server row and only that row is
			// queried.
			Num = Start = End = HostToServer(Num, Hide);
		}

		m_SoleEnum = true;

		// A new run flag makes replies to older passes stale for ping. Clearing the manual request
		// makes all replies need a server-list match.
		m_HostRequestRunFlag++;
		m_ManualHostRequest = -1;

        Start = Num;

        // Running games and rows without a real address or with a banned address get a placeholder
        // entry instead of a query.
        for (; Num <= End; ++Num)
        {
            CServerList Server = m_ServerList[Num];
			if (m_HideServer && m_ServerList[Num].CantEnterNever)        // waiting for all because we need to check PublicId
                continue;
            // Also stamps the ping start time for the row.
            if (Server.Address != null && !Server.IsRunning() && !CNetworkRoot.IsBannedAddress(Server.Address))
                GetNbHostedGame(Server.Address, -1, Num, false);
            else
                AddRunningHost(Num);
        }
        // Starts a watchdog coroutine for re-sending.
        CToo.StartCoroutine(CheckIfServersAnswered(Start, End));
    }

    private static WaitForSeconds m_WaitingTimeForAnswer = new WaitForSeconds(1);

    /// <summary>
    /// Up to three rounds, one second apart, re-querying servers that haven't answered. It stops
    /// early when another pass bumps the run flag or every server has answered.
    /// </summary>
    public static IEnumerator CheckIfServersAnswered(int Start, int End)
    {
        int LastHostRequestRunFlag = m_HostRequestRunFlag;
        for (int i = 0;  i < 3; ++i)
        {
            yield return m_WaitingTimeForAnswer;
            // A newer ping pass took over, so this watchdog ends.
            if (m_HostRequestRunFlag != LastHostRequestRunFlag)
                yield break;
            bool HaveUnansweredServer = false;
            // j = 0 only detects unanswered servers. If any exist, the run flag is bumped and j =
            // 1 re-queries them with the new flag, which also restarts their ping timers.
            for (int j = 0; j < 2; ++j)
            {
                for (int k = Start; k <= End; ++k)
                {
                    CServerList Current = m_ServerList[k];
                    if (m_HideServer && m_ServerList[k].CantEnterNever)		// Wait for all, because we need to check publicId
                        continue;
                    if (m_ServerList[k].HostedGameIndex < 0)
                    {
                        if (j == 1)
                            GetNbHostedGame(Current.Address, -1, k, false);
                        else
                            HaveUnansweredServer = true;
                    }
                }
                if (!HaveUnansweredServer)
                    break;
                // The local copy follows, so this watchdog's own bump isn't taken for a new pass.
                if (j == 0)
                {
                    LastHostRequestRunFlag = ++ m_HostRequestRunFlag;
                }
            }
        }
    }

    /// <summary>
    /// Maps a display index to a server row. Hidden mode lists answered enterable hosts by ping,
    /// then unanswered enterable servers. Otherwise it lists answered hosts except running ones,
    /// then unanswered servers, then running ones. Unmatched indexes return 0.
    /// </summary>
    public static int HostToServer(int Num, bool Hide)
    {
        // Example: hosts rows [7, 2] both enterable and unanswered enterable row 5 give display 0
        // → 7, 1 → 2, 2 → 5.
        if (Hide)
        {
            for (int i = 0; i < m_NbHostedGame; i++)
            {
                CAssert.Check(m_HostedGame[i].m_ServerListIndex != -1);
                int Idx = m_HostedGame[i].m_ServerListIndex;
                CAssert.Check(m_ServerList[Idx].HostedGameIndex != -1);
                if (!m_ServerList[Idx].CantEnterPing)
                {
                    if (Num == 0)
                        return Idx;
                    Num--;
                }
            }
            for (int i = 0; i < m_NbGlobalServer; i++)
            {
                if (m_ServerList[i].HostedGameIndex == -1 && !m_ServerList[i].CantEnterPing)
                {
                    if (Num == 0)
                        return i;
                    Num--;
                }
            }
            CAssert.Check(false);
            return 0;
        }

        // Running placeholders have ping 99999, so SortHost puts them at the end of the hosted
        // list. At most min(running, hosted) trailing entries are set aside as running.
        int NbRunningHostStillNoPing = Mathf.Min(m_NbRunningGame, m_NbHostedGame);
        CAssert.Check(NbRunningHostStillNoPing <= m_NbHostedGame);
        if (Num < m_NbHostedGame - NbRunningHostStillNoPing)
        {
            CAssert.Check(m_HostedGame[Num].m_ServerListIndex != -1);
            Num = m_HostedGame[Num].m_ServerListIndex;
            return Num;
        }
        else
        {
            Num -= m_NbHostedGame - NbRunningHostStillNoPing;
            for (int i = 0; i < m_NbGlobalServer; ++i)
            {
                if (m_ServerList[i].HostedGameIndex == -1)
                {
                    if (Num == 0)
                        return i;
                    Num--;
                }
            }
            // Example: 5 hosted (2 running) and 3 unanswered servers: display 0–2 are hosted 0–2,
            // 3–5 the unanswered rows, 6–7 hosted 3–4.
            if (Num < NbRunningHostStillNoPing)
            {
                int BeginRunningHost = m_NbHostedGame - NbRunningHostStillNoPing;
                CAssert.Check(m_HostedGame[Num + BeginRunningHost].m_ServerListIndex != -1);
                Num = m_HostedGame[Num + BeginRunningHost].m_ServerListIndex;
                return Num;
            }
        }
        return 0;
    }

	/// <summary>
	/// Binds the listening port, keeping the port actually used.
	/// </summary>
	public static void StartSocket()
	{
		Start(m_Port, out m_UsedPort);
		OpenPortInRouter(m_UsedPort);
	}

	/// <summary>
	/// Sends e_HostQuery with the current run flag to Address. A manual call bumps the flag and
	/// records the menu targets for the reply. A list call stamps the row's ping start. ServerNum
	/// &lt; 0 also resets the hosted list and opens the socket.
	/// </summary>
	public static void GetNbHostedGame(string Address, int ServiceProviderNum = -1, int ServerNum = -1, bool IncrementHostRequestRunFlag = true,
        CCfg pHostCountCfg = null, CTooIni.CEntry pHostEntry = null)
    {
        // The manual request id lets ProcessFreeMessageOnMainThread accept the reply without a
        // server-list match.
        if (IncrementHostRequestRunFlag)
        {
            m_HostRequestRunFlag ++;
            m_ManualHostRequest = m_HostRequestRunFlag;
            m_pHostCountCfg = pHostCountCfg;
            m_pHostEntry = pHostEntry;
        }
        else
        {
            m_ServerList[ServerNum].m_StartPingMs = CToo.GetMilliseconds();
        }

        if (ServerNum < 0)
        {
            m_NbHostedGame = 0;
			// A bare ":port" gets "0" in front, so it forms an address.
			if (CToo.GetChar(Address, 0) == ':')
				Address = '0' + Address;

			if (m_Port >= 0 || CToo.CountChar(Address, ':') == 1 || Address.Contains("]:"))
            {
                m_SoleEnum = true;
            }
            else
            {
                m_SoleEnum = false;
            }

			StartSocket();
		}

		// The host echoes this byte in e_HostInfo, which ties the reply to this request.
		m_Sending.Start(CNetworkRoot.EFreeMessage.e_HostQuery);
        m_Sending.AddByte(m_HostRequestRunFlag);
		m_Sending.Send(Address);
    }

    /// <summary>
    /// Adds a placeholder hosted entry for a running game so it takes part in display ordering.
    /// Skipped when the table is full.
    /// </summary>
    public static void AddRunningHost(int ServerNum)
    {
        if (m_NbHostedGame < m_HostedGame.Length)
        {
            SHostedGame HostedGame = m_HostedGame[m_NbHostedGame];
            HostedGame.Clear();
            // Ping 99999 sorts it after every answered host. Running skips SetCantEnter in
            // SortHost.
            HostedGame.m_Ping = 99999;
            HostedGame.m_ServerListIndex	= ServerNum;
            m_ServerList[ServerNum].HostedGameIndex = m_NbHostedGame;
            ++ m_NbHostedGame;
            SortHost(m_NbHostedGame - 1, ServerNum, true);
        }
    }

    /// <summary>
    /// Moves entry i by adjacent swaps until its neighbours are in ascending ping, fixing each
    /// server's back-link. The rest must already be sorted: with [20, 50, 90], changing index 2 to
    /// 10 moves it to index 0.
    /// </summary>
    public static void SortHost(int i, int ServerNum, bool Running = false)
    {
        if (!Running)
        {
            SetCantEnter(m_ServerList[ServerNum]);
        }

        int Dir;
        // Only one direction applies per step: up while the next is smaller, otherwise down while
        // the previous is larger.
        while (i >= 0 && i < m_NbHostedGame)
        {
            if (i < m_NbHostedGame - 1 && m_HostedGame[i].m_Ping > m_HostedGame[i+1].m_Ping)
            {
                Dir = i+1;
            }
            else if (i > 0 && m_HostedGame[i].m_Ping < m_HostedGame[i-1].m_Ping)
            {
                Dir = i-1;
            }
            else
            {
                break;
            }
            CToo.Swap(ref m_HostedGame[i], ref m_HostedGame[Dir]);

            // Both swapped entries update their server row so HostedGameIndex stays the inverse of
            // m_ServerListIndex.
            if (m_HostedGame[i].m_ServerListIndex != -1)
            {
                m_ServerList[m_HostedGame[i].m_ServerListIndex].HostedGameIndex = i;
            }
            if (m_HostedGame[Dir].m_ServerListIndex != -1)
            {
                m_ServerList[m_HostedGame[Dir].m_ServerListIndex].HostedGameIndex = Dir;
            }
            i = Dir;
        }
    }

    /// <summary>
    /// Recomputes whether a server can be entered now (CantEnterPing) or at all (CantEnterNever),
    /// and updates m_NbVisibleServer by the change in CantEnterPing.
    /// </summary>
    public static void SetCantEnter(CServerList Server)
    {
        // Holds the previous CantEnterPing, despite its name, because that is what the visible
        // count tracks.
        bool PrevCantEnterNeverFlag = Server.CantEnterPing;
        Server.CantEnterNever = Server.CantEnterPing = false;
        if (Server.HostedGameIndex != -1)
        {
            SHostedGame HostedGame = m_HostedGame[Server.HostedGameIndex];

            if (HostedGame.m_AppInfo.m_Full)
                Server.CantEnterPing = true;

            if (HostedGame.m_Ping > Server.MaxPing)
                Server.CantEnterPing = true;

            // Another build can never be entered, while a full host or one above the server's max
            // ping just can't be entered now.
            if (HostedGame.m_AppInfo.m_GameBuild != CGameSys.m_GameBuild)
            {
                Server.CantEnterNever = Server.CantEnterPing = true;
            }
        }
        else
            Server.CantEnterPing = true;
        // Trial players can't enter servers whose trial field is 2.
        if (CGameSys.m_Trial && Server.GameInfo.Get(CGameInfoSys.EValue.e_Trial) == 2)
        {
            Server.CantEnterNever = Server.CantEnterPing = true;
        }
        // Example: previously blocked (1) and now enterable (0) adds one visible server; the
        // reverse removes one.
        m_NbVisibleServer += CToo.Index(PrevCantEnterNeverFlag) - CToo.Index(Server.CantEnterPing);
        if (m_HideServer && m_pNbServerCfg != null)
            m_pNbServerCfg.SetValue(m_NbVisibleServer);
    }

    /// <summary>
    /// Writes details of the server at display index Num into an ini section: score and opponent
    /// for running games, app data and ping for answered hosts, and defaults otherwise.
    /// </summary>
    public static void GetServerInfo(int Num, string Section, bool Hide)
    {
        if (Num == -1)
            return;

        Num = HostToServer(Num, Hide);
        CServerList pServer = m_ServerList[Num];
        CTooIni.CSection pDest = CToo.m_Ini.FindSection(Section);
        // SvMaxPing -1 marks a running game.
        if (pServer.IsRunning())
        {
            pDest.SetValue("SvMaxPing", -1);
            pDest.SetValue("SvScore", pServer.Score);
            pDest.SetValue("SvOpponentElo", pServer.OpponentElo);
        }
        else
        {
            if (pServer.HostedGameIndex != -1)
            {
                SHostedGame HostedGame = m_HostedGame[pServer.HostedGameIndex];
                SHostAppDataSys HostAppData = HostedGame.m_AppInfo;
                pDest.SetValue("SvGameBuild", HostAppData.m_GameBuild);
                pDest.SetValue("SvFull", HostAppData.m_Full);
                pDest.SetValue("SvMod", HostAppData.m_ModName);
                pDest.SetValue("SvPing", Mathf.Max(HostedGame.m_Ping, 0));
            }
            else
            {
                pDest.SetValue("SvGameBuild", (int)CGameSys.m_GameBuild);
                pDest.SetValue("SvFull", 0);
                pDest.SetValue("SvMod", -1);
                pDest.SetValue("SvPing", -1);
            }
            pDest.SetValue("SvName", pServer.Name);
			pDest.SetValue("SvMaxPing", pServer.MaxPing);
		}
        // An empty tag line is stored as "-1", the ini's unset value.
        pDest.SetValue("SvTagLine", pServer.TagLine.Length > 0 ? pServer.TagLine : "-1");
    }

    /// <summary>
    /// Cfg param 0 is the hosted game index and param 1 the target section. GameBuild -1 tells the
    /// menu there is no valid host info.
    /// </summary>
    public static void GetHostInfo(CMenuItem.SAction Action)
    {
        int Num = Action.pCfg.GetInt(0);
        string pTarget = Action.pCfg.GetString(1);
        // An index outside the list or a host without app data gives -1.
        if (Num < 0 || Num >= m_NbHostedGame || !m_HostedGame[Num].m_AppInfo.IsSet())
        {
            CToo.m_Ini.SetValue(pTarget, "GameBuild", -1);
        }
        else
        {
            SHostAppDataSys HostAppData = m_HostedGame[Num].m_AppInfo;
            CToo.m_Ini.SetValue(pTarget, "SessionName", m_HostedGame[Num].m_SessionName);
            CToo.m_Ini.SetValue(pTarget, "GameBuild", (ulong) HostAppData.m_GameBuild);
            CToo.m_Ini.SetValue(pTarget, "Full", HostAppData.m_Full);
        }
    }


	public delegate void d_OnSessionJoined(bool Success, object PeerObj, object UserObj = null);
    /// <summary>
    /// Connects to hosted game Num in a coroutine, replacing any connection attempt in progress. It
    /// does nothing when no host is known.
    /// </summary>
    public static void ConnectToSession(int Num, d_OnSessionJoined OnSessionJoined = null, object OnConnectionUserData = null)
    {
        if (m_NbHostedGame > 0)
        {
            if (m_JoiningSession != null)
            {
                CToo.StopCoroutine(m_JoiningSession);
            }
            m_JoiningSession = CToo.StartCoroutine(ConnectToSessionSub(Num, OnSessionJoined, OnConnectionUserData));
        }
    }

    /// <summary>
    /// Clamps Num, sets e_Connecting, waits one frame, then resets stats, binds the socket and
    /// polls the connection every frame until it connects or drops, then reports through
    /// OnSessionJoined.
    /// </summary>
    public static IEnumerator ConnectToSessionSub(int Num, d_OnSessionJoined OnSessionJoined, object OnConnectionUserData)
    {
        m_Hosting = false;
        // An out-of-range Num picks the nearest host, for example -1 picks host 0.
        Num = Mathf.Clamp(Num, 0, m_NbHostedGame - 1);
        string pHostAddress = m_HostedGame[Num].m_Address;
        CToo.m_Ini.SetValue("NW_Intern", "Other", "...");
        m_Status = EStatus.e_Connecting;
        yield return null;
        ResetStat();
        StartSocket();

        // A null result only logs a warning, and no callback is made.
        object PeerObj = ConnectTo(pHostAddress);

        if (PeerObj != null)
        {
            Debug.LogFormat("\tTrying to connect to host '{0}'\n", m_HostedGame[Num].m_SessionName);
            // Success stays -1 while the connection is pending. 0 means dropped (status back to
            // e_InitDone) and 1 connected.
            while (true)
            {
                int Success = -1;
                switch (CheckConnection(PeerObj))
                {
                    case CNetworkRoot.EConnection.e_Disconnected:
                        Debug.LogFormat("Error: connection to host '{0}' failed\n", m_HostedGame[Num].m_SessionName);
                        m_Status = EStatus.e_InitDone;
                        Success = 0;
                        break;

                    case CNetworkRoot.EConnection.e_Connected:
                        m_Status = EStatus.e_Connected;
                        Success = 1;
                        break;
                }

                if (Success >= 0)
                {
                    if (OnSessionJoined != null)
                    {
                        OnSessionJoined(Success > 0, PeerObj, OnConnectionUserData);
                    }
                    break;
                }
                yield return null;
            }
        }
        else
        {
            Debug.LogWarningFormat("\tAlreadying trying to connect to host '{0}'\n", m_HostedGame[Num].m_SessionName);
        }

        m_JoiningSession = null;
    }


    /// <summary>
    /// Clears ping state: -1 fills the history as "no sample", and the byte baseline is retaken on
    /// the next GetPings.
    /// </summary>
    public static void ResetStat()
    {
        m_Pinging = false;
        int Value = m_AutoLag = m_PingAvr = m_Ping = 0;
        // Value is reused as the fill value, -1.
        CArray.Fill(m_AllPings, Value = -1);
        m_NbLostPacketOnConnect = -1;
    }

    /// <summary>
    /// Closes the chat log and network session, then, for a host, reports the new state to the
    /// global server. m_Hosting is cleared only after that call, because GlobalServerContact
    /// contacts the server only while it is set.
    /// </summary>
    public static void CloseSession()
    {
        CloseChatLog();
        CloseRouterPort();
        CNetworkBase.CloseSession();
        CNetworkRoot.m_NbPeer = 0;
        m_Status = EStatus.e_InitDone;
        // The status is already e_InitDone, so the contact sends state -1.
        if (m_Hosting)
        {
			GlobalServerContact(true);
            m_Hosting = false;
        }
    }

    /// <summary>
    /// Ignored before a session exists or when already lost. A host losing its peer before play
    /// goes back to e_HostWaiting and re-advertises. Otherwise the session is marked lost.
    /// </summary>
    public static void ConnectionLost()
    {
        if (m_Status <= EStatus.e_InitDone || m_Status == EStatus.e_ConnectionLost)
            return;

        m_Chat[0] = string.Empty;
        // Hosts still in a game (e_Playing) fall to e_ConnectionLost like clients.
        if (m_Status <= EStatus.e_Connected && m_Hosting)
        {
            m_Status = EStatus.e_HostWaiting;
            m_OpponentId = 0;
			GlobalServerContact(true);
        }
        else
        {
            m_Status = EStatus.e_ConnectionLost;
        }
        CloseChatLog();

    }

    /// <summary>
    /// Refreshes the web session at most every 240 s unless forced. Inactive calls close it and
    /// skip the throttle.
    /// </summary>
    public static void KeepWebSessionAlive(bool Active = true, bool Force = false)
    {
        if (m_SessionId == 0 || Active && !Force && CToo.m_SystemTime < m_LastContactTime + (int) EId.es_KeepAliveRun)
            return;
        CToo.StartCoroutine(KeepWebSessionAliveSub(Active, Force));
    }

    private static IEnumerator KeepWebSessionAliveSub(bool Active = true, bool Force = false)
    {
        m_LastContactTime = CToo.m_SystemTime;
        CAssert.Check(m_pKeepSessionAliveUrl != null);

		// cs is 1 when closing and 0 when refreshing. Ids are hex.
		string Url = string.Format("{0}?sid={1:X}&kc={2}&emc={3:X}&cs={4:D}", m_pKeepSessionAliveUrl, m_SessionId, m_KeyCode, m_EmailCode, CToo.Index(!Active));

		UnityWebRequest Www = UnityWebRequest.Get(Url);
		yield return CInternet.SendRequest(Www);

		string pData = Www.downloadHandler.text;
        if (CInternet.GotError(Www) || string.IsNullOrEmpty(pData))
            yield break;

        if (pData.IndexOf("\nMG-on") >= 0)
        {
			int Offset = 0;
            string LineAsToken = CToo.GetString(pData, ref Offset);
			ParseSessionId(LineAsToken, Active);

			if (CToo.m_Ini != null)
            {
                // A forced close doesn't store the session id returned.
                if (Active || !Force)
                    CToo.m_Ini.SetValue("NW_Intern", "SessionId", m_SessionId);
            }
        }
    }

    /// <summary>
    /// Also refreshes the waited time display while hosting.
    /// </summary>
    public static EStatus GetSessionStatus()
    {
        if (m_Hosting)
        {
            CToo.m_Ini.SetValue("NW_Intern", "WaitedTime", SecondToTime((int) (CToo.m_SystemTime - m_HostTime)));
        }
        return m_Status;
    }

    public static void GiveReputation(CCfg pResult, int Reputation, int MatchTime = -1, bool Lost = false)
    {
        CToo.StartCoroutine(GiveReputationSub(pResult, Reputation, MatchTime, Lost));
    }

    /// <summary>
    /// Sends reputation for the last opponent through the keep-alive URL and stores the refreshed
    /// session id. pResult is true when the marker line came back.
    /// </summary>
    public static IEnumerator GiveReputationSub(CCfg pResult, int Reputation, int MatchTime, bool Lost)
    {
        m_LastContactTime = CToo.m_SystemTime;
		// + binds before ^: reputation in bits 0–1 and match time in 30 s units (max 63) in bits
		// 2–7, then XORed with 199. Rep 2 after 300 s gives (2 + 40) ^ 199 = 237. The default -1
		// time gives 0 units.
		ushort Reput = (ushort) ((Reputation & 3) + (Mathf.Min(MatchTime / 30, 63) << 2) ^ 199);
		// The opponent id is XORed with a fixed constant before sending.
		string Url = string.Format("{0}?sid={1:X}&kc={2}&emc={3:X}&cs={4:D}&p={5:X}&o={6:X}&l={7:D}",
            m_pKeepSessionAliveUrl, m_SessionId, m_KeyCode, m_EmailCode, 0, Reput, m_OpponentId ^ 324508639, CToo.Index(Lost));

		yield return CInternet.LoadUrlAsync(Url, OnUrlLoaded);

		string pData = CToo.GetText(m_Www);
        if (CInternet.GotError(m_Www) || string.IsNullOrEmpty(pData) || !pData.Contains("\nMG-on"))
        {
            pResult.SetValue(false);
        }
        else
        {
            pResult.SetValue(true);
            ParseSessionId(pData);
        }
    }

    /// <summary>
    /// Non-numbers presumably parse to 0. An active session never stores 0, which would mean no
    /// session, so it becomes -1. An inactive 0 ends the session.
    /// </summary>
    public static void ParseSessionId(string Str, bool Active = true)
    {
        m_SessionId = CToo.ParseInt(Str);
        if (m_SessionId == 0 && Active)
            m_SessionId = -1;
    }

    //-----------------------------

    public static bool AddPresetChat(int Num, bool Other = false)
    {
        // Num -1 toggles chat blocking, tells the peer and shows preset 40 or 41. Any other Num
        // shows preset Num and sends it unless it came from the other side. Returns false if the
        // preset text is missing.
        bool Blocking = false;
        if (Num == -1)
        {
            BlockChat(!m_ChatBlocked);
            m_Sending.Start(CNetworkSys.EId.e_Id_Chat);
            m_Sending.AddByte((byte) CNetworkSys.EId.e_Id_ChatBlockUnBlock);
            m_Sending.AddBool(m_ChatBlocked);
            m_Sending.Send(ESendMethod.e_Guaranteed);
            Num = 40 + CToo.Index(m_ChatBlocked);
            Blocking = true;
        }
        // Preset Num uses entry Num + 1 in two digits: 40 gives "PresetChat41".
        string EntryName = "PresetChat" + (Num + 1).ToString("D2");
        string pText = CMenuManagerSys.GetTextDirect(EntryName);
        if (pText != null)
        {
            AddChatLine(pText, CToo.Index(Other), true, false, true);
            // Block notices aren't re-sent, since the block message went already.
            if (!Other && !Blocking)
            {
                m_Sending.Start(CNetworkSys.EId.e_Id_Chat);
                m_Sending.AddByte((byte) CNetworkSys.EId.e_Id_ChatPreset);
                m_Sending.AddByte((byte) Num);
                m_Sending.Send(ESendMethod.e_Guaranteed);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds a line at the top of the history, optionally logs it, and sends it. Text null takes the
    /// typed line. Other: 0 is local, above 0 remote with a sound, below 0 a system line without
    /// prefix or file log.
    /// </summary>
    public static void AddChatLine(string Text = null, int Other = 0, bool TimeStamp = true, bool Send = true, bool PresetChat = false)
    {
        // With no text, the typed line becomes the text and is cleared at the end.
        bool ToErase				= Text	== null;
        if (m_MaxChatLine <= 0)      // Display by program on current menu
            return;
        m_ChatUpdated				= true;

		if (ToErase)
			Text				= m_Chat[0];

        // Capped to es_MaxChatLine - 1 lines, 15.
        m_MaxChatLine				= Mathf.Min(m_MaxChatLine, (int) EMisc.es_MaxChatLine - 1);
        Array.Copy(m_Chat, 1, m_Chat, 2, m_MaxChatLine-1);
        Array.Copy(m_ChatTime, 1, m_ChatTime, 2, m_MaxChatLine - 1);
        Array.Copy(m_ChatPeerLocal, 1, m_ChatPeerLocal, 2, m_MaxChatLine-1);
        // System lines get time 0.
        m_ChatTime[1] = Other >= 0 ? CToo.m_Time : 0;
        // Publishes the times of the three newest lines under ini names looked up through menu
        // text keys Chat01t–Chat03t.
        for (int i=0; i<3; ++i)
        {
            string EntryName = "Chat0" + (i+1) + "t";
            CToo.m_Ini.SetValue("NW_Intern", CMenuManagerSys.GetIniText(EntryName), m_ChatTime[i+1]);
        }
		
		System.DateTime Now			= System.DateTime.Now;
        m_Chat[1]					= string.Empty;
        if (TimeStamp)
            m_Chat[1]				+= string.Format("[{0:D2}:{1:D2}:{2:D2}] ", Now.Hour, Now.Minute, Now.Second);
        m_ChatPeerLocal[1]			= false;
        // Only local lines are flagged as local. Remote lines play the menu sound.
        if (Other == 0)
        {
            m_ChatPeerLocal[1]		= true;
        }
        else if (Other > 0)
        {
            CGameSys.PlaySound(ESound.e_Sound_MenuIn);
        }

        if (Other >= 0)
            m_Chat[1]				+= "> ";

        string pIp					= GetOtherIp();

        // Non-preset lines are also posted to the chat log URL with user code, time, text, the
        // other IP and the sender type.
        if (m_pChatLogUrl != null && !PresetChat)
        {
			SUrlParam[] Param =
			{
				new SUrlParam { Code = "c", String = CGameSys.m_UserCode, Mode = EUrlParam.e_UP_Str },
				new SUrlParam { Code = "t", Value = (int) CToo.m_Time, Mode = EUrlParam.e_UP_Hex },
				new SUrlParam { Code = "l", String = Text, Mode = EUrlParam.e_UP_Str },
				new SUrlParam { Code = "o", String = pIp, Mode = EUrlParam.e_UP_Str },
				new SUrlParam { Code = "r", Value = Other, Mode = EUrlParam.e_UP_Dec }
			};

			CInternet.LoadUrlAsync(m_pChatLogUrl, null, Param);
        }

        // File logging is on by default. One file per day in the profile's ChatLog folder is
        // opened once per session, appended to or created, and a header with the session name is
        // written.
        if (Other >= 0 && CToo.m_Ini.GetBool("Network", "LogChat", true))
        {
			string pFinalPath;
			string pFinalName = string.Empty;
            if (m_ChatLogFp == null)
            {
                pFinalName			= string.Format("{0:D}-{1:D2}-{2:D2}.txt", Now.Year, Now.Month, Now.Day);
                pFinalPath = CGameSys.AddPathToProfile(pFinalName, "ChatLog");
                m_ChatLogFp = CTooFile.OpenText(pFinalPath, System.IO.FileAccess.Write);
				if (m_ChatLogFp == null)
				{
					m_ChatLogFp = CTooFile.CreateText(pFinalPath);
				}
				else
				{
					m_ChatLogFp.Seek(0, System.IO.SeekOrigin.End);
				}
                if (m_ChatLogFp != null)
                {
                    pFinalName = string.Format("=======================================\r\n=== {0} ===\r\n", m_SessionName);
                    m_ChatLogFp.WriteString(pFinalName);
                }
                else
                {
                    Debug.LogFormat("Warning: couldn't create/open Chat Log '{0}'!\n", pFinalPath);
                }
            }

			if (m_ChatLogFp != null)
			{
				// Remote lines are marked "<<" and local lines ">>>>".
				pFinalName				= string.Format("[{0:D2}:{1:D2}:{2:D2}] {3} ", Now.Hour, Now.Minute, Now.Second, Other != 0 ? "<<" : ">>>>");
                m_ChatLogFp.WriteString(pFinalName + Text + "\r\n");
			}
		}

        m_Chat[1]					+= Text;
		// Unsent lines, which include remote and preset ones, clear the other side's typing slot,
		// index es_MaxChatLine.
		if (Send)
		{
			m_Sending.Start(CNetworkSys.EId.e_Id_Chat);
			m_Sending.AddByte((byte)CNetworkSys.EId.e_Id_ChatNormal);
			m_Sending.AddString(Text);
			m_Sending.Send(ESendMethod.e_Guaranteed);
		}
		else
		{
			m_Chat[16] = string.Empty;
		}

		if (ToErase)
            m_Chat[0]				= string.Empty;
    }

    /// <summary>
    /// Starts editing with the current typed line. It needs the chat input item found and checked
    /// by ChatInput.
    /// </summary>
    public static void StartTextInput()
    {
        if (m_InputItemOk)
        {
            m_ItemChatInput.m_pAction[0].pCfg.SetString(m_Chat[0]);
            CMenuManagerSys.TextInput(m_ItemChatInput, m_ItemChatInput.m_pAction[0]);
            CMenuManagerSys.m_ManualTextInputStop = true;
        }
    }

    private static CMenuItem m_ItemChatInput;
    /// <summary>
    /// Called per frame. When the active state changes it finds the HudChat typing item once and
    /// starts or stops text input. While active it submits finished lines and sends a typing notice
    /// whenever the line length changes.
    /// </summary>
    public static void ChatInput(bool Active)
    {
        // XOR gives true only on a change of state, so the setup runs once per switch.
        if (Active ^ m_PrevChatInputting)
        {
            if (Active)
            {
                if (m_ItemChatInput == null)
                {
                    CMenu Menu = CMenuManagerSys.GetMenu("HudChat");
                    if (Menu != null)
                    {
                        m_ItemChatInput = Menu.GetItem("ChatTyping");
                        if (m_ItemChatInput == null)
                        {
                            Debug.LogWarningFormat("Warning: Can't find item 'ChatTyping' in menu 'HudChat'\n");
                        }
                        else if (m_ItemChatInput.m_NbAction == 0 || m_ItemChatInput.m_pAction[0].Action != CMenuItem.EAction.e_EditCfg)
                        {
                            Debug.LogWarningFormat("Warning: 1st action of Item 'ChatTyping' in Menu 'HudChat' isn't EditCfg\n");
                        }
                        else
                        {
                            m_InputItemOk = true;
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("Warning: Can't find menu 'HudChat'\n");
                    }
                    m_Chat[0] = string.Empty;
                }
                StartTextInput();
            }
            else
            {
                CMenuManagerSys.StopTextInput();
            }
            m_PrevChatInputting = Active;
        }
        if (!Active)
            return;

        m_Chat[0] = CMenuManagerSys.m_EditText;
        // A finished edit or a trailing newline submits a non-empty line and restarts input with
        // an empty line.
        if (CMenuManagerSys.m_TextInputDone || CToo.GetChar(m_Chat[0], m_Chat[0].Length - 1) == '\n')
        {
            if (m_Chat[0].Length > 0)
            {
                AddChatLine();
            }
            m_Chat[0] = string.Empty;
            CMenuManagerSys.StopTextInput();
            StartTextInput();
        }
        // Typing notices go out only when the base layer has a server object, and only on a length
        // change.
        if (CNetworkBase.m_NetServer != null)
	    {
			if (m_ChatLineLength != m_Chat[0].Length)
			{
				m_Sending.Start(EId.e_Id_Chat);
				m_Sending.AddByte((byte) EId.e_Id_ChatTyping);
				m_Sending.AddString(m_Chat[0]);
				m_Sending.Send(ESendMethod.e_Guaranteed);
			}
            m_ChatTyping.SetValue(m_Chat[0]);
		}
        // Remembered for the next frame's length comparison.
        m_ChatLineLength = m_Chat[0].Length;
    }

    /// <summary>
    /// Writes a blank line before closing, so sessions in the same daily file stay apart. The next
    /// chat line opens a new header.
    /// </summary>
    private static void CloseChatLog()
    {
        if (m_ChatLogFp != null)
        {
            m_ChatLogFp.WriteString("\r\n");
            CTooFile.Close(ref m_ChatLogFp);
        }
    }



    /// <summary>
    /// Stores the flag and mirrors it to the ini for menus. The flags of both sides are kept apart.
    /// </summary>
    public static void BlockChat(bool Block)
    {
        m_ChatBlocked				= Block;
        CToo.m_Ini.SetValue("NW_Intern", "ChatBlocked", m_ChatBlocked);
    }

    /// <summary>
    /// Records whether the peer blocked this player's chat, mirrored to the ini.
    /// </summary>
    public static void OtherBlockChat(bool Block)
    {
        m_OtherBlockMyChat			= Block;
        CToo.m_Ini.SetValue("NW_Intern", "OtherBlockedChat", m_OtherBlockMyChat);
    }

    //-----------------------------

    public override void PeerConnected(string Address, object NetObj)
    {
        // The first peer resets ping stats. The peer takes the first free slot, and a host
        // reaching e_Connected reports it to the global server. A full slot table only logs an
        // error.
        if (CNetworkRoot.m_NbPeer == 0)
            ResetStat();
        for (int i = 0; i < m_Peer.Length; ++i)
        {
            SPeer Peer = m_Peer[i];
            if (!Peer.IsUsed())
            {
                Peer.m_Address = Address;
                Peer.m_NetObj = NetObj;
                ++CNetworkRoot.m_NbPeer;
                if (m_Hosting && m_Status < EStatus.e_Connected)
                {
                    m_Status = EStatus.e_Connected;
                    GlobalServerContact(true);
                }
                return;
            }
        }
        Debug.LogError("Bugged: Peer's list is already Full ?!?\n");
    }

    /// <summary>
    /// Finds the peer by its network object, frees its slot and calls ConnectionLost when the last
    /// peer is gone. Unknown objects only log an error.
    /// </summary>
    public override void PeerDisconnected(string Address, object NetObj)
    {
        for (int i = 0; i < m_Peer.Length; ++i)
        {
            SPeer Peer = m_Peer[i];
            if (Peer.m_NetObj == NetObj)
            {
                Peer.m_Address = null;
                Peer.m_NetObj = null;
                --CNetworkRoot.m_NbPeer;
                if (CNetworkRoot.m_NbPeer < 0)
                {
                    Debug.LogErrorFormat("Bugged: m_NbPeer < 0 !!\n");
                }
                if (CNetworkRoot.m_NbPeer == 0)
                    ConnectionLost();
                return;
            }
        }
        Debug.LogErrorFormat("Bugged: unknown Peer just disconnected ?!? ({0})\n", Address);
    }

	//-----------------------------

	public override void MessageDelivered(object Peer, object userData)
	{
		// Queues a copy of the tracking record stamped with delivery time and peer for
		// ProcessTrackingMessageOnMainThread. userData must be a CMessageTracking.
		CMessageTracking TrackingData = userData as CMessageTracking;

		lock (m_TrackingMessages)
		{
			CMessageTracking Data = new CMessageTracking(TrackingData);
			Data.m_ReceiveTimeMs = CToo.GetMilliseconds();
			Data.m_Peer = Peer;
			m_TrackingMessages.Add(Data);
		}
	}

	/// <summary>
	/// Shared comparer for descending ping sorts in Pinging.
	/// </summary>
	private static CPingComparer m_PingComparer = new CPingComparer();
	/// <summary>
	/// Delivery confirmations queued from MessageDelivered and drained by Process under this same
	/// lock.
	/// </summary>
	private static CChainList m_TrackingMessages = new CChainList();
}
