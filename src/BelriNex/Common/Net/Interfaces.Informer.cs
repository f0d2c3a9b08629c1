/*
 * Clan search extensions to the shared informer contracts: search requests carry a serial that
 * FindResult returns, and profile events deliver their payload as a ByteView.
 */
using System.Collections.Generic;
using Client.Net;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Common.Net
{
	public interface IInformer : IInformerBase
	{
		void RecommendedClans(int serial, int country, int rating);
		void FindClans(int serial, IEnumerable<string> tokens);
	}

	public interface IInformerEvents : IInformerEventsBase
	{
		void UserProfile(ObjectId id, ByteView data, ClanInfo clanInfo);
		void ClanProfile(ObjectId id, ByteView data);
		void BattleData(ObjectId id, ByteView data);
		void FindResult(int serial, IEnumerable<ClanInfo> clans);
	}
}
