/*
 * Empty MonoBehaviour component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class TestDeath : MonoBehaviour {}
}
