/*
 * Editor-time exporter, run from the component's context menu, that samples hit points on building
 * prefab meshes and writes them as C# array literals into a source file. DoExport walks each
 * non-trap building description and, for its construction, PvE and war-level prefabs, calls
 * FindBulletPos. FindBulletPos instantiates the prefab, casts rays at its body mesh from eight
 * sectors around it, and hands each sector's hits to AddPoints. AddPoints thins those hits and
 * stores them in a shared jagged list. Once every prefab succeeds, WriteConfig replaces the block
 * between two markers in ConfigFileName; any failure stops the export before the file is touched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BelriNex.Model.Config;
using Unity.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Components
{
    public class GenerateBuildingBulletPointsConfig : MonoBehaviour
    {
        /// <summary>
        /// Eight 45-degree sectors cover the full circle around a building, and each sector keeps
        /// at most five points.
        /// </summary>
        private const int MaxSectors = 8;
        private const int MaxPointsAtSector = 5;
        private const int SectorAngle = 45;
        /// <summary>
        /// Only the text between these markers is replaced; the markers themselves stay in the
        /// file.
        /// </summary>
        private const string TemplateStart = "#region data";
        private const string TemplateEnd = "#endregion";
        /// <summary>
        /// Height band for ray origins; MinY also pads the casting radius beyond the mesh bounds.
        /// </summary>
        private const float MinY = 1;
        private const float MaxY = 1.8F;

        /// <summary>
        /// Relative path, resolved against the process working directory.
        /// </summary>
        public string ConfigFileName = "../Sources/Client/BelriNex.Unity.Game/ConfigBulletsPos.cs";

        /// <summary>
        /// Filled by DoExport and read by WriteConfig to label generated entries; cleared at the
        /// start of each export.
        /// </summary>
        private readonly Dictionary<int, string> _buildId2Name = new Dictionary<int, string>();

        [ContextMenu("Export Bullet positions")]
        public void DoExport()
        {
            _buildId2Name.Clear();
            // Indexed as [description id][level slot][sector]; slot 0 is construction, 1 is PvE,
            // and 2 onward are war levels 1..MaxLevel.
            var data = new List<List<List<List<Vector3>>>>();
            var descriptions = new List<string>();
            foreach (var desc in Share.ConfigCity.Building.Descriptions)
            {
                var id = desc.Id;
                var buildName = desc.Name;
                // Trap buildings are skipped entirely, so their id stays null in the output.
                if (buildName.StartsWith("trap_")) continue;
                _buildId2Name[id] = buildName;
                descriptions.Add(desc.ToString());
                var prefab = Share.PrefabLinks.Buildings.GetBuildingPrefab(desc, 1, BuildingDestination.Construction);
                // A false result aborts the whole export without writing the file.
                if (!FindBulletPos(prefab, buildName, id, 0, ref data)) return;
                prefab = Share.PrefabLinks.Buildings.GetBuildingPrefab(desc, 1, BuildingDestination.Pve);
                if (!FindBulletPos(prefab, buildName, id, 1, ref data)) return;
                // War level i lands in slot i + 1, after the construction and PvE slots.
                for (var i = 1; i <= desc.MaxLevel; i++)
                {
                    prefab = Share.PrefabLinks.Buildings.GetBuildingPrefab(desc, i, BuildingDestination.War);
                    if (!FindBulletPos(prefab, buildName, id, i + 1, ref data)) return;
                }
            }
            Debug.LogWarningFormat("Done ({0})!\n{1}", descriptions.Count, string.Join(", ", descriptions.ToArray()));
            WriteConfig(data);
        }

        private bool FindBulletPos(GameObject prefab, string buildingName, int descriptionId, int level, ref List<List<List<List<Vector3>>>> data)
        {
            // A missing prefab is not an error; its level slot simply stays null.
            if (prefab == null) return true;
            var go = Instantiate(prefab);
            // Ray origins are placed around the world origin, so the instance must sit there.
            go.transform.position = Vector3.zero;
            var body = FindBuildingBody(go.transform);
            if (body == null)
            {
                Debug.Break();
                Debug.LogException(new Exception("Undefined building body at " + go + " for building " + buildingName + " level=" + level), go);
                return false;
            }
            var collider = body.gameObject.AddComponent<MeshCollider>();
            // Bounds half-diagonal plus 1 keeps origins outside the mesh; extents (2,1,2) give
            // magnitude 3 and radius 4, and rays reach 8.
            var radius = collider.bounds.extents.magnitude + MinY;
            var center = collider.bounds.center;
            var currentSectorPoints = new List<Vector3>();
            var prevSector = 0;
            // Integer division makes the start -22, giving one ray per degree; sector = (angle +
            // 22) / 45 is 0 for -22..22 and 1 for 23..67. It reaches 8 at angle 338, where sector
            // 7 is flushed and the loop breaks, since sector 0 already covered that arc.
            for (var angle = -SectorAngle / 2; angle < 180 + 180; ++angle)
            {
                var sector = (angle + SectorAngle / 2) / SectorAngle;
                if (sector != prevSector)
                {
                    // Every sector needs at least one hit; an empty one pauses the editor and
                    // fails the export.
                    if (currentSectorPoints.Count == 0)
                    {
                        Debug.Break();
                        Debug.LogException(new Exception("Wrong find point at building " + buildingName + " level=" + level), go);
                        return false;
                    }
                    AddPoints(ref data, descriptionId, level, prevSector, currentSectorPoints);
                    prevSector = sector;
                    currentSectorPoints.Clear();
                }
                if (sector >= MaxSectors) break;
                // Rotating (0,0,radius) by 90 - angle about Y puts angle 0 on +X and angle 90 on
                // +Z.
                var rayOrigin = Quaternion.Euler(0, 90 - angle, 0) * new Vector3(0, 0, radius);
                rayOrigin.y = Random.Range(MinY, MaxY);
                // The target is the bounds center jittered by up to 0.15, so hits within a sector
                // spread out.
                var ray = new Ray(rayOrigin, center + Random.insideUnitSphere * 0.15f - rayOrigin);
                RaycastHit hit;
                if (collider.Raycast(ray, out hit, radius * 2))
                {
                    currentSectorPoints.Add(hit.point);
                }
                else
                {
                    // Fallback: aim at the nearest point of the bounds box instead of its center.
                    var closestPoint = collider.ClosestPointOnBounds(rayOrigin);
                    var ray2 = new Ray(rayOrigin, closestPoint - rayOrigin);
                    if (collider.Raycast(ray2, out hit, radius * 2))
                    {
                        currentSectorPoints.Add(hit.point);
                    }
                    else
                    {
                        // When both rays miss, nothing is recorded; the lines show for one second
                        // in the Scene view.
                        Debug.DrawLine(rayOrigin, ray.origin + ray.direction * radius, Color.red, 1);
                        Debug.DrawLine(rayOrigin, ray2.origin + ray2.direction * radius, Color.blue, 1);
                        DebugX.DrawPoint(rayOrigin, Color.black, 0.05F, 1);
                    }
                }
            }
            DestroyImmediate(go);
            return true;
        }

        private void AddPoints(ref List<List<List<List<Vector3>>>> data, int id, int level, int sector, List<Vector3> points)
        {
            // Repeatedly drops one point of the closest pair until five remain. The strict
            // comparison keeps the first pair found, so the lower index of that pair is removed.
            // With 45 one-degree samples this runs 40 times.
            while (points.Count > MaxPointsAtSector)
            {
                var normalIndex = 0;
                var minDist2 = float.MaxValue;
                for (var i = 0; i < points.Count; i++)
                {
                    var p = points[i];
                    for (var j = 0; j < points.Count; j++)
                    {
                        if (j == i) continue;
                        var dist2 = (p - points[j]).sqrMagnitude;
                        if (dist2 < minDist2)
                        {
                            minDist2 = dist2;
                            normalIndex = i;
                        }
                    }
                }
                points.RemoveAt(normalIndex);
            }
            while (data.Count <= id) data.Add(null);
            var levels = data[id];
            if (levels == null) data[id] = levels = new List<List<List<Vector3>>>();
            while (levels.Count <= level) levels.Add(null);
            var sectors = levels[level];
            if (sectors == null) levels[level] = sectors = new List<List<Vector3>>(MaxSectors);
            while (sectors.Count < MaxSectors) sectors.Add(null);
            // Stored as a copy because the caller clears its list right after this call.
            sectors[sector] = points.ToList();
        }

        /// <summary>
        /// Returns the first MeshFilter, searching the object and its children, whose name is one
        /// of the three accepted names; returns null if none match.
        /// </summary>
        private static MeshFilter FindBuildingBody(Transform t)
        {
            var filters = t.GetComponentsInChildren<MeshFilter>();
            foreach (var filter in filters)
            {
                if (filter.name == "Building" || filter.name == "Base" || filter.name == "Hill") return filter;
            }
            return null;
        }

        private void WriteConfig(List<List<List<List<Vector3>>>> data)
        {
            var text = File.ReadAllText(ConfigFileName);
            // An empty file is treated as a load failure.
            if (string.IsNullOrEmpty(text)) throw new Exception("Error load content of file " + ConfigFileName);
            var startIndex = text.IndexOf(TemplateStart, StringComparison.InvariantCulture);
            if (startIndex < 0) throw new Exception("Template of file " + ConfigFileName + " does not have TemplateStart=" + TemplateStart);
            // Insertion starts right after the start marker, and the end marker is searched only
            // from there on.
            startIndex += TemplateStart.Length;
            var endIndex = text.IndexOf(TemplateEnd, startIndex, StringComparison.InvariantCulture);
            if (endIndex < 0) throw new Exception("Template of file " + ConfigFileName + " does not have TemplateEnd=" + TemplateEnd);
            var buildingDataSb = new StringBuilder();
            buildingDataSb.AppendLine().Append("{").AppendLine();
            for (var id = 0; id < data.Count; id++)
            {
                var levels = data[id];
                if (levels != null)
                {
                    // Doubled braces emit a literal brace; the trailing comment records the
                    // building name and id.
                    buildingDataSb.AppendFormat(" new[]{{ // {0} (id={1})", _buildId2Name[id], id).AppendLine();
                    for (var level = 0; level < levels.Count; level++)
                    {
                        var sectors = levels[level];
                        if (sectors != null)
                        {
                            // Slot 0 is labelled construction; every other slot shows its raw slot
                            // number.
                            buildingDataSb.AppendFormat("  new[]{{ // {0}.{1}", _buildId2Name[id], level == 0 ? "construction" : "level=" + level).AppendLine();
                            for (var s = 0; s < MaxSectors; s++)
                            {
                                buildingDataSb.Append("   new[]{ ");
                                // An empty sector is written as null and logged as an error.
                                if (sectors[s].Count == 0)
                                {
                                    Debug.LogError("Wrong points at building " + _buildId2Name[id] + " level=" + level);
                                    buildingDataSb.Append("null");
                                }
                                else
                                {
                                    foreach (var p in sectors[s])
                                    {
                                        // Invariant culture forces a dot separator, and ".00"
                                        // omits the leading zero, so 0.5 becomes ".50" and -0.25
                                        // becomes "-.25"; each point is a flat x,y,z triplet.
                                        buildingDataSb.AppendFormat(CultureInfo.InvariantCulture, "{0:.00}f,{1:.00}f,{2:.00}f, ", p.x, p.y, p.z);
                                    }
                                }
                                buildingDataSb.Append("},").AppendLine();
                            }
                            buildingDataSb.Append("  },");
                        }
                        else
                        {
                            buildingDataSb.Append("  null,");
                        }
                        buildingDataSb.AppendLine();
                    }
                    buildingDataSb.Append(" },");
                }
                else
                {
                    buildingDataSb.Append(" null,");
                }
                buildingDataSb.AppendLine();
            }
            buildingDataSb.Append("};").AppendLine();
            // Both markers are kept, and the file is overwritten in place.
            text = text.Substring(0, startIndex) + buildingDataSb + text.Substring(endIndex);
            File.WriteAllText(ConfigFileName, text);
        }
    }
}
