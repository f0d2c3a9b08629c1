/*
 * Persistent hidden object that hosts the bundle coroutines. The first Update after an unload
 * request clears the flag and runs one unload sweep, so several requests in one frame share a
 * single sweep.
 */
using UnityEngine;

namespace Unity.Bundles
{
	public class BundleHelperScript : MonoBehaviour
	{
		public bool DoUnloadUnusedBundlesAtNextUpdate = false;

		public void Awake()
		{
			gameObject.name = "BundleHelperScript";
			gameObject.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Delayed action update to prevent bundles mess
		/// </summary>
		public void Update()
		{
			if (DoUnloadUnusedBundlesAtNextUpdate)
			{
				DoUnloadUnusedBundlesAtNextUpdate = false;
				BundleUtils.UnloadAllUnusedBundleNow();
			}
		}
	}
}
