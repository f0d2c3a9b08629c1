/*
 * Shows a clan's members in a recycled vertical list headed by a title element and, in some cases,
 * a buttons panel. SetItems sorts members by rating, numbers them from 1 and builds the contents.
 * When the same clan is shown again with the same layout, it first resizes Items and updates
 * member rows in place, then calls SetContent. The title and buttons panel are single instances
 * handed out by GetNewEntry and kept in slots while hidden, while member rows are pooled in a
 * stack. Init must run before SetItems so both fixed elements have content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Clan;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanMembersScrollOptimizer : VerticalScrollOptimizer<ClanMemberItemContent, ClanScrollElementBase>
	{
		[HidableField("UseRawSize", false)]
		public Vector2 RawSize = new Vector2(770f, 65f);
		public GameObject Prefab;
		public bool SizeFromPrefab;
		
		public ClanScrollElement ClanTitle;
		public ClanScrollElement ButtonsPanel;
		
		public AnimationCurve ScrollCurve;
		
		/// <summary>
		/// Pool of hidden member rows.
		/// </summary>
		readonly SimpleStack<ClanMemberScript> _unusedElements = new SimpleStack<ClanMemberScript>(4);

		ClanScrollElementBase _unusedTitle;
		ClanScrollElementBase _unusedButtons;
		/// <summary>
		/// Clan shown by the last SetItems; compared to decide on an in-place update.
		/// </summary>
		ObjectId _clan;

		protected override IEnumerator ResetScroll(Vector2 scrollPos)
		{
			// Keeps the pixel offset from the top across a frame in which the content height may
			// change. Example: y 0.5, content 1000, viewport 200 gives offset 400; if the content
			// grows to 1800, y becomes 1 − 400/1600 = 0.75.
			var contentOffset = (1f - scrollPos.y) * (Content.rect.height-ViewportRect.rect.height);
			yield return new WaitForEndOfFrame();
			if (gameObject.activeInHierarchy)
			{
				SetScroll(1f - contentOffset / (Content.rect.height-ViewportRect.rect.height));
			}
		}

		public bool UseRawSize
		{
			get { return Prefab==null || !SizeFromPrefab; }
		}

		public override void Init()
		{
			base.Init();
			InitItem(ClanTitle, ClanScrollItemType.Title);
			InitItem(ButtonsPanel, ClanScrollItemType.Buttons);
		}

		static void InitItem(ClanScrollElement el, ClanScrollItemType type)
		{
			// The fixed element size comes from its LayoutElement minimum width and height.
			var layout = el.GetComponent<LayoutElement>();
			el.Content = new ClanScrollItemContent(new Vector2(layout.minWidth, layout.minHeight), type);
			el.Init();
		}

		public void SetItems(ObjectId clan, List<ClanMember> items)
		{
			var contents = new List<ClanMemberItemContent> {ClanTitle.Content};

			var clanId = Share.User.Clan;
			// The buttons panel is listed when the user has no clan or is viewing their own;
			// otherwise it is hidden.
			var empty = clanId == ObjectId.None || clanId == clan;
			if (empty)
			{
				contents.Add(ButtonsPanel.Content);
			}
			else
			{
				ButtonsPanel.GameObject.SetActive(false);
			}
			
			ItemIdToScroll = -1;
			if (items != null)
			{
				// Sorts the caller's list in place, highest rating first.
				items.Sort((member1, member2) => member2.Rating.CompareTo(member1.Rating));
				var size = UseRawSize
					? RawSize
					: ItemSize(Prefab, RawSize);
				for (var i = 0; i < items.Count; i++)
				{
					contents.Add(new ClanMemberContent(clan, items[i], i + 1, size));
				}
			}
			// Updates in place only for the same clan, with more than one item on both sides and
			// the same content type at index 1, meaning the buttons panel is present in both or
			// absent in both.
			if (clan == _clan && Items.Count>1 && contents.Count>1 && Items[1].Key.GetType() == contents[1].GetType())
			{
				// Pads with placeholder contents or trims from the end until the counts match;
				// after that, only slots holding member contents on both sides are updated.
				while (contents.Count > Items.Count)
				{
					AddItem(new ClanScrollItemContent(Vector2.zero, ClanScrollItemType.None), Items.Count);
				}
				while (contents.Count < Items.Count)
				{
					RemoveItem(Items.Count - 1, false);
				}
				for (var i = 0; i < contents.Count; i++)
				{
					var item = Items[i].Key as ClanMemberContent;
					if (item == null)
					{
						continue;
					}
					var newItem = contents[i] as ClanMemberContent;
					if (newItem == null)
					{
						continue;
					}
					
					ItemChanged(i, contents[i], false);
				}
			}
			_clan = clan;
			SetContent(contents, clan.ToString());
		}

		protected override ClanScrollElementBase GetNewEntry()
		{
			return GetNewEntry(Prefab);
		}

		protected override ClanScrollElementBase GetNewEntry(ClanMemberItemContent item)
		{
			// Member contents get a pooled row or a new one from Prefab; Title content gets the
			// title element and any other content gets the buttons panel, clearing the matching
			// unused slot.
			if (item is ClanMemberContent)
			{
				if (_unusedElements.Count <= 0)
				{
					return GetNewEntry();
				}
				return _unusedElements.Pop();
			}
			
			var type = ((ClanScrollItemContent)item).Type;
			if (type == ClanScrollItemType.Title)
			{
				_unusedTitle = null;
				return ClanTitle;
			}
			_unusedButtons = null;
			return ButtonsPanel;
		}
		
		protected override void ClearUnusedItems<T>(SimpleStack<T> stack)
		{
			ClearUnusedItems<ClanScrollElementBase, ClanMemberScript>(stack as SimpleStack<ClanScrollElementBase>);
		}
		
		protected override void HideEntry(ClanScrollElementBase item, bool disable = true)
		{
			// Hidden member rows go back to the pool and fixed elements to their slot by Type; the
			// object is deactivated only when disable is true.
			if (item is ClanMemberScript)
			{
				_unusedElements.Push((ClanMemberScript)item);
			}
			else
			{
				var scrollElement = (ClanScrollElement) item;
				if (scrollElement.Type == ClanScrollItemType.Title)
				{
					_unusedTitle = scrollElement;
				}
				else
				{
					_unusedButtons = scrollElement;
				}
			}
			if (disable)
			{
				item.GameObject.SetActive(false);
			}
		}

		protected override IEnumerable<ClanScrollElementBase> HiddenEntries()
		{
			if (_unusedTitle != null)
			{
				yield return _unusedTitle;
			}
			if (_unusedButtons != null)
			{
				yield return _unusedButtons;
			}
			var items = _unusedElements.GetEnumerator();
			while (items.MoveNext())
			{
				yield return items.Current;
			}
		}
	}
}
