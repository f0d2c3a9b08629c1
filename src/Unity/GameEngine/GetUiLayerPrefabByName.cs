using UnityEngine;

namespace Unity.GameEngine
{
	/// <summary>
	/// Finds a layer prefab by its name, which is the layer's class name. Null when there is none.
	/// </summary>
	public delegate GameObject GetUiLayerPrefabByName(string name);
}
