/*
 * Settings popup. Each time it becomes active, it refreshes the audio buttons, language and
 * version labels, rename availability, social login buttons and editor/debug panels. Button
 * handlers toggle audio, fullscreen and social logins and run editor and debug actions. A red
 * sprite with "Off" marks something disabled; green with "On" marks it enabled. Update polls
 * fullscreen each frame and redraws that button only on a change.
 */
using System;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Quests;
using Common.Net;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using BelriNex.Unity.Game.Common;

namespace BelriNex.Unity.Game.Ui
{
	public class SettingsLayer : UiLayerWithFrame
	{
		public Sprite RedButton;
		public Sprite GreenButton;

		public Button Sound;
		public Button Music;
		public TMPro.TextMeshProUGUI Lang;

		public Button Facebook;
		public Button Googleplay;
		public GameObject FacebookPanel;
		public GameObject GooglePlayPanel;

		public GameObject FullScreenPanel;
		public Button FullScreen;
		/// <summary>
		/// The fullscreen value last drawn on the button; Update compares against it.
		/// </summary>
		private bool _lastFullScreen;

		public GameObject Rename;
		public GameObject CantRename;
		public TMPro.TextMeshProUGUI CantRenameText;

		public TMPro.TextMeshProUGUI VersionLabel;

		public GameObject DebugPanel;

		public GameObject EditorButtons;

		public Button PveBaseButton;

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);

			if (value)
			{
				Header.SetClose(Scene.Close);

				// Mute true shows the red "Off" view.
				SetButtonView(this.Music, Share.AudioEngine.MusicMute);
				SetButtonView(this.Sound, Share.AudioEngine.EffectsMute);
				Lang.text = "SettingsLayer.LanguageLabel".Lang<string>("Lang".Lang());
				VersionLabel.text = "SettingsLayer.Version".Lang<string>(Share.AppVersion);
				EditorButtons.SetActive(Share.IsEditor);
				UpdatePveButton();

				// Renaming is blocked after two renames, or outside the editor while HQ is below
				// level 5. Otherwise the rename button shows.
				if (Share.User.RenameCounter >= 2)
				{
					Rename.SetActive(false);
					CantRename.SetActive(true);
					CantRenameText.text = "SettingsLayer.RenameAlready".Lang();
				}
				else if (!Share.IsEditor && BuildingsUtils.HqLevel(Share.City.Buildings) < 5)
				{
					Rename.SetActive(false);
					CantRename.SetActive(true);
					CantRenameText.text = "SettingsLayer.RenameNeedHQ".Lang();
				}
				else
				{
					Rename.SetActive(true);
					CantRename.SetActive(false);
				}

				FullScreenPanel.SetActive(false);

				// With VK or Odnoklassniki auth, the Facebook and Google Play panels are hidden.
				// Otherwise the buttons show each adapter's last auth state.
				var qqWeb = Share.AuthMode == AuthMode.VK || Share.AuthMode == AuthMode.Odnoklassniki;
				if (!qqWeb)
				{
					UpdateSocButton(this.Facebook, FacebookAdapter.LastAuthenticate);
					UpdateSocButton(this.Googleplay, GooglePlayAdapter.LastAuthenticate);
				}
				else
				{
					FacebookPanel.SetActive(false);
					GooglePlayPanel.SetActive(false);
				}
				DebugPanel.SetActive(Share.IsDebug);
			}
		}

		public void Start()
		{
		}

		public void Update()
		{
			if (_lastFullScreen != FullscreenManager.Fullscreen)
			{
				UpdateFullScreenButton();
			}
		}

		private void UpdateFullScreenButton()
		{
			_lastFullScreen = FullscreenManager.Fullscreen;
			SetButtonView(this.FullScreen, !_lastFullScreen);
		}

		private void UpdateSocButton(Button button, bool value)
		{
			button.image.sprite = value ? this.GreenButton : this.RedButton;
			button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = (value ? "SettingsLayer.Connected" : "SettingsLayer.NotConnected").Lang();
		}

		public void OnGoogleplay()
		{
			// Logged in: logs out and turns the button red at once. Otherwise the button is
			// updated later by the login callback.
			if (GooglePlayAdapter.LastAuthenticate)
			{
				GooglePlayAdapter.Logout();
				UpdateSocButton(Googleplay, false);
			}
			else
			{
				GooglePlayAdapter.Login(OnGoogleplusLogin, false);
			}
		}

		public void OnFacebook()
		{
			if (FacebookAdapter.LastAuthenticate)
			{
				FacebookAdapter.Logout();
				UpdateSocButton(Facebook, false);
			}
			else
			{
				FacebookAdapter.Login(OnFacebookLogin);
			}
		}

		#region sound

		public void OnMusicChanged()
		{
			bool mute = !Share.AudioEngine.MusicMute;
			Share.AudioEngine.MusicMute = mute;
			SetButtonView(Music, mute);
		}

		public void OnSoundChanged()
		{
			bool mute = !Share.AudioEngine.EffectsMute;
			Share.AudioEngine.EffectsMute = mute;
			// The sound button mutes effects and UI sounds together.
			Share.AudioEngine.UiMute = mute;
			SetButtonView(Sound, mute);
		}
		#endregion

		public void OnFullScreenChanged()
		{
			// Only flips the flag; the button follows through Update's polling.
			FullscreenManager.Fullscreen = !FullscreenManager.Fullscreen;
		}

		private void SetButtonView(Button butt, bool disabled)
		{
			butt.image.sprite = disabled ? RedButton : GreenButton;
			butt.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = (disabled) ? "SettingsLayer.Off".Lang() : "SettingsLayer.On".Lang();
		}

		public void AttackMe()
		{
			Share.Client.Battle.AttackMe(true);
		}

		public void ResetMe()
		{
			MessageBoxLayer.ShowConfirmationDialog("Sure want to reset user?\nEverything will be deleted!!!", () =>
			{
				Share.Client.Reset(false);
			});
		}

		public void OnLang()
		{
			MessageBoxLayer.Warning("Игра ещё не переведена");
		}

		public void OnDebug1()
		{
			Share.CityService.DisarmTraps();
		}

		public void OnDebug2()
		{
			// Switches antialiasing between 0 and 4, then reports it along with screen dpi.
			if (QualitySettings.antiAliasing == 0)
			{
				QualitySettings.antiAliasing = 4;
			}
			else
			{
				QualitySettings.antiAliasing = 0;
			}
			MessageBoxLayer.Warning(string.Format("antialiasing {0}, dpi {1}", QualitySettings.antiAliasing, Screen.dpi));
		}

		public void OnDebug3()
		{
			Share.UiEngine.UiCanvas.pixelPerfect = !Share.UiEngine.UiCanvas.pixelPerfect;
			MessageBoxLayer.Warning(string.Format("pixelperfect {0}", Share.UiEngine.UiCanvas.pixelPerfect));
		}

		/// <summary>
		/// The skip handlers ask the client to move time forward by fixed amounts.
		/// </summary>
		public void OnSkip10s()
		{
			Share.Client.SkipTime(TimeSpan.FromSeconds(10));
		}

		public void OnSkip1m()
		{
			Share.Client.SkipTime(TimeSpan.FromMinutes(1));
		}

		public void OnSkip10m()
		{
			Share.Client.SkipTime(TimeSpan.FromMinutes(10));
		}

		public void OnSkip1h()
		{
			Share.Client.SkipTime(TimeSpan.FromHours(1));
		}

		public void OnSkip10h()
		{
			Share.Client.SkipTime(TimeSpan.FromHours(10));
		}

		public void OnSkip1d()
		{
			Share.Client.SkipTime(TimeSpan.FromDays(1));
		}

		public void OnLoad()
		{
			Share.Client.Editor.Load(Share.User.Name);
		}

		public void OnSave()
		{
			Share.Client.Editor.Save();
		}

		public void OnPveBase()
		{
			// This flag is also passed to the editor test battle in StartPvpBattle.
			Share.IsPveEditor = !Share.IsPveEditor;
			UpdatePveButton();
		}

		public void OnRenameButton()
		{
			RenameUserLayer.ShowDialog(true);
		}

		private GameObject _stats;

		public void OnFps()
		{
			if (_stats == null)
			{
				var fps = GameObject.Find("Stats");
				if (fps == null)
				{
					MessageBoxLayer.Warning("no monitor");
					return;
				}

				// On the first call, detaches the first child of "Stats" to the scene root and
				// caches it. Later calls only toggle it. When "Stats" is missing, nothing is
				// cached, so the next call tries again.
				_stats = fps.transform.GetChild(0).gameObject;
				_stats.transform.SetParent(null, false);
			}

			_stats.SetActive(!_stats.activeSelf);
		}

		public void OnCreateClanButtonClick()
		{
			var qqBonker = Share.City.Buildings.ClanBunker();
			// Creating a clan needs a clan bunker of level 1 or higher.
			if (qqBonker == null || qqBonker.Level < 1)
			{
				MessageBoxLayer.Warning("MessageBox.CreateClan.NoBunker".Lang());
			}
			else
			{
				Share.PrimaryScenes.ShowCreateClan();
			}
		}

		private LinkLayer _linkLayer;

		public void OnLink()
		{
			LinkLayer().Show();
		}

		public void OnCompleteTutorial()
		{
			QuestsUtils.CompleteTutorialQuests();
		}

		public void OnResetPveMap()
		{
			Share.Client.Pve.ResetMap();
			// Queues a disconnect 1.5 seconds after the reset request.
			Share.ClientContext.Enqueue(Share.Client.Disconnect, TimeSpan.FromSeconds(1.5));
		}

		public void OnResetPve()
		{
			Share.Client.Pve.ResetCampaigns();
			Share.Client.Pve.ResetMap();
			Share.Client.ResetStatistics();
			Share.Client.ResetAchievements();
			Share.Client.Pve.ResetQuests(true);

			Share.ClientContext.Enqueue(Share.Client.Disconnect, TimeSpan.FromSeconds(1.5));
		}

		/// <summary>
		/// Creates the Link popup scene on first use and reuses it afterwards.
		/// </summary>
		private LinkLayer LinkLayer()
		{
			if (_linkLayer != null)
				return _linkLayer;

			var scene = new LayeredScene<LinkLayer>(Share.UiLayerManager, "Link", BackingSceneMode.Default, LayerUiMode.Popup);
			_linkLayer = scene.Layer;
			_linkLayer.Init();

			return _linkLayer;
		}

		private void OnGoogleplusLogin(bool success)
		{
			UpdateSocButton(Googleplay, success);
			if (success)
			{
				// After a successful login, requests a server auth code. A null code turns the
				// button red; otherwise it is stored as Google credentials.
				GooglePlayAdapter.GetServerAuthCode(OnGooglePlusGetToken);
			}
		}

		private void UpdatePveButton()
		{
			if (PveBaseButton != null)
			{
				// Editor-only label text, left unlocalized.
				PveBaseButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = Share.IsPveEditor ? "Base as PVE" : "Normal base";
			}
		}

		private void OnGooglePlusGetToken(string token)
		{
			if (token == null)
			{
				Debug.Log("Googleplay error GetServerAuthCode");
				UpdateSocButton(Googleplay, false);
			}
			else
			{
				ExtraCredentials.AddCredentials(UserCredentialsType.Google, GooglePlayAdapter.UserId, token);
			}
		}

		private void OnFacebookLogin(bool success)
		{
			UpdateSocButton(Facebook, success);
			if (success)
			{
				// A successful Facebook login checks external achievements and stores the user id
				// and auth code as credentials.
				AchievementsScene.CheckExternal();
				ExtraCredentials.AddCredentials(UserCredentialsType.Facebook, FacebookAdapter.UserId, FacebookAdapter.ServerAuthCode);
			}
		}
	}
}
