/*
 * Keeps the stack of scenes, with the last list entry as the active top. Push moves an existing
 * scene to the top or adds a new one with the close callback, Pop removes only the current top,
 * and PopTill removes every scene above a given one, optionally including it. Each change ends in
 * Switch, which updates the background screenshot, deactivates the old top, activates the new one
 * and raises TopChanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
	public class Scenes
	{
		private readonly List<SceneBase> _scenes = new List<SceneBase>();
		readonly UiEngine _uiEngine;
		public Scenes(UiEngine uiEngine)
		{
			_uiEngine = uiEngine;
		}

		public ISceneBackground BackScreenshot;

		public SceneBase TopScene
		{
			get
			{
				var count = _scenes.Count;
				return count > 0 ? _scenes[count - 1] : null;
			}
		}

		public event System.Action<SceneBase> TopChanged;

		public void Update()
		{
			var scene = TopScene;
			if(scene != null)
				scene.Update();
		}

		public void PopTill(SceneBase scene, bool withIt = false)
		{
			var lastIndex = _scenes.Count - 1;
			var index = lastIndex;
			while(index >= 0 && _scenes[index] != scene)
				--index;
			if(index < 0)
			{
				Debug.LogErrorFormat("Attemps to pop til scene that not in stack: {0}", scene);
				return;
			}
			// With withIt false the target stays and removal starts just above it, so popping till
			// the current top removes nothing.
			if(!withIt)
				++index;
			if(lastIndex >= index)
			{
				for(int i = lastIndex; i >= index; --i)
				{
					var removed = _scenes[i];
					_scenes.RemoveAt(i);
					removed.Active = false;
					removed.ExitSceneStack();
				}
				// The old top is passed as null because the removed scenes were already
				// deactivated one by one.
				Switch(null, TopScene, false);
			}
		}

		public void Pop(SceneBase scene)
		{
			var oldTop = TopScene;
			
			if(oldTop == scene)
			{
				_scenes.RemoveAt(_scenes.Count - 1);
				Switch(oldTop, TopScene, false);
				// ExitSceneStack runs after Switch, so the old top is deactivated before its input
				// and layers are reset.
				scene.ExitSceneStack();
			}
			else
				Debug.LogErrorFormat("Pop of scene that not top: {0}", scene);
		}

		public void Push(SceneBase scene)
		{
			// The engine is set even when the scene is already on top.
			scene.SetEngine(_uiEngine);
			var oldTop = TopScene;
			if(scene != oldTop)
			{
				var index = _scenes.IndexOf(scene);
				if(index < 0)
				{
					scene.DoCloseAction = this.DoCloseAction;
					_scenes.Add(scene);
				}
				else
				{
					_scenes.RemoveAt(index);
					_scenes.Add(scene);
				}
				scene.EnterSceneStack();
				Switch(oldTop, scene, true);
			}
		}

		private void DoCloseAction(SceneBase scene)
		{
			// Closing a scene that is not on top does nothing.
			if(TopScene == scene)
				Pop(scene);
		}

		private void Switch(SceneBase oldTop, SceneBase newTop, bool addingNewTop)
		{
			if(newTop != null && BackScreenshot != null)
			{
				if(newTop.BackingStyle == BackingSceneMode.Transparent)
				{
					var needCapture = (oldTop != null && oldTop.BackingStyle == BackingSceneMode.Generate);
					
					// A capture happens only on push, not when a pop reveals a transparent scene.
					if(addingNewTop && needCapture)
						BackScreenshot.CaptureScreenshot();

					BackScreenshot.Active = true;
				}
				else
				{
					BackScreenshot.Active = false;
				}
			}
			if(oldTop != null)
				oldTop.Active = false;
			
			if(newTop != null)
				newTop.Active = true;
			
			if(TopChanged != null)
				TopChanged(newTop);
		}
	}
}
