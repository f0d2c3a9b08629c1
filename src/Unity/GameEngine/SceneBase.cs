/*
 * Base for UI scenes on a scene stack, owning a lazily created root object, a list of registered
 * layer objects and the current input state that receives touches. Activation shows the root,
 * switches the engine canvas to the scene's render mode, toggles the layers and runs Init on first
 * activation; deactivation restores the previous mode. Entering or leaving the stack resets the
 * input state and notifies the layers. Closing is delegated to DoCloseAction, which Scenes sets
 * when it first pushes the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Unity.GameEngine
{
	/// <summary>
	/// OnTouch returns false when the state is finished, which makes the scene drop it; Update is
	/// called from SceneBase.Update while the state is current.
	/// </summary>
	public interface IInputState
	{
		bool OnTouch(IList<Touch> touches);
		void Update();
	}
	
	/// <summary>
	/// Read by Scenes when the top changes: a Transparent top shows the background screenshot,
	/// captured fresh when pushed over a Generate scene, while any other style hides it.
	/// </summary>
	public enum BackingSceneMode
	{
		Transparent,
		Generate,
		NotTransparent,
		/// <summary>
		/// The usual backing of a window: the same as Transparent.
		/// </summary>
		Default = Transparent
	}

	public abstract class SceneBase
	{
		public System.Action<SceneBase> DoCloseAction;
		protected RenderMode _previousCanvasRenderMode;
		bool _active;
		GameObject _root;
		private bool _inited;
		protected abstract void Init();
		protected abstract IInputState CreateInputState(IList<Touch> touches);
		readonly List<GameObject> _layers = new List<GameObject>();

		protected SceneBase(string name, BackingSceneMode backing)
		{
			Name = name;
			BackingStyle = backing;
			OnStack = false;
		}

		public BackingSceneMode BackingStyle { get; private set; }
		public IInputState InputState { get; private set; }

		public virtual RenderMode CanvasRenderMode { get { return RenderMode.ScreenSpaceOverlay; } }

		public bool Active
		{
			get { return _active; }
			internal set
			{
				// Repeated assignments are ignored, so the activation hooks run only on a real
				// change.
				if(_active == value)
					return;
				
				_active = value;
				if(value)
					OnActivated();
				else
					OnDeactivated();
			}
		}

		public bool OnStack { get; private set; }
		public GameObject Root
		{
			get
			{
				// Created on first access with the current Active flag, so a root made while
				// inactive stays hidden.
				if(_root == null)
				{
					_root = new GameObject(Name);
					_root.SetActive(Active);
				}
				return _root;
			}
		}

		public string Name { get; private set; }

		public UiEngine UiEngine { get; private set; }
		internal void SetEngine(UiEngine uiEngine)
		{
			this.UiEngine = uiEngine;
			_previousCanvasRenderMode = this.UiEngine.CanvasRenderMode;
		}

		public virtual void Update()
		{
			if(InputState != null)
				InputState.Update();
		}

		public virtual void Scroll(float scroll)
		{
		}

		public void OnTouch(IList<Touch> touches)
		{
			// A state is created only when none is current and at least one touch has just begun;
			// touches in the middle of a sequence with no state are dropped.
			if(InputState == null)
				if(touches.Any(t => t.Phase == TouchPhase.Began))
					InputState = CreateInputState(touches);
			
			// A state returning false is discarded, so the next Began touch creates a fresh one.
			if(InputState != null && !InputState.OnTouch(touches))
				InputState = null;
		}

		public void Close()
		{
			if(DoCloseAction != null)
				DoCloseAction(this);
			else
				Debug.LogError("DoCloseAction is null for " + this);
		}

		/// <summary>
		/// Lets input states hand over to another state; passing null cancels input until the next
		/// Began touch.
		/// </summary>
		public IInputState SetInputState(IInputState value)
		{
			InputState = value;
			return value;
		}

		protected virtual void OnActivated()
		{
			if(_root != null)
				_root.SetActive(true);
			
			if(this.UiEngine != null)
			{
				// Saved again here so deactivation restores the mode the canvas had just before
				// this scene, not the one seen at SetEngine time.
				_previousCanvasRenderMode = this.UiEngine.CanvasRenderMode;
				this.UiEngine.CanvasRenderMode = CanvasRenderMode;
			}
			
			ActivateLayers(true);
			
			// Init runs after the layers are activated, and only once across repeated activations.
			if(!_inited)
			{
				Init();
				_inited = true;
			}
		}

		protected virtual void OnDeactivated()
		{
			if(_root != null)
				_root.SetActive(false);
			
			if(this.UiEngine != null)
				this.UiEngine.CanvasRenderMode = _previousCanvasRenderMode;
			
			ActivateLayers(false);
		}

		/// <summary>
		/// Layers are notified before the scene's own hook on exit, and after it on enter.
		/// </summary>
		internal void ExitSceneStack()
		{
			OnStack = false;
			foreach(var t in _layers)
			{
				var layer = t.GetComponent<UiLayerBase>();
				if(layer != null)
					layer.ExitSceneStack();
			}
			OnExitSceneStack();
			InputState = null;
		}

		internal void EnterSceneStack()
		{
			InputState = null;
			OnStack = true;
			OnEnterSceneStack();
			foreach(var t in _layers)
			{
				var layer = t.GetComponent<UiLayerBase>();
				if(layer != null)
					layer.EnterSceneStack();
			}
		}

		protected virtual void OnExitSceneStack()
		{
			
		}

		protected virtual void OnEnterSceneStack()
		{
			
		}

		public void RegisterLayer(GameObject layer)
		{
			// Duplicates are ignored; a new layer takes the scene's current Active state.
			if(_layers.Contains(layer))
				return;
			
			layer.SetActive(Active);
			_layers.Add(layer);
		}

		public void UnregisterLayer(UiLayerBase layer)
		{
			_layers.Remove(layer.gameObject);
		}

		public void RegisterLayer(UiLayerBase layer)
		{
			RegisterLayer(layer.gameObject);
			// AddedToScene runs after registration, so the layer is already in the list.
			layer.AddedToScene(this);
		}

		protected GameObject CreateSubGameObject(string name, GameObject parent = null)
		{
			var res = new GameObject(name);
			if(parent == null)
				parent = Root;

			res.transform.SetParent(parent.transform, false);
			return res;
		}

		public TLayer InstantiateLayer<TLayer>(UiLayerManager uiLayerManager, LayerUiMode mode = LayerUiMode.Base) where TLayer : UiLayerBase		
		{
			var layer = uiLayerManager.InstantiateLayer<TLayer>(mode);
			RegisterLayer(layer);
			return layer;
		}

		/// <summary>
		/// Objects carrying a UiLayerBase get layer callbacks: on activation the layer decides its
		/// own visibility, on deactivation it is set inactive; plain objects are toggled directly.
		/// </summary>
		protected void ActivateLayers(bool value)
		{
			foreach(var go in _layers)
			{
				var layer = go.GetComponent<UiLayerBase>();
				if(layer)
				{
					if(value)
						layer.OnSceneActivated();
					else
						layer.Active = false;
				}
				else
				{
					go.SetActive(value);
				}
			}
		}
		
		internal void OnBackButton()
		{
			// The back button is ignored while the freeze layer reports frozen.
			if(this.UiEngine != null && this.UiEngine.Freezer.Freezed())
				return;
			
			BackButtonPressed();
		}
		
		protected virtual void BackButtonPressed()
		{
			Close();
		}

		/// <summary>
		/// The default answer is false; LayeredScene forwards the query to its layer.
		/// </summary>
		public virtual bool NoWarnings(bool red)
		{
			return false;
		}
	}
}
