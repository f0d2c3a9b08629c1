/*
 * Adds a battle object category to the position, rotation and size that every city object has.
 */
using System;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	public interface IBattleCityObject : ICityObject
	{
		BattleObjectType Type { get; }
	}
}
