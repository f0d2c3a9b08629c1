/*
 * Content for a fixed clan list row, whose Type picks the title or the buttons element.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanScrollItemContent : ClanMemberItemContent
	{
		public ClanScrollItemContent(Vector2 size, ClanScrollItemType type)
			:base (size)
		{
			Type = type;
		}

		public ClanScrollItemType Type { get; private set; }
	}
}
