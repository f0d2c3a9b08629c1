/*
 * Debug overlay for battle navigation. Start builds an 89 by 89 grid of flat quads under a hidden
 * plane. While show is set and a battle is fighting, each frame colors each quad and labels it
 * with a navigator's map value. Switching visibility on or off toggles all renderers and clears
 * the labels.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Battle.pathf;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class NavigationDebugGrid : MonoBehaviour
	{
		/// <summary>
		/// Also the row stride of the DebugPoints key x + y*Size.
		/// </summary>
		private const int Size = 89;

		private GameObject[,] net;

		public bool show;

		public GameObject QuadPrefab;


		public void Start()
		{
			net = makeNet(Size);
		}

		private bool _prevshow = false;

		private GameObject[,] makeNet(int size)
		{
			var net = new GameObject[size,size];
			var obj = GameObject.CreatePrimitive(PrimitiveType.Plane);
			obj.name = "quads";
			obj.GetComponent<Renderer>().enabled = false;
			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					var o = Object.Instantiate(QuadPrefab);
					o.name = "quad" + x + "_" + y;
					o.transform.parent = obj.transform;
					// size/2*2 is 88 for 89, so the spacing is 0.5 and odd sizes shift by -0.25.
					// For example, x=0 gives 0 and x=88 gives 44.
					o.transform.position = new Vector3((x + 0.5f)*44f/(size/2*2) - 0.25f*(size%2), 0.5f, (y + 0.5f)*44f/(size/2*2) - 0.25f*(size%2));
					o.transform.localScale = new Vector3(35.2f/size, 35.2f/size, 35.2f/size);
					// A 90 degree turn about X lays the quad flat.
					o.transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
					var renderer = o.GetComponent<Renderer>();
					renderer.enabled = false;
					// Reading Renderer.material gives each quad its own material instance, so
					// colors can differ per cell.
					renderer.material.color = Color.magenta;
					net[x, y] = o;
				}
			}
			return net;
		}

		public void Update()
		{
			var zeroit = show;
			if (!Share.BattleService.Fighting)
			{
				zeroit = false;
			}

			// Work only on a change of effective visibility. The prefab needs a TextMesh child,
			// which is used here and for the labels.
			if (zeroit != _prevshow)
			{
				for (var y = 0; y < Size; y++)
				{
					for (var x = 0; x < Size; x++)
					{
						net[x, y].GetComponent<Renderer>().enabled = zeroit;
						net[x, y].GetComponentInChildren<TextMesh>().text = string.Empty;
					}	
				}
				_prevshow = zeroit;
			}

			if (zeroit)
			{
				var bat = Share.BattleService.Battle;
				// Prefers the last kamikaze navigator and falls back to the battle's debug
				// navigator; the cast throws if it is not a NavigatorWave.
				var navigator = UnitNavigatorKamikadzee.last;
				if (navigator == null)
				{
					navigator = bat.Nav.DebugNavigator();
				}
				var nav = (NavigatorWave) navigator;
				for (var y = 0; y < Size; y++)
				{
					for (var x = 0; x < Size; x++)
					{
						var value = nav.DebugMapValue(x, y);
						// A zero value is blue; otherwise red grows 0.002 per unit and saturates
						// at 500, so 250 gives 0.5.
						var color = value == 0 ? Color.blue : new Color(System.Math.Min(1f, 0.002f*value), 0.5f, 0.5f);
						int hexcolor;
						// Entries in Battle.DebugPoints override the computed color for their
						// cell.
						if (BelriNex.Model.Battle.Battle.DebugPoints.TryGetValue(x + y*Size, out hexcolor))
						{
							color = new Color(hexcolor >> 16, (hexcolor >> 8) & 0xFF, hexcolor & 0xFF);
						}
						net[x, y].GetComponent<Renderer>().material.color = color;
						net[x, y].GetComponentInChildren<TextMesh>().text = value.ToString();
					}	
				}	
			}
			
		}
	}
}
