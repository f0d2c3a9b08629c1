/*
 * Holds the scene's inspector-assigned assets for the PvE map: ship prefabs per level, monster
 * prefabs looked up by id, treasures, pieces for drawing the route, fog-of-war materials and
 * colors, effects and UI icon prefabs. The two lookup methods turn game values into prefabs and
 * fall back to a valid entry when a value is out of range or unknown. DrawPathLinks groups one
 * DrawPath set per kind of route segment, and each DrawPath holds the pieces used to draw that
 * segment.
 */
using System;
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class PveLinks : MonoBehaviour
    {
        public GameObject BigMapPrefab;

        public PveShipLink[] ShipsByLevel;
        public GameObject UnknownMonster;               // закрытый монстр
        public MonsterLink[] Monsters;

        public GameObject[] Treasures;

        [Header("Отображение дорожки")]
        public DrawPathLinks DisplayPath;

        [Header("Туман войны")]
        public Material PveFogMaterial;
        public Color PveFogNormalColor;
        public Material PveFogToExploreMaterial;
        public Color PveFogToExploreColor;
        public Material PveFogExploredMaterial;
        public Color PveFogExploredColor;

        [Tooltip("Включено: PveFogMaterial - на две клетки\nВыключено: PveFogMaterial - для всего поля")]
        public bool PveFog2x2;

        [Tooltip("Материал бордюра на границе открытых клеток")]
        public Material PveBorderFogMaterial;
        
        [Tooltip("Материал для заполнения областей за границей карты")]
        public Material PveOutsideFogMaterial;
        public float OutsideCellsCount;

        [Header("Эффекты")]
        public GameObject OpenCell;

        [Header("Иконки для UI")]
        public GameObject ShipIconPrefab;
        public GameObject MineCollectPrefab;
        public GameObject ExploringPrefab;
        public GameObject CampaignPrefab;
        public GameObject WorkPrefab;
        public GameObject NpcPrefab;
        public GameObject QuestPointPrefab;
        public GameObject IslandNamePrefab;
        public GameObject WarningPrefab;

        public GameObject GetShip(int level, bool forFight)
        {
            // Levels start at 1, so the level is clamped into 1..Length and shifted to a
            // zero-based index: with 5 entries, level 0 gives index 0 and level 7 gives index 4.
            int index = Mathf.Clamp(level, 1, ShipsByLevel.Length) - 1;
            PveShipLink link = ShipsByLevel[index];
            return forFight ? link.FightPrefab : link.NormalPrefab;
        }

        public GameObject GetMonster(int id, Vector pos)
        {
            MonsterLink dou = null;
            // Linear search that stops at the first entry whose Id matches.
            foreach (MonsterLink item in Monsters)
            {
                if (item.Id == id)
                {
                    dou = item; break;
                }
            }
            // An id with no matching entry falls back to the first monster in the array.
            if (dou == null)
                dou = Monsters[0];
            return dou.Prefab;
        }
    }

    [Serializable]
    public class DrawPathLinks
    {
        public GameObject Arrows;
        public GameObject CircleAroundShip;

        /// <summary>
        /// Each field is a full set of pieces for one kind of route segment.
        /// </summary>
        public DrawPath Planned;
        public DrawPath OverSmall;
        public DrawPath OverBig;
        public DrawPath Done;
        public DrawPath Back;
    }

    [Serializable]
    public class DrawPath
    {
        /// <summary>
        /// Begin, End, Line and Rotate draw a plain segment, and the Action variants draw a segment
        /// that carries an action.
        /// </summary>
        public GameObject Begin;
        public GameObject End;
        public GameObject Line;
        public GameObject Rotate;

        public GameObject Action;
        public GameObject ActionRotate;
        public GameObject ActionEnd;
    }
}
