using System;
using System.Collections;
using System.Collections.Generic;
using CTNetTypes;
using SonicDash;
using UnityEngine;

/// <summary>
/// The game's front end to its server. It logs in when it starts and again after a failure, keeps
/// the session alive, uploads the player state transactions and downloads the server's state, and
/// turns the server's replies into the game's events (ChangeNameResponse, AddCustomFriendResponse,
/// RemoveCustomFriendResponse, FriendLeaderboardResponse).
/// </summary>
public class ServerDispatch : MonoSingleton<ServerDispatch>
{
	public enum SynchState
	{
		Offline,
		LoggingIn,
		Synched,
		Uploading,
		Conflict
	}

	/// <summary>
	/// The friends the server knows for the local player, from the last friends leaderboard.
	/// </summary>
	public static class FriendsDispatch
	{
		private static ActiveFriend[] s_friends = new ActiveFriend[0];

		public static void SetFriends(ActiveFriend[] friends)
		{
			s_friends = friends ?? new ActiveFriend[0];
		}

		public static ActiveFriend FindUser(long playerId)
		{
			return Array.Find(s_friends, f => f.PlayerId == playerId);
		}

		public static SLSocialUser FindSocialUser(string userId)
		{
			if (userId == null)
			{
				return null;
			}
			List<SLSocialUser> friends = SLPluginSocial.Friends();
			return (friends != null) ? friends.Find(u => u.id == userId) : null;
		}

		/// <summary>
		/// A stand-in name for a player the game has no name for (the debug fake friends).
		/// </summary>
		public static string GetFakeNameFor(long playerId)
		{
			return string.Format("Player{0}", playerId % 100000);
		}

		/// <summary>
		/// The player's id on the first network that has one, Facebook before GameCenter; null and
		/// Max for a custom friend or a player who is not a friend.
		/// </summary>
		public static string GetPrimarySocialIDWithNetwork(long playerId, out SLSocialNetworkType network)
		{
			ActiveFriend friend = FindUser(playerId);
			network = SLSocialNetworkType.Max;
			if (friend == null)
			{
				return null;
			}
			if (!string.IsNullOrEmpty(friend.FacebookId))
			{
				network = SLSocialNetworkType.Facebook;
				return friend.FacebookId;
			}
			if (!string.IsNullOrEmpty(friend.GamecenterId))
			{
				network = SLSocialNetworkType.GameCenter;
				return friend.GamecenterId;
			}
			return null;
		}

		/// <summary>
		/// Calls back once for each network with the ids whose primary network it is; custom friends
		/// and unknown players come under Max.
		/// </summary>
		public static void SplitFriendsIntoSocialGroups(long[] playerIds, Action<SLSocialNetworkType, long[]> callback)
		{
			List<long>[] groups = new List<long>[(int)SLSocialNetworkType.Max + 1];
			foreach (long playerId in playerIds)
			{
				SLSocialNetworkType network;
				GetPrimarySocialIDWithNetwork(playerId, out network);
				if (groups[(int)network] == null)
				{
					groups[(int)network] = new List<long>();
				}
				groups[(int)network].Add(playerId);
			}
			for (int i = 0; i < groups.Length; i++)
			{
				if (groups[i] != null)
				{
					callback((SLSocialNetworkType)i, groups[i].ToArray());
				}
			}
		}
	}

	/// <summary>Seconds between keep-alives while logged in.</summary>
	public const float KeepAliveInterval = 60f;
	/// <summary>Seconds before a failed login is tried again.</summary>
	public const float LoginRetryInterval = 30f;
	/// <summary>Seconds between checks for transactions to upload.</summary>
	public const float UploadInterval = 5f;
	public const int MaxTransactionsPerUpload = 10;

	private const string SaveProperty_PlayerId = "ServerDispatch_PlayerId";
	private const string SaveProperty_CustomName = "ServerDispatch_CustomName";
	private const string SaveProperty_FriendCode = "ServerDispatch_FriendCode";

	private static long s_playerId = 0L;
	private static string s_customName = string.Empty;
	private static string s_friendCode = string.Empty;
	private static long s_cohortId = 0L;
	private static bool s_contactable = false;

	private SynchState m_synchState = SynchState.Offline;
	private float m_loginTimer = 0f;
	private float m_keepAliveTimer = KeepAliveInterval;
	private float m_uploadTimer = 0f;
	private bool m_busy = false;
	private bool m_autoSelectDevice = false;
	/// <summary>A social sign-in came while a login was on its way, without the network's id.</summary>
	private bool m_socialLoginSinceRequest = false;
	private string m_liveStringsHash = null;
	private int m_loginStateVersion = -1;

	/// <summary>The logged-in player's id, -1 before the first login.</summary>
	public static long LocalPlayerID
	{
		get { return CTNet.LocalPlayerId; }
	}

	/// <summary>
	/// The logged-in player's id, or the last one known while offline (0 when none is).
	/// </summary>
	public static long SafeLocalPlayerID
	{
		get { return CTNet.IsLoggedIn ? CTNet.LocalPlayerId : s_playerId; }
	}

	public static string CustomName
	{
		get { return s_customName; }
	}

	public static string FriendCode
	{
		get { return s_friendCode; }
	}

	/// <summary>The A/B test cohort the server put the player in; empty when none.</summary>
	public static string CohortID
	{
		get { return s_cohortId > 0 ? s_cohortId.ToString() : string.Empty; }
	}

	public static bool IsOnline
	{
		get { return IsServerOnline(); }
	}

	/// <summary>Logged in, and the last call reached the server.</summary>
	public static bool IsServerOnline()
	{
		return CTNet.IsLoggedIn && s_contactable;
	}

	/// <summary>The last call reached the server, logged in or not.</summary>
	public static bool IsServerContactable()
	{
		return s_contactable;
	}

	/// <summary>
	/// True when the server can be used; otherwise tells the player there is no connection, and
	/// onConfirm runs when they dismiss that.
	/// </summary>
	public static bool EnsureConnectionNotifyUser(DialogGeneralInformation.DialogOperation onConfirm = null)
	{
		if (IsServerOnline())
		{
			return true;
		}
		DialogGeneralInformation.DisplayProperties properties = new DialogGeneralInformation.DisplayProperties();
		properties.m_titleID = Lorsalio.Localisation.LanguageStringIdentifier.NO_INTERNET_TITLE;
		properties.m_informationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.NO_INTERNET_BODY;
		properties.m_confirmationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.None;
		properties.m_positiveButtonLabelID = Lorsalio.Localisation.LanguageStringIdentifier.ACTION_OK;
		properties.m_negativeButtonEnabled = false;
		properties.m_closeButtonEnabled = false;
		properties.m_confirmationCallback = onConfirm;
		SonicDash.UI.DialogGeneralInformationHelper.OpenDialogGeneralInformation(properties, true);
		return false;
	}

	public static bool IsAddFriendAvailable()
	{
		return IsServerOnline() && !string.IsNullOrEmpty(s_friendCode);
	}

	public static bool IsChangeNameAvailable()
	{
		return IsServerOnline();
	}

	public static string GetPlatform()
	{
		return "android";
	}

	public static string GetDebugStatusString()
	{
		if (Instance == null)
		{
			return "No ServerDispatch";
		}
		return string.Format("{0} id:{1} {2}", Instance.m_synchState, SafeLocalPlayerID, s_customName);
	}

	/// <summary>
	/// Asks the server to change the player's name; "ChangeNameResponse" carries the answer.
	/// </summary>
	public static void RequestChangeName(string name)
	{
		CheckNameRequest request = new CheckNameRequest();
		request.Name = name;
		Instance.StartCoroutine(CTNetCheckName.send(request, Instance.ChangeNameCallback));
	}

	public SynchState GetSynchState()
	{
		PlayerStateManager manager = MonoSingleton<PlayerStateManager>.Instance;
		if (manager != null && manager.IsInConflict)
		{
			return SynchState.Conflict;
		}
		return m_synchState;
	}

	/// <summary>
	/// No call carries a push token to the server, and the token only exists on a device.
	/// </summary>
	public void RequestResendPushToken()
	{
	}

	public void FetchFriendsLeaderboard()
	{
		StartCoroutine(CTNetGetFriendLeaderboard.send(FriendLeaderboardCallback));
	}

	public void DoPostNotification(PostNotificationMessage[] messages, Action<int, object> callback)
	{
		PostNotificationRequest request = new PostNotificationRequest();
		request.Messages = messages;
		StartCoroutine(CTNetPostNotification.send(request, (status, value) =>
		{
			OnReply(status);
			if (callback != null)
			{
				callback(status, value);
			}
		}));
	}

	public void RequestAddCustomFriend(string friendCode)
	{
		CustomFriendRequest request = new CustomFriendRequest();
		request.FriendCode = friendCode;
		StartCoroutine(CTNetAddCustomFriend.send(request, (status, value) => CustomFriendCallback("AddCustomFriendResponse", status, value)));
	}

	public void RequestRemoveCustomFriend(long playerId)
	{
		CustomFriendRequest request = new CustomFriendRequest();
		request.PlayerId = playerId;
		StartCoroutine(CTNetRemoveCustomFriend.send(request, (status, value) => CustomFriendCallback("RemoveCustomFriendResponse", status, value)));
	}

	/// <summary>
	/// From now on a player state conflict is settled for this device's state at once, without
	/// asking.
	/// </summary>
	public void DebugAutoSelectDeviceInConflict()
	{
		m_autoSelectDevice = true;
	}

	protected override void Awake()
	{
		base.Awake();

		HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
		HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
		HLEventDispatch.RegisterInterest("OnSocialLoginSuccess", this);
		HLEventDispatch.RegisterInterest("OnSocialLogoutSuccess", this);
	}

	/// <summary>
	/// A social sign-in logs in again, so the server ties the network's id to the account.
	/// </summary>
	void Event_OnSocialLoginSuccess(SLSocialUser user)
	{
		CTNet.AuthenticationToken = null;
		m_loginTimer = 0f;
		m_socialLoginSinceRequest = true;
	}

	/// <summary>
	/// A social sign-out ends the session for that id; the device then logs in on its own.
	/// </summary>
	void Event_OnSocialLogoutSuccess(SLSocialUser user)
	{
		LogoutRequest request = new LogoutRequest();
		request.DeviceId = AlleLor.Utils.GetDeviceId();
		if (user != null && user.network == SLSocialNetworkType.Facebook)
		{
			request.FacebookId = user.id;
		}
		if (user != null && user.network == SLSocialNetworkType.GameCenter)
		{
			request.GamecenterId = user.id;
		}
		m_loginTimer = 0f;
		StartCoroutine(Run(CTNetLogout.send(request, (status, value) => OnReply(status))));
	}

	/// <summary>
	/// The player's id, name and friend code are kept, so the game knows them offline.
	/// </summary>
	void Event_OnPropertyStoreSave(HLPropertyList propertyList)
	{
		propertyList.AddProperty(SaveProperty_PlayerId, s_playerId);
		propertyList.AddProperty(SaveProperty_CustomName, s_customName);
		propertyList.AddProperty(SaveProperty_FriendCode, s_friendCode);
	}

	void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
	{
		if (propertyList.PropertyValid(SaveProperty_PlayerId))
		{
			s_playerId = propertyList.AsLong(SaveProperty_PlayerId);
			s_customName = propertyList.AsString(SaveProperty_CustomName);
			s_friendCode = propertyList.AsString(SaveProperty_FriendCode);
		}
	}

	void Update()
	{
		if (m_busy)
		{
			return;
		}
		float delta = Time.unscaledDeltaTime;
		if (!CTNet.IsLoggedIn)
		{
			m_loginTimer -= delta;
			if (m_loginTimer <= 0f)
			{
				StartCoroutine(Run(Login()));
			}
			return;
		}
		m_keepAliveTimer -= delta;
		m_uploadTimer -= delta;
		if (m_keepAliveTimer <= 0f)
		{
			m_keepAliveTimer = KeepAliveInterval;
			StartCoroutine(Run(CTNetKeepAlive.send(KeepAliveCallback)));
			return;
		}
		PlayerStateManager manager = MonoSingleton<PlayerStateManager>.Instance;
		if (m_uploadTimer <= 0f && manager != null && !manager.IsInConflict && manager.HasTransactionsPending)
		{
			m_uploadTimer = UploadInterval;
			StartCoroutine(Run(UploadTransactions(manager)));
		}
	}

	/// <summary>Runs one server call at a time.</summary>
	private IEnumerator Run(IEnumerator call)
	{
		m_busy = true;
		yield return StartCoroutine(call);
		m_busy = false;
	}

	private IEnumerator Login()
	{
		m_synchState = SynchState.LoggingIn;
		HLEventDispatch.GenerateEvent("CTNETLoginStarted");
		LoginRequest request = new LoginRequest();
		request.DeviceId = AlleLor.Utils.GetDeviceId();
		request.DeviceIdBackup = AlleLor.Utils.GetDeviceIdBackup();
		request.DeviceOS = AlleLor.Utils.GetDeviceOS();
		request.Platform = GetPlatform();
		request.Locale = AlleLor.Utils.GetDeviceLocale();
		request.Version = CTNet.Version;
		request.ClientVersion = Version.Number;
		request.ClientBuild = Version.BundleNumber;
		request.ClientCode = AlleLor.Utils.GetClientCode();
		if (SLPluginSocial.LocalLoggedIn(SLSocialNetworkType.Facebook))
		{
			request.FacebookId = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
		}
		if (SLPluginSocial.LocalLoggedIn(SLSocialNetworkType.GameCenter))
		{
			request.GamecenterId = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
		}
		m_loginStateVersion = -1;
		m_socialLoginSinceRequest = false;
		yield return StartCoroutine(CTNetLogin.send(request, LoginCallback));
		// Signed in to a social network meanwhile: the next login carries its id.
		if (m_socialLoginSinceRequest)
		{
			CTNet.AuthenticationToken = null;
			yield break;
		}

		// A newer state saved from another device replaces this one when nothing here waits to
		// go up; otherwise the upload meets the conflict.
		PlayerStateManager manager = MonoSingleton<PlayerStateManager>.Instance;
		if (manager != null && m_loginStateVersion > manager.GetInitialStateVersion() && !manager.HasTransactionsPending)
		{
			yield return StartCoroutine(DownloadState(manager, false));
		}
	}

	/// <summary>
	/// Sends the oldest pending transactions; the server applies them on top of the version this
	/// device last had, or answers that the state has moved on elsewhere.
	/// </summary>
	private IEnumerator UploadTransactions(PlayerStateManager manager)
	{
		m_synchState = SynchState.Uploading;
		PlayerStateUploadRequest request = new PlayerStateUploadRequest();
		request.BaseVersion = manager.GetInitialStateVersion();
		request.Transactions = manager.GetPlayerStateDataTransactions(MaxTransactionsPerUpload);
		int status = HLNetEvent.Status.NullRequest;
		PlayerStateUploadResponse response = null;
		yield return StartCoroutine(CTNetUploadPlayerState.send(request, (s, value) => { status = s; response = value as PlayerStateUploadResponse; }));
		OnReply(status);
		m_synchState = SynchState.Synched;
		if (response != null)
		{
			manager.OnSeverTransactionUploadComplete(response.TransactionCount, response.PlayerStateVersion);
		}
		else if (status == CTNet.Status.PlayerStateConflict)
		{
			yield return StartCoroutine(DownloadState(manager, true));
		}
	}

	/// <summary>
	/// Fetches the server's state: it becomes the player's state, or the other side of a conflict.
	/// </summary>
	private IEnumerator DownloadState(PlayerStateManager manager, bool conflict)
	{
		GetPlayerStateResponse response = null;
		int status = HLNetEvent.Status.NullRequest;
		yield return StartCoroutine(CTNetGetPlayerState.send((s, value) => { status = s; response = value as GetPlayerStateResponse; }));
		OnReply(status);
		if (response == null)
		{
			yield break;
		}
		SonicDash.PlayerStateDictionary serverState = SonicDash.PlayerStateDictionary.FromPlayerStateDataDictionary(response.PlayerState);
		if (!conflict)
		{
			// Still newer, with nothing here waiting to go up: the save may have loaded since the
			// login asked for it.
			if (response.PlayerStateVersion > manager.GetInitialStateVersion() && !manager.HasTransactionsPending)
			{
				manager.OnDownloadedNewState(serverState, response.PlayerStateVersion);
			}
			yield break;
		}
		manager.OnConflict(serverState, response.PlayerStateVersion);
		if (m_autoSelectDevice)
		{
			manager.ResolveConflictAcceptLocalVersion();
		}
		else if (!manager.AutoResolveConflict())
		{
			// The player chooses between the device's and the cloud's copy.
			SonicDash.UI.DialogSystem.Instance.ShowPage(SonicDash.UI.DialogPageIdentifier.cloud_conflict);
		}
	}

	private void OnReply(int status)
	{
		// Any answer from the server, an HTTP error included, shows it can be reached; only a
		// request that failed or died says otherwise.
		if (status == HLNetEvent.Status.Exception || status == HLNetEvent.Status.DeadRequest)
		{
			s_contactable = false;
		}
		else if (status != HLNetEvent.Status.NullArgument && status != HLNetEvent.Status.NullRequest)
		{
			s_contactable = true;
		}
		// The server no longer knows the session: log in again.
		if (status == CTNet.Status.BadHandshake)
		{
			CTNet.AuthenticationToken = null;
		}
	}

	private void LoginCallback(int status, object value)
	{
		OnReply(status);
		LoginResponse response = value as LoginResponse;
		if (response == null)
		{
			m_synchState = SynchState.Offline;
			m_loginTimer = LoginRetryInterval;
			return;
		}
		s_playerId = response.PlayerId;
		s_customName = response.PlayerName ?? string.Empty;
		s_friendCode = response.FriendCode ?? string.Empty;
		s_cohortId = response.CohortId;
		m_loginStateVersion = response.PlayerStateVersion;
		m_keepAliveTimer = KeepAliveInterval;
		m_uploadTimer = 0f;
		m_synchState = SynchState.Synched;

		if (MonoSingleton<ServerDispatchEvents>.Instance != null)
		{
			MonoSingleton<ServerDispatchEvents>.Instance.SetPlayerRank(response.PlayerRank);
		}
		StartCoroutine(ABFileUpdater.RequestFileFromServer(ServerURLs.ABTestServer, CohortID));
		if (MonoSingleton<ServerDispatchMessages>.Instance != null)
		{
			MonoSingleton<ServerDispatchMessages>.Instance.OnLogin(response);
		}
		if (response.LiveStringsHash != m_liveStringsHash)
		{
			m_liveStringsHash = response.LiveStringsHash;
			StartCoroutine(CTNetGetLiveStrings.send(LiveStringsCallback));
		}
		HLPropertyStore.Save();
		HLEventDispatch.GenerateEvent("CTNETLoginComplete");
	}

	private void KeepAliveCallback(int status, object value)
	{
		OnReply(status);
		KeepAliveResponse response = value as KeepAliveResponse;
		if (response == null)
		{
			return;
		}
		HLTime.SetServerTime(DateTimeOffset.FromUnixTimeSeconds(response.ServerTime).UtcDateTime);
		if (MonoSingleton<ServerDispatchMessages>.Instance != null)
		{
			MonoSingleton<ServerDispatchMessages>.Instance.OnKeepAlive(response);
		}
	}

	/// <summary>
	/// The strings the server has for the device's locale join the string table.
	/// </summary>
	private void LiveStringsCallback(int status, object value)
	{
		OnReply(status);
		GetLiveStringsResponse response = value as GetLiveStringsResponse;
		if (response == null || Lorsalio.Localisation.HLLanguage.Strings == null)
		{
			// Asked for again at the next login.
			m_liveStringsHash = null;
			return;
		}
		Dictionary<string, string> strings = new Dictionary<string, string>();
		foreach (PlayerStateDataPair pair in response.Strings)
		{
			strings[pair.K] = pair.V;
		}
		Lorsalio.Localisation.HLLanguage.Strings.AddStrings(strings);
	}

	private void ChangeNameCallback(int status, object value)
	{
		OnReply(status);
		CheckNameResponse response = value as CheckNameResponse;
		if (response != null && response.Result == 0)
		{
			s_customName = response.Name;
		}
		HLEventDispatch.GenerateEvent("ChangeNameResponse", response);
	}

	private void CustomFriendCallback(string eventName, int status, object value)
	{
		OnReply(status);
		HLEventDispatch.GenerateEvent(eventName, value as CustomFriendResponse);
	}

	private void FriendLeaderboardCallback(int status, object value)
	{
		OnReply(status);
		GetFriendLeaderboardResponse response = value as GetFriendLeaderboardResponse;
		if (response != null)
		{
			FriendsDispatch.SetFriends(response.Friends);
		}
		HLEventDispatch.GenerateEvent("FriendLeaderboardResponse", response);
	}
}
