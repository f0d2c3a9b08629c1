/*
 * Drives the startup connection and any later reconnects. The constructor creates the reconnect
 * and loading layers and hooks the client's connection events. Update polls every frame until the
 * social network and client storage are ready; Enter then builds auth data and asks the client to
 * enter. Entered and CheckReady close the scene and start the game, which sets _started so Update
 * stops polling. Afterwards, closed connections, failed auth and failed enters bring up the
 * reconnect layer with a message; retries call Share.Client.Enter again, with _trying marking an
 * attempt in progress.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using BelriNex.Client;
using BelriNex.Common;
using BelriNex.Common.Net;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Ui;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui
{
    public class ConnectScene : SceneBase
    {
        /// <summary>
        /// Idle limit in seconds; ShouldAutoDisconnect compares against the same 300.
        /// </summary>
        private const int AutoDisconnectSeconds = 300;
        private ReconnectLayer _reconnectLayer;
        private LoadingLayer _loadingLayer;
        /// <summary>
        /// Set by Entered during the first enter; CheckReady waits for it.
        /// </summary>
        private bool _cityReady;
        /// <summary>
        /// True from Enter until CheckReady finishes. While it is set, Update calls CheckReady
        /// instead of polling readiness, and Entered takes the first-start path.
        /// </summary>
        private bool _entering;
        /// <summary>
        /// Start time used for the 60-second long-wait log.
        /// </summary>
        private float _initTime;
        /// <summary>
        /// Makes the long-wait error log only once.
        /// </summary>
        private bool _tracePreloading;
        /// <summary>
        /// Set once the game has started. Update then returns at once, and IsInLoadingScene becomes
        /// false.
        /// </summary>
        private bool _started;
        /// <summary>
        /// True while a reconnect or re-enter attempt runs. OnConnectionClosed ignores closes while
        /// this scene is on the stack and no attempt runs.
        /// </summary>
        private bool _trying;

        /// <summary>
        /// The reconnect layer sits topmost and the loading layer at base level; both exist for the
        /// scene's whole life.
        /// </summary>
        public ConnectScene() : base("Connect", BackingSceneMode.Transparent)
        {
            _reconnectLayer = InstantiateLayer<ReconnectLayer>(Share.UiLayerManager, LayerUiMode.Topmost);
            _reconnectLayer.Init(ReconnectPressed);
            _loadingLayer = InstantiateLayer<LoadingLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _initTime = Time.realtimeSinceStartup;
            Share.Client.Disconnected += Disconnected;
            Share.Client.Auth.Authed += OnConnectionAuthed;
            Share.Client.Auth.Closed += OnConnectionClosed;
            Share.Client.EnterFailed += EnterFailed;
            Share.Client.Entered += Entered;
            Share.Client.Shutdown += Shutdown;
        }

        /// <summary>
        /// Holds DateTime.MinValue when no shutdown has been announced.
        /// </summary>
        public DateTime ShutdownTime { get; private set; }

        /// <summary>
        /// Shows the loading layer, pushes this scene and starts the native activity indicator,
        /// which CheckReady stops.
        /// </summary>
        public void FirstStart()
        {
            _loadingLayer.Active = true;
            _loadingLayer.Init();
            _reconnectLayer.Active = false;
            ShareUtils.Push(this);
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
            Handheld.StartActivityIndicator();
        }

        /// <summary>
        /// Retries with the progress display instead of the reconnect text. _entering is left as it
        /// is, so unless the first enter is still pending, Entered skips the first-start path and
        /// only closes the scene.
        /// </summary>
        public void ReconnectWithLoading()
        {
            _reconnectLayer.DeactivateNow();
            _loadingLayer.RestartProgress();
            _loadingLayer.Active = true;
            _trying = true;
            Share.Client.Enter();
        }

        /// <summary>
        /// Disconnects only when a session is active and the user has been idle past the limit.
        /// </summary>
        public void CheckAutoDisconnect()
        {
            if (Share.Client.SessionActive && ShouldAutoDisconnect())
            {
                Share.Client.Disconnect();
            }
        }

        /// <summary>
        /// Clears _trying, pushes this scene and swaps the loading layer for the reconnect layer.
        /// Callers that are starting an attempt must set _trying again afterwards.
        /// </summary>
        private void ShowText(string txt, string buttonText = null)
        {
            _trying = false;
            _reconnectLayer.ShowText(txt, buttonText);
            ShareUtils.Push(this);
            _reconnectLayer.Active = true;
            _loadingLayer.Active = false;
        }

        private void ReconnectPressed()
        {
            // ShowText resets _trying, so it is set to true again after that call and before
            // entering.
            ShowText(LangUtils.Lang("ReconnectLayer.Reconnection"));
            _trying = true;
            Share.Client.Enter();
        }

        private void ClosePressed()
        {
            Application.Quit();
        }

        /// <summary>
        /// DateTime.MinValue means no shutdown is scheduled; otherwise the time is shown in local
        /// HH:mm.
        /// </summary>
        private void Shutdown(DateTime time)
        {
            ShutdownTime = time;
            if (time != DateTime.MinValue)
            {
                MessageBoxLayer.ShowOkDialog(LangUtils.Lang("ReconnectLayer.ShutdownHeader"), LangUtils.Lang("ReconnectLayer.ShutdownText", time.ToLocalTime().ToString("HH:mm")));
            }
        }

        /// <summary>
        /// Unity's sleepTimeout of -1 (SleepTimeout.NeverSleep) keeps the screen on while
        /// connected. On the first start, the user's clan is fetched and the game starts through
        /// CheckReady. Every enter joins the country chat and closes this scene if it is on top.
        /// </summary>
        private void Entered()
        {
            Screen.sleepTimeout = -1;
            if (_entering)
            {
                _cityReady = true;
                if (Share.User.Clan != ObjectId.None)
                {
                    Share.Client.Info.Clan.Fetch(Share.User.Clan);
                }
                CheckReady();
                Share.Statistic.SetUserId(FlurryUtils.UserId());
            }
            Share.Client.Chat.Enter(Share.User.Country);
            Share.PrimaryScenes.Chat.Subscribe();
            if (Share.Scenes.TopScene == this)
            {
                CloseEverything();
            }
            var notificationData = NotificationUtils.MakeNotificationData();
            if (notificationData != null)
            {
                Share.Client.Notification.Setup(notificationData.Value);
            }
            PrecalculationsWithConfig();
        }

        /// <summary>
        /// Hides the quest dialog if it exists, then pops back to the home scene when it is on the
        /// stack; otherwise it only closes this scene.
        /// </summary>
        private void CloseEverything()
        {
            if (Share.PrimaryScenes.QuestDialogMade())
            {
                Share.PrimaryScenes.QuestDialog.Active = false;
            }
            if (IsHomeSceneMade() && Share.PrimaryScenes.HomeScene.OnStack)
            {
                Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
            }
            else
            {
                Close();
            }
        }

        private bool IsHomeSceneMade()
        {
            return Share.PrimaryScenes != null && Share.PrimaryScenes.HomeSceneMade();
        }

        /// <summary>
        /// The loading phase is when this scene is on top and the game hasn't started yet.
        /// </summary>
        private bool IsInLoadingScene()
        {
            return Share.Scenes.TopScene == this && !_started;
        }

        /// <summary>
        /// During loading, the loading layer handles the reason and the battle-start time. Later
        /// failures show the battle text instead, and _trying is set so the next close isn't
        /// ignored.
        /// </summary>
        private void EnterFailed(FailureReason reason, TimeSpan battleStart)
        {
            if (IsInLoadingScene())
            {
                _loadingLayer.EnterFailed(reason, battleStart);
            }
            else
            {
                ShowText(LangUtils.Lang("ReconnectLayer.Battle"));
                _trying = true;
            }
        }

        /// <summary>
        /// Only failures act here; Success and other results return, and progress continues through
        /// Entered. Nothing happens while the application is quitting.
        /// </summary>
        private void OnConnectionAuthed(AuthResult result)
        {
            if (Share.ApplicationIsQuiting)
            {
                return;
            }
            switch (result)
            {
                case AuthResult.OldClient:
                    AuthFailedOldClient();
                    return;
                case AuthResult.ConnectionFailure:
                    // With no network reachability, a different prompt is shown.
                    ShowText(LangUtils.Lang(Application.internetReachability == NetworkReachability.NotReachable ? "ReconnectLayer.AskNoNet" : "ReconnectLayer.Failed"), LangUtils.Lang("Yes"));
                    return;
                case AuthResult.UnknownCredentials:
                    ShowText(LangUtils.Lang("ReconnectLayer.Failed"), LangUtils.Lang("Yes"));
                    return;
                case AuthResult.Success:
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Replaces the reconnect callback with ClosePressed, so the layer's button quits the
        /// application.
        /// </summary>
        private void AuthFailedOldClient()
        {
            ShowText(LangUtils.Lang("ReconnectLayer.OldClient"), LangUtils.Lang("Close"));
            _reconnectLayer.Init(ClosePressed);
        }

        /// <summary>
        /// Returns early while quitting, or when this scene is already on the stack and no attempt
        /// is running (&amp;&amp; binds before ||). Otherwise it unwinds to home, clears the UI
        /// state and asks whether to reconnect.
        /// </summary>
        private void OnConnectionClosed()
        {
            if (Share.ApplicationIsQuiting || OnStack && !_trying)
            {
                return;
            }
            if (IsHomeSceneMade() && Share.PrimaryScenes.HomeScene.OnStack)
            {
                Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
            }
            if (Share.Client != null)
            {
                UserLabelUpdater.Instance.Clear();
            }
            if (Share.UiEngine != null)
            {
                Share.UiEngine.Freezer.Reset();
            }
            if (IsHomeSceneMade())
            {
                Share.PrimaryScenes.Chat.Unsubscribe();
            }
            // Unity's sleepTimeout of -2 (SleepTimeout.SystemSetting) restores the device's own
            // sleep setting.
            Screen.sleepTimeout = -2;
            // Users who were idle past the limit see the auto-disconnect message instead of the
            // normal prompt.
            if (ShouldAutoDisconnect())
            {
                ShowText(LangUtils.Lang("ReconnectLayer.AutoDisconnect"), LangUtils.Lang("ReconnectLayer.AutoDisconnectYes"));
                return;
            }
            ShowText(LangUtils.Lang(Application.internetReachability == NetworkReachability.NotReachable ? "ReconnectLayer.AskNoNet" : "ReconnectLayer.Ask"), LangUtils.Lang("Yes"));
        }

        protected override void BackButtonPressed()
        {
            ClosePressed();
        }

        /// <summary>
        /// True when the last UI action is more than 300 s old; for example, 301 s idle gives true
        /// and 300 s gives false.
        /// </summary>
        private bool ShouldAutoDisconnect()
        {
            return DateTime.UtcNow - Share.UiEngine.LastAction() > TimeSpan.FromSeconds(300.0);
        }

        private static void Disconnected()
        {
            Debug.Log("Client disconnected");
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            return null;
        }

        /// <summary>
        /// With no social network the check always passes. When the network is ready, the storage
        /// prefix is set to the social id; Update calls this before ClientContextReady, so the
        /// prefix is in place before storage is checked.
        /// </summary>
        private static bool SocnetReady()
        {
            if (Share.Socnet == null)
            {
                return true;
            }
            var ready = Share.Socnet.Ready;
            if (ready)
            {
                Share.ClientContext.StoragePrefix = Share.Socnet.MySocialId;
            }
            return ready;
        }

        /// <summary>
        /// While the storage isn't loaded, each call pings it and reports not ready.
        /// </summary>
        private bool ClientContextReady()
        {
            if (Share.ClientContext.Loaded)
            {
                return true;
            }
            Share.Client.PingStorage();
            return false;
        }

        /// <summary>
        /// Builds social auth data only when a social network exists and no auth data is set yet.
        /// An unknown AuthMode is logged and leaves the auth data unset.
        /// </summary>
        private void MakeAuthData()
        {
            if (Share.Socnet != null)
            {
                Debug.Log("MakeAuthData. MySocialId=" + Share.Socnet.MySocialId + " at " + Share.Socnet.Type);
                if (Share.Client != null && !Share.Client.AuthData.HasValue)
                {
                    switch (Share.AuthMode)
                    {
                        case AuthMode.VK:
                            Share.Client.AuthData = AuthData.CreateSocial(UserCredentialsType.Vk, Share.Socnet.MySocialId, Share.Socnet.AuthKey);
                            break;
                        case AuthMode.Odnoklassniki:
                            Share.Client.AuthData = AuthData.CreateSocial(UserCredentialsType.Ok, Share.Socnet.MySocialId, Share.Socnet.AuthKey);
                            break;
                        default:
                            Debug.LogError("MakeAuthData. Undefined AuthMode= " + Share.AuthMode);
                            break;
                    }
                }
                else
                {
                    Debug.LogWarning("AuthData already created for socnet " + Share.Socnet.Type);
                }
            }
        }

        /// <summary>
        /// Runs once the city is ready. It stops the indicator, closes this scene, sets _started
        /// and starts the game.
        /// </summary>
        private void CheckReady()
        {
            if (_cityReady)
            {
                Debug.LogFormat("Ready: {0}", Share.Client.Info.User.Get(Share.Client.Auth.User));
                _entering = false;
                _loadingLayer.WaitForBattle.gameObject.SetActive(false);
                Handheld.StopActivityIndicator();
                Close();
                _started = true;
                Share.StartGame();
            }
        }

        /// <summary>
        /// Polls readiness every frame until the first enter begins, then waits in CheckReady.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (_started)
            {
                return;
            }
            if (!_entering)
            {
                if (SocnetReady() && ClientContextReady())
                {
                    Enter();
                }
                else
                {
                    // If the social network is ready but storage still isn't loaded 7 s after
                    // CreateStorageTime, the unloaded storage is reset. For example, 7.2 s passes
                    // the check, 6.9 s does not.
                    if (SocnetReady() && (DateTime.UtcNow - Share.ClientContext.CreateStorageTime).TotalSeconds >= 7.0)
                    {
                        Debug.Log("Storage can't be inited. Reseting to null");
                        Share.ClientContext.ResetNotLoadedStorage();
                    }
                    else if (!_tracePreloading && Time.realtimeSinceStartup - _initTime >= 60f)
                    {
                        _tracePreloading = true;
                        Debug.LogError(string.Concat("Long wait loading: Socnet=", Share.Socnet, " SocnetReady=", SocnetReady(), " ClientContext=", Share.ClientContext, " ClientContext.Loaded=", Share.ClientContext.Loaded));
                    }
                }
                return;
            }
            CheckReady();
        }

        /// <summary>
        /// _entering is set before Client.Enter, so the Entered callback takes the first-start
        /// path.
        /// </summary>
        private void Enter()
        {
            _entering = true;
            MakeAuthData();
            Share.Client.Enter();
            _loadingLayer.SetText(LangUtils.Lang("Loading.Connecting"));
            PrecalculationsWithoutConfig();
        }

        private void PrecalculationsWithoutConfig()
        {
        }

        /// <summary>
        /// Runs after each enter.
        /// </summary>
        private void PrecalculationsWithConfig()
        {
            Share.PrimaryScenes.ShopScene.PreFill();
        }
    }
}
