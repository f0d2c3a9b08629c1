/*
 * Plays quest dialogs: each item is spoken by one NPC panel with localized text, and each click
 * advances one item. Show starts at the first item, ShowExtra plays the quest's extra dialog, and
 * ShowLast jumps to the final item; all three reset the position and the last action, then
 * ShowPosition draws the item. When the last item appears the last action runs and is cleared.
 * With hold-on-last, clicks are disabled on that item unless the quest is a tutorial duplicate.
 * Dialog loads the start, end or extra dialog from the quest config.
 */
using System;
using System.Collections.Generic;
using BelriNex.Unity.Game.Ui.Pve;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using static Common.Nexus.DebugLog;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Quests
{
	public class QuestDialogLayer : UiLayerBase
	{
		public GameObject Helper;
		public GameObject HelperSmall;
		public GameObject King;
		public GameObject Robot1;
		public GameObject Robot2;
		public GameObject Robot3;
		public GameObject Mushroom;
		public GameObject Pirate;
		public GameObject Turtle;
		public GameObject Bender;
		public GameObject Dark;
		private Dialog _dialog;
		private int _position;
		/// <summary>
		/// Cleared before it is invoked, so each action given runs at most once.
		/// </summary>
		private Action _lastAction;
		/// <summary>
		/// When true, the last item takes no clicks and only a call to Close ends the dialog.
		/// </summary>
		private bool _holdOnLast;
		public int Quest { get; private set; }
		public bool Extra { get; private set; }
		protected override bool HaveCloseAnimation { get { return false; } }


		public void Show(QuestEventType type, int quest, bool holdOnLast = false, Action last = null)
		{
			this.Quest = quest;
			_holdOnLast = holdOnLast;
			_dialog = Dialog(type, quest);
			_position = 0;
			_lastAction = last;
			Extra = false;
			// If the last action runs inside ShowPosition and closes the layer, the next line
			// reopens it; ShowExtra and ShowLast set Active first and leave the layer closed in
			// that case.
			ShowPosition();
			Active = true;
		}

		public void ShowExtra( QuestEventType type, int quest, Action last = null )
		{
			this.Quest = quest;
			Extra = true;
			_holdOnLast = true;
			_dialog = Dialog(type, quest, extra : true);
			_position = 0;
			_lastAction = last;
			Active = true;
			ShowPosition();
		}

		public void ShowLast(QuestEventType type, int quest, Action last = null, bool extra = false)
		{
			this.Quest = quest;
			Extra = extra;
			_holdOnLast = true;
			_dialog = Dialog(type, quest, extra : extra);
			// Jumps to the final item, so the last action fires at once.
			_position = _dialog.Items.Count-1;
			_lastAction = last;
			Active = true;
			ShowPosition();
		}

		public void SetLastAction(Action action)
		{
			_lastAction = action;
		}

		public void Close()
		{
			Active = false;
		}


		/// <summary>
		/// Maps an item's npc key to its panel; an unknown key throws. Dark is a backdrop, not a
		/// speaker.
		/// </summary>
		private GameObject Panel(string npc)
		{
			switch (npc)
			{
				case "helper":
					return Helper;
				case "helpersmall":
					return HelperSmall;
				case "king":
					return King;
				case "mushroom":
					return Mushroom;
				case "robot1":
					return Robot1;
				case "robot2":
					return Robot2;
				case "robot3":
					return Robot3;
				case "pirate":
					return Pirate;
				case "turtle":
					return Turtle;
				case "bender":
					return Bender;
			}
			throw new InvalidOperationException("no panel for '" + npc + "'");
		}

		/// <summary>
		/// Every speaker panel, used to hide all but the current one; it holds the same set that
		/// Panel maps to.
		/// </summary>
		private IEnumerable<GameObject> Panels()
		{
			yield return Helper;
			yield return HelperSmall;
			yield return King;
			yield return Mushroom;
			yield return Robot1;
			yield return Robot2;
			yield return Robot3;
			yield return Pirate;
			yield return Turtle;
			yield return Bender;
		}

		/// <summary>
		/// Other panels hide through their element's Hide when they have one and are deactivated
		/// otherwise; the chosen panel must carry a QuestDialogLayerElement.
		/// </summary>
		private QuestDialogLayerElement Show(string npc, string text )
		{
			var panel = Panel(npc);
			foreach (var p in Panels())
				if (p != null && panel != p)
				{
					var element = p.GetComponent<QuestDialogLayerElement>();
					if (element != null)
						element.Hide();
					else
						p.SetActive(false);
				}
			var result = panel.GetComponent<QuestDialogLayerElement>();
			result.Show( text );
			return result;
		}

		public static Dialog Dialog(QuestEventType type, int quest, bool extra = false)
		{
			var desc = Share.ConfigCity.Quest[quest];
			if ( desc == null )
				Log.Warn( "no quest {0}", quest );
			if (extra && desc != null)
				return desc.ExtraDialog;
			var result = new Dialog();
			if ( desc == null )
				UnityEngine.Debug.LogError( "Wrong quest=" + quest );
			else if (type == QuestEventType.Taken)
				result = desc.StartDialogue;
			else if (type == QuestEventType.Complete) 
				result = desc.EndDialogue;
			return result;
		}

		public static bool HasDialog(QuestEventType type, int quest)
		{
			// The wire carries a missing list as an empty one.
			var items = Dialog( type, quest ).Items;
			return items != null && items.Count > 0;
		}

		public bool IsLastPosition()
		{
			// Also true for an empty dialog, where Count - 1 is -1.
			return _position >= _dialog.Items.Count - 1;
		}

		private void ShowPosition()
		{
			var item = _dialog.Items[_position];

			if (!string.IsNullOrEmpty(item.StatId))
				FlurryUtils.Dialog(item.StatId);

			if (Dark != null)
				Dark.SetActive(item.Dark);
			// Falls back to the raw text key when there is no translation.
			var message = Lang.Instance.GetOrDefault("Dialog", item.Text, item.Text);
			if (message.Contains("%username"))
				message = message.Replace("%username", Share.User.Name);

			var element = Show(item.Npc, message);

			var isLastPosition = IsLastPosition();

			// Clicks stay enabled except on the last item of a hold-on-last dialog, and tutorial
			// duplicate quests take clicks there too.
			var enable = !_holdOnLast || !isLastPosition || QuestsUtils.IsTutorialDup(Quest);
			SetClickEnabled(enable);
			element.Continue.gameObject.SetActive(enable);

			// The last action fires as soon as the last item is shown, not on the closing click.
			if (isLastPosition)
			    LastAction();
		}

		private void LastAction()
		{
			if (_lastAction != null)
			{
				var action = _lastAction;
				_lastAction = null;
				action();
			}
		}

		public void SetClickEnabled(bool enabled)
		{
			// The NonDrawingGraphic component is the click gate, and OnClick reads its enabled
			// flag.
			gameObject.GetComponent<NonDrawingGraphic>().enabled = enabled;
		}

		/// <summary>
		/// Every panel is hidden whenever the layer is disabled.
		/// </summary>
		public void OnDisable()
		{
			HideAll();
		}

		private void HideAll()
		{
			foreach (var p in Panels())
				if (p != null)
				{
					var element = p.GetComponent<QuestDialogLayerElement>();
					if (element != null)
						element.Hide();
					else
						p.SetActive(false);
				}
		}

		public void OnClick()
		{
			// Clicks are ignored while disabled, as on a held last item.
			if (!gameObject.GetComponent<NonDrawingGraphic>().enabled)
				return;
			if (IsLastPosition())
			{
				//квесты первого боевого уровня скрыты в диалоги, так что он должен сообщать сам о закрытии
                if ( QuestsUtils.IsTutorialDup( Quest ) )
                    Share.Client.Pve.TapClose( QuestsUtils.TutorialQuest(), true );

				// Closes first, then runs any last action still pending, such as one given through
				// SetLastAction after the last item was shown.
				Close();
				LastAction();
			}
			else
			{
				_position += 1;
				ShowPosition();
			}
		}

		public QuestDialogLayer Init()
		{
			// Starts hidden and returns itself so the call can be chained.
			gameObject.SetActive(false);
			return this;
		}
	}
}
