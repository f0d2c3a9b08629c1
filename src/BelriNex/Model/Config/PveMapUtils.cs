/*
 * Places a single monster as dynamic map content. The content is a PveFight holding one pair of
 * the monster id and 1, tagged with a quest id that defaults to 0.
 */
using System.Collections.Generic;
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public static class PveMapUtils
	{
		public static void Spawn(this IPveMap map, Vector point, int monster, int quest = 0)
		{
			var content = new PveFight
			{
				Monsters = new[] {new KeyValuePair<int, int>(monster, 1)},
				Quest = quest,
			};
			map.AddDynamic(point, content);
		}
	}
}
