/*
 * Manages a Unity game's sound for music, effects and UI. Mute and volume settings persist through
 * overridable storage methods that use PlayerPrefs. Pooled AudioSources live on an "Audio" object
 * created in the constructor. Effects pass a per-name throttle (CanPlayEffect) and a slot picker
 * that reuses idle sources, steals a heavily duplicated one or grows the pool, and each played
 * effect is registered in a watch list so later volume changes rescale it. Music uses three
 * reserved pool slots for sky, land and environment loops loaded from streaming assets, plus extra
 * slots for crossfaded tracks. Fades and downloads go through a SoundFade component added lazily
 * on the active listener's object.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Sounds
{
	public class AudioEngine
	{
		private const string MusicOffKey = "MusicOff";
		private const string MusicVolumeKey = "MusicVolume";
		private const string EffectsOffKey = "EffectsOff";
		private const string EffectsVolumeKey = "EffectsVolume";
		private const string UiOffKey = "UiSoundOff";
		private const string UiVolumeKey = "UiVolume";

		/// <summary>
		/// Music pool slots 0, 1 and 2 hold these three loops, so GetMusicAudioSource starts its
		/// search at this index.
		/// </summary>
		private const int EnvironmentSourcesNum = 3; // sky, land, environment
		/// <summary>
		/// Size of the fixed effect pool created up front; only these slots are searched for idle
		/// or stealable sources.
		/// </summary>
		private const int MaxEffectSounds = 4;
		/// <summary>
		/// Upper bound on the effect pool once important requests have grown it; past it, important
		/// effects are dropped.
		/// </summary>
		private const int TotalMaxEffectsSounds = 8;
		/// <summary>
		/// A busy slot can be stolen only when its clip name has been counted more than this many
		/// times in the scan, e.g. the third of three slots playing one clip.
		/// </summary>
		private const int MaxSameEffectSoundsForBlock = 2;
		/// <summary>
		/// Window in seconds within which CanPlayEffect refuses a repeat of the same effect name.
		/// </summary>
		private const float MaxTimeForSkipSameSound = 0.03f;

		private readonly Dictionary<string, AudioClip> _audioClips = new Dictionary<string, AudioClip>();

		/// <summary>
		/// Last start time per UI clip name, used by PlayUiIfNotPlaying to skip a clip that is
		/// still within its length.
		/// </summary>
		private readonly Dictionary<string, float> _uiByStartTime = new Dictionary<string, float>();
		private readonly Dictionary<string, float> _effectsByStartTime = new Dictionary<string, float>();
		/// <summary>
		/// Scratch counter for GetEffectAudioSource, cleared at the start of each scan.
		/// </summary>
		private readonly Dictionary<string, int> _playingSoundsDic = new Dictionary<string, int>();

		/// <summary>
		/// Sources whose volume follows EffectsVolume, each paired with its unscaled volume;
		/// UpdateWatches sets volume to that value times EffectsVolume.
		/// </summary>
		private readonly List<KeyValuePair<AudioSource, float>> _effectsWatch = new List<KeyValuePair<AudioSource, float>>();

		private AudioSource _uiAudioSource;
		private SoundFade _soundFade;

		public int MaximumSameEffectsPerSecond = 3;

		private float _defMinDistance = 1f;
		private float _defMaxDistance = 100f;
		private float _defVolume = 1f;
		private float _defPitch = 1f;
		private AudioRolloffMode _defRolloffMode = AudioRolloffMode.Linear;

		private AudioSource _currentMusicAudioSource;
		private readonly List<AudioSource> _effectSources = new List<AudioSource>();
		private readonly List<AudioSource> _musicSources = new List<AudioSource>();

		private bool _musicMute;
		private bool _effectsMute;
		private bool _uiMute;

		private float _musicVolume;
		private float _effectsVolume;
		private float _uiVolume;

		private bool _soundPause;
		private float _defDopplerLevel;

		/// <summary>
		/// Clip queued by PlayUiSingle and played once by LateUpdate, so only the last clip queued
		/// before then is heard.
		/// </summary>
		private AudioClip _single;
		private float _singleVolume;

		private GameObject _sourcesUnityObject;

		public AudioEngine()
		{
			// Music defaults to muted (stored default 1), while effects and UI default to on.
			// Volumes are stored inverted in thousandths, so a missing key (0) means full volume;
			// a stored 250 reads back as 1 - 0.25 = 0.75.
			_musicMute = GetStorableInt(MusicOffKey, 1) != 0;
			_musicVolume = 1f - GetStorableInt(MusicVolumeKey) / 1000f;
			_effectsMute = GetStorableInt(EffectsOffKey) != 0;
			_effectsVolume = 1f - GetStorableInt(EffectsVolumeKey) / 1000f;
			_uiMute = GetStorableInt(UiOffKey) != 0;
			_uiVolume = 1f - GetStorableInt(UiVolumeKey) / 1000f;

			CreateSources();
		}

		public bool MusicMute
		{
			get { return _musicMute; }
			set { ChangeMute(value, ref _musicMute, MusicOffKey); }
		}

		public float MusicVolume
		{
			get { return _musicVolume; }
			set { ChangeVolume(value, ref _musicVolume, MusicVolumeKey); }
		}

		public bool EffectsMute
		{
			get { return _effectsMute; }
			set { ChangeMute(value, ref _effectsMute, EffectsOffKey); }
		}

		public float EffectsVolume
		{
			get { return _effectsVolume; }
			set { ChangeVolume(value, ref _effectsVolume, EffectsVolumeKey); }
		}

		public bool UiMute
		{
			get { return _uiMute; }
			set { ChangeMute(value, ref _uiMute, UiOffKey); }
		}

		public float UiVolume
		{
			get { return _uiVolume; }
			set { ChangeVolume(value, ref _uiVolume, UiVolumeKey); }
		}

		public bool SoundPause
		{
			get { return _soundPause; }
			// The UI source sets ignoreListenerPause, so UI sounds keep playing while this pause
			// is on.
			set { AudioListener.pause = _soundPause = value; }
		}

		public string MusicPlaying
		{
			get
			{
				// Reports only the source tracked by PlayMusic(AudioClip, ...); environment loops
				// are never reported.
				if (_currentMusicAudioSource != null && _currentMusicAudioSource.clip != null && _currentMusicAudioSource.isPlaying)
				{
					return _currentMusicAudioSource.clip.name;
				}

				return null;
			}
		}

		#region Ui Sounds

		/// <summary>
		/// Looks up a clip registered by name through AddAudioClip; an unknown name only logs a
		/// warning.
		/// </summary>
		public void PlayUi(string effectName, float volume=1f)
		{
			AudioClip snd;
			if (_audioClips.TryGetValue(effectName, out snd))
			{
				PlayUi(snd, volume);
			}
			else
			{
				Debug.LogWarning("Undefined audio clip=" + effectName);
			}
		}

		public void PlayUi(AudioClip snd, float volume=1f)
		{
			var realVolume = volume * UiVolume;
			// The played volume is the requested volume times UiVolume. At or below 0.01, or under
			// UiMute, nothing plays. PlayOneShot lets several UI clips overlap on the one shared
			// source.
			if (snd != null && realVolume > 0.01f && !UiMute)
			{
				var ui = UiAudioSource;
				
				if (ui != null)
				{
					ui.PlayOneShot(snd, realVolume);
				}
			}
		}

		public void PlayUiSingle(AudioClip snd, float volume=1f)
		{
			if (snd == null)
			{
				return;
			}

			_single = snd;
			_singleVolume = volume;
		}

		public void PlayUiIfNotPlaying(AudioClip snd, float volume=1f)
		{
			if (snd == null)
			{
				return;
			}

			var sndName = snd.name;
			// Example: a 2-second clip started at time 10 is ignored until time 12. The start time
			// is recorded even when PlayUi stays silent because of mute or low volume.
			if (_uiByStartTime.ContainsKey(sndName) && _uiByStartTime[sndName] + snd.length > Time.time)
			{
				return;
			}

			PlayUi(snd, volume);
			_uiByStartTime[sndName] = Time.time;
		}

		public bool HasSingle()
		{
			return _single != null;
		}

		/// <summary>
		/// The class is not a MonoBehaviour, so this runs only when called; that is when a clip
		/// queued by PlayUiSingle plays.
		/// </summary>
		public void LateUpdate()
		{
			if (_single != null)
			{
				PlayUi(_single, _singleVolume);
				_single = null;
			}
		}

		#endregion
		#region Play Effects

		public void PlayEffect(GameObject obj, AudioClip snd, bool loop, float volume = 1f)
		{
			// Uses the object's own AudioSource, or adds a fully 3D one with default settings if
			// the object has none.
			PlayEffect(GetEffectAudioSource(obj), snd, loop, volume);
		}

		public void PlayEffect(AudioSource audioSource, AudioClip snd, bool loop, float volume = 1f)
		{
			if (snd == null)
			{
				Debug.LogWarning("Play null effect at " + audioSource.gameObject, audioSource.gameObject);
				return;
			}

			if (audioSource == null)
			{
				Debug.LogWarning("Trying to play sound {0} on null source", snd);
				return;
			}

			// A clip refused by the throttle leaves the source untouched.
			if (!CanPlayEffect(snd.name))
			{
				return;
			}

			audioSource.loop = loop;
			audioSource.clip = snd;
			// Applies mute and scaled volume before Play. A source played repeatedly gets one
			// watch entry per call.
			AddEffectWatch(audioSource, volume);
			audioSource.Play();
		}

		/// <summary>
		/// Returns the slot index to pass to StopSoundEffect, or -1 when muted, too quiet or
		/// without a slot. The index is returned even if the inner throttle refused the clip.
		/// important lets the pool grow past the fixed slots.
		/// </summary>
		public int PlayEffect(AudioClip sound, float volume, bool important, bool loop = false)
		{
			if (EffectsMute || volume < 0.01f)
			{
				return -1;
			}

			int sourceId;
			var source = GetEffectAudioSource(important, out sourceId);
			if (source != null)
			{
				PlayEffect(source, sound, loop, volume);
			}

			return sourceId;
		}

		public void StopSoundEffect(AudioClip clip, int sourceId)
		{
			// Stops the slot only if it still holds the same clip, so a kept index whose slot was
			// since reused by another effect does nothing.
			if (sourceId < 0 || sourceId >= _effectSources.Count || _effectSources[sourceId] == null || _effectSources[sourceId].clip != clip)
			{
				return;
			}

			_effectSources[sourceId].Stop();
		}

		public void SetPauseAllSoundEffects(bool toPause)
		{
			// Covers only the pooled effect sources, not sources on game objects, and skips slots
			// with no clip.
			foreach (var source in _effectSources)
			{
				if (source.clip != null)
				{
					if (toPause)
					{
						source.Pause();
					}
					else
					{
						source.UnPause();
					}
				}
			}
		}

		public void StopAllSoundEffects()
		{
			foreach (var source in _effectSources)
			{
				if (source.clip != null)
				{
					source.Stop();
				}
			}
		}
		#endregion

		#region Music
		/// <summary>
		/// Pending downloads are cancelled first, so a slow download for an earlier preset cannot
		/// start after this one. An empty path silences its slot.
		/// </summary>
		public void PlayEnvironmentMusic(EnvironmentSoundsPreset preset)
		{
			if (this.SoundFade != null)
			{
				this.SoundFade.StopDownloadMusic();
			}

			PlayMusic(SkySoundSource, preset.SkySoundPath);
			PlayMusic(LandSoundSource, preset.LandSoundPath);
			PlayMusic(EnvironmentSource, preset.EnvironmentMusicPath);
		}

		public void UpdateEnvironmentMusic(float skySoundVolume, float landSoundVolume, float enviromentVolume)
		{
			// Each slot's volume becomes the given level times MusicVolume, replacing whatever a
			// fade had set.
			UpdateAudioSourceSettings(SkySoundSource, skySoundVolume, MusicMute, MusicVolume);
			UpdateAudioSourceSettings(LandSoundSource, landSoundVolume, MusicMute, MusicVolume);
			UpdateAudioSourceSettings(EnvironmentSource, enviromentVolume, MusicMute, MusicVolume);
		}

		private void PlayMusic(AudioSource source, string musicFileName)
		{
			if (string.IsNullOrEmpty(musicFileName))
			{
				if (source != null)
				{
					source.Stop();
					source.clip = null;
				}

				return;
			}

			// A name such as "rain" resolves to <streamingAssets>/music/rain.mp3, which is
			// downloaded and played looping without crossfade.
			var snd = System.IO.Path.Combine(Application.streamingAssetsPath, "music/" + musicFileName + ".mp3");
			PlayMusic(source, snd, true);
		}

		public void UpdateAudioSourceSettings(AudioSource audioSource, float originalVolume, bool muted, float volume)
		{
			if (audioSource != null)
			{
				audioSource.mute = muted;
				audioSource.volume = originalVolume * volume;
			}
		}

		#endregion

		#region Music and Effects volume

		/// <summary>
		/// Stays null while no listener can be found; then fades and music downloads silently do
		/// nothing.
		/// </summary>
		private SoundFade SoundFade
		{
			get
			{
				if (_soundFade == null)
				{
					var listener = FindMainAudioListener();
					if (listener != null)
					{
						_soundFade = listener.gameObject.AddComponent<SoundFade>();
					}
				}

				return _soundFade;
			}
		}

		/// <summary>
		/// The source gets originalVolume times EffectsVolume now and again after every later
		/// volume change.
		/// </summary>
		public void AddEffectWatch(AudioSource audioSource, float originalVolume = 1f)
		{
			if (audioSource != null)
			{
				_effectsWatch.Add(new KeyValuePair<AudioSource, float>(audioSource, originalVolume));
				UpdateAudioSourceSettings(audioSource, originalVolume, EffectsMute, EffectsVolume);
			}
		}

		public void RemoveEffectWatch(AudioSource audioSource)
		{
			// Walks backwards so RemoveAt skips no entries; entries whose source was destroyed are
			// dropped too.
			var i = _effectsWatch.Count;
			while (i-- > 0)
			{
				var kv = _effectsWatch[i];
				var source = kv.Key;

				if (source == null || source == audioSource)
				{
					_effectsWatch.RemoveAt(i);
				}
			}
		}
		#endregion
		#region GetAudioSources

		private AudioSource GetMusicAudioSource()
		{
			// Starts after the sky, land and environment slots so those are never handed out. A
			// source counts as free when its clip is null or, unless it is the current music,
			// when it has stopped playing.
			for (var i = EnvironmentSourcesNum; i < _musicSources.Count; i++)
			{
				var source = _musicSources[i];
				if (source == null)
				{
					_musicSources.RemoveAt(i);
					i--;
					continue;
				}

				if (source.clip == null || (!source.isPlaying && source != _currentMusicAudioSource))
				{
					// Resets the volume so PlayMusic's multiplication does not start from the
					// scaled or faded level of the previous track.
					source.volume = _defVolume;
					return source;
				}
			}

			// No free slot, so a new 2D source without doppler is appended to the pool.
			var createdSource = InitAudioSource();
			createdSource.spatialBlend = 0;
			createdSource.dopplerLevel = 0;
			_musicSources.Add(createdSource);
			return createdSource;
		}

		/// <summary>
		/// Applies the defaults from SetDefaultAudioSourceEffect. spatialBlend 0 gives 2D pool
		/// sources, 1 gives 3D sources on game objects.
		/// </summary>
		private void SetDefaultSource(AudioSource audioSource, float spatialBlend)
		{
			audioSource.rolloffMode = _defRolloffMode;
			audioSource.maxDistance = _defMaxDistance;
			audioSource.minDistance = _defMinDistance;
			audioSource.dopplerLevel = _defDopplerLevel;
			audioSource.pitch = _defPitch;
			audioSource.volume = _defVolume;
			audioSource.spatialBlend = spatialBlend;
			audioSource.playOnAwake = false;
		}

		private AudioSource InitAudioSource()
		{
			var audioSource = _sourcesUnityObject.AddComponent<AudioSource>();
			SetDefaultSource(audioSource, 0);
			return audioSource;
		}

		/// <summary>
		/// The fixed-index slot properties and GetEffectAudioSource's size check rely on these
		/// slots existing from the constructor on.
		/// </summary>
		private void CreateSources()
		{
			_sourcesUnityObject = new GameObject("Audio");

			for (var i = 0; i < MaxEffectSounds; i++)
			{
				_effectSources.Add(InitAudioSource());
			}

			for (var i = 0; i < EnvironmentSourcesNum; i++)
			{
				_musicSources.Add(InitAudioSource());
			}
		}

		/// <summary>
		/// Returns the first fixed slot that has no clip or is not playing. Otherwise a
		/// non-important request steals the first slot whose clip is the third or later copy
		/// counted: four slots all playing "shot" count 1, 2, 3, 4, so slot 2 is returned, while
		/// four different clips give null. An important request instead takes an idle extra slot or
		/// adds one, up to eight in total.
		/// </summary>
		private AudioSource GetEffectAudioSource(bool createIfNotFound, out int sourceId)
		{
			if (_effectSources == null || _effectSources.Count < MaxEffectSounds)
			{
				Debug.LogWarningFormat("Audio sources for effects was not initialized");
				sourceId = -1;
				return null;
			}

			_playingSoundsDic.Clear();
			var maxCount = int.MaxValue;
			var maxCountSourceId = -1;
			for (var i = 0; i < MaxEffectSounds; i++)
			{
				if (_effectSources[i].clip == null || !_effectSources[i].isPlaying)
				{
					sourceId = i;
					return _effectSources[i];
				}

				var currentSoundPlaysCount = _playingSoundsDic.Increase(_effectSources[i].clip.name);
				// A slot is recorded only when its count passes the block limit and is lower than
				// the best so far, so the first slot to cross the limit wins.
				if (currentSoundPlaysCount <= MaxSameEffectSoundsForBlock || currentSoundPlaysCount >= maxCount)
				{
					continue;
				}

				maxCount = currentSoundPlaysCount;
				maxCountSourceId = i;
			}

			if (!createIfNotFound)
			{
				sourceId = maxCountSourceId;
				return sourceId < 0 ? null : _effectSources[sourceId];
			}

			// find first not playing effect
			for (var i = MaxEffectSounds; i < _effectSources.Count; i++)
			{
				if (!_effectSources[i].isPlaying)
				{
					sourceId = i;
					return _effectSources[i];
				}
			}

			// if no effect exist, then existed effects have enough sounds, do nothing
			if (_effectSources.Count >= TotalMaxEffectsSounds)
			{
				sourceId = -1;
				return null;
			}

			var audioSource = InitAudioSource();
			_effectSources.Add(audioSource);
			sourceId = _effectSources.Count - 1;
			return audioSource;
		}

		private AudioSource GetEffectAudioSource(GameObject obj)
		{
			// An existing AudioSource is reused as it is, without the defaults.
			var audioSource = obj.GetComponent<AudioSource>();
			if (audioSource == null)
			{
				audioSource = obj.AddComponent<AudioSource>();
				SetDefaultSource(audioSource, 1f);
			}

			return audioSource;
		}
		#endregion

		#region Internal methods

		void UpdateWatches()
		{
			foreach (var kv in _effectsWatch)
			{
				var source = kv.Key;
				if (source != null && source.clip != null)
				{
					source.volume = kv.Value * EffectsVolume;
				}
			}
		}

		private static void UpdateSound(AudioSource source, bool muted)
		{
			if (source != null && source.clip != null && source.mute != muted)
			{
				source.mute = muted;
			}
		}

		/// <summary>
		/// Tries the main camera's listener, then the first enabled listener on an active object,
		/// and finally adds one to the main camera. With no main camera it warns and returns null.
		/// </summary>
		private static AudioListener FindMainAudioListener()
		{
			AudioListener listener = null;
			var cam = Camera.main;
			if (cam != null)
			{
				listener = cam.GetComponent<AudioListener>();
			}

			if (listener == null)
			{
				var listeners = Object.FindObjectsOfType<AudioListener>();
				if (listeners != null)
				{
					for (var i = 0; i < listeners.Length; i++)
					{
						if (listeners[i].enabled && listeners[i].gameObject.activeInHierarchy)
						{
							listener = listeners[i];
							break;
						}
					}
				}
			}

			if (listener == null)
			{
				if (cam != null)
				{
					listener = cam.gameObject.AddComponent<AudioListener>();
				}
				else
				{
					Debug.LogWarning("Undefined main camera");
				}
			}

			return listener;
		}

		void UpdateSounds()
		{
			// Picks up pauses set on AudioListener outside this class, so SoundPause reports them.
			_soundPause = AudioListener.pause;

			foreach (var effect in _effectSources)
			{
				UpdateSound(effect, EffectsMute);
			}

			// The UI source is in neither list; UiMute acts through the check in PlayUi.
			foreach (var source in _musicSources)
			{
				UpdateSound(source, MusicMute);
			}
		}

		/// <summary>
		/// Stores round((1 - value) * 1000), e.g. 0.75 gives 250. Every volume kind reruns
		/// UpdateWatches, which rescales only watched effect sources; music sources keep their
		/// volume until it is set again.
		/// </summary>
		void ChangeVolume(float value, ref float variable, string storableKey)
		{
			if (value != variable)
			{
				variable = value;
				SetStorableInt(storableKey, Mathf.RoundToInt((1f - value) * 1000));
				UpdateWatches();
			}
		}

		/// <summary>
		/// Stored as 1 or 0 and applied at once to each pooled effect and music source that holds a
		/// clip.
		/// </summary>
		void ChangeMute(bool value, ref bool variable, string storableKey)
		{
			if (value != variable)
			{
				variable = value;
				SetStorableInt(storableKey, value ? 1 : 0);
				UpdateSounds();
			}
		}
		#endregion

		#region Storable stuff
		/// <summary>
		/// The constructor calls this, so an override runs before a subclass constructor body.
		/// </summary>
		protected virtual int GetStorableInt(string key, int defaultValue = 0)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		protected virtual void SetStorableInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}
		#endregion

		/// <summary>
		/// Created lazily on the listener's object as a 2D source. Without a listener UI sounds are
		/// dropped.
		/// </summary>
		private AudioSource UiAudioSource
		{
			get
			{
				if (_uiAudioSource == null)
				{
					var listener = FindMainAudioListener();
					if (listener != null)
					{
						_uiAudioSource = listener.gameObject.AddComponent<AudioSource>();
						_uiAudioSource.spatialBlend = 0;
						_uiAudioSource.dopplerLevel = 0;
						_uiAudioSource.ignoreListenerPause = true;
					}
				}

				return _uiAudioSource;
			}
		}

		private AudioSource SkySoundSource { get { return _musicSources[0]; } }
		private AudioSource LandSoundSource { get { return _musicSources[1]; } }
		private AudioSource EnvironmentSource { get { return _musicSources[2]; } }

		public bool CanPlayEffect(string sndName, float volume = 1f)
		{
			// Example: with EffectsVolume 0.5, a requested volume of 0.02 gives 0.01 and is
			// refused.
			if (EffectsMute || volume * EffectsVolume <= 0.01f)
			{
				return false;
			}

			var timeStamp = Time.time;
			float lastPlayTimeStamp;
			// A request 0.02 s after an accepted one is refused and leaves the stored time
			// unchanged; one 0.05 s after it is accepted.
			if (_effectsByStartTime.TryGetValue(sndName, out lastPlayTimeStamp) && lastPlayTimeStamp + MaxTimeForSkipSameSound > timeStamp)
			{
				return false;
			}

			_effectsByStartTime[sndName] = timeStamp;
			return true;
		}

		/// <summary>
		/// The new defaults reach only sources set up afterwards and the volume reset of reused
		/// music slots.
		/// </summary>
		public void SetDefaultAudioSourceEffect(float minDistance, float maxDistance, AudioRolloffMode rolloffMode = AudioRolloffMode.Linear, float volume = 1f, float pitch = 1f, float dopplerLevel=0f)
		{
			_defMinDistance = minDistance;
			_defMaxDistance = maxDistance;
			_defRolloffMode = rolloffMode;
			_defVolume = volume;
			_defPitch = pitch;
			_defDopplerLevel = dopplerLevel;
		}

		public void AddAudioClip(AudioClip snd)
		{
			if (snd != null)
			{
				// Keyed by name, so a later clip with the same name replaces the earlier one.
				_audioClips[snd.name] = snd;
			}
		}

		public void AddAudioClips(AudioClip[] audioClips)
		{
			if (audioClips != null)
			{
				foreach (var clip in audioClips)
				{
					AddAudioClip(clip);
				}
			}
		}

		public void DoFade(AudioSource audioSource, float toVolume, float duration)
		{
			var fade = this.SoundFade;
			if (fade != null)
			{
				fade.AddFade(audioSource, toVolume, duration);
			}
		}

		/// <summary>
		/// Plays on source once the download finishes; does nothing when no SoundFade can be
		/// created.
		/// </summary>
		public void PlayMusic(AudioSource source, string fullUrl, bool loop, float crossfade=0)
		{
			var fade = this.SoundFade;
			if (fade != null)
			{
				fade.DownloadMusic(fullUrl, clip => PlayMusic(source, clip, loop, crossfade));
			}
		}

		/// <summary>
		/// The old track is faded out or stopped before a slot is chosen. A fading source is still
		/// playing and current, so it is skipped and the two tracks crossfade on separate sources.
		/// </summary>
		public void PlayMusic(AudioClip snd, bool loop, float crossfade = 0)
		{
			StopMusic(_currentMusicAudioSource, crossfade);
			_currentMusicAudioSource = GetMusicAudioSource();
			PlayMusic(_currentMusicAudioSource, snd, loop, crossfade);
		}

		public void PlayMusic(AudioSource source, AudioClip snd, bool loop, float crossfade=0)
		{
			// With a crossfade, the fade-in below replaces this fade-out, since AddFade keeps one
			// fade per source.
			StopMusic(source, crossfade);

			if (source == null)
			{
				return;
			}

			source.Stop();
			source.loop = loop;
			source.mute = MusicMute;
			source.clip = snd;

			if (crossfade > 0)
			{
				// Fades in from 0 to the source's current volume times MusicVolume.
				var toVolume = source.volume;
				source.volume = 0;
				DoFade(source, toVolume * MusicVolume, crossfade);
			}
			else
			{
				// Scales whatever volume the source holds, so the result depends on its prior
				// level.
				source.volume *= MusicVolume;
			}

			source.Play();
		}

		public void StopMusic(float crossfade=0)
		{
			StopMusic(_currentMusicAudioSource, crossfade);
			// Once cleared, MusicPlaying returns null, and GetMusicAudioSource can reuse the
			// source when it stops playing.
			_currentMusicAudioSource = null;
		}

		public void StopMusic(AudioSource source, float crossfade = 0)
		{
			if (source == null)
			{
				return;
			}

			if (crossfade > 0)
			{
				// A crossfaded stop fades to 0 and lets the clip run out. The clip stays
				// assigned, so GetMusicAudioSource treats the source as free only once it has
				// stopped playing.
				source.loop = false;
				DoFade(source, 0, crossfade);
			}
			else
			{
				source.Stop();
				source.clip = null;
			}
		}
	}
}
