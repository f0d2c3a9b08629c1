/*
 * Shows up to four pooled warning messages stacked on the topmost canvas layer. Each new message
 * sits at 75% of the screen height and pushes older ones up by its own height. The oldest message
 * is removed after a timed delay, or at once when the stack is full.
 */
using Unity.GameEngine;
using Unity.Utils;
using System;
using System.Collections.Generic;
using Unity.Localization;
using static Unity.Utils.PoolManager;
using UnityEngine;
using BelriNex.Model.Types;

namespace BelriNex.Unity.Game.Ui
{
	public class WarningMessages
	{
		const int MaxMessages = 4;
		UiEngine _engine;
		List<PooledObject> _messages = new List<PooledObject>();

		internal WarningMessages(UiEngine engine)
		{
			_engine = engine;
		}

		public void Message(PooledObject obj)
		{
			// When full, the oldest message is removed at once instead of scheduling another timed
			// removal; Remove does nothing on an empty list.
			if (_messages.Count >= MaxMessages)
			{
				Remove();
			}
			else
			{
				_engine.Enqueue(Remove, TimeSpan.FromSeconds(3.0));
			}

			var height = 100f;
			var text = obj.Model.GetComponent<TMPro.TextMeshProUGUI>();
			if (text != null)
				height = text.fontSize * (text.text.Contains("\n") ? 2.2f : 1.2f);

			for (int i = 0; i < _messages.Count; i++)
			{
				_messages[i].Model.RectTransform().Translate(0, height, 0);
			}

			_messages.Add(obj);

			var parent = _engine.LayerManager.RootCanvas.TopmostLayer;
			obj.Model.transform.SetParent(parent);
			var rectTransform = obj.Model.RectTransform();
			rectTransform.anchorMin = new Vector2(0, 0.75f);
			rectTransform.anchorMax = new Vector2(1, 0.75f);
			rectTransform.SetPositionOfPivot(Vector2.zero);
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.zero;


			obj.Model.SetActive(true);
		}

		void Remove()
		{
			if (_messages.Count == 0)
				return;
			_messages[0].Destroy();
			_messages.RemoveAt(0);
		}
	}
}
