/*
 * Boots the game as a Unity component and forwards engine lifecycle callbacks to the shared
 * services held on Share. Start keeps the object across scene loads and settles the auth mode from
 * the page URL. It then creates the bug reporter outside editor mode, initialises Share from the
 * Config object's PrefabLinks and starts the connect scene. Only after that does it set admin or
 * VK credentials on Share.Client. Update, LateUpdate and the focus and pause callbacks null-check
 * each Share service they touch, because Start only logs a failed Share.Init. Quit and destroy
 * stop bug-report log capture, and destroy also disconnects the client and ends statistics.
 */
using System;
using System.Collections;
using Common.Net;
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class Main : MonoBehaviour
    {
        private const string AppVersion = "1.18";

        public string[] Endpoints;
        public GameMode GameMode;
        public AuthMode AuthMode;

        /// <summary>
        /// Stays null in editor mode, so every use below is null-checked.
        /// </summary>
        private Bugreport _bugreports;

        public string RootKey = string.Empty;
        /// <summary>
        /// Copied into UiLayerManager.UiLayer before Share.Init runs; the default is 5.
        /// </summary>
        public int UiLayerNum = 5;

        /// <summary>
        /// When the mode is not admin and VkLogin is non-empty, Start builds Share.Client.AuthData
        /// from this login and VkToken after initialisation.
        /// </summary>
        [SerializeField] internal string VkLogin = string.Empty;
        [SerializeField] internal string VkToken = string.Empty;
        /// <summary> только с GameMode.AdminEnter </summary>
        [SerializeField] internal string AdminLogin = string.Empty;
        /// <summary> только с GameMode.AdminEnter </summary>
        [SerializeField] internal string AdminPassword = string.Empty;
        /// <summary> только с GameMode.AdminEnter </summary>
        [SerializeField] internal string AdminVictimId = string.Empty;

        /// <summary>
        /// Every mode other than Release counts as debug, including Editor and AdminEnter.
        /// </summary>
        public bool IsDebug
        {
            get { return GameMode != GameMode.Release; }
        }

        public bool IsBaseEditor
        {
            get { return GameMode == GameMode.Editor; }
        }

        public bool IsAdmin
        {
            get { return GameMode == GameMode.AdminEnter; }
        }

        public bool IsVK
        {
            get { return AuthMode == AuthMode.VK; }
        }

        /// <summary>
        /// Last value received by OnApplicationFocus; false until a focus event arrives, and Start
        /// passes its current value to Share.Init.
        /// </summary>
        public bool FocusState { get; private set; }

        /// <summary>
        /// Runs as a coroutine, but all work happens before its single yield, so it finishes on the
        /// first frame. A missing PrefabLinks throws outside the try block and aborts startup.
        /// Failures inside Share.Init or FirstStart are only logged, and execution continues to the
        /// credential step.
        /// </summary>
        public IEnumerator Start()
        {
            DontDestroyOnLoad(gameObject);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // Resolves SocialAuto into a concrete mode before anything later in startup reads
            // AuthMode.
            CheckSocnetCorrect();

            Application.targetFrameRate = 60;

            // Editor mode runs without a bug reporter.
            if (!IsBaseEditor)
                _bugreports = new Bugreport(this, 3);

            var prefabLinks = GameObject.Find("Config").GetComponent<PrefabLinks>();
            if (prefabLinks == null)
                throw new Exception("Need PrefabLinks");

            try
            {
                UiLayerManager.UiLayer = UiLayerNum;
                Share.Init(prefabLinks, this, AppVersion, FocusState);
                // CompleteInit is reached only when Share.Init returned without throwing.
                if (_bugreports != null)
                    _bugreports.CompleteInit();

                Share.PrimaryScenes.ConnectScene.FirstStart();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }

            // Admin mode takes precedence over VK credentials; AdminVictimId is turned into an
            // object id by ObjectIdUtils.ParseObjectId.
            if (IsAdmin)
            {
                Share.Client.AuthData = AuthData.CreateAdmin(AdminLogin, AdminPassword, ObjectIdUtils.ParseObjectId(AdminVictimId));
            }
            else if (!string.IsNullOrEmpty(VkLogin))
            {
                Share.Client.AuthData = AuthData.CreateVk(VkLogin, VkToken);
            }
            yield return null;
        }

        /// <summary>
        /// Acts only in SocialAuto mode. A URL containing "_vk.html" selects VK, and one containing
        /// "_ok.html" selects Odnoklassniki, checked in that order. Otherwise an error is logged
        /// and the mode stays SocialAuto. Example: a page named index_ok.html becomes
        /// AuthMode.Odnoklassniki.
        /// </summary>
        private void CheckSocnetCorrect()
        {
            if (AuthMode == AuthMode.SocialAuto)
            {
                var url = Application.absoluteURL;
                if (url.Contains("_vk.html"))
                {
                    AuthMode = AuthMode.VK;
                    return;
                }

                if (url.Contains("_ok.html"))
                {
                    AuthMode = AuthMode.Odnoklassniki;
                    return;
                }

                Debug.LogError("[AuthMode.SocialAuto] Wrong URL=" + url);
            }
        }

        /// <summary>
        /// Searched with GetComponentInChildren on every access, not cached.
        /// </summary>
        public UiCanvas UiRootCanvas
        {
            get { return GetComponentInChildren<UiCanvas>(); }
        }

        /// <summary>
        /// Client-dependent checks run only when both the UI engine and the client exist, while
        /// graphics update independently. The fps line is logged at most once per 60 seconds of
        /// wall-clock time, measured from _lastFpsLog.
        /// </summary>
        public void Update()
        {
            if (Share.UiEngine != null)
            {
                Share.UiEngine.Update();
                if (Share.Client != null)
                {
                    CheckLag();
                    Share.PrimaryScenes.ConnectScene.CheckAutoDisconnect();
                    if (DateTime.Now - _lastFpsLog > TimeSpan.FromSeconds(60))
                    {
                        _lastFpsLog = DateTime.Now;
                        Debug.LogFormat("fps info: {0}", Share.Graphics.Fps.InfoString());
                    }
                }
            }

            if (Share.Graphics != null)
                Share.Graphics.Update();
        }

        /// <summary>
        /// Initialised when the component is created, so the first fps line appears about 60
        /// seconds later.
        /// </summary>
        private DateTime _lastFpsLog = DateTime.Now;

        public void LateUpdate()
        {
            if (Share.AudioEngine != null)
            {
                Share.AudioEngine.LateUpdate();
            }
        }

        public void OnApplicationQuit()
        {
            Share.ApplicationIsQuiting = true;
            if (_bugreports != null)
                _bugreports.LogMessageReceive = false;
        }

        /// <summary>
        /// Also stops log capture here, because OnDestroy can run without OnApplicationQuit. It
        /// then disconnects the client and ends the statistics session if they exist.
        /// </summary>
        public void OnDestroy()
        {
            if (_bugreports != null)
                _bugreports.LogMessageReceive = false;

            if (Share.Client != null)
                Share.Client.Disconnect();
            if (Share.Statistic != null)
                Share.Statistic.SessionEnd();
        }

        /// <summary>
        /// Pauses the fps counter while unfocused. On regaining focus it hides pending
        /// notifications and runs the external achievements check.
        /// </summary>
        public void OnApplicationFocus(bool focused)
        {
            FocusState = focused;
            if (Share.Graphics != null)
                Share.Graphics.Fps.GlobalPause(!focused);

            ApplicationFocused(focused);
            if (focused && Share.ClientContext != null)
                Share.ClientContext.HideNotifications();
            if (focused)
                AchievementsScene.CheckExternal();
        }

        /// <summary>
        /// Pause handling mirrors focus handling: resuming counts as gaining focus. After a resume
        /// it reruns the auto-disconnect check and calls ReconnectWithLoading if the session is no
        /// longer active.
        /// </summary>
        public void OnApplicationPause(bool paused)
        {
            if (Share.Graphics != null)
                Share.Graphics.Fps.GlobalPause(paused);

            ApplicationFocused(!paused);
            if (!paused && Share.Client != null)
            {
                Share.PrimaryScenes.ConnectScene.CheckAutoDisconnect();
                if (!Share.Client.SessionActive)
                    Share.PrimaryScenes.ConnectScene.ReconnectWithLoading();
            }
        }

        private void ApplicationFocused(bool focused)
        {
            if (Share.UiEngine != null)
                Share.UiEngine.ApplicationFocus(focused);
        }

        /// <summary>
        /// Lag is shown only while the session is active and ping lag exceeds 5 seconds. The layer
        /// is updated every frame, so it clears as soon as either condition fails.
        /// </summary>
        private void CheckLag()
        {
            bool hasLag = Share.Client.SessionActive && Share.Client.Ping.IsLagAbove(TimeSpan.FromSeconds(5));
            Ui.LagLayer.Instance().UpdateState(hasLag);
        }
    }
}
