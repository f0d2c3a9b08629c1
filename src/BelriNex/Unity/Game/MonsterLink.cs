/*
 * Serializable pair of an integer id and a prefab, which Unity saves as nested inspector data.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	[Serializable]
	public class MonsterLink
	{
		public int Id;
		public GameObject Prefab;
	}
}
