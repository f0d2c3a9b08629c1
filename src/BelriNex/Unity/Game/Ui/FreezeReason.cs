/*
 * Freeze reasons, numbered explicitly from 1 to 4.
 */
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
	public enum FreezeReason
	{
		Revenge = 1,
		CloseAnimation = 2,
		WaitForBattleRelease = 3,
		LinkingDevice = 4,
	}
}
