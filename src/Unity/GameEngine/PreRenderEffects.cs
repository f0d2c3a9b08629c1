/*
 * Renders a batch of models once into a small off-screen texture, using a hidden root object and
 * camera that are kept between calls. Callers queue prefabs or existing models, then call Render,
 * which builds the root, camera and texture on demand, lays the models out in a grid in front of
 * the camera, renders one frame and then clears the queues. Prefabs are instantiated as children
 * of the root and destroyed afterwards, while added models are only moved and activated.
 */
namespace Unity.GameEngine {
	public static class PreRenderEffects {
		private const int TextureSize = 32;

		private static UnityEngine.RenderTexture _renderTexture;

		private static UnityEngine.GameObject _root;
		private static UnityEngine.Camera _camera;

		/// <summary>
		/// Queued prefabs that Render instantiates; both lists are nulled by Clear after every
		/// Render.
		/// </summary>
		private static System.Collections.Generic.List<UnityEngine.GameObject> _prefabs;
		private static System.Collections.Generic.List<UnityEngine.GameObject> _thirdModels;

		public static void AddPrefab (UnityEngine.GameObject prefab) {
			if (null == prefab) {
				return;
			}
			if (null == _prefabs) {
				_prefabs = new System.Collections.Generic.List<UnityEngine.GameObject>();
			}
			// Duplicates are skipped here, unlike AddModel, so each prefab is instantiated once
			// per Render.
			if (false == _prefabs.Contains(prefab)) {
				_prefabs.Add(prefab);
			}
		}

		public static void AddModel (UnityEngine.GameObject model) {
			if (null == model) {
				return;
			}
			if (null == _thirdModels) {
				_thirdModels = new System.Collections.Generic.List<UnityEngine.GameObject>();
			}
			// Models are not parented to the root, so Clear does not destroy them; the caller
			// keeps ownership.
			_thirdModels.Add(model);
		}

		public static void Clear () {
			_prefabs = null;
			_thirdModels = null;
			if (null != _root) {
				_root.SetActive(false);
				UnityEngine.Transform t = _root.transform;
				// Iterates backwards so removing children cannot shift the indices still to be
				// visited.
				for (int n = t.childCount - 1; n >= 0; --n) {
					UnityEngine.Object.Destroy(t.GetChild(n).gameObject);
				}
			}
		}

		public static void Render () {
			// Render proceeds when either queue has at least one entry.
			if (null == _prefabs || 0 == _prefabs.Count) {
				if (null == _thirdModels || 0 == _thirdModels.Count) {
					UnityEngine.Debug.LogWarning("Undefined models for pre render");
					return;
				}
			}
			try {
				System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
				stopWatch.Start();
				Init();
				InitModels();
				_root.SetActive(true);
				_camera.Render();
				stopWatch.Stop();
			}
			finally {
				if (null != _root) {
					_root.SetActive(false);
				}
				Clear();
			}
		}

		private static void InitModels () {
			// With no prefabs, only the added models are laid out.
			if (null == _prefabs || 0 == _prefabs.Count) {
				PositionModels(_thirdModels);
				return;
			}
			UnityEngine.Transform t = _root.transform;
			System.Collections.Generic.List<UnityEngine.GameObject> models = new System.Collections.Generic.List<UnityEngine.GameObject>();
			foreach (UnityEngine.GameObject prefab in _prefabs) {
				if (null == prefab) {
					continue;
				}
				UnityEngine.GameObject model = UnityEngine.Object.Instantiate(prefab);
				model.transform.SetParent(t, false);
				models.Add(model);
			}
			if (null != _thirdModels) {
				models.AddRange(_thirdModels);
			}
			PositionModels(models);
		}

		private static void PositionModels (System.Collections.Generic.IList<UnityEngine.GameObject> models) {
			if (null == models || 0 == models.Count) {
				return;
			}
			int modelCount = models.Count;
			// Grid side length: 5 models give ceil(sqrt 5) = 3 columns, filled row by row.
			float modelCountWidth = UnityEngine.Mathf.Ceil(UnityEngine.Mathf.Sqrt(modelCount));
			float far = _camera.farClipPlane / 2;
			// With farClipPlane 1000: far = 500, width = 500, quadSize about 166.7, and minX about
			// -166.7, so three cells are centred on x = 0.
			float width = UnityEngine.Mathf.Max(1f, UnityEngine.Mathf.Floor(far));
			float quadSize = width / modelCountWidth;
			float minX = (quadSize - width) / 2;
			float startX = minX;
			float y = minX;
			int modelCounter = 0;
			UnityEngine.Transform root = _root.transform;
			for (int i = 0; i < models.Count; ++i) {
				UnityEngine.GameObject m = models[i];
				if (null == m) {
					continue;
				}
				m.SetActive(true);
				// Local z = far puts the model halfway to the far plane, ahead of the camera along
				// the root's forward axis.
				UnityEngine.Vector3 localPos = new UnityEngine.Vector3(startX, y, far);
				m.transform.position = root.TransformPoint(localPos);
				// modelCounter counts only non-null models, so skipped entries leave no gap in the
				// grid.
				if (++modelCounter >= modelCountWidth) {
					modelCounter = 0;
					y += quadSize;
					startX = minX;
				} else {
					startX += quadSize;
				}
				UnityEngine.ParticleSystem[] emitters = m.GetComponentsInChildren<UnityEngine.ParticleSystem>();
				foreach (UnityEngine.ParticleSystem emitter in emitters) {
					// Advances each emitter to half its duration so particles exist in the
					// rendered frame.
					emitter.Simulate(emitter.duration / 2);
				}
			}
		}

		private static void Init () {
			if (null == _root) {
				_root = new UnityEngine.GameObject("PreRenderEffects");
				// The root is created once, placed at (0, 1000, -1000) and pitched by -90 degrees.
				_root.transform.localPosition = new UnityEngine.Vector3(0, 1000, -1000);
				_root.transform.localRotation = UnityEngine.Quaternion.Euler(-90, 0, 0);
			}
			if (null == _camera) {
				_camera = _root.AddComponent<UnityEngine.Camera>();
				// disable occlusion for sure
				_camera.useOcclusionCulling = false;
			}
			// The texture is rebuilt when missing or lost (IsCreated false) as 32x32 with a 16-bit
			// depth buffer; the camera is detached first and the old texture released only after
			// the new one is assigned.
			if (null == _renderTexture || false == _renderTexture.IsCreated()) {
				// set/create render texture
				UnityEngine.RenderTexture old = _renderTexture;
				_camera.targetTexture = null;
				_renderTexture = new UnityEngine.RenderTexture(TextureSize, TextureSize, 16);
				_camera.targetTexture = _renderTexture;
				if (null != old) {
					// release old texture
					old.Release();
				}
			}
		}
	}
}
