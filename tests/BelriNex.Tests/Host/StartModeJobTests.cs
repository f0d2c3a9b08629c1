/*
 * Starts the client in the host's other modes and checks its input handling: the level editor,
 * admin entry into another player's account, camera zoom, hotkeys and the debug battle tool.
 * Settings such as GameMode=Editor go through Launch to the start scene, and StartIn waits for
 * either home or the reconnect prompt, so a refused start can be checked as well as a good one.
 * Keys and the wheel are injected and followed by frames, so each press reaches the client's next
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Host;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using Common.Geometry;
using TMPro;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class StartModeJobTests : HostJobs
    {
        [Fact]
        public void EditorModeChangesALevelSavesItAndTestsTheBase()
        {
            StartIn("a", "GameMode=Editor");
            var hq = Share.User.City.Buildings.Hq();
            // A tap on the headquarters selects it, so the selection layer's info button appears.
            TapWorld(View.Model2View(hq.Position));
            // OnPointerClick with null presses the info button directly.
            Object.FindObjectOfType<SelectionLayer>().InfoButton.Button.OnPointerClick(null);
            var info = Object.FindObjectOfType<BuildingInfoLayer>();
            // PlusLevel raises the level from 1 to 2 at once, and the note on screen says so.
            info.PlusLevel();
            Assert.Equal(2, hq.Level);
            Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == "Level has been changed from 1 to 2");
            info.Close();

            Object.FindObjectOfType<HomeSceneLayer>().OnSettings();
            Object.FindObjectOfType<SettingsLayer>().OnSave();
            // OnSave stores the level under the user's name, which is the only level listed.
            Assert.Equal(new[] { Share.User.Name }, Share.Client.Editor.ListLevels());
            Share.Scenes.TopScene.OnBackButton();
            Object.FindObjectOfType<HomeSceneLayer>().OnBattle();
            RunFrames(2);

            Assert.IsType<BattleScene>(Share.Scenes.TopScene);
            // The battle attacks the saved level, whose defender has the headquarters at level 2.
            Assert.Equal(2, Share.Client.Battle.Battle.Defender.Buildings.Single(b => b.DescriptionId == hq.Description.Id).Level);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AdminEntryEntersTheVictimAndRefusesAWrongPasswordOrVictim()
        {
            Start();
            var victim = Share.Client.Auth.User;
            // The admin login and password are set in the environment before b starts with the
            // same values.
            Environment.SetEnvironmentVariable("BELRINEX_ADMIN_LOGIN", "root");
            Environment.SetEnvironmentVariable("BELRINEX_ADMIN_PASSWORD", "secret");

            // Player b enters with a's user id as the victim and ends on a's account.
            StartIn("b", "GameMode=AdminEnter", "AdminLogin=root", "AdminPassword=secret", "AdminVictimId=" + victim);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            Assert.Equal(victim, Share.Client.Auth.User);

            // A wrong password and a victim id that is no user id each end at the reconnect
            // prompt.
            StartIn("b", "GameMode=AdminEnter", "AdminLogin=root", "AdminPassword=wrong", "AdminVictimId=" + victim);
            Assert.Equal("Connection failed", Object.FindObjectOfType<ReconnectLayer>().MessageText.text);
            StartIn("b", "GameMode=AdminEnter", "AdminLogin=root", "AdminPassword=secret", "AdminVictimId=x");
            Assert.Equal("Connection failed", Object.FindObjectOfType<ReconnectLayer>().MessageText.text);
        }

        [Fact]
        public void WheelAndKeysZoomTheCameraWithinItsLimits()
        {
            Start();
            var camera = Camera.main;
            var start = camera.DistanceToPlane();

            // A wheel step moves the camera closer, and the minus key moves it back out.
            UnityEngine.Input.InjectMouseScroll(0.1f);
            RunFrames(1);
            var closer = camera.DistanceToPlane();
            PressKey(KeyCode.Minus);
            Assert.True(closer < start && camera.DistanceToPlane() > closer);

            // Thirty presses of the equals key plus 60 frames zoom in as far as allowed, which
            // stays between 11.9 and the first close distance.
            for (int i = 0; i < 30; i++)
                PressKey(KeyCode.Equals);
            RunFrames(60);
            Assert.InRange(camera.DistanceToPlane(), 11.9f, closer);
        }

        [Fact]
        public void HotkeysSlowPauseAndHideTheUi()
        {
            Start();

            // S slows time to a tenth, P pauses it, and H removes the UI canvas.
            PressKey(KeyCode.S);
            Assert.Equal(0.1f, Time.timeScale);
            PressKey(KeyCode.P);
            Assert.Equal(0f, Time.timeScale);
            PressKey(KeyCode.H);
            Assert.Null(Object.FindObjectOfType<UiCanvas>());
        }

        [Fact]
        public void DebugBattleToolFightsReplaysAndRunsBotsOnTheOwnCity()
        {
            // The listener is added before Start so the bots' stat lines are caught.
            var logs = new List<string>();
            Application.LogCallback log = (message, stackTrace, type) => logs.Add(message);
            Application.logMessageReceived += log;
            Start();
            var tool = Object.FindObjectOfType<DebugBattle>();
            // One healer is set in the tool's custom army before the fight.
            tool.CustomArmy.CustomArmy.Healer = 1;

            tool.StartFight();
            var layer = Object.FindObjectOfType<BattleLayer>();
            // The first weapon slot is chosen, then the battlefield is tapped at model point (3,
            // 20).
            layer.WeaponSlots[0].GetComponentInChildren<Toggle>().OnPointerClick(null);
            TapWorld(View.Model2View(new FVector(3, 20)));
            // The battle is ended at once, and the test waits for its complete screen.
            layer.OnEndBattle();
            RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer>);
            Assert.True(Object.FindObjectOfType<BattleCompleteLayer>().BackgroundButton.enabled);
            Object.FindObjectOfType<BattleCompleteLayer>().OnCloseClick();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);
            // Replay ends in its own complete layer, which is closed back to home.
            tool.Replay();
            RunUntil(() => Share.Scenes.TopScene is LayeredScene<ReplayBattleCompleteLayer>);
            Object.FindObjectOfType<ReplayBattleCompleteLayer>().OnCloseClick();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);
            tool.RunBot();
            tool.BotsCnt = 2;
            tool.RunBots();
            // One bot and then two are run; the wait ends once a stats line with stars is logged.
            Assert.True(RunUntil(() => logs.Any(l => l.Contains("stat: stars"))));

            Application.logMessageReceived -= log;
            Assert.Contains(logs, l => l.StartsWith("stars "));
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A key pressed for one frame and released in the next.
        /// </summary>
        private static void PressKey(KeyCode key)
        {
            UnityEngine.Input.InjectKey(key, true);
            RunFrames(1);
            UnityEngine.Input.InjectKey(key, false);
            RunFrames(1);
        }

        /// <summary>
        /// Starts the client as the player with the given Main settings and runs until home or the
        /// reconnect prompt.
        /// </summary>
        private void StartIn(string player, params string[] settings)
        {
            Launch(player, settings);
            // Unlike Start, no home scene is asserted, since a refused start ends at the reconnect
            // prompt.
            RunUntil(() => Share.Scenes.TopScene is HomeScene || Object.FindObjectOfType<ReconnectLayer>() != null);
        }
    }
}
