/*
 * Drives the sea map's screens from the home scene against the in-process server. OpenMap opens
 * the map, and a test may then train warriors and load them aboard. Paths are drawn with touch
 * drags, the map layer's buttons are pressed through their handlers, and the outcome is read from
 * Share's user, city and scene state. Drag turns cells into screen points through the 3D camera,
 * so it only lands right once OpenMap has waited for that camera to stop. ReadDialogs and SailFast
 * run frames until the map is back in edit mode, the state in which a new path can be drawn. Each
 * test then asserts that nothing was logged as an error.
 */
using System.Linq;
using BelriNex.GameServer;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class SeaMapJobTests : HostJobs
    {
        /// <summary>Home's battle button, then the explore choice: the sea map with the ship at home.</summary>
        private PveScene OpenMap()
        {
            Start();
            // OnBattle brings up the PvP-or-explore choice. The two frames let its layer appear
            // before FindObjectOfType looks for it.
            Share.PrimaryScenes.HomeScene.Layer.OnBattle();
            RunFrames(2);
            Object.FindObjectOfType<PveSelectLayer>().OnPve();
            // The camera flies over to the map. Cell positions on screen hold only once it has
            // stopped, so every later Drag and Tap depends on this wait.
            RunUntil(() => !Share.Graphics.Camera3D.Moving);
            RunFrames(2);
            return Assert.IsType<PveScene>(Share.Scenes.TopScene);
        }

        /// <summary>
        /// Projects a cell's centre from view space into screen pixels with the raw 3D camera, so a
        /// touch at that point lands on the cell.
        /// </summary>
        private static Vector2 CellOnScreen(Vector cell)
        {
            return Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(ViewPve.CellCenter2View(cell));
        }

        /// <summary>A finger drawn from the first cell through the others.</summary>
        private static void Drag(params Vector[] cells)
        {
            // Began on the first cell, one Moved per further cell, and Ended on the last again.
            // Each Touch runs one frame, so a drag over 3 cells takes 4 frames.
            Touch(CellOnScreen(cells[0]), TouchPhase.Began);
            foreach (var cell in cells.Skip(1))
                Touch(CellOnScreen(cell), TouchPhase.Moved);
            Touch(CellOnScreen(cells.Last()), TouchPhase.Ended);
        }


        /// <summary>Warriors trained and put on the ship (what the army picker's OK sends).</summary>
        private static void LoadWarriors(int warriors)
        {
            Train(warriors);
            // One level-1 stack of all the trained warriors, with an empty second array. The level
            // and count order matches the "level:count" check in the clan test below.
            Assert.Equal(PveReply.Success, Share.Client.Pve.LoadUnits(new[] {new Weapon(WeaponType.Unit, StarterConfig.Warrior, 1, warriors)}, new Weapon[0], true));
        }

        /// <summary>Taps through the quest dialogs that show until the map can be edited again.</summary>
        private static void ReadDialogs()
        {
            var dialog = Share.PrimaryScenes.QuestDialog;
            // RunUntil returns as soon as a dialog shows or edit mode is back. While a dialog
            // shows, a click steps it and the loop waits again, so chained dialogs are all read.
            // If neither comes within 20 s, RunUntil's false ends the loop and the assert below
            // fails.
            while (RunUntil(() => dialog.Active || Share.PveAnimator.EditMode) && dialog.Active)
                dialog.OnClick();
            Assert.True(Share.PveAnimator.EditMode);
        }

        /// <summary>The map with warriors on the ship, the barracks' quest dialog read.</summary>
        private PveScene OpenMapWithArmy(int warriors)
        {
            // Loading the warriors is what brings up the barracks' quest dialog (see the quest
            // test at the end), so ReadDialogs has to follow it.
            var scene = OpenMap();
            LoadWarriors(warriors);
            ReadDialogs();
            return scene;
        }

        /// <summary>
        /// Null when no such layer exists, which the PveSelectLayer check in the ship test relies
        /// on.
        /// </summary>
        private static T Layer<T>() where T : UiLayerBase
        {
            return Object.FindObjectOfType<T>();
        }

        [Fact]
        public void EmptyShipIsRefusedAndTheArmyPickerOpens()
        {
            OpenMap();
            // A path from the ship's own position to (1, 2) with nobody aboard. Start must refuse
            // it, leave the ship at home and open the army picker instead.
            Drag(Share.User.Pve.Map.Path.Position, new Vector(1, 2));
            Layer<PveSceneLayer>().OnClickButtonStart();
            RunFrames(2);

            Assert.True(Share.User.Pve.Map.Path.AtHome);
            Assert.IsType<LayeredScene<PveArmyPickerLayer>>(Share.Scenes.TopScene);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ShipTakesTheArmyUpToItsRoom()
        {
            OpenMap();
            // Twelve warriors trained, two more than the ship takes.
            Train(12);
            Layer<PveSceneLayer>().OnClickUnits();
            RunFrames(2);
            var picker = Layer<PveArmyPickerLayer>();
            var warriors = picker.BaseArmyContent.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton;
            // Holding the warriors' panel button for 120 frames moves them over until the ship is
            // full. Ten go aboard and two stay in the city, as the asserts check.
            warriors.OnPointerDown(null);
            RunFrames(120);
            warriors.OnPointerUp(null);
            picker.OnOk();
            RunFrames(2);

            Assert.Equal(10, Share.User.Pve.Map.Ship.UnitsWeight);
            Assert.Equal(2, Share.City.Weapons.CountProduced(WeaponType.Unit, StarterConfig.Warrior));
            Assert.IsType<PveScene>(Share.Scenes.TopScene);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ClanUnitsOfASecondLevelMovedOntoTheShipShowThere()
        {
            OpenMap();
            // Clan warriors of two levels stand in the city, a level-1 one already aboard
            // (the donations are the clan's job).
            Share.City.Weapons.ChangeClanUnit(WeaponType.Unit, StarterConfig.Warrior, 1, 1);
            // Arguments as in Weapon: type, id, level, count. One level-1 and one level-2 clan
            // warrior stand in the city.
            Share.City.Weapons.ChangeClanUnit(WeaponType.Unit, StarterConfig.Warrior, 2, 1);
            Share.User.Pve.Map.Ship.ClanUnits.Add(new Weapon(WeaponType.Unit, StarterConfig.Warrior, 1, 1));
            Share.PrimaryScenes.ShowPveArmyPickerScene(null);
            RunFrames(2);
            var picker = Layer<PveArmyPickerLayer>();
            // Single fails unless exactly one clan panel of level 2 is shown, so a duplicate or
            // missing panel breaks the test here.
            var level2 = picker.BaseArmyContent.GetComponentsInChildren<WeaponPanelScript>().Single(p => p.IsClan() && p.GetLevel() == 2).ThisButton;
            level2.OnPointerDown(null);
            RunFrames(30);
            level2.OnPointerUp(null);

            var aboard = picker.ShipClanArmyContent.GetComponentsInChildren<WeaponPanelScript>();
            // The level-1 unit already aboard and the moved level-2 one stay separate entries:
            // "1:1" and "2:1".
            Assert.Equal(new[] {"1:1", "2:1"}, aboard.Select(p => p.GetLevel() + ":" + p.GetCount()));
            Assert.Empty(Errors);
        }

        [Fact]
        public void DrawnPathStopsAtTheFogSailsFastRevealsAndStops()
        {
            OpenMapWithArmy(5);
            // The drawn path runs on to (1, 4), but start keeps only the points up to (0, 4),
            // where the fog begins, as the Points assert shows.
            Drag(new Vector(0, 2), new Vector(0, 3), new Vector(0, 4), new Vector(1, 4));
            var map = Layer<PveSceneLayer>();
            map.OnClickButtonStart();
            RunFrames(2);
            Assert.Equal(new[] {new Vector(0, 2), new Vector(0, 3), new Vector(0, 4)}, Share.User.Pve.Map.Path.Points);
            Assert.True(Share.User.Pve.Map.Path.Sailing);
            // The fast button finishes the voyage at once. Edit mode comes back once the ship
            // stands at the end of its path.
            map.OnClickButtonImmediate();
            Assert.True(RunUntil(() => Share.PveAnimator.EditMode));
            Assert.Equal(new Vector(0, 4), Share.User.Pve.Map.Path.Position);
            // Reaching (0, 4) explores the next cell without revealing it; the tap below is what
            // reveals it.
            Assert.True(Share.User.Pve.Map.Explored(new Vector(1, 4)));

            Tap(CellOnScreen(new Vector(1, 4)));
            RunFrames(2);
            Assert.True(Share.User.Pve.Map.Revealed(new Vector(1, 4)));

            Drag(new Vector(0, 4), new Vector(1, 4));
            map.OnClickButtonStart();
            RunFrames(2);
            Assert.True(Share.User.Pve.Map.Path.Sailing);
            // Stop asks for confirmation in a message box. OnAction confirms it, which ends the
            // sailing and clears the path's points.
            map.OnClickButtonStop();
            RunFrames(2);
            Layer<MessageBoxLayer>().OnAction();
            RunFrames(2);
            Assert.False(Share.User.Pve.Map.Path.Sailing);
            Assert.Empty(Share.User.Pve.Map.Path.Points);

            // A map of another size gets a fog texture of its own, and the shaders read that one.
            Object.FindObjectOfType<PveFogWarMask>().UpdateCells(new PveFogWar.FogCellType[3, 2]);
            Assert.Equal(5, Shader.GetGlobalTexture("_gPVEmap_texture").width);
            Assert.Empty(Errors);
        }

        /// <summary>Draws the path, starts it and finishes it at once with the fast button.</summary>
        private static void SailFast(params Vector[] cells)
        {
            Drag(cells);
            Layer<PveSceneLayer>().OnClickButtonStart();
            RunFrames(2);
            Layer<PveSceneLayer>().OnClickButtonImmediate();
            // A voyage that ends on a monster shows the fight result instead of returning to edit
            // mode, so either state ends the wait.
            Assert.True(RunUntil(() => Share.PveAnimator.EditMode || Share.PrimaryScenes.PveScene.FightResultLayer.Active));
        }

        [Fact]
        public void TreasureAndMonsterShowTheirInfoTheShipTakesOneAndFightsTheOtherAndUnloadsAtHome()
        {
            var scene = OpenMapWithArmy(10);
            var map = Share.User.Pve.Map;
            // Tapping the treasure cell from afar only shows its info; it does not move the ship.
            Tap(CellOnScreen(StarterConfig.TreasureCell));
            Assert.True(Layer<PveTreasureInfoLayer>().Active);

            // Sailing onto the treasure puts its 200 gold into the ship's hold.
            SailFast(StarterConfig.MapHq, new Vector(1, 2), StarterConfig.TreasureCell);
            Assert.Equal(200, map.Ship.Hold.Gold);
            // The first tap on the monster cell reveals it; only the second one opens its info
            // layer.
            Tap(CellOnScreen(StarterConfig.MonsterCell));
            RunFrames(2);
            Assert.True(map.Revealed(StarterConfig.MonsterCell));
            Tap(CellOnScreen(StarterConfig.MonsterCell));
            Assert.True(Layer<PveMonsterInfoLayer>().Active);

            // The fight adds 30 gold to the hold, so 200 + 30 = 230.
            SailFast(StarterConfig.TreasureCell, StarterConfig.MonsterCell);
            Assert.True(scene.FightResultLayer.Active);
            Assert.Equal(230, map.Ship.Hold.Gold);
            // The result layer is hidden by hand. Otherwise the next SailFast's wait would end at
            // once on the still-active layer.
            scene.FightResultLayer.Active = false;
            SailFast(StarterConfig.MonsterCell, StarterConfig.TreasureCell, new Vector(1, 2), StarterConfig.MapHq);
            Assert.True(map.Path.AtHome);
            var gold = Share.City.Resources.Value.Gold;
            // Unloading at home moves the whole hold into the city: gold rises by 230 and the hold
            // drops to 0.
            Object.FindObjectOfType<PveShipIcon>().OnClickButtonUnloadHold();
            RunFrames(2);
            Assert.Equal(gold + 230, Share.City.Resources.Value.Gold);
            Assert.Equal(0, map.Ship.Hold.Gold);
            Assert.Empty(Errors);
        }

        [Fact]
        public void WorkTooFarIsRefusedNearbyItStartsTheFastButtonCollectsItAndARestartKeepsIt()
        {
            OpenMapWithArmy(1);
            // From home the work site is too far. Its info shows the too-far error and hides the
            // start button.
            Object.FindObjectOfType<PveIconWork>().OnClickButton();
            RunFrames(2);
            var info = Layer<PveWorkInfoLayer>();
            Assert.True(info.Active);
            Assert.Equal(LangUtils.Lang("Pve.ErrorToFar"), info.Error.text);
            Assert.False(info.Button.activeSelf);

            // Once the ship stands at (1, 2), the same icon's info offers the work. OnButton
            // starts it and sets the path's status to Work.
            SailFast(StarterConfig.MapHq, new Vector(1, 2));
            Object.FindObjectOfType<PveIconWork>().OnClickButton();
            RunFrames(2);
            info.OnButton();
            RunFrames(2);
            Assert.Equal(PveStatus.Work, Share.User.Pve.Map.Path.Status);
            // The fast button finishes the work at once, which puts 50 gold into the hold.
            Layer<PveSceneLayer>().OnClickButtonImmediate();
            Assert.True(RunUntil(() => Share.PveAnimator.EditMode));
            Assert.Equal(50, Share.User.Pve.Map.Ship.Hold.Gold);
            // Errors is checked before the restart below. A restart logs the previous client's
            // disconnect as an error.
            Assert.Empty(Errors);

            // The same player a restarts as a new process would. The hold and the ship's position
            // must come back unchanged.
            Start();
            Assert.Equal(50, Share.User.Pve.Map.Ship.Hold.Gold);
            Assert.Equal(new Vector(1, 2), Share.User.Pve.Map.Path.Position);
        }

        [Fact]
        public void CampaignIconOpensItsLevelsAndAnAttackWithTheBaseArmyOpensTheBattleWhoseLootIsTakenOnce()
        {
            var scene = OpenMap();
            // Ten warriors are trained but none loaded, so the level is attacked with the base
            // army rather than the ship's.
            Train(10);
            // The barracks bring up their quest dialog, which must be read before the map takes
            // input again.
            ReadDialogs();
            AttackLevel(scene);
            Assert.Empty(Errors);

            // Five warriors take the level's loot; back on the map, the level is attacked again.
            var battle = Share.BattleService.Battle;
            // The first weapon slot's toggle chooses warriors. Each ground tap at model point (3,
            // 20) then puts one down, five in all.
            Layer<BattleLayer>().WeaponSlots[0].GetComponentInChildren<Toggle>().OnPointerClick(null);
            for (var i = 0; i < 5; i++)
                TapWorld(View.Model2View(new FVector(3, 20)));
            // Raw engine frames, at most 20000, run until the battle's looted gold equals all the
            // gold it offered, so the loot is taken in full.
            for (var i = 0; i < 20000 && battle.Summary.Resources.Gold < battle.AvailableResources.Gold; i++)
                UnityEngine.Engine.RunFrames(1);
            Layer<BattleLayer>().OnEndBattle();
            // Also waits for WaitingForFinish to clear, so the battle's end has reached the server
            // before the result screen closes.
            RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer> && !Share.BattleService.WaitingForFinish);
            Layer<BattleCompleteLayer>().OnCloseClick();
            // Back on the map, the wait goes on until the campaign icon exists again, since
            // AttackLevel begins by finding it.
            RunUntil(() => Share.Scenes.TopScene is PveScene && Object.FindObjectOfType<PveIcon>() != null);
            AttackLevel(scene);
            // The repeat attack offers no gold: the loot of a level is taken once only.
            Assert.Equal(0, Share.BattleService.Battle.AvailableResources.Gold);
        }

        /// <summary>The campaign icon, its level and the base army: the level's battle opens.</summary>
        private static void AttackLevel(PveScene scene)
        {
            // Each step waits for the last. The campaign layer must be active before its level is
            // pressed, and the army choice needs two frames to appear.
            Object.FindObjectOfType<PveIcon>().OnClickButton();
            Assert.True(RunUntil(() => scene.CampaignLayer.Active));
            Object.FindObjectOfType<OPveLevel>().Pressed();
            RunFrames(2);
            Layer<PveWhatArmyLayer>().OnBaseButton();
            Assert.True(RunUntil(() => Share.Scenes.TopScene is BattleScene));
        }

        [Fact]
        public void ShipOpensTheMapTheQuestDialogStepsAndClosesAndTheTutorialFingerShowsThePath()
        {
            // The ship's own action opens the map without the PvP-or-explore choice.
            Start();
            // The ship is found by its description's special type. A tap on its rectangle's centre
            // selects it and shows the selection layer with the map button.
            var ship = Share.City.Buildings.First(b => b.Description.SpecialType == SpecialBuilding.Ship);
            TapWorld(View.Model2View(ship.Rect().Center));
            Object.FindObjectOfType<SelectionLayer>().GotoPveButton.Button.OnPointerClick(null);
            RunFrames(2);
            Assert.IsType<PveScene>(Share.Scenes.TopScene);
            Assert.Null(Layer<PveSelectLayer>());
            var quests = Layer<PveSceneLayer>().Quests;
            // The true includes inactive children, so not even a hidden quest button may exist
            // yet.
            Assert.Empty(quests.GetComponentsInChildren<PveQuestButton>(true));

            // The barracks take the starter quest and complete it: its dialog steps line by line and closes.
            LoadWarriors(1);
            var dialog = Share.PrimaryScenes.QuestDialog;
            Assert.True(RunUntil(() => dialog.Active));
            var helper = dialog.Helper.GetComponent<QuestDialogLayerElement>();
            // The start dialogue's lines show one per click in the helper. The second click closes
            // the dialog, so this quest has two lines.
            var lines = Share.ConfigCity.Quest[StarterConfig.BuildQuest].StartDialogue.Items;
            Assert.True(helper.gameObject.activeSelf);
            Assert.Equal(lines[0].Text, helper.Text.text);
            dialog.OnClick();
            Assert.Equal(lines[1].Text, helper.Text.text);
            dialog.OnClick();
            Assert.False(dialog.Active);
            Assert.True(RunUntil(() => Share.PveAnimator.EditMode));
            // After the dialog, exactly one quest button remains, for the build quest, marked
            // Removed.
            var button = Assert.Single(quests.GetComponentsInChildren<PveQuestButton>(true));
            Assert.Equal(StarterConfig.BuildQuest, button.Quest);
            Assert.True(button.Removed);

            // A stop at SailFrom takes the tutorial quest: the finger shows the path to the mine until the ship sails there.
            SailFast(StarterConfig.MapHq, StarterConfig.SailFrom);
            var finger = Layer<PveTutorialFingerLayer>();
            Assert.True(RunUntil(() => finger.Active && finger.Finger.activeSelf));
            Assert.Equal(StarterConfig.MineCell, finger.PathTo);
            // Drawing to the mine and starting completes the sail quest at once. This hides the
            // finger and shows the home button.
            Drag(StarterConfig.SailFrom, StarterConfig.MineCell);
            Layer<PveSceneLayer>().OnClickButtonStart();
            RunFrames(2);
            Assert.True(Share.Quests.IsComplete(StarterConfig.SailQuest));
            Assert.False(finger.Active);
            Assert.True(Layer<PveSceneLayer>().HomeButton.activeSelf);
            Assert.Empty(Errors);
        }
    }
}
