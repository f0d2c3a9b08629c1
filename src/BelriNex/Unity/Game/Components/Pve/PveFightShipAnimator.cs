/*
 * Data holder for a PVE ship's gun flash and hit-effect points.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
	public class PveFightShipAnimator : MonoBehaviour
	{
		public ShoterFlashUnityWithKickBack GunFire;
		public Transform[] Damages;
	}
}
