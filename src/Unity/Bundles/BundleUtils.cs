/*
 * Keeps one status entry per bundle, keyed by the name without its last extension, and loads Unity
 * asset bundles from the streaming-assets folder or from remote URLs. Those URLs come from a
 * config read from a resources text asset, merged with a copy saved in PlayerPrefs. Public load
 * calls start DoLoadBundle as a coroutine on a hidden helper object, which picks internal or
 * external loading. OnBundleLoaded then stores the bundle, waits for dependency bundles and runs
 * the callbacks. Unloading is deferred: UnloadBundle only flags the entry and asks the helper to
 * run UnloadAllUnusedBundleNow on its next Update. The config, the variation map and the status
 * table are lazily filled static state shared by every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Unity.Bundles
{
	/// <summary>
	/// Вспомагательные функции для Unity Asset Bundles.
	/// </summary>
	public static class BundleUtils
	{
		/// <summary>
		/// Also used with ".json" stripped as the Resources.Load path, because resource paths carry
		/// no extension: "bundles.json" becomes "bundles".
		/// </summary>
		public const string BundleVersionsFilename = "bundles.json";
		public const string InternalBundleSubfolder = "AssetBundles";
		/// <summary>
		/// Variation suffix used by GetBundleConfig when none was set for a bundle, e.g. "hero" is
		/// looked up as "hero.hd".
		/// </summary>
		public static string VariationDef = "hd";

		static BundleHelperScript _bundleHelper;
		static BundleConfig _config;
		/// <summary>
		/// Maps a short bundle name to its variation; stays null until SetBundleVariation is first
		/// called.
		/// </summary>
		static Dictionary<string, string> _variations;

		/// <summary>
		/// Raised with AssetBundle.name just before that bundle is unloaded by the sweep.
		/// </summary>
		public static event Action<string> OnUnload;

		/// <summary>
		/// Set as soon as the refresh coroutine starts, before any request finishes, so only the
		/// first external load starts a refresh, even if that refresh fails.
		/// </summary>
		public static bool ExternalConfigUpdated { get; private set; }

		/// <summary>
		/// Averages over every status entry, and an entry that is not loading counts as 1. Example:
		/// one entry loading at 0.4 and one idle give (0.4 + 1) / 2 = 0.7; an empty table gives 1.
		/// </summary>
		public static float DownloadProgress
		{
			get
			{
				float totalProgress = 0f;
				int count = 0;
				foreach (var value in AllLoadedBundles.Values)
				{
					count++;
					totalProgress += value.Loading ? Mathf.Clamp01(value.LoadingProgress) : 1f;
				}
				return count == 0 ? 1f : Mathf.Clamp01(totalProgress / count);
			}
		}

		public static bool HasDownloading
		{
			get
			{
				foreach (var value in AllLoadedBundles.Values)
				{
					if (value.Loading)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Local time, stamped by OnBundleLoaded even when the load produced no bundle.
		/// </summary>
		public static DateTime LastDateBundleLoaded { get; private set; }

		static BundleHelperScript BundleHelper
		{
			get
			{
				// Unity's null check is also true after the object is destroyed, so a destroyed
				// helper is recreated here; its Awake hides it and keeps it across scene loads.
				if (_bundleHelper == null)
				{
					var go = new GameObject("BundleHelperScript");
					_bundleHelper = go.AddComponent<BundleHelperScript>();
				}
				return _bundleHelper;
			}
		}
		
		// [Bundles] Проверяем зависимости, т.к иначе шейдера будут нарисованы розовым
		// (http://answers.unity3d.com/questions/794807/loadingcompressed-bundle-and-pink-shader.html)
		static readonly Dictionary<string, LoadedAssetBundle> AllLoadedBundles = new Dictionary<string, LoadedAssetBundle>(32);

		/// <summary>
		/// Entries are never removed from the table: unloading only nulls AssetBundle, and a later
		/// load reuses the same entry.
		/// </summary>
		class LoadedAssetBundle
		{
			public AssetBundle AssetBundle;
			public bool Loading;
			public float LoadingProgress;
			/// <summary>
			/// True means the next sweep may unload this bundle; load requests clear it, and
			/// auto-loaded dependencies set it.
			/// </summary>
			public bool DoUnload;
			/// <summary>
			/// Copied once from the config when the entry is created and never refreshed.
			/// </summary>
			public string[] Dependencies;
			public bool DestroyObjectsWhenUnload = true;

			bool _permanentlyLoaded;

			public LoadedAssetBundle()
			{
			}

			public bool Loaded
			{
				get
				{
					// && binds tighter than ||, so the permanent flag alone is enough; otherwise
					// the load must be finished and must have produced a bundle.
					return _permanentlyLoaded || !Loading && AssetBundle != null;
				}
			}
			
			public void SetAsPermanentlyLoaded()
			{
				_permanentlyLoaded = true;
			}
		}


		/// <summary>
		/// Загружает Asset Bundle full="bundleName.ext" или без расширения short="bundleName",
		/// загружает все объекты, указанные как зависимости, загружаем сцены и рантайм геометрию.
		/// </summary>
		public static void LoadBundle(string bundleName, Action<AssetBundle> callback)
		{
			// Clears any pending unload first so that a sweep running before or during the load
			// keeps this bundle.
			GetBundleStatus(bundleName).DoUnload = false;

			// Запускаем загрузку бандла.
			BundleHelper.StartCoroutine(DoLoadBundle(bundleName, callback, null));
		}

		/// <summary>
		/// Загружает Asset Bundle full="bundleName.ext" или без расширения short="bundleName",
		/// загружает все объекты, указанные как зависимости, загружаем сцены и рантайм геометрию.
		/// </summary>
		public static void LoadBundleWithAllPrefabs(string bundleName, Action<AssetBundle, Object[]> callback)
		{
			GetBundleStatus(bundleName).DoUnload = false;

			// Запускаем загрузку бандла.
			BundleHelper.StartCoroutine(DoLoadBundle(bundleName, null, callback));
		}

		/// <summary>
		/// Unload Asset Bundle, нужно еще вручную проверить что ассет больше не нужен.
		/// </summary>
		public static void UnloadBundle(string bundleName, bool withDestroyObjects = true)
		{
			// Creates the entry if it is missing; the real unload waits for the helper's next
			// Update.
			var status = GetBundleStatus(bundleName);
			status.DoUnload = true;
			status.DestroyObjectsWhenUnload = withDestroyObjects;
			BundleHelper.DoUnloadUnusedBundlesAtNextUpdate = true;
		}

		/// <summary>
		/// Mark asset bundle as permanently loaded asset bundle (no need to download it from server)
		/// </summary>
		public static void MarkBundleLoadedPermanently(string bundleName)
		{
			GetBundleStatus(bundleName).SetAsPermanentlyLoaded();
		}

		/// <summary>
		/// Отмена выгрузки бандла.
		/// </summary>
		public static void StopUnloadBundle(string bundleName)
		{
			// Passes false so that cancelling never creates an entry.
			var status = GetBundleStatus(bundleName, false);
			if (status != null)
			{
				status.DoUnload = false;
			}
		}

		/// <summary>
		/// Bundle загружен полностью, все зависимости загружены.
		/// </summary>
		public static bool IsBundleLoaded(string bundleName)
		{
			var bundleStatus = GetBundleStatus(bundleName, false);
			return bundleStatus != null && bundleStatus.Loaded;
		}

		/// <summary>
		/// Отгрузка больше не используемых параметров.
		/// </summary>
		public static void UnloadAllUnusedBundleNow()
		{
			foreach (var kv in AllLoadedBundles)
			{
				// Only entries that are flagged, not loading and still holding a bundle are
				// touched. Changing fields of the values does not alter the dictionary, so the
				// enumeration stays valid.
				if (kv.Value.DoUnload && !kv.Value.Loading && kv.Value.AssetBundle != null)
				{
					var canUnload = true;

					// Скорее всего не нужно, но проверить вдруг бандл уже используется.
					if (kv.Value.DestroyObjectsWhenUnload)
					{
						foreach (var check in AllLoadedBundles.Values)
						{
							// The bundle is kept while any entry not marked for unload lists it,
							// compared by exact string with the short-name key.
							if (!check.DoUnload && check.Dependencies != null && Array.IndexOf(check.Dependencies, kv.Key) >= 0)
							{
								canUnload = false;
								break;
							}
						}
					}
					
					if (canUnload)
					{
						// The name is read here because the field is cleared right after
						// unloading.
						var bundleName = kv.Value.AssetBundle.name;
						Debug.LogWarning("[Bundle] Unload bundle=\"" + bundleName + "\"");
						if (OnUnload != null)
						{
							OnUnload(bundleName);
						}
						kv.Value.AssetBundle.Unload(kv.Value.DestroyObjectsWhenUnload);
						// A null bundle with Loading false lets a later DoLoadBundle start a fresh
						// load for this entry.
						kv.Value.AssetBundle = null;
					}
				}
			}
		}

		/// <summary>
		/// Кэширование внешнего бандла.
		/// </summary>
		public static void CacheExternalBundle(string bundleName)
		{
			var status = GetBundleStatus(bundleName);
			// Does nothing if a load is under way or a bundle is already held; the onlyCache run
			// has no callbacks.
			if (!status.Loading && status.AssetBundle == null)
			{
				// Запускаем загрузку бандла.
				BundleHelper.StartCoroutine(LoadBundleExternal(bundleName, null, null, true));
			}
		}

		/// <summary>
		/// Кэширование внешних бандлов.
		/// </summary>
		public static void CacheAllExternalBundles(string[] skipBundlesName = null)
		{
			if (_config == null)
			{
				_config = LoadConfigFromResources();
			}
			foreach (var b in _config.Bundles)
			{
				if (b.External)
				{
					// Skip names are compared with the config's bundle names.
					if (skipBundlesName == null || Array.IndexOf(skipBundlesName, b.Name) < 0)
					{
						CacheExternalBundle(b.Name);
					}
				}
			}
		}

		/// <summary>
		/// Есть ли внешние бандлы.
		/// </summary>
		public static bool HasExternalBundles()
		{
			if (_config == null)
			{
				_config = LoadConfigFromResources();
			}
			return _config.HasExternalBundles();
		}


		/// <summary>
		/// Есть ли внутренние бандлы.
		/// </summary>
		public static bool HasInternalBundles()
		{
			if (_config == null)
			{
				_config = LoadConfigFromResources();
			}
			return _config.HasInternalBundles();
		}

		/// <summary>
		/// Конфиг для бандла.
		/// </summary>
		public static BundleConfig.Bundle GetBundleConfig(string bundleName)
		{
			if (_config == null)
			{
				_config = LoadConfigFromResources();
			}

			// Нужно заменить вариант, если определено имя он имеет высший приоритет,
			// затем variations, вариант по умолчанию всегда определен.
			var shortName = ShortBundleName(bundleName);
			string variation;
			// A variation set through SetBundleVariation wins, otherwise VariationDef is used.
			// Example: "hero.unity3d" becomes "hero", and with no entry the lookup is
			// FindConfig("hero.hd"); any passed extension is replaced.
			if (_variations == null || !_variations.TryGetValue(shortName, out variation))
			{
				variation = VariationDef;
			}
			var replacedName = shortName + "." + variation;
			var config = _config.FindConfig(replacedName);
			return config;
		}

		public static string GetPlatformSubfolder()
		{
			// The editor always maps to "win", and so does any player platform other than Android
			// and iPhone.
			if (Application.isEditor)
			{
				return "win";
			}
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
				{
					return "android";
				}
				case RuntimePlatform.IPhonePlayer:
				{
					return "iphone";
				}
			}
			return "win";
		}

		public static string GetExternalBundleConfigFilename(string appVesion)
		{
			return "bundle_config_v" + appVesion + ".json";
		}

		/// <summary>
		/// Сокращенное имя bundle, например "bundleName.unity3d" -> "bundleName".
		/// </summary>
		public static string ShortBundleName(string bundleName)
		{
			// Only the last dot counts, and a dot at index 0 is kept: "a.b.c" gives "a.b", ".x"
			// stays ".x".
			var pos = bundleName.LastIndexOf('.');
			return pos > 0 ? bundleName.Substring(0, pos) : bundleName;
		}

		/// <summary>
		/// Устанавливаем вариант бандла для имени без расширения.
		/// </summary>
		public static void SetBundleVariation(string bundleName, string variation)
		{
			if (_variations == null)
			{
				_variations = new Dictionary<string, string>();
			}
			// A later call for the same short name overwrites the earlier variation.
			_variations[ShortBundleName(bundleName)] = variation;
		}

		/// <summary>
		/// Загружаем конфигурацию из external.
		/// </summary>
		static IEnumerator UpdateBundleConfigFromExternal()
		{
			// Stays null if every URL fails, and the finally block then checks that null text.
			string configText = null;
			if (_config == null)
			{
				_config = LoadConfigFromResources();
			}
			try
			{
				ExternalConfigUpdated = true;
				var urls = _config.GetConfigUrls();
				// The query suffix is the yyMMdd date, so it changes once per day and every
				// request on the same day uses the same URL.
				var random = "?" + DateTime.Now.ToString("yyMMdd");
				// URLs are tried in order, stopping at the first response without an error.
				for (var i = 0; i < urls.Length; i++)
				{
					var url = urls[i] + random;
					Debug.Log("[Bundle] Loading external BundleConfig from \"" + url + "\"");
					var www = new WWW(url);
					yield return www;
					if (string.IsNullOrEmpty(www.error))
					{
						configText = www.text;
						break;
					}
					Debug.LogWarningFormat("[Bundle] Load external BundleConfig from url=\"{0}\" error: {1}", url, www.error);
				}
			}
			finally
			{
				var updated = false;
				// Runs when the loop ends and also if the iterator is disposed early.
				if (BundleConfig.CorrectJson(configText))
				{
					var config = BundleConfig.FromJson(configText);
					if (config != null && config.BaseUrls != null)
					{
						// Зранение параметров закачки в PlayerPrefs.
						PlayerPrefs.SetString(GetPlayerPrefsConfigKey(_config), configText);
						Debug.Log("[Bundle] BundleConfig is updated");
						updated = true;
					}
				}
				if (!updated)
				{
					Debug.LogWarning("[Bundle] Wrong json=" + configText);
				}
			}
		}

		/// <summary>
		/// Загружаем бандл, все зависимости загружены - callback или пусто.
		/// </summary>
		static IEnumerator DoLoadBundle(string bundleName, Action<AssetBundle> callback1, Action<AssetBundle, Object[]> callback2)
		{
			var status = GetBundleStatus(bundleName);
			
			// Синхронизируем еще раз все зависимости, они могли быть выгружены без зависимости.
			if (status.Dependencies != null)
			{
				
				// Restarts the load of any dependency that has been unloaded since this entry was
				// created.
				foreach (var dependency in status.Dependencies)
				{
					CheckDependedBundleLoaded(dependency);
				}
			}
			// Another coroutine already owns this load, or the bundle is held. Waiting here means
			// a second request for the same bundle reuses the result instead of downloading it
			// again.
			if (status.Loading || status.AssetBundle != null)
			{
				while (status.Loading)
				{
					yield return null;
				}
				yield return OnBundleLoaded(bundleName, status.AssetBundle, callback1, callback2);
				yield break;
			}

			// Without a config entry the bundle is loaded as internal, using CRC 0 (Unity then
			// skips the CRC check) and a path built from the raw name.
			var bundleConfig = GetBundleConfig(bundleName);
			var isExternal = bundleConfig != null && bundleConfig.External;
			Debug.LogFormat("[Bundle] Loading {0} bundle=\"{1}\", crc={2}, hash={3}",
				isExternal ? "external" : "internal",
				bundleConfig != null ? bundleConfig.Name : bundleName,
				bundleConfig != null ? bundleConfig.Crc : 0,
				bundleConfig != null ? bundleConfig.Hash : "undefined");
			if (isExternal)
			{
				yield return LoadBundleExternal(bundleName, callback1, callback2, false);
			}
			else
			{
				yield return LoadBundleInternal(bundleName, bundleConfig == null ? 0u : bundleConfig.Crc, callback1, callback2);
			}
		}
		
		/// <summary>
		/// Загружаем внутренний файл.
		/// </summary>
		static IEnumerator LoadBundleInternal(string bundleName, uint crc, Action<AssetBundle> callback1, Action<AssetBundle, Object[]> callback2)
		{
			var startTime = Time.realtimeSinceStartup;
			var bundleStatus = GetBundleStatus(bundleName);
			// Loading is set before the first yield so that concurrent DoLoadBundle calls wait for
			// this load.
			bundleStatus.Loading = true;
			bundleStatus.LoadingProgress = 0;
			var path = BundleInternalPath(bundleName);
            // A failed file load leaves assetBundle null; OnBundleLoaded still runs and passes
            // that null to the callbacks.
            var loader = AssetBundle.LoadFromFileAsync(path, crc);
            while (!loader.isDone)
            {
                bundleStatus.LoadingProgress = loader.progress;
                yield return null;
            }
            var bundle = loader.assetBundle;

			bundleStatus.Loading = false;
			Debug.LogFormat("[Bundle] Loaded internal bundle=\"{0}\", delta time={1:F2}", bundleName, (Time.realtimeSinceStartup - startTime));
			yield return OnBundleLoaded(bundleName, bundle, callback1, callback2);
		}
		
		/// <summary>
		/// Загружаем внешний файл через DOWNLOAD с кэшированием.
		/// </summary>
		static IEnumerator LoadBundleExternal(string bundleName, Action<AssetBundle> callback1, Action<AssetBundle, Object[]> callback2, bool onlyCache)
		{
			var bundleStatus = GetBundleStatus(bundleName);
			bundleStatus.Loading = true;
			bundleStatus.LoadingProgress = 0;

			// The config refresh runs in parallel, and this download does not wait for it.
			if (!ExternalConfigUpdated)
			{
				// Обновление BundleConfig в фоне, когда первый аватар (ресурс) прогружается.
				BundleHelper.StartCoroutine(UpdateBundleConfigFromExternal());
			}

			// Wait until cache initialization completes
			if(Caching.enabled)
			{
				while (!Caching.ready)
				{
					yield return null;
				}
			}

			// build url
			var config = GetBundleConfig(bundleName);
			var urls = _config.GetExternalBundleUrls(config.Name);
			
			// Cache-only mode: nothing is downloaded if any URL for this hash is already cached.
			if (onlyCache)
			{
				if (!config.External)
				{
					bundleStatus.Loading = false;
					Debug.LogWarningFormat("[Bundle] bundle=\"{0}\" is internal", config.Name);
					yield break;
				}

				// mark 1st changed URL as in use
				// cache will delete it from cache and keep only existing
				for (int i = 0; i < urls.Length; i++)
				{
					// MarkAsUsed returns true when that URL and hash are already in the cache, so
					// the download is skipped.
					if (Caching.MarkAsUsed(urls[i], config.Hash128))
					{
						bundleStatus.Loading = false;
						yield break;
					}
				}
			}

			// load from external
			UnityWebRequest www = null;
			bool done = false; 
			var startTime = Time.realtimeSinceStartup;
            var pauseBetweenTry = 2f;
			// Up to four rounds over all URLs, with pauses of 2, 4 and 8 seconds between rounds
			// and none after the last round.
			var tryCount = 4;
			while (tryCount-- > 0 && !done)
            {
				for (int i = 0; i < urls.Length; i++)
				{
					// Uses Unity's cache keyed by URL and Hash128, and checks the CRC.
					www = UnityWebRequest.GetAssetBundle(urls[i], config.Hash128, config.Crc);
					www.Send();

					// do wait 
					var lastProgress = -1f;
					startTime = Time.realtimeSinceStartup;
					var tm = startTime;
					// This is a stall timeout rather than a total one: tm resets whenever progress
					// changes, so the request is dropped after 20 seconds with no progress.
					while (!www.isDone && Time.realtimeSinceStartup - tm < 20f)
					{
						if (Math.Abs(lastProgress - www.downloadProgress) > 0.0001f)
						{
                            lastProgress = www.downloadProgress;
							bundleStatus.LoadingProgress = lastProgress;
                            tm = Time.realtimeSinceStartup;
						}
						yield return null;
					}

					// [Bundle] проверка, что ассет действительно загрузился, иначе ошибка.
					if (www.isDone && string.IsNullOrEmpty(www.error))
					{
						tm = Time.realtimeSinceStartup;
						// After the transfer finishes, waits up to 10 seconds for the handler to
						// produce the bundle.
						while (((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle == null && Time.realtimeSinceStartup - tm < 10f)
						{
							yield return null;
						}
						if (((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle != null)
						{
							done = true;
							break;
						}
					}

					Debug.LogWarningFormat("[Bundle] Load external bundle=\"{0}\" delta time={1:F2} progress={2}% from url=\"{3}\" done={4}, assetBundle={5}, error: {6}",
						config.Name, Time.realtimeSinceStartup - startTime, Mathf.FloorToInt(www.downloadProgress * 100), urls[i],
						www.isDone, www.downloadHandler is DownloadHandlerAssetBundle && ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle != null ? (object)((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle : www.downloadHandler,
						www.error);
					// Only failed attempts are disposed here; a successful request is kept because
					// its bundle is read after the loop.
					www.Dispose();
					www = null;
					// Progress is reset before the next URL or round starts.
					bundleStatus.LoadingProgress = 0;
				}
				if (tryCount > 0 && !done)
				{
					yield return new WaitForSeconds(pauseBetweenTry);
					pauseBetweenTry *= 2;
				}
			}

			bundleStatus.Loading = false;

			// www is still set only when done is true, since every failed attempt disposes it and
			// sets it to null.
			var loadedBundle = done ? ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle : null;
			if (loadedBundle == null)
			{
				Debug.LogErrorFormat("[Bundle] Failed to load external bundle=\"{0}\" delta time={1:F2} done={2}, error={3}",
					config.Name, Time.realtimeSinceStartup - startTime, done, www != null ? www.error : "<null>");
			}
			else
			{
				Debug.LogFormat("[Bundle] Loaded external bundle=\"{0}\", delta time={1:F2}", config.Name, Time.realtimeSinceStartup - startTime);
			}
			// The callbacks run before the successful request is disposed.
			yield return OnBundleLoaded(bundleName, loadedBundle, callback1, callback2);
			if (www != null)
			{
				www.Dispose();
			}
		}
		
		/// <summary>
		/// Действия после окончательной загрузки бандла с зависимостями.
		/// </summary>
		static IEnumerator OnBundleLoaded(string bundleName, AssetBundle bundle, Action<AssetBundle> callback1, Action<AssetBundle, Object[]> callback2)
		{
			LastDateBundleLoaded = DateTime.Now;
			var bundleStatus = GetBundleStatus(bundleName);

			// Загрузка окончена.
			bundleStatus.Loading = false;
			// A null result leaves the entry's AssetBundle field as it was.
			if (bundle != null)
			{
				bundleStatus.AssetBundle = bundle;
			}

			// Запускаем callback только если они указаны.
			if (callback1 == null && callback2 == null)
			{
				yield break;
			}
			if (bundle != null && bundleStatus.Dependencies != null)
			{
				// Checks every dependency on each pass, so all missing ones start loading at once,
				// and retries each frame until every one reports loaded.
				while (true)
				{
					var ok = true;
					foreach (var dependency in bundleStatus.Dependencies)
					{
						// Пробуем проверить незагруженные зависимости.
						if (!CheckDependedBundleLoaded(dependency))
						{
							ok = false;
						}
					}
					if (ok)
					{
						break;
					}
					yield return null;
				}
			}
			if (callback1 != null)
			{
				// On failure this callback receives null.
				callback1(bundle);
			}
			if (callback2 != null)
			{
				// With a null bundle, callback2 receives (null, null).
				yield return LoadAllAssest(bundle, callback2);
			}
		}

		public static void LoadAllBundlePrefabs(AssetBundle bundle, System.Action<AssetBundle, Object[]> callback)
		{
			BundleHelper.StartCoroutine(LoadAllAssest(bundle, callback));
		}
		
		static IEnumerator LoadAllAssest(AssetBundle bundle, System.Action<AssetBundle, Object[]> callback)
		{
			if (bundle != null)
			{
				// Loads every asset in the bundle, not only prefabs.
				var assetLoadRequest = bundle.LoadAllAssetsAsync();
				yield return assetLoadRequest;
				callback(bundle, assetLoadRequest.allAssets);
			}
			else
			{
				callback(null, null);
			}
		}

		/// <summary>
		/// Путь, где бандлы поставлялись вместе с приложением - Resources\AssetBundles\bundle.unity3d
		/// </summary>
		static string BundleInternalPath(string bundleName)
		{
			// Путь должет указывать как bundle.unity3d, так и без расширения --> bundle.unity3d.
			var config = GetBundleConfig(bundleName);
			var platform = GetPlatformSubfolder();
			// E.g. streamingAssets/AssetBundles/android/<config name>, using the raw name when
			// there is no config.
			return Path.Combine(Path.Combine(Path.Combine(Application.streamingAssetsPath, InternalBundleSubfolder), platform), config != null ? config.Name : bundleName);
		}

		static BundleConfig LoadConfigFromResources()
		{
			var configAsset = Resources.Load<TextAsset>(BundleVersionsFilename.Replace(".json", string.Empty));
			var configText = configAsset != null ? configAsset.text : string.Empty;
			if (string.IsNullOrEmpty(configText))
			{
				// Файл существует всегда, это ошибка сборки.
				Debug.LogError("[Bundle] Error load bundles.json");
			}
			// Empty text is still parsed after the error is logged.
			var config = BundleConfig.FromJson(configText);

			// Проверка значений в сохраненном состоянии.
			var playerPrefsKey = GetPlayerPrefsConfigKey(config);
			// The saved copy is read only if the built-in config has external bundles, and only
			// under the current AppVersion key, so a copy saved for another version is ignored.
			if (config.HasExternalBundles() && PlayerPrefs.HasKey(playerPrefsKey))
			{
				var extConfig = BundleConfig.FromJson(PlayerPrefs.GetString(playerPrefsKey));
				if (extConfig.BaseUrls != null)
				{
					// The saved base URLs replace the built-in ones, and the saved external bundle
					// entries are passed to AddBundleConfig.
					config.BaseUrls = extConfig.BaseUrls;
					foreach (var bundle in extConfig.Bundles)
					{
						if (bundle != null && bundle.External)
						{
							config.AddBundleConfig(bundle);
						}
					}
					Debug.Log("[Bundle] Append bundle_config.json from PlayerPrefs");
				}
				else
				{
					Debug.LogWarning("[Bundle] Error bundle_config.json from PlayerPrefs");
				}
			}
			return config;
		}

		/// <summary>
		/// Возвращаем статус бандла, учитываем имя с расширением и без.
		/// </summary>
		static LoadedAssetBundle GetBundleStatus(string bundleName, bool createIfMissing = true)
		{
			LoadedAssetBundle bundleStatus;
			var shortName = ShortBundleName(bundleName);
			// Keyed by short name, so "a" and "a.unity3d" share one entry. Dependencies are copied
			// only when the entry is created.
			if (!AllLoadedBundles.TryGetValue(shortName, out bundleStatus) && createIfMissing)
			{
				bundleStatus = new LoadedAssetBundle();
				var config = GetBundleConfig(bundleName);
				if (config != null && config.Dependencies != null && config.Dependencies.Length > 0)
				{
					bundleStatus.Dependencies = config.Dependencies;
				}
				AllLoadedBundles.Add(shortName, bundleStatus);
			}
			return bundleStatus;
		}

		/// <summary>
		/// Проверяет наличие зависимости и загружает, если ее нет.
		/// </summary>
		/// <returns>False, если зависимости загружаются или будут загружены. True если зависимость загружена.</returns>
		static bool CheckDependedBundleLoaded(string bundleName)
		{
			LoadedAssetBundle bundleStatus;
			var shortName = ShortBundleName(bundleName);
			if (AllLoadedBundles.TryGetValue(shortName, out bundleStatus))
			{
				// A load in progress counts as not ready, and so does an entry that is neither
				// loading nor loaded; the latter falls through and starts a new load.
				if(bundleStatus.Loading)
				{
					return false;
				}
				if(bundleStatus.Loaded)
				{
					return true;
				}
			}

			Debug.Log("[Bundle] Need depended bundle=\"" + bundleName + "\"");
			// A dependency loaded this way is flagged for unload, so a sweep may release it once
			// no entry that is not flagged lists it.
			GetBundleStatus(bundleName).DoUnload = true;

			// Запускаем загрузку зависимого бандла с указанием его для удаления.
			BundleHelper.StartCoroutine(DoLoadBundle(bundleName, null, null));
			return false;
		}

		static string GetPlayerPrefsConfigKey(BundleConfig config)
		{
			// One saved config per AppVersion.
			return  "BundleUtilsConfig_" + config.AppVersion;
		}
	}
}
