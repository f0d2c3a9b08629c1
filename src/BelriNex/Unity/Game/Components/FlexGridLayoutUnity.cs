/*
 * Exposes FlexGridLayout under the Layout group of Unity's Add Component menu without adding
 * behaviour.
 */
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Components
{
	[AddComponentMenu("Layout/Flex Grid Layout Group", 200)]
	public class FlexGridLayoutUnity : FlexGridLayout
	{
		
	}
}
