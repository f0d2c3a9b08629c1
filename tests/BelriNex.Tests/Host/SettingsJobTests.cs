/*
 * Drives the settings screen and the screens reached from it on a started client: music and sound,
 * renaming, linking one player's device to another's account, achievements, the base editor, the
 * rate-me prompt, a gem purchase, and error and lag reporting. Screens are opened through the home
 * layer's handlers and given a few frames, then labels, shown texts, server state or the city
 * model are checked. A second Start relaunches a player with its own data folder and PlayerPrefs,
 * so whatever survives it was kept there or on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Common.Nexus;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class SettingsJobTests : HostJobs
    {
        [Fact]
        public void SettingsSwitchMusicSoundAndFullScreenAndKeepTheSoundAfterARestart()
        {
            Start();
            var settings = OpenSettings();
            // A new player begins with music off and sound on.
            Assert.Equal("Off", Label(settings.Music));
            Assert.Equal("On", Label(settings.Sound));

            settings.OnMusicChanged();
            settings.OnSoundChanged();
            // OnLang puts up the notice checked below.
            settings.OnLang();
            // The full-screen label is read before the flip, so the change shows whichever state
            // it began in.
            var fullScreen = Label(settings.FullScreen);
            settings.OnFullScreenChanged();
            RunFrames(2);

            Assert.NotEqual(fullScreen, Label(settings.FullScreen));
            Assert.True(Shows("Игра ещё не переведена"));
            // The restart reads music on and sound off back, so both flips outlived it.
            Start();
            settings = OpenSettings();
            Assert.Equal("On", Label(settings.Music));
            Assert.Equal("Off", Label(settings.Sound));
            Assert.Empty(Errors);
        }

        [Fact]
        public void RenameRefusesABlankNameAndKeepsANewOneOnTheServerAndAfterARestart()
        {
            Start();
            OpenSettings().OnRenameButton();
            var rename = Object.FindObjectOfType<RenameUserLayer>();
            // Two spaces count as blank; the layer stays open, and the message quotes the 3 to 12
            // character limit.
            rename.Input.text = "  ";
            rename.RenameUser();
            RunFrames(2);
            Assert.True(rename.Active);
            Assert.True(Shows(LangUtils.Lang("MessageBox.RenameUserLayer.InvalidCount", 3, 12)));

            rename.Input.text = "Belri";
            rename.RenameUser();
            // Ten frames give the rename time to reach the server and the layer time to close.
            RunFrames(10);

            Assert.False(rename.Active);
            // The name is read from the server's world, not from the client's copy.
            Assert.Equal("Belri", Server.World.Find(Share.Client.Auth.User).Name);
            Start();
            Assert.Equal("Belri", Share.User.Name);
        }

        [Fact]
        public void LinkGivesDeviceBTheAccountOfDeviceAByItsCodeAndRefusesAShortOrWrongCode()
        {
            Start();
            // Device A's user id is kept to compare with after the link.
            var a = Share.Client.Auth.User;
            var link = OpenLink();
            link.OnLinkAsOld();
            // The code text shows six dots until the server's code arrives.
            RunUntil(() => link.OldCodeText.text != "......");
            var code = link.OldCodeText.text;

            // Player b has its own data folder, so it starts as a different user.
            Start("b");
            Assert.NotEqual(a, Share.Client.Auth.User);
            link = OpenLink();
            link.OnLinkAsNew();
            // Three letters are too short, so the OK button stays disabled.
            link.NewCodeInput.text = "ABC";
            link.NewCodeUpdated();
            Assert.False(link.NewCodeButton.interactable);
            // The wrong code has the right form but can never equal the real one: when the real
            // code is all A, all B is used.
            link.NewCodeInput.text = code == "AAAA AAAA" ? "BBBB BBBB" : "AAAA AAAA";
            link.NewCodeUpdated();
            link.NewCodeOk();
            // The UI is frozen while the code is checked and released once the code is refused.
            Assert.True(Share.UiEngine.Freezer.Freezed());
            RunFrames(30);
            Assert.False(Share.UiEngine.Freezer.Freezed());
            Assert.True(Shows("SettingsLayer.Link.BadCode".Lang()));
            link.NewCodeInput.text = code;
            link.NewCodeUpdated();
            Assert.True(link.NewCodeButton.interactable);
            link.NewCodeOk();

            // The right code moves b onto a's account and returns home.
            Assert.True(RunUntil(() => Share.Client.Auth.User == a && Share.Scenes.TopScene is HomeScene));
            Start("b");
            // After a restart b still enters a's account, so the link outlived the restart.
            Assert.Equal(a, Share.Client.Auth.User);
        }

        [Fact]
        public void AchievementsListClaimsACompletedOnesRewardAndRefusesAnUncompletedOne()
        {
            Start();
            Share.CityService.RemoveObstacle(0, true);
            OpenSettings().OnSkip10s();
            RunFrames(5);
            // The true argument lets the indicator be found even while it is inactive.
            var counter = Share.PrimaryScenes.HomeScene.Layer.AchievementsBlock.UnseenObj.GetComponentInChildren<UnseenNotifierIndicator>(true);
            // After the obstacle removal and OnSkip10s, the unseen counter shows one reward to
            // collect.
            Assert.Equal("1", counter.Count.text);
            // Settings is closed so the achievements list opens from home.
            Share.Scenes.TopScene.Close();
            Share.PrimaryScenes.HomeScene.Layer.OnAchievements();
            RunFrames(2);
            var panels = Object.FindObjectsOfType<AchievementPanel>();
            // One panel fewer than there are achievement ids is shown.
            Assert.Equal(EnumUtils.MapSize<AchievementId>() - 1, panels.Length);
            var gems = Share.User.City.Resources.Value.Gems;

            // The headquarters achievement is not complete, so claiming it only shows the
            // not-available notice.
            panels.First(p => p.Id == AchievementId.Hq).OnGetRewardButton();
            Assert.True(Shows("Achievements.Collect.NotAvailable".Lang()));
            var obstacles = panels.First(p => p.Id == AchievementId.Obstacles);
            obstacles.OnGetRewardButton();
            RunFrames(2);

            // The obstacles reward adds 5 gems.
            Assert.Equal(gems + 5, Share.User.City.Resources.Value.Gems);
            // The experience gained updates the info, which completes the rating one's tiers.
            Assert.Equal(Share.User.Achievements.States.Sum(a => a.Level - a.Collected).ToString(), counter.Count.text);
            // Once the reward is claimed its button hides and the current-state area shows.
            Assert.False(obstacles.GetRewardButton.activeSelf);
            Assert.True(obstacles.CurrentStateArea.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BaseEditorRefusesAnEmptyLayoutSavesOneForLaterAndAppliesIt()
        {
            Start();
            var editor = OpenBaseEditor();
            editor.OnRemoveAll();
            // Removing everything fills the inventory, and applying that empty layout is refused
            // with the invalid-count warning.
            Assert.NotEqual(0, editor.InventoryContent.childCount);
            editor.OnApply();
            Assert.True(Shows("EditMode.Warning.InvalidCount".Lang()));

            editor = OpenBaseEditor();
            editor.OnAsBase();
            editor.OnMove();
            Assert.True(editor.MoveButtons.activeSelf);
            // OnDown is pressed until the bound warning shows, at most 50 times, so the layout
            // ends at its edge whatever its size.
            for (var i = 0; i < 50 && !Shows("EditMode.Warning.CantMoveBound".Lang()); i++)
                editor.OnDown();
            Assert.True(Shows("EditMode.Warning.CantMoveBound".Lang()));
            editor.OnMoveOk();
            editor.OnLater();
            // OnLater keeps the moved layout in Layouts[0] without applying it, so the buildings
            // stay where they were.
            var planned = Share.City.Layouts[0].Position.ToArray();
            Assert.NotEqual(planned, Share.City.Buildings.Select(b => b.Position));

            Start();
            // The saved layout survives the restart.
            Assert.Equal(planned, Share.City.Layouts[0].Position);
            OpenBaseEditor().OnCancel();
            RunFrames(2);
            // Cancelling asks through a message box, and its action button confirms and returns
            // home.
            Object.FindObjectOfType<MessageBoxLayer>().OnAction();
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            OpenBaseEditor().OnApply();
            // Applying now moves the buildings to the saved positions.
            Assert.Equal(planned, Share.City.Buildings.Select(b => b.Position));
            Assert.True(Shows("EditMode.Warning.Saved".Lang()));
            Assert.Empty(Errors);
        }

        [Fact]
        public void RateMeIsNotOfferedToANewPlayerAndLaterPostponesItUntilTheRate()
        {
            Start();
            Assert.False(RateMeOffered());
            // Moving the registration an hour back makes the player old enough for the prompt.
            Share.User.Registered -= TimeSpan.FromHours(1);
            Assert.True(RateMeOffered());
            Object.FindObjectOfType<RateMeLayer>().Later();
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            // After Later the prompt stays away until the registration moves three more days back;
            // Good stops it.
            Assert.False(RateMeOffered());
            Share.User.Registered -= TimeSpan.FromDays(3);
            Assert.True(RateMeOffered());
            Object.FindObjectOfType<RateMeLayer>().Good();
            Assert.False(RateMeOffered());
            Assert.Empty(Errors);
        }

        [Fact]
        public void GemsBoughtWithMoneyAreNotGrantedForTheStoreBillingNeverPays()
        {
            Start();
            var gems = Share.User.City.Resources.Value.Gems;
            // The gems counter on the home screen opens the shop scene.
            Share.PrimaryScenes.HomeScene.Layer.GemsController.OnClick();
            RunFrames(2);
            Assert.Equal(Share.PrimaryScenes.ShopScene, Share.Scenes.TopScene);
            // The first active shop button is taken as a money pack; after 30 frames the gems are
            // unchanged.
            var pack = Object.FindObjectsOfType<ShopButton>().First(b => b.gameObject.activeInHierarchy);
            pack.OnClick();
            RunFrames(30);
            Assert.Equal(gems, Share.User.City.Resources.Value.Gems);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ALoggedErrorIsReportedAndALagShowsTheLagLayer()
        {
            Start();
            var logs = new List<string>();
            // A second listener collects messages so the bug_report line logged in answer to the
            // error can be found.
            Application.LogCallback log = (message, stack, type) => logs.Add(message);
            Application.logMessageReceived += log;
            Debug.LogError("broken");
            Application.logMessageReceived -= log;
            // The deliberate error is removed from Errors, which HostJobs collects.
            Errors.Clear();
            Assert.Contains(logs, l => l.Contains("bug_report") && l.Contains("message=broken"));

            // A ping dated six seconds back shows the lag layer, and a current ping hides it.
            Share.Client.Ping.External(DateTime.UtcNow - TimeSpan.FromSeconds(6));
            RunFrames(1);
            Assert.True(LagLayer.Instance().Active);
            Share.Client.Ping.External(DateTime.UtcNow);
            RunFrames(1);
            Assert.False(LagLayer.Instance().Active);
        }

        /// <summary>
        /// Whether the rate-me prompt comes up at home after a won battle.
        /// </summary>
        private static bool RateMeOffered()
        {
            // The good time is marked, settings is opened and closed to get home, and 6 * 60
            // frames, twenty seconds' pace scaled to six, pass before the top scene is checked.
            Share.PrimaryScenes.HomeScene.SetGoodTimeForRateMe();
            OpenSettings().Scene.Close();
            UnityEngine.Engine.RunFrames(6 * 60);
            return Share.Scenes.TopScene == Share.PrimaryScenes.RateMeScene;
        }

        private static BaseEditorLayer OpenBaseEditor()
        {
            Share.PrimaryScenes.HomeScene.Layer.OnBaseEditor();
            RunFrames(2);
            return Object.FindObjectOfType<BaseEditorLayer>();
        }

        private static LinkLayer OpenLink()
        {
            OpenSettings().OnLink();
            RunFrames(2);
            return Object.FindObjectOfType<LinkLayer>();
        }

        private static SettingsLayer OpenSettings()
        {
            Share.PrimaryScenes.HomeScene.Layer.OnSettings();
            RunFrames(2);
            return Object.FindObjectOfType<SettingsLayer>();
        }

        private static string Label(Button button)
        {
            // The button's label is its first TextMeshPro child.
            return button.GetComponentInChildren<TextMeshProUGUI>().text;
        }
    }
}
