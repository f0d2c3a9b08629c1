/*
 * Fixed clan list element whose Type is copied from its content when bound, which lets HideEntry
 * tell the title from the buttons panel.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanScrollElement : ClanScrollElementBase
	{
		public ClanScrollItemType Type { get; private set; } 
		
		protected override void ApplyContent()
		{
			Type = ((ClanScrollItemContent) Content).Type;
		}
	}
}
