/*
 * Shows loading progress, rotating hints and a retry countdown. Init picks the hints and chooses
 * one of two progress modes. The first mode streams a later build scene and loads the next scene
 * once streaming allows it. The second is a time-based curve that rises toward 1 but never reaches
 * it. Update advances the hint rotation and the progress bar every frame.
 */
using System;
using System.Collections.Generic;
using BelriNex.Common.Net;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class LoadingLayer : UiLayerBase
	{
		protected override bool HaveCloseAnimation
		{
			get { return false; }
		}

		public TextMeshProUGUI Label, WaitForBattle, Hint;
		public GameObject EnterFailedObj;
		public CountDownTimerScript Timer;
		public Image ProgressBar;
		public GameObject BackgroundImage;
		public bool DisableBackgroundImageOnWeb;

		DateTime _startTime;
		public float HintDuration = 9f;
		float _lastHintTime;
		List<int> _hints;
		int _hintIndex;

		int _waitLoadingScene;
		bool _loading;

		public void Init()
		{
			SetText(string.Empty);
			_startTime = DateTime.UtcNow;

			Lang lang = Lang.Instance;
			// On the very first run only the first-time hint is shown, and _hints stays null, so
			// UpdateHint changes nothing.
			if (!PlayerPrefs.HasKey("notfirst"))
			{
				Hint.text = lang["Loader.FirstTimeHint"];
				PlayerPrefs.SetInt("notfirst", 1);
			}
			else
			{
				_hints = new List<int>();
				int i = 1;
				// Collects Hint1, Hint2 and so on up to the first missing number, so a gap ends
				// the list.
				while (lang.ContainsKey("Loader.Hint" + i))
					_hints.Add(i++);
				Shuffle(_hints);
				// Backdates the timer so the first hint appears about one second after Init rather
				// than a full HintDuration later.
				_lastHintTime = Time.time - HintDuration + 1;
				Hint.text = string.Empty;
			}

			if (Scene == null && SceneManager.sceneCountInBuildSettings > 1 && SceneManager.GetActiveScene().buildIndex == 0)
			{
				_waitLoadingScene = SceneManager.sceneCountInBuildSettings - 1;

				Debug.Log("Wait loading scene #" + _waitLoadingScene);

				SetText(lang["Loading.Loading"]);
			}
			else
				SetText(lang["Loading.Connecting"]);
		}

		public override void OnSceneActivated()
		{
		}

		public void RestartProgress()
		{
			_startTime = DateTime.UtcNow;
		}

		public void Update()
		{
			DateTime dt = DateTime.UtcNow;
			if (Time.time - _lastHintTime > HintDuration)
				UpdateHint();

			float progress;
			if (_waitLoadingScene > 0)
			{
				progress = Application.GetStreamProgressForLevel(_waitLoadingScene);

				// _loading makes the scene load start only once.
				if (Application.CanStreamedLevelBeLoaded(_waitLoadingScene) && !_loading)
				{
					_loading = true;
					int nextScene = SceneManager.GetActiveScene().buildIndex + 1;
					Debug.Log("Do LoadScene=" + nextScene);
					SceneManager.LoadScene(nextScene);
				}

			}
			else
			{
				double interval = (dt - _startTime).TotalSeconds;
				// This gives about 0.09 at 0 s, about 0.52 at 2 s and about 0.90 at 18 s.
				progress = (float)(1 - 1.0 / (interval * 0.5 + 1.1));
			}
			ProgressBar.fillAmount = progress;
		}

		public void SetText(string text)
		{
			Label.text = text;
		}

		void UpdateHint()
		{
			_lastHintTime = Time.time;
			if (_hints != null && _hints.Count > 0)
			{
				if (_hintIndex >= _hints.Count)
					_hintIndex = 0;
				Hint.text = Lang.Instance[string.Format("Loader.Hint{0}", _hints[_hintIndex])];
				_hintIndex++;
			}
		}

		void Shuffle<T>(IList<T> list)
		{
			System.Random rng = new System.Random();
			int n = list.Count;
			while (n > 1)
			{
				n--;
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		internal void EnterFailed(FailureReason reason, TimeSpan passed)
		{
			EnterFailedObj.SetActive(true);
			WaitForBattle.text = Lang.Instance.TryGetText("LoadingLayer.Wait", reason.ToString());

			// The wait is max(25, 180 - passed) seconds, with passed counted as zero once it
			// reaches three minutes. So 60 s passed gives 120 s, 170 s gives 25 s, and 200 s gives
			// 180 s.
			if (passed >= TimeSpan.FromMinutes(3))
				passed = TimeSpan.Zero;
			Timer
				.SetNow(() => DateTime.UtcNow)
				.Set(TimeSpan.FromSeconds(Math.Max(25, 180 - passed.TotalSeconds)), true)
				.Start();
		}
	}
}
