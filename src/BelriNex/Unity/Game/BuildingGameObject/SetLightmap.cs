/*
 * On Awake, applies Lightmap through MaterialUtils to the listed renderers, or to this object's
 * own MeshRenderer when none are set.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public class SetLightmap : MonoBehaviour
	{
		public Texture Lightmap;
		public MeshRenderer[] ApplyTo;
		
		public void Awake()
		{
			if (ApplyTo == null || ApplyTo.Length == 0)
			{
				ApplyTo = new MeshRenderer[] { GetComponent<MeshRenderer>() };
			}
			
			MaterialUtils.ChangeLightmap(ApplyTo, Lightmap);
		}
	}
}
