/*
 * The contexts a building appears in: home, war and PvE, plus construction variants for home and
 * war.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public enum BuildingDestination
	{
		Home,
		Construction,
		War,
		WarConstruction,
		Pve,
	}
}
