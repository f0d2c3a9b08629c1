/*
 * Lazily creates and caches the game's main screens and layered scenes, and offers Show methods
 * that bind data to a screen and push it through ShareUtils.Push. Most getters build their object
 * on first access with the ?? pattern and then return that same object. The *Made methods read the
 * fields directly, so callers can test whether a screen exists without creating it. Layered scenes
 * are built from Share.UiLayerManager with a name, a backing mode and a UI mode. Some Show methods
 * only call the layer's own Show and do not push anything.
 */
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using BelriNex.Unity.Game.Ui.Quests;
using System;
using Common.Nexus;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary> 
    /// 	Хранит ссылки на все основные сцены игры и/или заставки до них.
    /// </summary>
    public class PrimaryScenes
    {
        #region Fields

        /// <summary>
        /// Each backing field stays null until its property is first read, so a screen that is
        /// never opened is never constructed.
        /// </summary>
        HomeScene _homeScene;
        BaseEditorScene _baseEditorScene;
        ConnectScene _connectScene;
        ArmyScene _armyScene;
        LabScene _labScene;

        BattleScene _battleScene;

        SceneBase _settingsScene;
        AchievementsScene _achievementsScene;
        ShopScene _shopScene;
        JournalScene _journalScene;
        BuildingInfoScene _buildingInfo;
        LayeredScene<InfoAndRatingsLayer> _infoAndRatings;
        SeeUserScene _seeUser;

        PveScene _pveScene;
        LayeredScene<PveArmyPickerLayer> _pveArmyPicker;
        LayeredScene<PveWhatArmyLayer> _pveWhatArmy;

        LayeredScene<ChooseTroopsForHelpLayer> _troopsForHelp;
        LayeredScene<CreateClanLayer> _createClan;
        LayeredScene<RateMeLayer> _rateMe;

        SelectBattleScene _selectBattle;
        QuestDialogLayer _questDialog;
        ChatLayer _chat;

        #endregion

        #region State

        /// <summary>
        /// Raised only inside the ShopScene getter, when the shop is first constructed, so a
        /// handler added after that never receives it.
        /// </summary>
        public event Action<ShopScene> ShopSceneCreated;

        /// <summary>
        /// Reads the field rather than the HomeScene property, so the check never constructs the
        /// scene; the other *Made methods work the same way.
        /// </summary>
        public bool HomeSceneMade()
        {
            return _homeScene != null;
        }

        public bool JournalSceneMade()
        {
            return _journalScene != null;
        }

        public bool PveSceneMade()
        {
            return _pveScene != null;
        }

        public bool QuestDialogMade()
        {
            return _questDialog != null;
        }
        
        #endregion

        #region Screens

        public HomeScene HomeScene { get { return _homeScene ?? (_homeScene = new HomeScene()); } }

        public BaseEditorScene BaseEditorScene { get { return _baseEditorScene ?? (_baseEditorScene = new BaseEditorScene()); } }

        public ConnectScene ConnectScene { get { return _connectScene ?? (_connectScene = new ConnectScene()); } }

        public ChatLayer Chat 
        { 
            // Init runs only on the first read, because the initialized layer is cached and
            // returned unchanged afterwards.
            get { return _chat ?? (_chat = Share.UiLayerManager.InstantiateLayer<ChatLayer>(LayerUiMode.Base).Init()); }
        }

        public ArmyScene ArmyScene 
        {
            get { return _armyScene ?? (_armyScene = new ArmyScene()); }
        }

        public LabScene LabScene 
        {
            get { return _labScene ?? (_labScene = new LabScene()); }
        }

        public SelectBattleScene SelectBattleScene 
        { 
            get { return _selectBattle ?? (_selectBattle = new SelectBattleScene()); }
        }

        public LayeredScene<PveArmyPickerLayer> PveArmyPickerScene 
        {
            // The same pattern repeats for the other layered scenes: the name string, the backing
            // mode and the UI mode passed here are fixed when the scene is first created.
            get { return _pveArmyPicker ?? (_pveArmyPicker = new LayeredScene<PveArmyPickerLayer>(
                Share.UiLayerManager, "armypicker", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }

        public LayeredScene<PveWhatArmyLayer> PveWhatArmyScene 
        {
            get { return _pveWhatArmy ?? (_pveWhatArmy = new LayeredScene<PveWhatArmyLayer>(Share.UiLayerManager,
                "pvewhatarmy", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }

        public LayeredScene<ChooseTroopsForHelpLayer> ChooseTroopsForHelpScene
        {
            // Unlike its neighbours, this scene uses Default backing and Popup mode.
            get { return _troopsForHelp ?? (_troopsForHelp = new LayeredScene<ChooseTroopsForHelpLayer>(
                Share.UiLayerManager, "troopsForHelp", BackingSceneMode.Default, LayerUiMode.Popup)); }
        }

        public LayeredScene<CreateClanLayer> CreateClanScene
        {
            get { return _createClan ?? (_createClan = new LayeredScene<CreateClanLayer>(
                Share.UiLayerManager, "createClan", BackingSceneMode.Transparent, LayerUiMode.Base)); }
        }

        public LayeredScene<RateMeLayer> RateMeScene
        {
            // Layer.Init() runs once, on creation, and its return value is what is cached.
            get { return _rateMe ?? (_rateMe = new LayeredScene<RateMeLayer>(
                Share.UiLayerManager, "rateMe", BackingSceneMode.Transparent, LayerUiMode.Base).Layer.Init()); }
        }
        
        public QuestDialogLayer QuestDialog 
        {
	        // The dialog is a Popup-mode layer, initialized once and reused for every quest.
	        get { return _questDialog ?? (_questDialog = Share.UiLayerManager.InstantiateLayer<QuestDialogLayer>(LayerUiMode.Popup).Init()); }
        }

        public void ShowArmy(ProducerBuilding producer)
        {
            // The value returned by Bind is what gets pushed.
            ShareUtils.Push(ArmyScene.Bind(producer));
        }

        public void ShowLaboratory(LaboratoryBuilding lab)
        {
            // The cached lab scene is rebound to the given building before each push, replacing
            // any earlier binding.
            LabScene scene = LabScene;
            scene.Bind(lab);
            ShareUtils.Push(scene);
        }

        public SceneBase SettingsScene { get { return _settingsScene ?? (_settingsScene = new SettingsScene()); } }

        public void ShowSettingsScene()
        {
            ShareUtils.Push(SettingsScene);
        }

        public AchievementsScene AchievmentsScene { get { return _achievementsScene ?? (_achievementsScene = new AchievementsScene()); } }

        public void ShowAchievementsScene()
        {
            ShareUtils.Push(AchievmentsScene);
        }

        public JournalScene JournalScene { get { return _journalScene ?? (_journalScene = new JournalScene()); } }
        
        /// <summary>
        /// 	Если журнал был показан, возвращает на него, иначе - на экран дома.
        /// </summary>
        public SceneBase PopAfterBattle(bool pve)
        {
            // Home is the fallback. The journal replaces it only if it already exists and is on
            // the stack. For PvE, the PvE scene is checked last, so it wins when both are stacked.
            // For example, pve=true with journal and PvE both on the stack returns the PvE scene.
            SceneBase scene = Share.PrimaryScenes.HomeScene;
            // Testing JournalSceneMade first avoids creating the journal just to read OnStack.
            if (Share.PrimaryScenes.JournalSceneMade() && Share.PrimaryScenes.JournalScene.OnStack)
            {
                scene = Share.PrimaryScenes.JournalScene;
            }

            if (pve && Share.PrimaryScenes.PveSceneMade() && Share.PrimaryScenes.PveScene.OnStack)
            {
                scene = Share.PrimaryScenes.PveScene;
            }

            // The stack is popped back to the chosen scene, and that same scene is returned to the
            // caller.
            Share.Scenes.PopTill(scene, false);
            return scene;
        }

        public void ShowJournalScene()
        {
            ShareUtils.Push(JournalScene);
        }

        public void ShowBaseEditorScene()
        {
            ShareUtils.Push(BaseEditorScene);
        }

        public void ShowPveArmyPickerScene(Action onOk) 
        {
            // Set stores the callback and returns the layer, whose Scene is what gets pushed.
            ShareUtils.Push(PveArmyPickerScene.Layer.Set(onOk).Scene);
        }

        public void ShowSelectBattleScene() 
        { 
            // This scene is shown through its own Show method rather than pushed here.
            SelectBattleScene.Show();
        }
        public void ShowPveWhatArmy(CampaignLevel level, Action onBase, Action onShip)
        {
            // The level and both callbacks are bound before the push, so the layer has its data
            // when it appears.
            PveWhatArmyScene.Layer.Show(level, onBase, onShip);
            ShareUtils.Push(PveWhatArmyScene);
        }

        public void ShowChooseTroopsForHelp(string requestText, ObjectId requester, long msgId, int needed)
        {
            // Only the layer's Show is called; nothing is pushed by this method.
            ChooseTroopsForHelpScene.Layer.Show(requestText, requester, msgId, needed);
        }

        public void ShowCreateClan()
        {
            // The create and change methods share one cached scene and differ only in which layer
            // method they call.
            CreateClanScene.Layer.ShowCreate();
        }

        public void ShowChangeClan(BelriNex.Model.Clan.Clan profile)
        {
            CreateClanScene.Layer.ShowChange(profile);
        }

        public void ShowDialog(QuestEventType type, int quest,bool holdOnLast = false, Action last = null)
        {
            // When no dialog exists for this type and quest, nothing happens and the dialog layer
            // is not instantiated.
            if (QuestDialogLayer.HasDialog(type, quest))
                    QuestDialog.Show(type, quest, holdOnLast, last);
        }
        #endregion

        #region Info+Ratings

        public BuildingInfoScene BuildingInfo
        {
            get { return _buildingInfo ?? (_buildingInfo = new BuildingInfoScene()); }
        }

        public LayeredScene<InfoAndRatingsLayer> InfoAndRatings
        {
            get
            {
                return _infoAndRatings ?? (_infoAndRatings = new LayeredScene<InfoAndRatingsLayer>(
                    Share.UiLayerManager, "InfoAndRatings", BackingSceneMode.Transparent, LayerUiMode.Base));
            }
        }

        public void ShowBuildingInfo(Building bld)
        {
            // BuildingInfo is a single cached scene, so each bind replaces the previous building's
            // data before the push.
            BuildingInfo.BindInfo(bld);
            ShareUtils.Push(BuildingInfo);
        }

        public void ShowBuildingInfo(Building bld, City city)
        {
            BuildingInfo.BindInfo(bld, city);
            ShareUtils.Push(BuildingInfo);
        }

        public void ShowBuildingUpgrade(Building bld, UnityEngine.Events.UnityAction upg, int amount = 1)
        {
            // The amount defaults to 1 when the caller omits it.
            BuildingInfo.BindUpg(bld, upg, amount);
            ShareUtils.Push(BuildingInfo);
        }

        public void ShowUserInfo(ObjectId userId)
        {
            // One InfoAndRatings scene serves four panels; the panel type and id are rebound on
            // every call.
            InfoAndRatings.Layer.BindPanel(PanelType.UserInfoAndSearch, userId, false);
            ShareUtils.Push(InfoAndRatings);
        }

        public void ShowSearchClan()
        {
            // Search and leaderboard pass ObjectId.None because no particular user or clan is
            // shown.
            InfoAndRatings.Layer.BindPanel(PanelType.UserInfoAndSearch, ObjectId.None, false);
            ShareUtils.Push(InfoAndRatings);
        }

        public void ShowClanInfo(ObjectId clanId)
        {
            InfoAndRatings.Layer.BindPanel(PanelType.ClanInfo, clanId, false);
            ShareUtils.Push(InfoAndRatings);
        }

        public void ShowRatings()
        {
            InfoAndRatings.Layer.BindPanel(PanelType.Leaderboard, ObjectId.None, false);
            ShareUtils.Push(InfoAndRatings);
        }
        #endregion

        #region Shop

        public ShopScene ShopScene
        {
            get
            {
                // The getter is written out in full so the creation event fires in the same step
                // that builds the shop.
                if (_shopScene == null)
                {
                    _shopScene = new ShopScene();
                    if(ShopSceneCreated != null)
                        ShopSceneCreated(_shopScene);
                }
                return _shopScene;
            }
        }

        #endregion

        #region BattleScene

        public BattleScene BattleScene
        {
            get { return _battleScene ?? (_battleScene = new BattleScene()); }
        }

        public BattleScene ShowBattleScene()
        {
            // The scene is pushed and then returned, so the caller can use it after it is on the
            // stack.
            BattleScene scene = BattleScene;
            ShareUtils.Push(scene);
            return scene;
        }

        #endregion

        #region PveScene

        public PveScene PveScene
        {
            get
            {
                // Without PvE prefab links, this returns null and creates nothing, so callers must
                // handle null.
                if (Share.PrefabLinks.PveLinks == null)
                    return null;
                return _pveScene ?? (_pveScene = new PveScene());
            }
        }

        public PveScene ShowPveScene(bool skipBattleChoise = false)
        {
            // This call runs before the null check, so it happens even when no PvE scene can be
            // shown.
            FlurryUtils.GotoWorld();
            PveScene scene = PveScene;
            if (scene != null)
            {
                // The flag is set before the push, so the scene has it from its first appearance.
                scene.SkipChoiseBattle = skipBattleChoise;
                ShareUtils.Push(scene);
            }
            return scene;
        }

        #endregion

        #region SeeUserScene

        public SeeUserScene SeeUser
        {
            get { return _seeUser ?? (_seeUser = new SeeUserScene()); }
        }

        public SeeUserScene ShowSeeUser(ObjectId userId)
        {
            SeeUserScene scene = SeeUser;
            // The id is assigned before the push; the second overload sets a full profile along
            // with the id.
            scene.UserId = userId;
            ShareUtils.Push(scene);
            return scene;
        }

        public SeeUserScene ShowSeeUser(ObjectId userId, BelriNex.Model.User.User userProfile)
        {
            SeeUserScene scene = SeeUser;
            scene.SetUserProfile(userId, userProfile);
            ShareUtils.Push(scene);
            return scene;
        }

        #endregion
    }
}
