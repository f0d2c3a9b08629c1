/*
 * A campaign level result holding stolen resources and a star count.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
	public struct CampaignLevelStatus
	{
		[Version(1, 0)] public Resources Stolen;

		public int Stars;
	}
}
