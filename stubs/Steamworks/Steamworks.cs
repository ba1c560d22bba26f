// Stand-in for the Steamworks.NET wrapper of the Steam client: the API members the game calls.
// SteamAPI.Init succeeds. User stats and achievements are kept in memory and written to
// <persistentDataPath>/Steam/stats.ini on StoreStats (read back by Init). The app's achievement
// schema (the partner site's part) is <persistentDataPath>/Steam/Schema.ini: a section per achievement
// with name=, desc= and, for one set by a stat, stat= and unlock= (the value that sets it on
// StoreStats). Workshop items are the
// folders <persistentDataPath>/Workshop/<id>; an optional Item.ini in one gives Title=,
// Description= and key-value tags (any other Key=Value line). Callbacks and call results are
// delivered by RunCallbacks. Licence and ownership calls answer "no licence".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint Value) { m_AppId = Value; }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t AppId) { m_GameID = AppId.m_AppId & 0xFFFFFFu; }
        public static explicit operator ulong(CGameID Id) { return Id.m_GameID; }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong Value) { m_SteamID = Value; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;
        public HAuthTicket(uint Value) { m_HAuthTicket = Value; }
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong Value) { m_PublishedFileId = Value; }
        public static bool operator ==(PublishedFileId_t A, PublishedFileId_t B) { return A.m_PublishedFileId == B.m_PublishedFileId; }
        public static bool operator !=(PublishedFileId_t A, PublishedFileId_t B) { return A.m_PublishedFileId != B.m_PublishedFileId; }
        public override bool Equals(object Other) { return Other is PublishedFileId_t && ((PublishedFileId_t) Other).m_PublishedFileId == m_PublishedFileId; }
        public override int GetHashCode() { return m_PublishedFileId.GetHashCode(); }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public struct UGCQueryHandle_t
    {
        public ulong m_UGCQueryHandle;
        public UGCQueryHandle_t(ulong Value) { m_UGCQueryHandle = Value; }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong Value) { m_SteamAPICall = Value; }
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultInvalidParam = 8,
    }

    [Flags]
    public enum EItemState
    {
        k_EItemStateNone = 0,
        k_EItemStateSubscribed = 1,
        k_EItemStateInstalled = 4,
        k_EItemStateNeedsUpdate = 8,
        k_EItemStateDownloading = 16,
    }

    public enum EAuthSessionResponse
    {
        k_EAuthSessionResponseOK = 0,
        k_EAuthSessionResponseAuthTicketInvalid = 7,
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK = 0,
        k_EBeginAuthSessionResultInvalidTicket = 1,
        k_EBeginAuthSessionResultDuplicateRequest = 2,
    }

    public enum EUserHasLicenseForAppResult
    {
        k_EUserHasLicenseResultDoesNotHaveLicense = 1,
    }

    public struct GameOverlayActivated_t { public byte m_bActive; }

    public struct ValidateAuthTicketResponse_t
    {
        public CSteamID m_SteamID;
        public EAuthSessionResponse m_eAuthSessionResponse;
        public CSteamID m_OwnerSteamID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
        public uint m_unTotalMatchingResults;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public string m_rgchTitle;
        public string m_rgchDescription;
    }

    /// <summary>A handler for the callbacks of type T, registered until SteamAPI.Shutdown.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T Param);

        static readonly List<Callback<T>> m_Registered = new List<Callback<T>>();
        DispatchDelegate m_Func;

        static Callback() { SteamAPI.m_Unregister.Add(() => m_Registered.Clear()); }

        public static Callback<T> Create(DispatchDelegate Func) { return new Callback<T>(Func); }

        public Callback(DispatchDelegate Func)
        {
            m_Func = Func;
            m_Registered.Add(this);
        }

        internal static void Dispatch(T Param)
        {
            foreach (Callback<T> C in m_Registered.ToArray())
                C.m_Func(Param);
        }
    }

    /// <summary>The handler of one pending API call's result.</summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T Param, bool bIOFailure);

        APIDispatchDelegate m_Func;
        ulong m_Call;

        public static CallResult<T> Create(APIDispatchDelegate Func = null) { return new CallResult<T>(Func); }
        public CallResult(APIDispatchDelegate Func = null) { m_Func = Func; }

        /// <summary>Waits for the call's result; a new Set replaces the call waited for.</summary>
        public void Set(SteamAPICall_t Call, APIDispatchDelegate Func = null)
        {
            if (Func != null)
                m_Func = Func;
            m_Call = Call.m_SteamAPICall;
            ulong Waited = m_Call;
            SteamAPI.m_Waiting.Add(() =>
            {
                if (m_Call != Waited)
                    return true;
                object Result;
                if (!SteamAPI.TakeCallResult(Waited, out Result))
                    return false;
                m_Call = 0;
                if (m_Func != null)
                    m_Func((T) Result, false);
                return true;
            });
        }
    }

    public static class SteamAPI
    {
        internal static bool m_Initialized;
        internal static readonly Queue<Action> m_Queue = new Queue<Action>();
        internal static readonly List<Func<bool>> m_Waiting = new List<Func<bool>>();
        internal static readonly List<Action> m_Unregister = new List<Action>();
        static readonly Dictionary<ulong, object> m_CallResults = new Dictionary<ulong, object>();
        static ulong m_LastCall;

        public static bool Init()
        {
            m_Initialized = true;
            SteamUserStats.Load();
            return true;
        }

        public static bool RestartAppIfNecessary(AppId_t AppId) { return false; }

        /// <summary>Delivers the callbacks queued so far, then the call results that are ready.</summary>
        public static void RunCallbacks()
        {
            for (int Nb = m_Queue.Count; Nb > 0; --Nb)
                m_Queue.Dequeue()();
            foreach (Func<bool> Deliver in m_Waiting.ToArray())
                if (Deliver())
                    m_Waiting.Remove(Deliver);
        }

        public static void Shutdown()
        {
            m_Initialized = false;
            m_Queue.Clear();
            m_Waiting.Clear();
            m_CallResults.Clear();
            foreach (Action Unregister in m_Unregister)
                Unregister();
            SteamUserStats.Clear();
        }

        /// <summary>Host and tests: queues a callback for the next RunCallbacks (e.g. GameOverlayActivated_t).</summary>
        public static void PostCallback<T>(T Param)
        {
            m_Queue.Enqueue(() => Callback<T>.Dispatch(Param));
        }

        internal static SteamAPICall_t NewCall(object Result)
        {
            m_CallResults[++m_LastCall] = Result;
            return new SteamAPICall_t(m_LastCall);
        }

        internal static bool TakeCallResult(ulong Call, out object Result)
        {
            if (!m_CallResults.TryGetValue(Call, out Result))
                return false;
            m_CallResults.Remove(Call);
            return true;
        }

        internal static string UserFolder(string Sub)
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, Sub);
        }

        /// <summary>Key=Value lines grouped under [Section] headers; '#' and ';' start comments.</summary>
        internal static Dictionary<string, Dictionary<string, string>> ReadIni(string FileName)
        {
            var Ini = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(FileName))
                return Ini;
            var Section = new Dictionary<string, string>();
            Ini[""] = Section;
            foreach (string RawLine in File.ReadAllLines(FileName))
            {
                string Line = RawLine.Trim();
                if (Line.Length == 0 || Line[0] == '#' || Line[0] == ';')
                    continue;
                if (Line[0] == '[' && Line.EndsWith("]"))
                {
                    string Name = Line.Substring(1, Line.Length - 2).Trim();
                    if (!Ini.TryGetValue(Name, out Section))
                        Ini[Name] = Section = new Dictionary<string, string>();
                    continue;
                }
                int Eq = Line.IndexOf('=');
                if (Eq > 0)
                    Section[Line.Substring(0, Eq).Trim()] = Line.Substring(Eq + 1).Trim();
            }
            return Ini;
        }
    }

    public static class SteamUtils
    {
        /// <summary>The app id Steam reads from the SteamAppId environment variable (set by the game before Init).</summary>
        public static AppId_t GetAppID()
        {
            uint Id;
            uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out Id);
            return new AppId_t(Id);
        }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() { return "english"; }
    }

    public static class SteamUser
    {
        // The one local user of this stand-in: the first id of the individual-account range.
        static readonly CSteamID m_User = new CSteamID(76561197960265729UL);
        static readonly Dictionary<uint, byte[]> m_Tickets = new Dictionary<uint, byte[]>();
        static readonly HashSet<ulong> m_Sessions = new HashSet<ulong>();
        static uint m_LastTicket;

        public static CSteamID GetSteamID() { return m_User; }

        /// <summary>Writes a ticket (the user id and the ticket number) into Ticket.</summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] Ticket, int MaxTicket, out uint TicketLength)
        {
            TicketLength = 0;
            if (Ticket == null || MaxTicket < 12)
                return new HAuthTicket(0);
            ++m_LastTicket;
            BitConverter.GetBytes(m_User.m_SteamID).CopyTo(Ticket, 0);
            BitConverter.GetBytes(m_LastTicket).CopyTo(Ticket, 8);
            TicketLength = 12;
            byte[] Kept = new byte[12];
            Array.Copy(Ticket, Kept, 12);
            m_Tickets[m_LastTicket] = Kept;
            return new HAuthTicket(m_LastTicket);
        }

        /// <summary>Checks the ticket at once; the validation callback follows on RunCallbacks.</summary>
        public static EBeginAuthSessionResult BeginAuthSession(byte[] Ticket, int TicketLength, CSteamID SteamId)
        {
            if (Ticket == null || TicketLength < 12 || BitConverter.ToUInt64(Ticket, 0) != SteamId.m_SteamID)
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            if (m_Sessions.Contains(SteamId.m_SteamID))
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
            m_Sessions.Add(SteamId.m_SteamID);
            uint Number = BitConverter.ToUInt32(Ticket, 8);
            var Response = new ValidateAuthTicketResponse_t { m_SteamID = SteamId, m_OwnerSteamID = SteamId };
            SteamAPI.m_Queue.Enqueue(() =>
            {
                // A ticket cancelled before the check comes back invalid.
                Response.m_eAuthSessionResponse = m_Tickets.ContainsKey(Number) ? EAuthSessionResponse.k_EAuthSessionResponseOK : EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid;
                Callback<ValidateAuthTicketResponse_t>.Dispatch(Response);
            });
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
        }

        public static void EndAuthSession(CSteamID SteamId) { m_Sessions.Remove(SteamId.m_SteamID); }

        public static void CancelAuthTicket(HAuthTicket Ticket) { m_Tickets.Remove(Ticket.m_HAuthTicket); }

        /// <summary>Nothing grants a licence here.</summary>
        public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID SteamId, AppId_t AppId)
        {
            return EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense;
        }
    }

    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> m_Int = new Dictionary<string, int>();
        static readonly Dictionary<string, float> m_Float = new Dictionary<string, float>();
        static readonly Dictionary<string, double[]> m_AvgRate = new Dictionary<string, double[]>();   // count, session length
        static readonly Dictionary<string, bool> m_Achievement = new Dictionary<string, bool>();
        static readonly HashSet<string> m_Unlocked = new HashSet<string>();   // since the last store

        static string FileName { get { return Path.Combine(SteamAPI.UserFolder("Steam"), "stats.ini"); } }
        static string SchemaName { get { return Path.Combine(SteamAPI.UserFolder("Steam"), "Schema.ini"); } }

        static ulong GameId { get { return (ulong) new CGameID(SteamUtils.GetAppID()); } }

        internal static void Clear()
        {
            m_Int.Clear();
            m_Float.Clear();
            m_AvgRate.Clear();
            m_Achievement.Clear();
            m_Unlocked.Clear();
        }

        internal static void Load()
        {
            Clear();
            var Ini = SteamAPI.ReadIni(FileName);
            Dictionary<string, string> Section;
            var Inv = CultureInfo.InvariantCulture;
            if (Ini.TryGetValue("Int", out Section))
                foreach (var E in Section)
                    m_Int[E.Key] = int.Parse(E.Value, Inv);
            if (Ini.TryGetValue("Float", out Section))
                foreach (var E in Section)
                    m_Float[E.Key] = float.Parse(E.Value, Inv);
            if (Ini.TryGetValue("AvgRate", out Section))
                foreach (var E in Section)
                {
                    string[] Parts = E.Value.Split(';');
                    m_AvgRate[E.Key] = new double[] { double.Parse(Parts[0], Inv), double.Parse(Parts[1], Inv) };
                }
            if (Ini.TryGetValue("Achievements", out Section))
                foreach (var E in Section)
                    m_Achievement[E.Key] = E.Value == "1";
        }

        static void Save()
        {
            var Inv = CultureInfo.InvariantCulture;
            var Text = new StringBuilder();
            Text.Append("[Int]\n");
            foreach (var E in m_Int)
                Text.Append(E.Key).Append('=').Append(E.Value.ToString(Inv)).Append('\n');
            Text.Append("[Float]\n");
            foreach (var E in m_Float)
                Text.Append(E.Key).Append('=').Append(E.Value.ToString("R", Inv)).Append('\n');
            Text.Append("[AvgRate]\n");
            foreach (var E in m_AvgRate)
                Text.Append(E.Key).Append('=').Append(E.Value[0].ToString("R", Inv)).Append(';').Append(E.Value[1].ToString("R", Inv)).Append('\n');
            Text.Append("[Achievements]\n");
            foreach (var E in m_Achievement)
                Text.Append(E.Key).Append('=').Append(E.Value ? "1" : "0").Append('\n');
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllText(FileName, Text.ToString());
        }

        /// <summary>The stats are at hand: UserStatsReceived_t follows on RunCallbacks.</summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.m_Initialized)
                return false;
            var Received = new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() };
            SteamAPI.PostCallback(Received);
            return true;
        }

        /// <summary>Writes the stats file; UserStatsStored_t and, for each achievement unlocked since, UserAchievementStored_t follow.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.m_Initialized)
                return false;
            // Achievements whose stat has reached their unlock value are set, as the client does.
            var Inv = CultureInfo.InvariantCulture;
            foreach (var A in SteamAPI.ReadIni(SchemaName))
            {
                string Stat, Unlock;
                int Int;
                float Float;
                if (!A.Value.TryGetValue("stat", out Stat) || !A.Value.TryGetValue("unlock", out Unlock))
                    continue;
                if (m_Int.TryGetValue(Stat, out Int) ? Int >= float.Parse(Unlock, Inv) : GetStat(Stat, out Float) && Float >= float.Parse(Unlock, Inv))
                    SetAchievement(A.Key);
            }
            Save();
            ulong Game = GameId;
            SteamAPI.PostCallback(new UserStatsStored_t { m_nGameID = Game, m_eResult = EResult.k_EResultOK });
            foreach (string Name in m_Unlocked)
                SteamAPI.PostCallback(new UserAchievementStored_t { m_nGameID = Game, m_rgchAchievementName = Name });
            m_Unlocked.Clear();
            return true;
        }

        public static bool GetStat(string Name, out int Data)
        {
            m_Int.TryGetValue(Name, out Data);
            return SteamAPI.m_Initialized && !m_Float.ContainsKey(Name) && !m_AvgRate.ContainsKey(Name);
        }

        public static bool GetStat(string Name, out float Data)
        {
            double[] Avg;
            if (m_AvgRate.TryGetValue(Name, out Avg))
                Data = Avg[1] > 0 ? (float) (Avg[0] / Avg[1]) : 0;
            else
                m_Float.TryGetValue(Name, out Data);
            return SteamAPI.m_Initialized && !m_Int.ContainsKey(Name);
        }

        public static bool SetStat(string Name, int Data)
        {
            if (!SteamAPI.m_Initialized || m_Float.ContainsKey(Name) || m_AvgRate.ContainsKey(Name))
                return false;
            m_Int[Name] = Data;
            return true;
        }

        public static bool SetStat(string Name, float Data)
        {
            if (!SteamAPI.m_Initialized || m_Int.ContainsKey(Name) || m_AvgRate.ContainsKey(Name))
                return false;
            m_Float[Name] = Data;
            return true;
        }

        /// <summary>Adds a session's count and length; the stat reads as total count / total length.</summary>
        public static bool UpdateAvgRateStat(string Name, float CountThisSession, double SessionLength)
        {
            if (!SteamAPI.m_Initialized || m_Int.ContainsKey(Name) || m_Float.ContainsKey(Name))
                return false;
            double[] Avg;
            if (!m_AvgRate.TryGetValue(Name, out Avg))
                m_AvgRate[Name] = Avg = new double[2];
            Avg[0] += CountThisSession;
            Avg[1] += SessionLength;
            return true;
        }

        public static bool GetAchievement(string Name, out bool Achieved)
        {
            m_Achievement.TryGetValue(Name, out Achieved);
            return SteamAPI.m_Initialized;
        }

        public static bool SetAchievement(string Name)
        {
            if (!SteamAPI.m_Initialized)
                return false;
            bool Was;
            if (!m_Achievement.TryGetValue(Name, out Was) || !Was)
                m_Unlocked.Add(Name);
            m_Achievement[Name] = true;
            return true;
        }

        public static bool ClearAchievement(string Name)
        {
            if (!SteamAPI.m_Initialized)
                return false;
            m_Achievement[Name] = false;
            m_Unlocked.Remove(Name);
            return true;
        }

        /// <summary>The schema's text for Key ("name", "desc"); without one, "name" gives the API name, other keys an empty text.</summary>
        public static string GetAchievementDisplayAttribute(string Name, string Key)
        {
            Dictionary<string, string> A;
            string Text;
            if (SteamAPI.ReadIni(SchemaName).TryGetValue(Name, out A) && A.TryGetValue(Key, out Text))
                return Text;
            return Key == "name" ? Name : string.Empty;
        }
    }

    public static class SteamUGC
    {
        class CQuery
        {
            public PublishedFileId_t[] m_Ids;
            public bool m_KeyValueTags;
        }

        static readonly Dictionary<ulong, CQuery> m_Queries = new Dictionary<ulong, CQuery>();
        static ulong m_LastQuery;

        static string Folder(PublishedFileId_t Id)
        {
            return Path.Combine(SteamAPI.UserFolder("Workshop"), Id.m_PublishedFileId.ToString());
        }

        static List<PublishedFileId_t> Subscribed()
        {
            var Ids = new List<PublishedFileId_t>();
            string Root = SteamAPI.UserFolder("Workshop");
            if (!Directory.Exists(Root))
                return Ids;
            foreach (string Dir in Directory.GetDirectories(Root))
            {
                ulong Id;
                if (ulong.TryParse(Path.GetFileName(Dir), out Id))
                    Ids.Add(new PublishedFileId_t(Id));
            }
            Ids.Sort((A, B) => A.m_PublishedFileId.CompareTo(B.m_PublishedFileId));
            return Ids;
        }

        public static uint GetNumSubscribedItems() { return (uint) Subscribed().Count; }

        public static uint GetSubscribedItems(PublishedFileId_t[] Ids, uint MaxEntries)
        {
            List<PublishedFileId_t> All = Subscribed();
            uint Nb = (uint) Math.Min(Math.Min(All.Count, MaxEntries), Ids.Length);
            for (int i = 0; i < Nb; ++i)
                Ids[i] = All[i];
            return Nb;
        }

        public static uint GetItemState(PublishedFileId_t Id)
        {
            if (!Directory.Exists(Folder(Id)))
                return (uint) EItemState.k_EItemStateNone;
            return (uint) (EItemState.k_EItemStateSubscribed | EItemState.k_EItemStateInstalled);
        }

        public static bool GetItemInstallInfo(PublishedFileId_t Id, out ulong SizeOnDisk, out string Folder, uint FolderSize, out uint TimeStamp)
        {
            SizeOnDisk = 0;
            TimeStamp = 0;
            Folder = SteamUGC.Folder(Id);
            if (!Directory.Exists(Folder))
            {
                Folder = null;
                return false;
            }
            foreach (string File in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
                SizeOnDisk += (ulong) new FileInfo(File).Length;
            TimeStamp = (uint) new DateTimeOffset(Directory.GetLastWriteTimeUtc(Folder)).ToUnixTimeSeconds();
            return true;
        }

        /// <summary>Items are installed folders; none is ever downloading.</summary>
        public static bool GetItemDownloadInfo(PublishedFileId_t Id, out ulong BytesDownloaded, out ulong BytesTotal)
        {
            BytesDownloaded = BytesTotal = 0;
            return false;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] Ids, uint NbIds)
        {
            var Query = new CQuery { m_Ids = new PublishedFileId_t[NbIds] };
            Array.Copy(Ids, Query.m_Ids, NbIds);
            m_Queries[++m_LastQuery] = Query;
            return new UGCQueryHandle_t(m_LastQuery);
        }

        public static bool SetReturnKeyValueTags(UGCQueryHandle_t Handle, bool ReturnKeyValueTags)
        {
            CQuery Query;
            if (!m_Queries.TryGetValue(Handle.m_UGCQueryHandle, out Query))
                return false;
            Query.m_KeyValueTags = ReturnKeyValueTags;
            return true;
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t Handle)
        {
            CQuery Query;
            var Result = new SteamUGCQueryCompleted_t { m_handle = Handle, m_eResult = EResult.k_EResultFail };
            if (m_Queries.TryGetValue(Handle.m_UGCQueryHandle, out Query))
            {
                Result.m_eResult = EResult.k_EResultOK;
                Result.m_unNumResultsReturned = Result.m_unTotalMatchingResults = (uint) Query.m_Ids.Length;
            }
            return SteamAPI.NewCall(Result);
        }

        static Dictionary<string, string> ItemIni(UGCQueryHandle_t Handle, uint Index)
        {
            CQuery Query;
            if (!m_Queries.TryGetValue(Handle.m_UGCQueryHandle, out Query) || Index >= Query.m_Ids.Length)
                return null;
            var Ini = SteamAPI.ReadIni(Path.Combine(Folder(Query.m_Ids[Index]), "Item.ini"));
            Dictionary<string, string> Section;
            return Ini.TryGetValue("", out Section) ? Section : new Dictionary<string, string>();
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t Handle, uint Index, out SteamUGCDetails_t Details)
        {
            Details = new SteamUGCDetails_t();
            var Item = ItemIni(Handle, Index);
            if (Item == null)
                return false;
            Details.m_nPublishedFileId = m_Queries[Handle.m_UGCQueryHandle].m_Ids[Index];
            Details.m_eResult = EResult.k_EResultOK;
            string Text;
            Details.m_rgchTitle = Item.TryGetValue("Title", out Text) ? Text : Details.m_nPublishedFileId.ToString();
            Details.m_rgchDescription = Item.TryGetValue("Description", out Text) ? Text : string.Empty;
            return true;
        }

        static List<KeyValuePair<string, string>> Tags(UGCQueryHandle_t Handle, uint Index)
        {
            var Tags = new List<KeyValuePair<string, string>>();
            var Item = ItemIni(Handle, Index);
            if (Item == null || !m_Queries[Handle.m_UGCQueryHandle].m_KeyValueTags)
                return Tags;
            foreach (var E in Item)
                if (E.Key != "Title" && E.Key != "Description")
                    Tags.Add(E);
            return Tags;
        }

        public static uint GetQueryUGCNumKeyValueTags(UGCQueryHandle_t Handle, uint Index)
        {
            return (uint) Tags(Handle, Index).Count;
        }

        public static bool GetQueryUGCKeyValueTag(UGCQueryHandle_t Handle, uint Index, uint KeyValueTagIndex, out string Key, uint KeySize, out string Value, uint ValueSize)
        {
            Key = Value = string.Empty;
            var All = Tags(Handle, Index);
            if (KeyValueTagIndex >= All.Count)
                return false;
            // Like the client, texts are cut to the buffer sizes (which count the ending zero).
            Key = Cut(All[(int) KeyValueTagIndex].Key, KeySize);
            Value = Cut(All[(int) KeyValueTagIndex].Value, ValueSize);
            return true;
        }

        static string Cut(string Text, uint Size)
        {
            return Size > 0 && Text.Length >= Size ? Text.Substring(0, (int) Size - 1) : Text;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t Handle)
        {
            return m_Queries.Remove(Handle.m_UGCQueryHandle);
        }
    }
}
