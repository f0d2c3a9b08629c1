/*
 * Wraps the Facebook Unity SDK behind static calls for login, logout, friend lists, invites,
 * player info, payments, scores, achievements and timeline posts. Initialization is lazy: a call
 * made before the SDK is ready stores its callback in a static field and records an
 * ActionAfterInit tag, and OnInitComplete replays those tags in order. Publishing calls go through
 * DoApi, which queues them as PendingActions until the user is logged in and holds
 * publish_actions, then sends them all or fails them all with a HasNotPermissionResult. Each
 * request kind keeps one callback field, so a second call of the same kind before the first
 * answers replaces the earlier callback. Login state and email persist in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook.Unity;
using Unity.Localization;
using UnityEngine;

namespace Unity.Social
{
	/// <summary>
	/// https://developers.facebook.com/docs/unity/examples
	/// </summary>
	public static class FacebookAdapter
	{
		#region Definitions

		/// <summary>
		/// Tags for public calls made before initialization finished; DoAfterInit maps each tag
		/// back to its public method and passes the callback stored in the matching static field.
		/// </summary>
		private enum ActionAfterInit
		{
			None
			,
			Login
			,
			Logout
			,
			Invite
			,
			Friends
			,
			GetPlayerInfo
		}

		/// <summary>
		/// Filled from Graph API dictionaries by OnFriends and OnGetPlayerInfo; a field is null
		/// when its key is missing or its value is not a string.
		/// </summary>
		public struct UserShortInfo
		{
			public string Id;
			public string Name;
			public string LastName;
			public string Image;

			public override string ToString()
			{
				return string.Format("Id: {0}, Name: {1}, LastName: {2}, Image: {3}", Id, Name, LastName, Image);
			}
		}

		/// <summary>
		/// Failed result handed to every queued publish callback when publish_actions is not
		/// granted; Cancelled is always true, so OnPostVictory and OnUnlockAchievement report false
		/// for it.
		/// </summary>
		private class HasNotPermissionResult : IGraphResult
		{
			public HasNotPermissionResult(string error)
			{
				Error = error;
				RawResult = error;
				ResultDictionary = null;
				Cancelled = true;
				ResultList = null;
				Texture = null;
			}

			public string Error { get; private set; }

			public IDictionary<string, object> ResultDictionary { get; private set; }

			public string RawResult { get; private set; }

			public bool Cancelled { get; private set; }

			public IList<object> ResultList { get; private set; }

			public Texture2D Texture { get; private set; }
		}

		/// <summary>
		/// One queued Graph request captured by AddPendingAction, holding exactly the arguments
		/// later passed to DoPublishAction.
		/// </summary>
		private struct PendingActions
		{
			public string Url;
			public bool Post;
			public Dictionary<string, string> PostData;
			public FacebookDelegate<IGraphResult> Responce;
		}

		#endregion

		/// <summary>
		/// True while a login or invite dialog is expected to be open; OnAuthenticate and
		/// InviteCallback clear it.
		/// </summary>
		public static bool Opened { get; private set; }

		/// <summary>
		/// Raised only by the Email setter, and only when a non-empty email is stored for a known
		/// UserId.
		/// </summary>
		public static event Action<string> OnEmailChanged;

		private const string FacebookKey = "FacebookAuth";
		private const string FacebookEmailKey = "FacebookEmail";

		#region Fields

		/// <summary>
		/// Set only in OnInitComplete, while _initStarted stops FB.Init from being called again
		/// during the wait.
		/// </summary>
		private static bool _inited;
		private static Action<bool, string> _onLoginHandler;
		/// <summary>
		/// Deferred calls in first-request order, each tag at most once; null when nothing is
		/// waiting.
		/// </summary>
		private static List<ActionAfterInit> _doAfterInit;
		private static Action<UserShortInfo[]> _onGetFriends;
		private static Action<string[]> _onInviteResult;
		private static Action<UserShortInfo> _onGetPlayerInfo;

		private static Action _buyOnSuccess;
		private static Action _buyOnError;
		private static bool _initStarted;
		private static Action<string[]> _onAchievements;
		/// <summary>
		/// Requests waiting for login or publish permission; null rather than empty after a flush
		/// or failure.
		/// </summary>
		private static List<PendingActions> _pendingPublishActions;
		private static Action<int> _onScores;
		private static Action _afterGetPermission;

		/// <summary>
		/// Set by ReLogin and consumed by the next Login that finds an existing session.
		/// </summary>
		private static bool _forceRelogin;
		private static Action<bool> _onPostVictory;
		private static Action<bool> _onUnlockAchievement;

		#endregion

		#region API

		/// <summary>
		/// Adapter is enabled and authenticated
		/// </summary>
		public static bool Authenticated
		{
			// Reading this starts initialization as a side effect, and it keeps returning false
			// until the SDK reports a logged-in session.
			get
			{
				if (!_inited)
				{
					Init();
				}

				return FB.IsLoggedIn;
			}
		}

		/// <summary>
		/// Adapter is enabled for player (For example Player's country in black list)
		/// </summary>
		public static bool Enabled
		{
			get { return true; }
		}

		/// <summary>
		/// Facebook userId after Authenticate
		/// </summary>
		public static string UserId { get; private set; }

		/// <summary>
		/// Unique user information string
		/// </summary>
		public static string ServerAuthCode { get; private set; }

		/// <summary>
		/// Facebook application identifier
		/// </summary>
		public static string AppId
		{
			get
			{
				if (!_inited)
				{
					Init();
				}

				return FB.AppId;
			}
		}

		/// <summary>
		/// Last Social connection status ( True - if last connection is ok )
		/// </summary>
		public static bool LastAuthenticate
		{
			// A missing key reads as 0, so a fresh install counts as not authenticated last time.
			get { return PlayerPrefs.GetInt(FacebookKey) == 1; }
			private set { PlayerPrefs.SetInt(FacebookKey, value ? 1 : 0); }
		}

		/// <summary>
		/// User email ( For example for Unlink )
		/// </summary>
		public static string Email
		{
			get
			{
				string ret = PlayerPrefs.GetString(FacebookEmailKey);
				if (!string.IsNullOrEmpty(ret))
				{
					string[] r = ret.Split(';');
					if (r.Length == 2)
					{
						string u = r[0];
						string id = UserId;
						if (string.IsNullOrEmpty(id) || (id == u))
						{
							return r[1];
						}
					}
				}

				return null;
			}
			private set
			{
				// Both a UserId and a non-empty email are needed; otherwise nothing is stored, no
				// event is raised and an error is logged.
				string id = UserId;
				if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(value))
				{
					PlayerPrefs.SetString(FacebookEmailKey, id + ";" + value);

					if (OnEmailChanged != null)
					{
						OnEmailChanged(value);
					}
				}
				else
				{
					Debug.LogErrorFormat("[FB] Wrong set userId=\"{0}\" email=\"{1}\"", id, value);
				}
			}
		}

		public static UserShortInfo? MyInfo { get; private set; }

		/// <summary>
		/// Initialize adapter. Does not activate the application connection
		/// </summary>
		public static void Init()
		{
			if (_inited)
			{
				return;
			}

			Init(ActionAfterInit.None);
		}

		/// <summary>
		/// Login user into Facebook
		/// </summary>
		/// <param name="resultHandler">Result callback</param>
		public static void Login(Action<bool, string> resultHandler)
		{
			// With a live session, a pending ReLogin forces a logout and then falls through to a
			// fresh login dialog; otherwise missing token and user id are filled from the current
			// access token and success is reported at once without a dialog.
			if (_inited && Authenticated)
			{
				if (_forceRelogin)
				{
					Debug.LogWarning("[FB] Login with forceRelogin, do LogOut");
					_forceRelogin = false;
					FB.LogOut();
				}
				else
				{
					if (string.IsNullOrEmpty(ServerAuthCode))
					{
						ServerAuthCode = AccessToken.CurrentAccessToken.TokenString;
					}

					if (string.IsNullOrEmpty(UserId))
					{
						UserId = AccessToken.CurrentAccessToken.UserId;
					}

					Debug.LogWarning("[FB] Login, but already authenticated. UserId=" + UserId + " AppId=" + FB.AppId);

					if (resultHandler != null)
					{
						resultHandler(true, null);
					}

					return;
				}
			}

			// Stored before the init check so DoAfterInit can replay Login with the same handler;
			// OnAuthenticate clears it after one use.
			_onLoginHandler = resultHandler;

			if (!_inited)
			{
				Debug.LogWarning("[FB] Login, but not inited. handler=" + resultHandler);
				Init(ActionAfterInit.Login);
			}
			else
			{
				Debug.LogWarning("[FB] do LogInWithReadPermissions. handler=" + resultHandler);
				Opened = true;
				List<string> perms = new List<string>();
				perms.Add("public_profile");
				perms.Add("email");
				perms.Add("user_friends");
				// Requests public_profile, email and user_friends read permissions; the outcome
				// arrives in OnAuthenticate.
				FB.LogInWithReadPermissions(perms, OnAuthenticate);
			}
		}

		/// <summary>
		/// Login user into Facebook every time
		/// </summary>
		/// <param name="resultHandler">Result callback</param>
		public static void ReLogin(Action<bool, string> resultHandler)
		{
			_forceRelogin = true;
			Login(resultHandler);
		}

		/// <summary>
		/// Logout from Facebook
		/// </summary>
		public static void Logout()
		{
			// Local credentials are cleared at once even when the SDK is not ready; only the SDK
			// logout waits for initialization.
			LastAuthenticate = false;
			ServerAuthCode = null;
			UserId = null;

			if (!_inited)
			{
				Init(ActionAfterInit.Logout);
			}
			else
			{
				FB.LogOut();
			}
		}

		public static void InviteFriend(Action<string[]> onInviteResult)
		{
			Debug.Log("[FB] InviteFriend");
			_onInviteResult = onInviteResult;

			if (!_inited)
			{
				Init(ActionAfterInit.Invite);
			}
			else
			{
				// Without user_friends a login runs first with DoInviteFriend as its handler;
				// since DoInviteFriend ignores its arguments, the invite dialog opens even if that
				// login fails.
				if (!HasPermission("user_friends"))
				{
					Login(DoInviteFriend);
				}
				else
				{
					Opened = true;
					DoInviteFriend(true, null);
				}
			}
		}

		/// <summary>
		/// Get friends which are used current application
		/// </summary>
		/// <param name="responseHandler">Result callback</param>
		public static void GetMyFriends(Action<UserShortInfo[]> responseHandler)
		{
			_onGetFriends = responseHandler;

			if (!_inited)
			{
				Init(ActionAfterInit.Friends);
			}
			else
			{
				// Requests one page of at most 100 friends; OnFriends parses the answer.
				FB.API("/me/friends?fields=id,first_name,last_name,picture&limit=100", HttpMethod.GET, OnFriends);
			}
		}

		/// <summary>
		/// Get friends which are used current application
		/// </summary>
		/// <param name="responseHandler">Result callback</param>
		public static void GetFriendsInApp(Action<UserShortInfo[]> responseHandler)
		{
			GetMyFriends(responseHandler);
		}

		/// <summary>
		/// Get information about player
		/// </summary>
		/// <param name="responseHandler">Result callback</param>
		public static void GetPlayerInfo(Action<UserShortInfo> responseHandler)
		{
			_onGetPlayerInfo = responseHandler;

			if (!_inited)
			{
				Init(ActionAfterInit.GetPlayerInfo);
			}
			else
			{
				FB.API("/me?fields=id,first_name,last_name,picture", HttpMethod.GET, OnGetPlayerInfo);
			}
		}

		/// <summary>
		/// Buy item by url
		/// </summary>
		/// <param name="paymentUrl">Relative url in FB</param>
		/// <param name="onSuccess">Success responce</param>
		/// <param name="onError">Error responce</param>
		/// <param name="count">Item count (default 1)</param>
		public static void BuyItem(string paymentUrl, Action onSuccess, Action onError, int count = 1)
		{
			Debug.Log("[FB] BuyItem " + paymentUrl);
			_buyOnSuccess = onSuccess;
			_buyOnError = onError;

			// Only the latest success and error pair is kept; OnBuyItem invokes exactly one of
			// them per payment result.
			FB.Canvas.Pay(paymentUrl, "purchaseitem", count, null, null, null, null, null, OnBuyItem);
		}

		/// <summary>
		/// Post info into player's Timeline
		/// </summary>
		/// <param name="destination">Destination</param>
		/// <param name="title">Block title</param>
		/// <param name="description">Block description</param>
		/// <param name="picture">Picture (optional)</param>
		public static void FeedShare(Uri destination, string title, string description, Uri picture = null)
		{
			// Only destination, title, description and picture are supplied; the remaining
			// arguments are empty strings and no result callback is given.
			FB.FeedShare(string.Empty, destination, title, string.Empty, description, picture, string.Empty);
		}

		/// <summary>
		/// Post score into player's Timeline
		/// </summary>
		/// <param name="url">Score url</param>
		/// <param name="shareToWall">Share to Wall</param>
		/// <param name="response">Result responce (success)</param>
		public static void PostVictory(string url, bool shareToWall, Action<bool> response)
		{
			Debug.Log("[FB] PostVictory url=" + url);
			_onPostVictory = response;
			Dictionary<string, string> formData;
			formData = new Dictionary<string, string>()
			{
				{ "victory", url }
			};

			// Explicit sharing is flagged only when asked; the request goes through DoApi, so it
			// may wait for login and publish permission.
			if (shareToWall)
			{
				formData.Add("fb:explicitly_shared", "true");
			}

			DoApi("/me/games.celebrate", true, formData, OnPostVictory);
		}

		/// <summary>
		/// Unlock achievement
		/// </summary>
		/// <param name="achievementUrl">Achievement url</param>
		/// <param name="silence">Do not share into Timeline</param>
		public static void UnlockAchievement(string achievementUrl, bool silence, Action<bool> response = null)
		{
			Debug.Log("[FB] UnlockAchievement url=" + achievementUrl);
			_onUnlockAchievement = response;
			Dictionary<string, string> formData;
			formData = new Dictionary<string, string>()
			{
				{ "achievement", achievementUrl }
			};

			// The flag is inverted here: explicit sharing is requested when the call is not
			// silent.
			if (!silence)
			{
				formData.Add("fb:explicitly_shared", "true");
			}

			DoApi("/me/achievements", true, formData, OnUnlockAchievement);
		}

		/// <summary>
		/// Load player's achievements
		/// </summary>
		/// <param name="onAchievements">Callback on receive achievements</param>
		public static void LoadAchievements(Action<string[]> onAchievements)
		{
			_onAchievements = onAchievements;

			// When not authenticated no request is sent and the callback is not invoked, though it
			// stays stored.
			if (Authenticated)
			{
				FB.API("/me/achievements", HttpMethod.GET, OnMyAchievements);
			}
		}

		/// <summary>
		/// Get player's scores
		/// </summary>
		/// <param name="responce"></param>
		public static void GetScores(Action<int> responce)
		{
			_onScores = responce;

			// As with achievements, no request and no callback when not authenticated.
			if (Authenticated)
			{
				FB.API("/me/scores", HttpMethod.GET, OnMyScores);
			}
		}

		/// <summary>
		/// Save player's scores
		/// </summary>
		/// <param name="score"></param>
		public static void SetScores(int score)
		{
			// Negative scores are clamped, so -5 is posted as "0".
			if (score < 0)
			{
				score = 0;
			}

			Dictionary<string, string> postData;
			postData = new Dictionary<string, string>()
			{
				{ "score", score.ToString() }
			};

			DoApi("/me/scores", true, postData, OnSetScore);
		}

		/// <summary>
		/// Activate application connection ( For install track )
		/// </summary>
		public static void ActivateApp()
		{
			if (_inited && FB.IsInitialized)
			{
				FB.ActivateApp();
			}
		}

		/// <summary>
		/// Player has permission ( https://developers.facebook.com/docs/facebook-login/permissions )
		/// </summary>
		/// <param name="permission">Permission identifier</param>
		/// <returns>True - player has permission</returns>
		public static bool HasPermission(string permission)
		{
			// The checks run in order so each later one dereferences only what an earlier one
			// confirmed non-null.
			return FB.IsInitialized && FB.IsLoggedIn && AccessToken.CurrentAccessToken != null
			       && AccessToken.CurrentAccessToken.Permissions != null
			       && AccessToken.CurrentAccessToken.Permissions.Contains(permission);
		}

		/// <summary>
		/// Get Permission
		/// </summary>
		/// <param name="permission">Permission identifier</param>
		/// <param name="afterGetPermission">Action after get permission</param>
		public static void GetPermission(string permission, Action afterGetPermission)
		{
			Debug.Log("[FB] Get permission=" + permission);

			// A null action leaves any earlier stored action in place rather than clearing it.
			if (afterGetPermission != null)
			{
				_afterGetPermission = afterGetPermission;
			}

			List<string> perms = new List<string>();
			perms.Add(permission);
			// Asks for the permission as a publish permission; OnGetPermission handles the result.
			FB.LogInWithPublishPermissions(perms, OnGetPermission);
		}

		#endregion

		#region Internal

		private static void DoApi(string url, bool doPost, Dictionary<string, string> postData,
			FacebookDelegate<IGraphResult> responce = null)
		{
			// Not logged in: queue and log in with no handler, after which OnAuthenticate asks for
			// publish_actions if missing. Logged in without publish_actions: queue and ask.
			// Otherwise send immediately.
			if (!Authenticated)
			{
				Debug.Log("[FB] not logined for publish action, waiting...");
				AddPendingAction(url, doPost, postData, responce);
				Login(null);
			}
			else if (!HasPermission("publish_actions"))
			{
				Debug.Log("[FB] has not publish permissions, waiting...");
				AddPendingAction(url, doPost, postData, responce);
				GetPermission("publish_actions", null);
			}
			else
			{
				DoPublishAction(url, doPost, postData, responce);
			}
		}

		private static void OnAuthenticate(ILoginResult result)
		{
			// Cleared first so the flag drops on success and failure alike.
			Opened = false;

			string error = null;

			// Success is judged only by the presence of an access token.
			if ((result != null) && (result.AccessToken != null))
			{
				LastAuthenticate = true;
				// If you need Server authentication and request for your server
				// You should use result.AccessToken.TokenString for your server authentication
				ServerAuthCode = result.AccessToken.TokenString;
				UserId = result.AccessToken.UserId;
				Debug.Log("[FB] Authenticate success UserId=" + UserId + " AppId=" + FB.AppId);
				// Queued publish requests are sent, or publish_actions is requested for them,
				// before the email lookup starts.
				DoPendingActions(true);
				CheckEmail();
			}
			else
			{
				LastAuthenticate = false;
				ServerAuthCode = null;
				UserId = null;
				if (result != null)
				{
					error = result.Error;
				}

				Debug.LogWarning("[FB] Authenticate failed. " + result);
			}

			// The handler is detached before it runs, so a handler that calls Login again keeps
			// its own newly stored handler.
			if (_onLoginHandler != null)
			{
				Action<bool, string> handler = _onLoginHandler;
				_onLoginHandler = null;
				// Success is reported as ServerAuthCode being set, which holds only on the token
				// branch above.
				handler(ServerAuthCode != null, error);
			}
		}

		/// <summary>
		/// Expects "data" as a list of entries shaped data.achievement.url; entries of other shapes
		/// are skipped. The callback gets null on error or missing data, otherwise an array that
		/// may be empty.
		/// </summary>
		private static void OnMyAchievements(IGraphResult result)
		{
			Debug.Log("[FB] OnMyAchievements=" + result.RawResult);
			List<string> ret = null;
			object obj;

			if ((result.Error == null) && (result.ResultDictionary != null)
			    && result.ResultDictionary.TryGetValue("data", out obj))
			{
				List<object> list = obj as List<object>;
				if (list != null)
				{
					ret = new List<string>();
					foreach (object o in list)
					{
						Dictionary<string, object> dic = o as Dictionary<string, object>;
						if ((dic != null) && dic.TryGetValue("data", out obj))
						{
							Dictionary<string, object> dic1 = obj as Dictionary<string, object>;
							if ((dic1 != null) && dic1.TryGetValue("achievement", out obj))
							{
								string aUrl = GetAsString(obj as Dictionary<string, object>, "url");
								if (!string.IsNullOrEmpty(aUrl))
								{
									ret.Add(aUrl);
								}
							}
						}
					}
				}
			}

			if (_onAchievements != null)
			{
				_onAchievements(ret != null ? ret.ToArray() : null);
			}
		}

		/// <summary>
		/// Only the first entry's score is read; an error, empty list or unparsable value yields 0,
		/// while a score of 1500 yields 1500.
		/// </summary>
		private static void OnMyScores(IGraphResult result)
		{
			Debug.Log("[FB] OnMyScores=" + result.RawResult);
			int ret = 0;
			object obj;

			if ((result.Error == null) && (result.ResultDictionary != null)
			    && result.ResultDictionary.TryGetValue("data", out obj))
			{
				List<object> list = obj as List<object>;
				if ((list != null) && (list.Count > 0))
				{
					Dictionary<string, object> dic = list[0] as Dictionary<string, object>;
					if ((dic != null) && dic.TryGetValue("score", out obj))
					{
						int.TryParse(obj.ToString(), out ret);
					}
				}
			}

			if (_onScores != null)
			{
				_onScores(ret);
			}
		}

		private static void OnSetScore(IGraphResult result)
		{
			// Only failures are logged; successful score posts produce no output.
			if ((result != null) && !string.IsNullOrEmpty(result.Error))
			{
				Debug.LogWarning("[FB] Set score=" + result.RawResult);
			}
		}

		private static void DoInviteFriend(bool success, string errorText)
		{
			// Offers the localized invite text with the app_non_users filter; InviteCallback
			// receives the result.
			FB.AppRequest(LangUtils.Lang("Leaderboard.Friends.InviteText"), null,
				new List<object>() { "app_non_users" }, null, null, string.Empty, string.Empty, InviteCallback);
		}

		private static void InviteCallback(IResult result)
		{
			Opened = false;
			Debug.Log("[FB] InviteCallback=" + (result != null ? result.RawResult : "<null>"));
			string[] response = null;
			object obj;

			// The callback gets null on error, cancel or a missing "to" value; otherwise "to" is
			// split on commas, so "11,22" becomes two ids.
			if ((result != null) && (result.Error == null) && (result.Cancelled == false)
			    && (result.ResultDictionary != null) && result.ResultDictionary.TryGetValue("to", out obj))
			{
				string s = obj as string;
				if (!string.IsNullOrEmpty(s))
				{
					response = s.Split(',');
				}
			}

			if (_onInviteResult != null)
			{
				_onInviteResult(response);
			}
		}

		private static void OnInitComplete()
		{
			// Set before replaying deferred calls so they take their initialized branches instead
			// of queuing themselves again.
			_inited = true;
			// The access token is logged only in debug builds or the editor.
			bool Log = Debug.isDebugBuild || Application.isEditor;
			if (Log)
			{
				Debug.LogFormat(
					"[FB] OnInitComplete IsLoggedIn={0} IsInitialized={1} CurrentAccessToken={2}", FB.IsLoggedIn
					, FB.IsInitialized,
					AccessToken.CurrentAccessToken);
			}
			else
			{
				Debug.LogFormat(
					"[FB] OnInitComplete IsLoggedIn={0} IsInitialized={1}", FB.IsLoggedIn
					, FB.IsInitialized);
			}

			DoAfterInit();

			AndroidJNIHelper.debug = false;
		}

		private static void Init(ActionAfterInit actionAfterInit)
		{
			// None only starts initialization; other tags are appended once each, however often
			// the same call repeats before init completes.
			if (actionAfterInit != ActionAfterInit.None)
			{
				if (_doAfterInit == null)
				{
					_doAfterInit = new List<ActionAfterInit>();
				}

				if (!_doAfterInit.Contains(actionAfterInit))
				{
					_doAfterInit.Add(actionAfterInit);
					Debug.Log("[FB] ActionAfterInit=" + actionAfterInit);
				}
			}

			if (!_inited && !_initStarted)
			{
				Debug.Log("[FB] Init");
				_initStarted = true;
				FB.Init(OnInitComplete);
			}
		}

		private static void DoAfterInit()
		{
			if (_doAfterInit == null)
			{
				return;
			}

			// The list is detached before the loop, so replayed calls run directly and cannot
			// change the list being iterated.
			List<ActionAfterInit> list = _doAfterInit;
			_doAfterInit = null;
			foreach (ActionAfterInit a in list)
			{
				Debug.Log("[FB] DoAfterInit. " + a);

				switch (a)
				{
					case ActionAfterInit.None:
						break;

					case ActionAfterInit.Login:
						Login(_onLoginHandler);
						break;
					case ActionAfterInit.Logout:
						Logout();
						break;
					case ActionAfterInit.Invite:
						InviteFriend(_onInviteResult);
						break;
					case ActionAfterInit.Friends:
						GetFriendsInApp(_onGetFriends);
						break;
					case ActionAfterInit.GetPlayerInfo:
						GetPlayerInfo(_onGetPlayerInfo);
						break;
					default:
						Debug.LogError("[FB] Undefined ActionAfterInit=" + a);
						break;
				}
			}
		}

		/// <summary>
		/// Entries without "id" are skipped. The list is created lazily, so the callback gets null,
		/// never an empty array, on error, on a "data" value that is not a List&lt;object&gt; (the
		/// cast throws and is logged) or when no entry has an id.
		/// </summary>
		private static void OnFriends(IGraphResult result)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogWarning("[FB] OnFriends: " + result.RawResult);
			}
			else
			{
				Debug.Log("[FB] OnFriends");
			}

			List<UserShortInfo> ret = null;

			if (result.Error != null)
			{
				Debug.LogWarning("[FB] OnFriends error " + result.Error);
			}
			else if (result.ResultDictionary != null)
			{
				try
				{
					object onj;
					if (result.ResultDictionary.TryGetValue("data", out onj))
					{
						List<object> list = (List<object>)onj;
						foreach (object o in list)
						{
							Dictionary<string, object> dic = o as Dictionary<string, object>;
							if ((dic != null) && dic.ContainsKey("id"))
							{
								UserShortInfo i = new UserShortInfo()
								{
									Id = GetAsString(dic, "id"),
									Name = GetAsString(dic, "first_name"),
									LastName = GetAsString(dic, "last_name"),
									Image = GetPictureUrl(dic)
								};

								if (ret == null)
								{
									ret = new List<UserShortInfo>(list.Count);
								}

								ret.Add(i);
							}
						}
					}
				}
				catch (Exception r)
				{
					Debug.LogError("[FB] Error: " + r + " while parsing friends=" + result.RawResult);
				}
			}

			if (_onGetFriends != null)
			{
				_onGetFriends(ret == null ? null : ret.ToArray());
			}
		}

		private static void OnGetPlayerInfo(IGraphResult result)
		{
			// On error the callback is not invoked and MyInfo keeps its previous value.
			if (result.Error != null)
			{
				Debug.LogWarning("[FB] OnGetPlayerInfo error " + result.Error);
				return;
			}

			Debug.Log("[FB] OnGetPlayerInfo " + result.RawResult);

			var d = result.ResultDictionary;

			// Cached in MyInfo before the callback, so later readers see the latest profile.
			MyInfo = new UserShortInfo()
			{
				Id = GetAsString(d, "id"),
				Name = GetAsString(d, "first_name"),
				LastName = GetAsString(d, "last_name"),
				Image = GetPictureUrl(d)
			};

			if (_onGetPlayerInfo != null)
			{
				_onGetPlayerInfo(MyInfo.Value);
			}
		}

		private static void OnBuyItem(IPayResult result)
		{
			Debug.Log("[FB] OnBuyItem " + result.RawResult);

			// A missing or non-string payment_id counts as failure even without an error or
			// cancel.
			if ((result.Error != null) || result.Cancelled
			    || string.IsNullOrEmpty(GetAsString(result.ResultDictionary, "payment_id")))
			{
				if (_buyOnError != null)
				{
					_buyOnError();
				}
			}
			else
			{
				string amount = GetAsString(result.ResultDictionary, "amount");
				string currency = GetAsString(result.ResultDictionary, "currency");
				string purchase_token = GetAsString(result.ResultDictionary, "purchase_token");

				// The purchase is logged to the SDK only when amount, currency and purchase_token
				// are all present; success is reported either way.
				if (!string.IsNullOrEmpty(amount) && !string.IsNullOrEmpty(currency)
				    && !string.IsNullOrEmpty(purchase_token))
				{
					// Parsed with invariant culture, so "0.99" becomes 0.99 whatever the device
					// locale.
					float v = float.Parse(amount, NumberStyles.Float, CultureInfo.InvariantCulture);
					Debug.Log("[FB] Send LogPurchase " + v + " " + currency);
					FB.LogPurchase(v, currency);
				}

				if (_buyOnSuccess != null)
				{
					_buyOnSuccess();
				}
			}
		}

		/// <summary>
		/// Follows picture.data.url and returns null when any level is missing or of another type;
		/// the dictionary itself must be non-null.
		/// </summary>
		private static string GetPictureUrl(IDictionary<string, object> d)
		{
			object obj;
			if (d.TryGetValue("picture", out obj))
			{
				Dictionary<string, object> dd = obj as Dictionary<string, object>;
				if ((dd != null) && dd.TryGetValue("data", out obj))
				{
					Dictionary<string, object> ddd = obj as Dictionary<string, object>;
					if (ddd != null)
					{
						return GetAsString(ddd, "url");
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Default callback for publish requests sent without their own; it only logs.
		/// </summary>
		private static void OnFbResult(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				Debug.Log("[FB] Result=" + result.RawResult);
			}
			else
			{
				Debug.LogWarning("[FB] Result=" + result.RawResult);
			}
		}

		private static void OnGetPermission(ILoginResult result)
		{
			Debug.Log("[FB] OnGetPermission Result=" + result.RawResult);

			// The stored action runs before the grant is checked, whether or not the permission
			// was given.
			if (_afterGetPermission != null)
			{
				Action ac = _afterGetPermission;
				_afterGetPermission = null;
				ac();
			}

			// With the grant, the queue is flushed without asking again; without it, every queued
			// request fails with the reason "Cancelled" or "Error=" plus the SDK error.
			if (HasPermission("publish_actions"))
			{
				DoPendingActions(false);
			}
			else
			{
				HasNotPermission(!result.Cancelled ? "Error=" + result.Error : "Cancelled");
			}
		}

		private static void HasNotPermission(string error)
		{
			if (_pendingPublishActions == null)
			{
				return;
			}

			Debug.LogWarning("[FB] Has not permission publish_actions. Skip all commands");
			// The queue is detached before callbacks run, so a callback that publishes again
			// starts a new queue.
			List<PendingActions> pa = _pendingPublishActions;
			_pendingPublishActions = null;
			HasNotPermissionResult nop = new HasNotPermissionResult(error);
			foreach (PendingActions a in pa)
			{
				if (a.Responce != null)
				{
					a.Responce(nop);
				}
			}
		}

		private static void AddPendingAction(string url, bool doPost, Dictionary<string, string> postData,
			FacebookDelegate<IGraphResult> responce)
		{
			if (_pendingPublishActions == null)
			{
				_pendingPublishActions = new List<PendingActions>();
			}

			// Post data is kept by reference until the request is sent.
			_pendingPublishActions.Add(new PendingActions()
			{
				Url = url,
				Post = doPost,
				PostData = postData,
				Responce = responce
			});
		}

		/// <summary>
		/// The flag decides whether a missing publish_actions is requested: OnAuthenticate passes
		/// true, OnGetPermission passes false only after the grant is confirmed.
		/// </summary>
		private static void DoPendingActions(bool ascPublishPermission)
		{
			if ((_pendingPublishActions != null) && (_pendingPublishActions.Count > 0))
			{
				if (!HasPermission("publish_actions"))
				{
					if (ascPublishPermission)
					{
						GetPermission("publish_actions", null);
					}
				}
				else
				{
					// Detached before sending so the queue is emptied even if a response arrives
					// during the loop.
					List<PendingActions> pa = _pendingPublishActions;
					_pendingPublishActions = null;
					foreach (PendingActions a in pa)
					{
						DoPublishAction(a.Url, a.Post, a.PostData, a.Responce);
					}
				}
			}
		}

		/// <summary>
		/// Check stored email, if does not exist - get it from Facebook
		/// </summary>
		private static void CheckEmail()
		{
			// Asks only when a user is known and no email is cached for that same user id.
			if (!string.IsNullOrEmpty(UserId) && string.IsNullOrEmpty(Email))
			{
				FB.API("/me?fields=email", HttpMethod.GET, OnGetEmail);
			}
		}

		private static void OnGetEmail(IGraphResult result)
		{
			Debug.Log("[FB] OnGetEmail=" + result.RawResult);

			object onj;
			if ((result.ResultDictionary != null) && result.ResultDictionary.TryGetValue("email", out onj))
			{
				string email = onj as string;
				if (!string.IsNullOrEmpty(email))
				{
					// The setter stores "UserId;email" and raises OnEmailChanged.
					Email = email;
					return;
				}
			}

			Debug.LogWarning("[FB] Error get user email");
		}

		private static void OnPostVictory(IGraphResult result)
		{
			Debug.Log("[FB] OnPostVictory=" + result.RawResult);
			if (_onPostVictory != null)
			{
				// Success means not cancelled and no error text.
				_onPostVictory(!result.Cancelled && string.IsNullOrEmpty(result.Error));
			}
		}

		private static void OnUnlockAchievement(IGraphResult result)
		{
			Debug.Log("[FB] OnUnlockAchievement=" + result.RawResult);
			if (_onUnlockAchievement != null)
			{
				// Same rule as OnPostVictory, so a HasNotPermissionResult reports false here too.
				_onUnlockAchievement(!result.Cancelled && string.IsNullOrEmpty(result.Error));
			}
		}

		private static void DoPublishAction(string url, bool doPost, IDictionary<string, string> formData,
			FacebookDelegate<IGraphResult> responce)
		{
			if (responce == null)
			{
				responce = OnFbResult;
			}

			// The form data is passed for GET requests as well as POST.
			FB.API(url, !doPost ? HttpMethod.GET : HttpMethod.POST, responce, formData);
		}

		/// <summary>
		/// A null dictionary, missing key or non-string value all give null; a numeric value also
		/// gives null rather than its text.
		/// </summary>
		private static string GetAsString(IDictionary<string, object> d, string key)
		{
			if (d == null)
			{
				return null;
			}

			object o;
			d.TryGetValue(key, out o);

			return o as string;
		}

		#endregion
	}
}
