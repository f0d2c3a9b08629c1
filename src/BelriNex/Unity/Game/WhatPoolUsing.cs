/*
 * Which object pool is in use: battle, home or PvE.
 */
namespace BelriNex.Unity.Game
{
	public enum WhatPoolUsing
	{
		Battle,
		Home,
		Pve,
	}
}
