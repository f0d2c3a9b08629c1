/*
 * Battle enums: block tags starting at 1, action outcomes where three names share zero, bit flags,
 * and modes where Victim reuses Battle's value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
	public enum BattleBlock
	{
		Attacker = 1,
		Defender,
		Actions,
		Summary,
	}

	public enum BattleActionResult
	{
		Success = 0,
		Ok = Success,
		ActionApplied = Success,

		InvalidIndex,
		OutOfStock,
		InvalidPosition,
		InsideBuilding,
		UnknownAction,
		AlreadyStopped,
		Exception,
	}

	[Flags]
	public enum BattleFlags
	{
		None = 0,
		/// <summary>
		/// Bits combine, e.g. Revenge | Pve is 5.
		/// </summary>
		Revenge = (1 << 0),
		Revenged = (1 << 1),
		Pve = (1 << 2),
	}

	public enum BattleMode
	{
		Battle,
		Replay,
		ServerReplay,
		Victim = Battle,
	}
}
