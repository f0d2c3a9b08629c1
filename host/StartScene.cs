using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve;
using TMPro;
using Unity.Utils.Animations;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BelriNex.Host
{
    /// <summary>
    /// Builds in code what the engine loads from the start scene, with placeholder prefabs, and runs
    /// its frames.
    /// </summary>
    public static partial class StartScene
    {
        /// <summary>
        /// UI prefabs get their widgets' own parts too (a header's text, a label's name field).
        /// </summary>
        private const int UiDepth = 3;

        /// <summary>
        /// The main camera, "Config" with the prefab links and "Main" with the UI canvas and the event
        /// system. The endpoint is the game server's address, optionally with ":port". Each setting
        /// "Field=value" sets a field of Main as the engine player's inspector does (GameMode, AuthMode,
        /// AdminLogin, AdminPassword, AdminVictimId).
        /// </summary>
        public static Main Build(string endpoint, params string[] settings)
        {
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";
            BuildConfig();
            return BuildMain(endpoint, settings);
        }

        private static void BuildConfig()
        {
            var config = Object.Instantiate(PlaceholderPrefab.Create<PrefabLinks>());
            config.name = "Config";
            var links = config.GetComponent<PrefabLinks>();
            links.UiLayerPrefabs = typeof(UiLayerBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(UiLayerBase)) && !t.IsAbstract && !t.ContainsGenericParameters)
                .Select(t => WithNamedParts(PlaceholderPrefab.Create(t, true, UiDepth)))
                .ToArray();
            LinkLayerPrefabs(links.UiLayerPrefabs);
            // Sprite lists are indexed by resource and league: four blank sprites cover the
            // resources and the starter leagues.
            Sprites(links, 4);
            links.UiSelectedBuildingNamePrefab = UiPrefab<SelectedBuildingNameAnimator>();
            links.UiSelectedBuildingNamePrefab.AddComponent<CanvasGroup>();
            links.BuildingHitPointsBarPrefab = HitPointsBarPrefab();
            links.UnitHitPointsBarPrefab = HitPointsBarPrefab();
            links.UnitPanelWithHeaderPrefab = UiPrefab<WeaponPanelScript>();
            links.UnitPanelWithHeaderPrefab.AddComponent<Toggle>();
            var panel = links.UnitPanelWithHeaderPrefab.GetComponent<WeaponPanelScript>();
            panel.LevelPanel.AddComponent<Image>();
            panel.RequirementText.AddComponent<TextMeshProUGUI>();
            links.UiBuildProgressbarPrefab = UiPrefab<BuildingProgressBar>();
            links.UiCollectGoldIconPrefab = UiPrefab<MineBuildingCollectIconSwitcher>();
            links.UiCollectSteamIconPrefab = UiPrefab<MineBuildingCollectIconSwitcher>();
            links.UiBarraksTimerPrefab = UiPrefab<BarracksTimer>();
            links.UiSpellTimerPrefab = UiPrefab<BarracksTimer>();
            links.UiLaboratoryTimerPrefab = UiPrefab<LaboratoryTimer>();
            links.UiShipTimerPrefab = UiPrefab<PveShipTimer>();
            links.UiAddResources = UiPrefab<AddResources>();
            links.UiBackgroundPrefab = PlaceholderPrefab.Create<BackingLayer>(true);
            links.MainScenePrefab = PlaceholderPrefab.Create<Transform>();
            links.MainScenePrefab.name = "MainScene";
            links.UiModelCamera = PlaceholderPrefab.Create<Camera>();
            links.UiModelCamera.GetComponent<Camera>().targetTexture = new RenderTexture(256, 256, 24);

            PlaceholderPrefab.AddFilled(config, typeof(BackgroundEnvironment));
            // Text styles: UI text prefabs.
            var fonts = PlaceholderPrefab.AddFilled(config, typeof(FontsLinks));
            foreach (var field in typeof(FontsLinks).GetFields().Where(f => f.FieldType == typeof(GameObject)))
                field.SetValue(fonts, UiPrefab<TextMeshProUGUI>());
            var buildings = Link<BuildingLinks>(config);
            buildings.ArrowPrefab = Prefab<SelectedBuildingArrowAnimator>(false);
            buildings.ClanBunkerRuiner.HomePrefab = Prefab<Transform>(false);
            Link<CreaturesLinks>(config);
            var units = Link<UnitLinks>(config);
            units.UnitBuilderPrefab = Prefab<BuilderAnimator>(false);
            AddPart(units.UnitBuilderPrefab, "Propeller", typeof(RotateBySpeed));
            units.UnitMelee = new[] {Prefab<Transform>(false)};
            units.UnitArcher = new[] {Prefab<Transform>(false)};
            // The other unit kinds of the starter config, with the animators their battle parts look up.
            units.UnitTank = new[] {Prefab<GiantAnimatorUnity>(false)};
            units.UnitThief = new[] {Prefab<ThiefAnimatorUnity>(false)};
            units.UnitWallBomber = new[] {Prefab<BomberAnimatorUnity>(false)};
            units.UnitAir = new[] {Prefab<Transform>(false)};
            units.UnitBazooka = new[] {Prefab<Transform>(false)};
            units.UnitHealer = new[] {Prefab<Transform>(false)};
            units.UnitDragon = new[] {Prefab<Transform>(false)};
            units.SpellShell = units.SpellMedkit = units.SpellAOE = new[] {Prefab<Transform>(false)};
            Link<PveLinks>(config);
            Link<QuestLinks>(config);
            // The healer's bullet has a prefab for each of its three stages.
            Link<PrefabBattleLinks>(config).BulletUnitHealerPrefab = new[] {Prefab<Transform>(false), Prefab<Transform>(false), Prefab<Transform>(false)};
            // A tenth of a second of silence for each UI sound, and track names for the home and
            // battle scenes, whose blank track files ship in StreamingAssets/music.
            var audio = Link<AudioLinks>(config);
            audio.Ui.Entries = Enum.GetValues(typeof(AudioSounds)).Cast<AudioSounds>().Where(s => s != AudioSounds.None)
                .Select(s => new BelriNex.Unity.Game.Audio.AudioUiEntry {Type = s, Clip = AudioClip.Create(s.ToString(), 4410, 1, 44100, false)}).ToArray();
            SoundPreset(audio.HomeScenePreset, "home");
            SoundPreset(audio.BattleScenePreset, "battle");
            LinkCity(links);
            LinkArmy(links);
            LinkSeaMap(links);
            LinkBattle(links);
            LinkSocial(links);
            LinkSettings(links);
        }

        // What each group of screens looks up beyond the shared parts, in StartScene.<Group>.cs.
        static partial void LinkCity(PrefabLinks links);
        static partial void LinkArmy(PrefabLinks links);
        static partial void LinkSeaMap(PrefabLinks links);
        static partial void LinkBattle(PrefabLinks links);
        static partial void LinkSocial(PrefabLinks links);
        static partial void LinkSettings(PrefabLinks links);

        /// <summary>
        /// A link component on its own child of Config.
        /// </summary>
        private static T Link<T>(GameObject config) where T : Component
        {
            var obj = Object.Instantiate(PlaceholderPrefab.Create<T>());
            obj.transform.SetParent(config.transform, false);
            return obj.GetComponent<T>();
        }

        /// <summary>
        /// A scene's sounds: track names for its sky, land and music, at full volume, as its effects.
        /// </summary>
        private static void SoundPreset(global::Unity.Sounds.EnvironmentSoundsPreset preset, string scene)
        {
            preset.SkySoundPath = scene + "_sky";
            preset.LandSoundPath = scene + "_land";
            preset.EnvironmentMusicPath = scene + "_music";
            preset.MinSkySoundVolume = preset.MaxSkySoundVolume = preset.MinLandSoundVolume = preset.MaxLandSoundVolume = 1;
            preset.EnvironmentVolume = preset.MinEffectsVolume = preset.MaxEffectsVolume = 1;
        }

        /// <summary>
        /// Fills the layers' prefab fields whose prefab must carry a component, which the blank fill
        /// leaves out.
        /// </summary>
        private static void LinkLayerPrefabs(GameObject[] layers)
        {
            var chat = Layer<ChatLayer>(layers);
            ChatList(chat.GlobalMessagesContent, chat.GlobalChat);
            ChatList(chat.ClanMessagesContent, chat.ClanChat);
            var shop = Layer<ShopLayer>(layers);
            shop.ShopCategoryButtonPrefab = UiPrefab<ShopCategoryButton>();
            shop.ShopButtonPrefab = UiPrefab<ShopButton>();
            shop.CategoryContent.content = (RectTransform)AddPart(shop.CategoryContent.gameObject, "Content", typeof(FlexGridLayoutUnity)).transform;
            // Sprites are read by index: six cover the longest list (the resource lots).
            Sprites(shop, 6);
            AddPart(Layer<MessageBoxLayer>(layers).CancelButton, "Text", typeof(TextMeshProUGUI));
            Layer<PveTutorialFingerLayer>(layers).Finger.AddComponent<PveFingerAnimationController>();
            var journal = Layer<JournalLayer>(layers).ScrollOptimizer;
            journal.MessageViewPrefabs = new[] {UiPrefab<JournalBattlePanelElements>(), UiPrefab<JournalClanInvitePanelElements>(), UiPrefab<JournalMessagePanelElements>()};
            foreach (var row in journal.MessageViewPrefabs)
                AddPart(row, "NewMessageLabel", typeof(RectTransform));
            journal.ScrollRect = journal.gameObject.AddComponent<ScrollRect>();
            journal.ScrollRect.content = (RectTransform)AddPart(journal.gameObject, "Content", typeof(RectTransform)).transform;
            var home = Layer<HomeSceneLayer>(layers);
            AddPart(home.UnseenLeagueChanged, "Indicator", typeof(UnseenNotifierIndicator));
            AddPart(home.ShopButtonNotifier, "Indicator", typeof(UnseenNotifierIndicator));
            AddPart(home.AchievementsBlock.UnseenObj, "Indicator", typeof(UnseenNotifierIndicator));
        }

        /// <summary>
        /// Fills the sprite lists of a component with count blank sprites.
        /// </summary>
        private static void Sprites(Component owner, int count)
        {
            foreach (var field in owner.GetType().GetFields().Where(f => f.FieldType == typeof(Sprite[])))
                field.SetValue(owner, Enumerable.Range(0, count).Select(i => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero)).ToArray());
        }

        /// <summary>A hit points bar: a slider whose fill is an image.</summary>
        private static GameObject HitPointsBarPrefab()
        {
            var bar = UiPrefab<HitPointsBar>();
            bar.GetComponent<Slider>().fillRect = (RectTransform)AddPart(bar, "Fill", typeof(Image)).transform;
            return bar;
        }

        /// <summary>
        /// A chat tab: a scroll view whose content holds only the message panels.
        /// </summary>
        private static void ChatList(RectTransform content, GameObject tab)
        {
            var list = content.gameObject.AddComponent<ChatMessagesScrollOptimizer>();
            list.Prefab = UiPrefab<ChatMessage>();
            list.ScrollRect = tab.AddComponent<ScrollRect>();
            list.ScrollRect.content = content;
        }

        private static T Layer<T>(GameObject[] layers) where T : UiLayerBase
        {
            return layers.First(l => l.name == typeof(T).Name).GetComponent<T>();
        }

        private static GameObject UiPrefab<T>() where T : Component
        {
            return Prefab<T>(true);
        }

        private static GameObject Prefab<T>(bool ui) where T : Component
        {
            return WithNamedParts(PlaceholderPrefab.Create(typeof(T), ui, UiDepth));
        }

        /// <summary>
        /// Gives a placeholder the children its scripts look up by name rather than through fields.
        /// </summary>
        private static GameObject WithNamedParts(GameObject prefab)
        {
            foreach (var header in prefab.GetComponentsInChildren<WindowHeader>(true))
                AddParts(header.gameObject, "Text", typeof(TextMeshProUGUI), "BackButton", typeof(Button), "CloseButton", typeof(Button), "Title", typeof(RectTransform));
            foreach (var amount in prefab.GetComponentsInChildren<ResourceAmount>(true))
                AddParts(amount.gameObject, "Amount", typeof(TextMeshProUGUI), "Icon", typeof(Image));
            foreach (var cost in prefab.GetComponentsInChildren<CostButton>(true))
                AddParts(cost.gameObject, "Cost", typeof(TextMeshProUGUI), "Icon", typeof(Image), "Button", typeof(Image));
            foreach (var time in prefab.GetComponentsInChildren<TimeAgoScript>(true))
                if (time.GetComponent<TextMeshProUGUI>() == null)
                    time.gameObject.AddComponent<TextMeshProUGUI>();
            // Parts whose code hides their parent sit in a row of their own.
            foreach (var row in Rows)
                foreach (var owner in prefab.GetComponentsInChildren(row.Key, true))
                    foreach (var name in row.Value)
                        InRow(owner, name);
            return prefab;
        }

        private static readonly Dictionary<Type, string[]> Rows = new Dictionary<Type, string[]>
        {
            {typeof(ShopButton), new[] {"BuiltText", "BuildTime", "Cooldown", "Available"}},
            {typeof(ShopCategoryButton), new[] {"CategoryAvailableItemsText"}},
            {typeof(AchievementPanel), new[] {"Reward"}},
            {typeof(ProducerViewScript), new[] {"NowButton"}},
            {typeof(BuildingInfoScript), new[] {"UpgradeNeedTime", "UpgradeNeedHQ", "ListHeader", "Range", "TrapRange", "Favorite"}},
            {typeof(MessageBoxLayer), new[] {"InputField"}},
        };

        /// <summary>
        /// Moves the owner's part, when a child of the owner's object, into a row object of its own.
        /// </summary>
        private static void InRow(Component owner, string name)
        {
            var part = owner.GetType().GetField(name).GetValue(owner);
            var transform = part is GameObject ? ((GameObject)part).transform : (part as Component)?.transform;
            if (transform == null || transform.parent != owner.transform)
                return;
            transform.SetParent(AddPart(owner.gameObject, name + "Row", typeof(RectTransform)).transform, false);
        }

        /// <summary>
        /// Adds blank children to a placeholder: pairs of name and the component each carries.
        /// </summary>
        private static void AddParts(GameObject parent, params object[] parts)
        {
            for (int i = 0; i < parts.Length; i += 2)
                AddPart(parent, (string)parts[i], (Type)parts[i + 1]);
        }

        private static GameObject AddPart(GameObject parent, string name, Type component)
        {
            var part = PlaceholderPrefab.Create(component, true, UiDepth);
            part.name = name;
            part.transform.SetParent(parent.transform, false);
            return part;
        }

        private static Main BuildMain(string endpoint, string[] settings)
        {
            var obj = new GameObject("Main");
            var canvas = Object.Instantiate(PlaceholderPrefab.Create<UiCanvas>(true));
            canvas.name = "UiCanvas";
            canvas.AddComponent<Canvas>();
            canvas.transform.SetParent(obj.transform, false);
            new GameObject("EventSystem", typeof(EventSystem)).transform.SetParent(obj.transform, false);

            var main = obj.AddComponent<Main>();
            main.Endpoints = new[] { endpoint };
            main.GameMode = GameMode.Debug;
            main.AuthMode = AuthMode.Default;
            foreach (var setting in settings)
            {
                var pair = setting.Split(new[] { '=' }, 2);
                var field = typeof(Main).GetField(pair[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                    throw new ArgumentException("Main has no field " + pair[0]);
                field.SetValue(main, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1], true) : pair[1]);
            }
            obj.AddComponent<DebugHotkeys>();
            if (main.GameMode == GameMode.Debug)
                obj.AddComponent<DebugBattle>();
            return main;
        }

        /// <summary>
        /// Runs up to count frames, each lasting at least Engine.FrameDuration of real time so the
        /// network keeps pace, and stops early once until gives true. Logs each change of the top
        /// scene. Returns the frames run.
        /// </summary>
        public static int RunFrames(int count, Func<bool> until = null)
        {
            var clock = Stopwatch.StartNew();
            SceneBase top = null;
            for (int i = 0; i < count; i++)
            {
                if (until != null && until())
                    return i;
                UnityEngine.Engine.RunFrames(1);
                if (Share.UiEngine != null && Share.Scenes.TopScene != top)
                {
                    top = Share.Scenes.TopScene;
                    UnityEngine.Debug.Log("Host: top scene " + (top != null ? top.Name : "none") + " at frame " + Time.frameCount);
                }
                var ahead = TimeSpan.FromSeconds((i + 1) * UnityEngine.Engine.FrameDuration) - clock.Elapsed;
                if (ahead > TimeSpan.Zero)
                    Thread.Sleep(ahead);
            }
            return count;
        }
    }
}
