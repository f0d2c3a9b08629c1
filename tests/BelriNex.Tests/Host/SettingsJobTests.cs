using System.Linq;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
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
            Assert.Equal("Off", Label(settings.Music));
            Assert.Equal("On", Label(settings.Sound));

            settings.OnMusicChanged();
            settings.OnSoundChanged();
            //TODO-i10 settings.OnLang();
            var fullScreen = Label(settings.FullScreen);
            settings.OnFullScreenChanged();
            RunFrames(2);

            Assert.NotEqual(fullScreen, Label(settings.FullScreen));
            //TODO-i10 Assert.True(Shows("Игра ещё не переведена"));
            Restart();
            settings = OpenSettings();
            Assert.Equal("On", Label(settings.Music));
            Assert.Equal("Off", Label(settings.Sound));
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors.Select(e => string.Join("\n", e.Split((char)10).Take(12)))));
        }

        /// <summary>
        /// Starts again as the same player, until the new client's home shows (Start alone stops at
        /// once, seeing the old client's home on top). The old client's teardown errors are dropped.
        /// </summary>
        private void Restart()
        {
            Assert.Empty(Errors);
            var old = Share.PrimaryScenes;
            Start();
            Errors.Clear();
            Assert.True(RunUntil(() => Share.PrimaryScenes != old && Share.Scenes.TopScene is HomeScene));
        }

        private static SettingsLayer OpenSettings()
        {
            Share.PrimaryScenes.HomeScene.Layer.OnSettings();
            RunFrames(2);
            return Object.FindObjectOfType<SettingsLayer>();
        }

        private static string Label(Button button)
        {
            return button.GetComponentInChildren<TextMeshProUGUI>().text;
        }

        /// <summary>
        /// Whether a text on screen reads the given one.
        /// </summary>
        private static bool Shows(string text)
        {
            return Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text && t.gameObject.activeInHierarchy);
        }
    }
}
