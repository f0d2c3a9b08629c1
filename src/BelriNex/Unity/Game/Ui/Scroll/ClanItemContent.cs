/*
 * Holds the data for one row of a clan list: the clan info, an index given by the caller and the
 * row size used for layout.
 */
using BelriNex.Model.Clan;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanItemContent : IScrollItemContent
	{
		public ClanItemContent(ClanInfo clan, int id, Vector2 size)
		{
			Clan = clan;
			Index = id;
			Size = size;
		}

		public ClanInfo Clan { get; private set; }
		public int Index { get; private set; }
		public Vector2 Size { get; private set; }
	}
}
