/*
 * Exports each building's collider boxes per level to a JSON file, run from the component's
 * context menu. For every building description it makes two passes: a default pass keyed by the
 * building name and a PvE pass keyed with "_pve". Each box becomes four strings: centre X, centre
 * Z, size X and size Z. A pass is written only if it produced at least one box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Common.Nexus.MiniJSON;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class GenerateBuildingBoxesConfig : MonoBehaviour
	{
		[ContextMenu("Export Buildings")]
		public void DoExport()
		{
			var rootConfig = new Dictionary<string, object>();
			foreach (var buildingDescription in Share.ConfigCity.Building.Descriptions)
			{
				var levels = new List<List<List<string>>>();
				string postfix = string.Empty;
				// Pass 0 reads default colliders and pass 1 reads PvE colliders.
				for (int pve = 0; pve < 2; pve++)
				{
					bool hasBoxDifferent = false;
					for (int level = 1; level <= buildingDescription.MaxLevel; level++)
					{
						BoxCollider[] boxesPveCurrent = Share.PrefabLinks.Buildings.GetBuildingColliders(buildingDescription, level, pve > 0);
						List<List<string>> boxes = new List<List<string>>();
						levels.Add(boxes);

						if (pve > 0)
						{
							// проверяем если уровень тот же, то не экспортируется в билдинге
							BoxCollider[] boxesPveDef = Share.PrefabLinks.Buildings.GetBuildingColliders(buildingDescription, level, false);
							// Boxes are compared pairwise in order, and only when the counts
							// match. A matching PvE level still keeps its empty entry in levels,
							// so level positions stay aligned.
							if (boxesPveCurrent.Length == boxesPveDef.Length)
							{
								bool allEquals = true;
								for (int i = 0; i < boxesPveCurrent.Length; i++)
								{
									if (boxesPveCurrent[i].center != boxesPveDef[i].center || boxesPveCurrent[i].size != boxesPveDef[i].size)
									{
										allEquals = false;
										break;
									}
								}
								if (allEquals)
									continue;
							}
						}

						if (boxesPveCurrent != null)
						{
							foreach (BoxCollider sizeLevel in boxesPveCurrent)
							{
								hasBoxDifferent = true;
								List<string> box = new List<string>();
								boxes.Add(box);
								// Four decimals with trailing zeros trimmed: 1.5 becomes "1.5" and
								// 2 becomes "2."; Y values are not exported.
								box.Add(sizeLevel.center.x.ToString("F4", CultureInfo.InvariantCulture).TrimEnd('0'));
								box.Add(sizeLevel.center.z.ToString("F4", CultureInfo.InvariantCulture).TrimEnd('0'));
								box.Add(sizeLevel.size.x.ToString("F4", CultureInfo.InvariantCulture).TrimEnd('0'));
								box.Add(sizeLevel.size.z.ToString("F4", CultureInfo.InvariantCulture).TrimEnd('0'));
							}
						}
					}
					// Set by any level that exported at least one box.
					if (hasBoxDifferent)
					{
						rootConfig[buildingDescription.Name + postfix] = levels;
					}
					postfix = "_pve";
					// Fresh list so the PvE pass does not append to the default levels.
					levels = new List<List<List<string>>>();
				}
			}
			File.WriteAllText("../config/buildingcolliders.json", Json.Serialize(rootConfig, false));
			Debug.Log("Done export buildings.");
		}
	}
}
