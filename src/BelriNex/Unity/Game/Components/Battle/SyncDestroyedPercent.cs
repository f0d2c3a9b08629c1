/*
 * Each tick, turns an object's hit points into a whole percentage of its maximum. When that value
 * changes, it pushes it to every IShowDestroyed in the parent container.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class SyncDestroyedPercent : ITickComponent
	{
		private readonly LiveBattleObject _obj;
		private readonly Container<IComponent> _parentContainer;
		private int _lastDestroyedPercent;
		private List<IShowDestroyed> _animation;

		public SyncDestroyedPercent(LiveBattleObject obj, Container<IComponent> parentContainer)
		{
			_obj = obj;
			_parentContainer = parentContainer;
		}

		public void Tick()
		{
			var max = _obj.MaxHitPoints;
			// Objects without a positive maximum are skipped, which avoids division by zero.
			if (max <= 0)
				return;

			// Integer math truncates: 37 of 120 hit points gives 3700/120 = 30. The stored value
			// starts at 0, so a first reading of 0 pushes nothing.
			var destroyed = _obj.HitPoints*100/max;
			if (destroyed != _lastDestroyedPercent)
			{
				_lastDestroyedPercent = destroyed;
				// The receivers are collected on the first change and then reused, so ones added
				// to the container later aren't notified.
				if (_animation == null)
				{
					_animation = new List<IShowDestroyed>();
					_parentContainer.GetAllOf(_animation);
				}
				for (var i = 0; i < _animation.Count; i++)
				{
					_animation[i].SetDestroyedPercent(destroyed);
				}
			}
		}
	}
}
