/*
 * Common base for every clan list row, with the size fixed at construction.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public abstract class ClanMemberItemContent : IScrollItemContent
	{

		protected ClanMemberItemContent(Vector2 size)
		{
			Size = size;
		}

		public Vector2 Size { get; private set; }
	}
}
