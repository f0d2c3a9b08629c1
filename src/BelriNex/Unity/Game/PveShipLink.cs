/*
 * Serializable pair of prefabs, normal and fight, which Unity saves as nested inspector data.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	[Serializable]
	public class PveShipLink
	{
		public GameObject NormalPrefab;
		public GameObject FightPrefab;
	}
}
