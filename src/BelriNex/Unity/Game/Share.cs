using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Client.Net;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Sounds;
using Unity.Statistics;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using LogLevel = Unity.Utils.LogLevel;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Static access to the game services. Each property is null until Init runs, and the ones that
    /// forward to UiEngine or Client need those set first.
    /// </summary>
    public static class Share
    {
        public static LogMaker.Factory LogFactory { get; private set; }
        public static PrefabLinks PrefabLinks { get; private set; }
        public static IStatisticClient Statistic { get; private set; }
        public static ISocnet Socnet { get; private set; }
        public static UiEngine UiEngine { get; private set; }
        public static Scenes Scenes
        {
            get { return UiEngine.Scenes; }
        }
        public static UiLayerManager UiLayerManager
        {
            get { return UiEngine.LayerManager; }
        }
        public static GameGraphics Graphics { get; private set; }
        public static Client.Net.Client Client { get; private set; }
        public static Pools Pools { get; private set; }
        public static SoundManager SoundManager { get; private set; }
        public static AudioEngine AudioEngine
        {
            get { return SoundManager.AudioEngine; }
        }
        public static TickController Tick { get; private set; }
        public static PrimaryScenes PrimaryScenes { get; private set; }
        public static PveAnimator PveAnimator { get; private set; }

        public static Config ConfigCity
        {
            get { return Client.Config.Config; }
        }
        public static BattleService BattleService
        {
            get { return Client.Battle; }
        }
        public static CityService CityService
        {
            get { return Client.City; }
        }
        public static User User
        {
            get { return Client.User; }
        }
        public static City City
        {
            get { return Client.User.City; }
        }
        public static Quests Quests
        {
            get { return Client.User.Pve.Quests; }
        }
        public static bool IsEditor
        {
            get { return Client.Editor != null; }
        }
        public static bool IsPveEditor
        {
            // The getter needs an editor client as well as the pref; the setter writes the pref
            // either way.
            get { return IsEditor && PlayerPrefs.GetInt("EditorPve") > 0; }
            set { PlayerPrefs.SetInt("EditorPve", value ? 1 : 0); }
        }
        public static bool IsDebug { get; private set; }
        public static AuthMode AuthMode { get; private set; }
        public static string AppVersion { get; private set; }
        public static DateTime StartTime { get; private set; }

        public static bool ApplicationIsQuiting { get; internal set; }

        internal static ClientContext ClientContext { get; private set; }

        /// <summary>
        /// Gives null before the client or auth exists, "id (Name)" when user info has a non-empty
        /// name, and the bare id otherwise.
        /// </summary>
        public static string GetUserName()
        {
            if (Client == null || Client.Auth == null)
            {
                return null;
            }
            var userId = Client.Auth.User;

            if (Client.Info != null &&
                Client.Info.User != null &&
                Client.Info.User.Has(userId, false))
            {
                var userInfo = Client.Info.User.Get(userId);
                return userId + (string.IsNullOrEmpty(userInfo.Name) ? string.Empty : (" (" + userInfo.Name + ")"));
            }

            return userId.ToString();
        }

        /// <summary>
        /// Needs Init to have run; it uses Statistic, Graphics, PrefabLinks and PrimaryScenes.
        /// </summary>
        public static void StartGame()
        {
            Debug.Log("Start game. User: " + GetUserName());

            Statistic.SendEvent("load_finish");

            Graphics.StartGame();
            UiModelRendererSimple.Init(PrefabLinks.UiModelCamera);
            PrimaryScenes.HomeScene.Push();
        }

        /// <summary>
        /// The order matters: the log factory comes before DebugLog and UiEngine, Graphics before
        /// SoundManager (its Camera3D) and the background layer, and UiEngine before ClientContext
        /// and every layer.
        /// </summary>
        public static void Init(PrefabLinks prefabLinks, Main launcher, string appVersion, bool focusState)
        {
            IsDebug = launcher.IsDebug;
            AuthMode = launcher.AuthMode;
            AppVersion = appVersion;
            StartTime = DateTime.UtcNow;

            // Statistic is created first; SessionStart and the load events are sent only at the
            // end of Init.
            Statistic = new StatisticClientFlurry(false);
            Statistic.TrackingId = "YOUR_FLURRY_API_KEY";
            Socnet = null;
            PrefabLinks = prefabLinks;

            LogFactory = UnityLog.Factory(LogLevel.Info);

            DebugLog.Log = LogFactory("DebugLog");

            Pools = new Pools(launcher.UiRootCanvas);

            UiEngine = new UiEngine(
                LogFactory,
                launcher.UiRootCanvas,
                launcher.GetComponentInChildren<EventSystem>(),
                prefabLinks.GetUiLayerPrefabByName,
                true
                );

            Graphics = new GameGraphics(focusState);

            PveAnimator = new PveAnimator();

            SoundManager = new SoundManager(Graphics.Camera3D);
            if(prefabLinks.AudioLinks != null)
            {
                prefabLinks.AudioLinks.InitDef(AudioEngine);
            }

            Tick = new TickController(50);

            var useXmlReplyLog = false;
            ClientContext = new ClientContext(
                UiEngine,
                LogFactory,
                launcher.Endpoints, 
                launcher.IsBaseEditor, launcher.IsDebug,
                launcher.RootKey, 
                5170, 
                useXmlReplyLog
            );

            Client = new Client.Net.Client(ClientContext);

            {
                // Braces keep these locals scoped. The background layer routes its disabling of
                // other backgrounds to Graphics and serves as the scene stack's back screenshot.
                var obj = (GameObject)UnityEngine.Object.Instantiate(PrefabLinks.UiBackgroundPrefab);
                UiLayerManager.AddLayer(obj, LayerUiMode.Background);
                var backingLayer = obj.GetComponent<BackingLayer>();
                backingLayer.OtherBacksDisabler = Graphics.DisableBackgrounds;
                Scenes.BackScreenshot = backingLayer;
            }

            PrimaryScenes = new PrimaryScenes();

            // The message box layer must exist before DebugLog warnings are routed to it.
            MessageBoxLayer.Instantiate();

            DebugLog.Warning = s => MessageBoxLayer.Warning(s); 

            Statistic.SessionStart(appVersion, DeviceId.GetDeviceUniqueIdentifier(), Lang.Get2LetterIsoCodeFromSystemLanguage());
            var d = new Dictionary<string, string>();
            d["version"] = appVersion;
            d["platform"] = "android";
            Statistic.SendEvent("load_start", d);
            Statistic.SendRepeatingEvent("load_start_rep", d, false, true);
        }
    }
}
