using UnityEngine;

namespace Unity.Utils.Animations
{
	/// <summary>
	/// Stands in a prefab for a heavy part: PrefabLink is instantiated under this object on
	/// Awake, or earlier through PreInstantiate, and only once.
	/// </summary>
	public class InstantiateOnAwakeBase : MonoBehaviour
	{
		public GameObject PrefabLink;

		private GameObject _instance;

		/// <summary>
		/// Makes the part of obj now, ahead of its Awake. Returns obj's InstantiateOnAwakeBase, or
		/// null when it has none.
		/// </summary>
		public static InstantiateOnAwakeBase PreInstantiate(GameObject obj)
		{
			if(obj == null)
				return null;
			var result = obj.GetComponent<InstantiateOnAwakeBase>();
			if(result != null)
				result.MakePart();
			return result;
		}

		public void Awake()
		{
			MakePart();
		}

		private void MakePart()
		{
			if(_instance == null && PrefabLink != null)
				_instance = Instantiate(PrefabLink, transform, false);
		}
	}
}
