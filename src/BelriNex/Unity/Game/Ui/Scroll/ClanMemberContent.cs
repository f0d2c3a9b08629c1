/*
 * Content for one clan member row: the clan id, the member and the position the list assigns from
 * 1 after sorting by rating, along with the shared size.
 */
using Common.Nexus;
using BelriNex.Model.Clan;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanMemberContent : ClanMemberItemContent
	{
		public ClanMemberContent(ObjectId clanId, ClanMember member, int id, Vector2 size) 
			: base(size)
		{
			ClanId = clanId;
			Member = member;
			Index = id;
		}

		public ObjectId ClanId { get; private set; }
		public ClanMember Member { get; private set; }
		public int Index { get; private set; }
	}
}
