/*
 * Battle action kinds and a field-only struct holding an attacker's id, HqLevel and clan id.
 */
using System.Diagnostics.CodeAnalysis;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
	public enum BattleAction
	{
		UseUnit,
		Stop,
		Idle,
	}

	public struct AttackerInfo
	{
		public global::Common.Nexus.ObjectId Id;
		public int HqLevel;
		public global::Common.Nexus.ObjectId Clan;
	}
}
