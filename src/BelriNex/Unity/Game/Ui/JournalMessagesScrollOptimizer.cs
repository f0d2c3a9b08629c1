/*
 * Shows the message journal as a recycled scroll list, with one of three pooled panel prefabs per
 * message, and marks the newest messages. Init must run first: it creates a pool for each prefab
 * before InitContent. The base class calls GetPanelForItem to build or refill a panel and
 * RemovePanelForItem to return it to the pool. _newMessagesCount is shared by SetItems,
 * OnNewMessage, OnDeleteItem and GetPanelForItem: it counts the trailing items that get the
 * new-message label.
 */
using System.Collections.Generic;
using Model.Messages;
using BelriNex.Model.Messages;
using UnityEngine;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
	
	public class JournalMessagesScrollOptimizer : ScrollOptimizer<Message>
	{
		/// <summary>
		/// Indexed by (int)MessageView, so the elements must be ordered Battle, ClanInvite,
		/// TextMessage whatever order the headers show.
		/// </summary>
		[Header("0 - для боя")]
		[Header("2 - сообщение")]
		[Header("1 - приглашение в клан")]
		public GameObject[] MessageViewPrefabs;

		public enum MessageView
		{
			Battle,
			ClanInvite,
			TextMessage
		}

		/// <summary>
		/// The last this-many entries of Items count as new.
		/// </summary>
		private int _newMessagesCount;
		
		public void Init()
		{
			Share.Pools.UiPool.CreatePool(MessageViewPrefabs[0], 4);
			Share.Pools.UiPool.CreatePool(MessageViewPrefabs[1], 3);
			Share.Pools.UiPool.CreatePool(MessageViewPrefabs[2], 7);
			InitContent();
		}
		
		public void SetItems(IList<Message> items, int newMessagesCount)
		{
			_newMessagesCount = newMessagesCount;
			SetItems(items);
		}

		public void OnNewMessage()
		{
			// Only bumps the count; the message itself must reach Items through another call.
			_newMessagesCount++;
		}
		
		public new void OnDeleteItem(int index)
		{
			// With 10 items and 3 new, deleting index 8 drops the count to 2, while deleting index
			// 4 leaves it at 3.
			if (index >= Items.Count - _newMessagesCount)
			{
				_newMessagesCount--;
			}
			
			base.OnDeleteItem(index);
		}

		protected override void RemovePanelForItem(GameObject obj)
		{
			Share.Pools.UiPool.ReturnToPool(obj);
		}

		protected override GameObject GetPanelForItem(int index, GameObject obj = null)
		{
			// Picks the prefab and the text handed to Fill; each message type fills them its own
			// way.
			MessageView messageView;
			var message = Items[index];
			string text = null;

			switch (message.Header.MessageType())
			{
				case MessageType.MailDefence:
					messageView = MessageView.Battle;
					// Defence gets an empty string and attack gets null, so Fill receives
					// different text for the two battle kinds.
					text = string.Empty;
					break;

				case MessageType.MailAttack:
					messageView = MessageView.Battle;
					text = null;
					break; 
					
				case MessageType.MailInvitation:
					messageView = MessageView.ClanInvite;
					text = message.Header.Text;
					break;

				case MessageType.MailClan:
					// Text stays null here.
					messageView = MessageView.TextMessage;
					break;

				case MessageType.MailInviteRejected:
					messageView = MessageView.TextMessage;
					text = global::Unity.Localization.LangUtils.Lang("Journal.Mail.InviteRejected");
					break;

				case MessageType.MailYouDismissed:
					messageView = MessageView.TextMessage;
					text = global::Unity.Localization.LangUtils.Lang("Journal.Mail.ClanDismiss");
					if (!string.IsNullOrEmpty(message.Header.Text))
					{
						// The reason is appended only when the header carries non-empty text.
						text += global::Unity.Localization.LangUtils.Lang("Journal.Mail.Reason", message.Header.Text);
					}
					break;

				default:
					messageView = MessageView.TextMessage;
					// Unknown types still get a text panel with null text instead of failing.
					Debug.LogWarning("Unhandled message type: MessageType = " + message.Header.MessageType());
					break;
			}

			// retrieve new object from pool
			var newPanel = obj ?? Share.Pools.UiPool.GetFromPool(MessageViewPrefabs[(int)messageView], 3);

			// initialize message data
			var fillableMessageView = newPanel.GetComponent<IFillableMessageView>();
			fillableMessageView.Fill(message, text);
			// With 10 items and 3 new, indices 7 to 9 show the label.
			newPanel.FindRecursive("NewMessageLabel").SetActive(index >= Items.Count - _newMessagesCount);

			return newPanel;
		}
	}
}
