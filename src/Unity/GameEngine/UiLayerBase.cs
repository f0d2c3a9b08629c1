using System.Collections;
using UnityEngine;

namespace Unity.GameEngine
{
	/// <summary>
	/// A UI layer: a prefab instance under one of the UiCanvas parents, shown and hidden through
	/// Active. A layer with a close animation shrinks away before its object is switched off;
	/// Disabling is true meanwhile.
	/// </summary>
	public class UiLayerBase : MonoBehaviour
	{
		private const float AnimationTime = 0.15f;
		private const float AnimationStartScale = 0.9f;

		/// <summary>
		/// Bumped by every show or hide, so a running animation sees it is out of date and stops.
		/// </summary>
		private int _animationVersion;

		public SceneBase Scene { get; private set; }

		public bool Disabling { get; private set; }

		/// <summary>
		/// Setting it calls ActiveChanged and PlaySound only on a real change. A layer that is
		/// disabling counts as inactive already.
		/// </summary>
		public bool Active
		{
			get { return gameObject.activeSelf && !Disabling; }
			set
			{
				if(value == Active)
					return;

				_animationVersion++;
				if(value)
				{
					if(Disabling)
					{
						Disabling = false;
						transform.localScale = Vector3.one;
					}
					gameObject.SetActive(true);
					ActiveChanged(true);
					PlaySound(true);
				}
				else
				{
					ActiveChanged(false);
					PlaySound(false);
					if(HaveCloseAnimation && gameObject.activeInHierarchy)
					{
						Disabling = true;
						StartCoroutine(CloseAnimation(_animationVersion));
					}
					else
					{
						gameObject.SetActive(false);
					}
				}
			}
		}

		protected virtual bool HaveCloseAnimation
		{
			get { return true; }
		}

		/// <summary>
		/// Hides the layer at once, cutting a running close animation short.
		/// </summary>
		public void DeactivateNow()
		{
			if(Active)
			{
				ActiveChanged(false);
			}
			_animationVersion++;
			FinishDisabling();
		}

		public void AddedToScene(SceneBase scene)
		{
			Scene = scene;
			OnAddedToScene();
		}

		public void EnterSceneStack()
		{
			OnEnterSceneStack();
		}

		public void ExitSceneStack()
		{
			OnExitSceneStack();
		}

		/// <summary>
		/// Called when the owning scene becomes active. By default the layer shows with it.
		/// </summary>
		public virtual void OnSceneActivated()
		{
			Active = true;
		}

		public void OnBackButtonPressed()
		{
			BackButtonPressed();
		}

		public virtual bool NoWarnings(bool red)
		{
			return false;
		}

		protected virtual void OnAddedToScene()
		{
		}

		protected virtual void OnEnterSceneStack()
		{
		}

		protected virtual void OnExitSceneStack()
		{
		}

		/// <summary>
		/// Closes the owning scene; a layer outside any scene hides itself.
		/// </summary>
		protected virtual void BackButtonPressed()
		{
			if(Scene != null)
				Scene.Close();
			else
				Active = false;
		}

		protected virtual void ActiveChanged(bool value)
		{
		}

		/// <summary>
		/// Hook for a sound on showing or hiding; the base layer has none.
		/// </summary>
		protected virtual void PlaySound(bool active)
		{
		}

		/// <summary>
		/// Runs each time the layer object is enabled: the layer grows in from a slightly smaller
		/// size.
		/// </summary>
		protected virtual void AnimationOnEnable()
		{
			StartCoroutine(OpenAnimation(_animationVersion));
		}

		protected void OnEnable()
		{
			AnimationOnEnable();
		}

		private IEnumerator OpenAnimation(int version)
		{
			var time = 0f;
			while(time < AnimationTime && version == _animationVersion)
			{
				var scale = Mathf.Lerp(AnimationStartScale, 1f, time / AnimationTime);
				transform.localScale = new Vector3(scale, scale, 1f);
				yield return null;
				time += Time.unscaledDeltaTime;
			}
			if(version == _animationVersion)
				transform.localScale = Vector3.one;
		}

		private IEnumerator CloseAnimation(int version)
		{
			var time = 0f;
			while(time < AnimationTime)
			{
				if(version != _animationVersion)
					yield break;
				var scale = Mathf.Lerp(1f, AnimationStartScale, time / AnimationTime);
				transform.localScale = new Vector3(scale, scale, 1f);
				yield return null;
				time += Time.unscaledDeltaTime;
			}
			if(version == _animationVersion)
				FinishDisabling();
		}

		private void FinishDisabling()
		{
			Disabling = false;
			transform.localScale = Vector3.one;
			gameObject.SetActive(false);
		}
	}
}
