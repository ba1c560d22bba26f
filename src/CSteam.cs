/*
 * Handles the Steam overlay, an ownership ticket check and Workshop subscriptions. CSteam
 * registers the overlay and ticket callbacks in OnEnable; the overlay handler pauses and resumes
 * CGameSys. CheckAuth begins a session on the user's own ticket, which FinishAuth ends either at
 * once or when the validation callback arrives. GetWorkshopItemList fills the static
 * m_WorkshopItem array from local install data and sends a details query whose result fills in
 * titles and Type tags. m_WorkshopItemInit goes true once the list is final, and the lookups read
 * that shared array while asking Steam for each item's current state.
 */
using System;
using UnityEngine;
using Steamworks;

public class CWorkshopItem
{
	public enum EBaseType
	{
		e_Unknown,
		e_Mod,
		e_Addon
	};

	public string m_Name;
	public string m_Description;
	public string m_Type;
	public string m_Folder;
	public EBaseType m_BaseType;
	public PublishedFileId_t m_Id;

	/// <summary>
	/// False while downloading or while installed with an update pending; any other state,
	/// including not installed at all, counts as available.
	/// </summary>
	public bool Available()
	{
		uint State = SteamUGC.GetItemState(m_Id);

		if((State & (uint) EItemState.k_EItemStateDownloading) != 0)
			return false;

		if((State & (uint) EItemState.k_EItemStateInstalled) != 0 &&
			(State & (uint) EItemState.k_EItemStateNeedsUpdate) != 0)
			return false;
		
		return true;
	}
	
	public bool Installed()
	{
		uint State = SteamUGC.GetItemState(m_Id);
		return ((State & (uint) EItemState.k_EItemStateInstalled) != 0);
	}
}

public class CSteam : MonoBehaviour
{
	public static bool m_OverlayOn = false;
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
	protected Callback<ValidateAuthTicketResponse_t> m_ValidateAuthTicketResponse;
	public static bool m_TicketValidated = false;
	private static HAuthTicket m_Ticket;

	public static CWorkshopItem[] m_WorkshopItem = null;
	public static bool m_WorkshopItemInit = false;
	static CallResult<SteamUGCQueryCompleted_t> m_SteamUGCQueryCompleted;

	private void OnEnable()
	{
		if(SteamManager.Initialized)
		{
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
			m_ValidateAuthTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create(OnValidateAuthTicketResponse);
		}
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t Callback)
	{
		if(Callback.m_bActive != 0)
			m_OverlayOn = true;
		else
			m_OverlayOn = false;

		// The overlay pauses a running game and resumes only what it paused itself.
		if(m_OverlayOn && !CGameSys.m_Pause)
		{
			CGameSys.m_PausedFromSteamOverlay = true;
			CGameSys.m_pCurrent.SetPause(true);
		}
		else if(!m_OverlayOn && CGameSys.m_PausedFromSteamOverlay)
		{
			CGameSys.m_PausedFromSteamOverlay = false;
			CGameSys.m_pCurrent.SetPause(false);
		}
	}
	
	private void OnValidateAuthTicketResponse(ValidateAuthTicketResponse_t Callback)
	{
		CSteamID UserId = SteamUser.GetSteamID();

		// Set on any response, valid or not, to mark that the check has finished.
		m_TicketValidated = true;

		if(Callback.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK)
		{
			Debug.LogFormat("Auth CallBack {0} => {1}", UserId, SteamUser.UserHasLicenseForApp(UserId, CGameSys.m_SteamAppID));
		}
		else
		{
			Debug.LogFormat("Auth NoTicket {0} => {1}", UserId, Callback.m_eAuthSessionResponse);
		}
		FinishAuth();
	}

	public static void CheckAuth()
	{
		uint TicketLength;

		CheckAuth(out TicketLength);
	}

	/// <summary>
	/// Returns the whole 2048-byte buffer; only the first TicketLength bytes are ticket data. On
	/// success the session stays open until OnValidateAuthTicketResponse calls FinishAuth.
	/// </summary>
	public static byte[] CheckAuth(out uint TicketLength)
	{
		TicketLength = 0;

		if(SteamManager.Initialized)
		{
			CSteamID UserId = SteamUser.GetSteamID();
			byte[] AuthTicket = new byte[2048];

			m_Ticket = SteamUser.GetAuthSessionTicket(AuthTicket, AuthTicket.Length, out TicketLength);

			if(SteamUser.BeginAuthSession(AuthTicket, (int) TicketLength, UserId) != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
			{
				Debug.LogFormat("Auth Wrong Ticket {0}", UserId);
				FinishAuth();
			}
			else
			{
				Debug.LogFormat("Auth Direct {0} => {1}", UserId, SteamUser.UserHasLicenseForApp(UserId, CGameSys.m_SteamAppID));
			}
			return AuthTicket;
		}
		return null;
	}

	/// <summary>
	/// Cancels the ticket from the last CheckAuth and ends the session on the user's own ID.
	/// </summary>
	static void FinishAuth()
	{
		SteamUser.CancelAuthTicket(m_Ticket);
		SteamUser.EndAuthSession(SteamUser.GetSteamID());
	}
	
	/// <summary>
	/// Returns the number of installed items with a Desc.ini in their folder, which are classed as
	/// mods; other installed items are addons, and the rest are unknown. Names and types stay null
	/// until OnRequestDetails runs.
	/// </summary>
	public static int GetWorkshopItemList()
	{
		if(!SteamManager.Initialized)
		{
			m_WorkshopItemInit = true;
			return 0;
		}

		uint NbItem = SteamUGC.GetNumSubscribedItems();

		if(NbItem == 0)
		{
			m_WorkshopItemInit = true;
			return 0;
		}

		PublishedFileId_t[] FileList = new PublishedFileId_t[NbItem];
		m_WorkshopItem = new CWorkshopItem[NbItem];
		SteamUGC.GetSubscribedItems(FileList, (uint) FileList.Length);

		int NbMods = 0;

		for(int i = 0 ; i < NbItem; ++i)
		{
			m_WorkshopItem[i] = new CWorkshopItem();
			m_WorkshopItem[i].m_Id = FileList[i];

			ulong SizeOnDisk;
			uint TimeStamp;
			// 1024 caps the folder path length; m_Folder can come back null.
			SteamUGC.GetItemInstallInfo(FileList[i], out SizeOnDisk, out m_WorkshopItem[i].m_Folder, 1024, out TimeStamp);
		
			if(m_WorkshopItem[i].m_Folder != null)
			{
				// Windows, get back to normal
				m_WorkshopItem[i].m_Folder = m_WorkshopItem[i].m_Folder.Replace('\\', '/');

				if(m_WorkshopItem[i].Installed())
				{
					if(CTooFile.Exist(m_WorkshopItem[i].m_Folder + "/Desc.ini", true))
					{
						m_WorkshopItem[i].m_BaseType = CWorkshopItem.EBaseType.e_Mod;
						NbMods++;
					}
					else
					{
						m_WorkshopItem[i].m_BaseType = CWorkshopItem.EBaseType.e_Addon;
					}
				}
				else
				{
					m_WorkshopItem[i].m_BaseType = CWorkshopItem.EBaseType.e_Unknown;
				}
			}
			else
			{
				m_WorkshopItem[i].m_BaseType = CWorkshopItem.EBaseType.e_Unknown;
			}
		}

		if(m_SteamUGCQueryCompleted == null)
			m_SteamUGCQueryCompleted = CallResult<SteamUGCQueryCompleted_t>.Create(OnRequestDetails);
		// The query is built from FileList, so its result order is taken to match the
		// m_WorkshopItem indexes.
		UGCQueryHandle_t QueryHandle = SteamUGC.CreateQueryUGCDetailsRequest(FileList, NbItem);
		SteamUGC.SetReturnKeyValueTags(QueryHandle, true);
		m_SteamUGCQueryCompleted.Set(SteamUGC.SendQueryUGCRequest(QueryHandle));
		return NbMods;
	}

	/// <summary>
	/// Matches result i to m_WorkshopItem[i] up to the smaller of the two counts; on a failed
	/// result it returns before setting m_WorkshopItemInit.
	/// </summary>
	static void OnRequestDetails(SteamUGCQueryCompleted_t Result, bool IOFailure)
	{
		if(Result.m_eResult != EResult.k_EResultOK)
		{
			return;
		}

		for(uint i = 0, n = (uint) Mathf.Min((int) Result.m_unNumResultsReturned, m_WorkshopItem.Length); i < n; i++)
		{
			SteamUGCDetails_t Details;

			if(SteamUGC.GetQueryUGCResult(Result.m_handle, i, out Details))
			{
				m_WorkshopItem[i].m_Name = Details.m_rgchTitle;
				m_WorkshopItem[i].m_Description = Details.m_rgchDescription;

				uint Tags = SteamUGC.GetQueryUGCNumKeyValueTags(Result.m_handle, i);

				for(uint j = 0 ; j < Tags ; ++j)
				{
					string Key;
					string Value;

					// Key and value are read into 16- and 32-character buffers; only the first tag
					// keyed Type is kept.
					SteamUGC.GetQueryUGCKeyValueTag(Result.m_handle, i, j, out Key, 16, out Value, 32);

					if(Key == "Type")
					{
						m_WorkshopItem[i].m_Type = Value;
						break;
					}
				}
			}
		}

		SteamUGC.ReleaseQueryUGCRequest(Result.m_handle);
		m_WorkshopItemInit = true;
	}

	/// <summary>
	/// Counts matches first to size the array, then fills it. Available is asked again in the
	/// second pass, so the bound check keeps a changed answer from overrunning R.
	/// </summary>
	public static CWorkshopItem[] GetWorkshopItem(string Type)
	{
		if(m_WorkshopItem == null)
			return null;

		int MaxIndex = 0;

		for(int i = 0 ; i < m_WorkshopItem.Length; ++i)
		{
			if(m_WorkshopItem[i].m_Type == Type)
				if(m_WorkshopItem[i].Available())
					MaxIndex++;
		}

		CWorkshopItem[] R = new CWorkshopItem[MaxIndex];
		MaxIndex = 0;

		for(int i = 0 ; i < m_WorkshopItem.Length; ++i)
		{
			if(m_WorkshopItem[i].m_Type == Type)
				if(m_WorkshopItem[i].Available())
				{
					if(MaxIndex < R.Length)
						R[MaxIndex++] = m_WorkshopItem[i];
				}
		}
		return R;
	}

	public static CWorkshopItem FindItem(string StrId)
	{
		if(m_WorkshopItem == null)
			return null;

		ulong FileId;

		// The id string must be the decimal file id.
		if(!ulong.TryParse(StrId, out FileId))
		{
			Debug.LogWarning("CSteam.FindItem Can't parse ID to ulong : " + StrId);
			return null;
		}

		PublishedFileId_t Id = new PublishedFileId_t(FileId);

		for(int i = 0 ; i < m_WorkshopItem.Length; ++i)
		{
			if(m_WorkshopItem[i].m_Id == Id)
				return m_WorkshopItem[i];
		}
		return null;
	}

	public static int GetNbDownloadingItem(string Type = null)
	{
		ulong NbByteDownloaded;
		ulong NbByteTotal;
		string CurrentDownload;

		return GetNbDownloadingItem(Type, out NbByteDownloaded, out NbByteTotal, out CurrentDownload);
	}

	/// <summary>
	/// Counts items of the given type (null for all) that are not Available and sums bytes over
	/// those Steam reports download info for. CurrentDownload is the first such item's name, which
	/// may be null before details arrive.
	/// </summary>
	public static int GetNbDownloadingItem(string Type, out ulong NbByteDownloaded, out ulong NbByteTotal, out string CurrentDownload)
	{
		NbByteDownloaded = NbByteTotal = 0;
		CurrentDownload = null;

		if(m_WorkshopItem == null)
			return 0;

		int R=0;

		for(int i = 0 ; i < m_WorkshopItem.Length; ++i)
		{
			if(Type == null || m_WorkshopItem[i].m_Type == Type)
				if(!m_WorkshopItem[i].Available())
				{
					R++;

					ulong Downloaded;
					ulong Total;

					if(SteamUGC.GetItemDownloadInfo(m_WorkshopItem[i].m_Id, out Downloaded, out Total))
					{
						if(CurrentDownload == null)
							CurrentDownload = m_WorkshopItem[i].m_Name;

						NbByteDownloaded += Downloaded;
						NbByteTotal += Total;
					}
				}
		}
		return R;
	}
}
