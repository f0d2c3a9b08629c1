/*
 * Central UI engine that builds the scene stack, input controller, action queue and layer manager,
 * and creates a hidden topmost freeze layer. Update runs queued actions, then input, then the top
 * scene, then OnUpdate subscribers. It also exposes the canvas render mode, attaching the main
 * camera when leaving overlay mode. A click radius based on screen density is shared with the
 * event system's drag threshold.
 */
using System;
using Common.Nexus;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.GameEngine
{
	public class UiEngine
	{
		private readonly InputController _input;
		private readonly ActionQueue _queue;
		private readonly Scenes _scenes;
		private readonly UiLayerManager _layerManager;

		/// <summary>
		/// Cached click radius in pixels; -1 means not yet computed.
		/// </summary>
		private static int _clickArea = -1;

		public UiEngine(LogMaker.Factory logFactory, UiCanvas rootCanvas, EventSystem eventSystem, GetUiLayerPrefabByName getUiLayerPrefabByName, bool fakeTouches)
		{
			EventSystem = eventSystem;
			eventSystem.pixelDragThreshold = ClickArea();
			_scenes = new Scenes(this);
			_input = new InputController(_scenes, fakeTouches);
			_queue = new ActionQueue(logFactory, false);

			_layerManager = new UiLayerManager(this, rootCanvas, getUiLayerPrefabByName);
			UiCanvas = rootCanvas.GetComponentInChildren<Canvas>();

			Freezer = _layerManager.InstantiateLayer<FreezeLayer>(LayerUiMode.Topmost);
			Freezer.Active = false;
		}

		public Scenes Scenes { get { return _scenes; } }
		public UiLayerManager LayerManager { get { return _layerManager; } }

		public Canvas UiCanvas { get; private set; }
		
		public EventSystem EventSystem { get; private set; }

		public FreezeLayer Freezer { get; private set; }

		public static int ClickArea()
		{
			if(_clickArea < 0)
			{
				// A DPI below 100, including an unknown DPI of zero, counts as 100, so the radius
				// is at least 12 pixels; at 320 DPI it is round(38.4) = 38.
				var value = Math.Max(100.0f, Screen.dpi);
				_clickArea = Mathf.RoundToInt(value / 100.0f * 12);
			}
			return _clickArea;
		}

		public void Update()
		{
			_queue.Process();
			_input.Update();
			_scenes.Update();
			if(OnUpdate != null)
				OnUpdate();
		}

		public RenderMode CanvasRenderMode
		{
			get
			{
				return UiCanvas.renderMode;
			}

			set
			{
				if(UiCanvas.renderMode != value)
				{
					UiCanvas.renderMode = value;
					// Camera and plane distance are set only on an actual change to a non-overlay
					// mode.
					if(value != RenderMode.ScreenSpaceOverlay)
					{
						UiCanvas.worldCamera = Camera.main;
						UiCanvas.planeDistance = 2;
					}
				}
			}
		}

		public event Action OnUpdate;

		public DateTime LastAction()
		{
			return _input.LastAction;
		}

		public int GetTouchesAndReset()
		{
			return _input.GetTouchesAndReset();
		}

		public void ApplicationFocus(bool focused)
		{
			// Losing focus clears the top scene's input state, so the next touch after refocus
			// must begin a new sequence.
			if(!focused && _scenes.TopScene != null)
				_scenes.TopScene.SetInputState(null);
			
			_input.ApplicationFocus(focused);
		}
		
		public void FakeMouseScroll(float delta)
		{
			// Only the sign of delta is used, mapped to a fixed step of 0.1 with the sign
			// reversed.
			_input.FakeMouseScroll(delta > 0 ? -0.1f : 0.1f);
		}

		public void Enqueue(Action action)
		{
			_queue.Add(action);
		}
		
		public void Enqueue(Action action, TimeSpan delay)
		{
			_queue.Add(action, delay);
		}
	}
}
