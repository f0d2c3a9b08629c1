/*
 * Tip layer that shows a treasure's reward as one resource: the first non-zero kind in the given
 * Resources and its amount cast to int.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Unity.GameEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveTreasureInfoLayer : TipLayer
	{
		public ResourceAmount Reward;
        public Image Image;

		public void Set(Resources reward)
		{
			Reward.Set(reward.FirstNonZero(), (int) reward[reward.FirstNonZero()], false);
		}
	}
}
