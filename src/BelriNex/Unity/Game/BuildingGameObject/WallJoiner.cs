/*
 * Decides which pieces a wall tile shows from its neighbours, and takes the tile apart during
 * battle. UpdateEnvironment reads three direction bitmasks from NeighborInfo: walls, big buildings
 * and small islands. It switches four fixed child wall segments on or off, and creates or destroys
 * four island ground pieces and an air filler from prefabs. PrepareForBattle sets a flag that
 * stops UpdateEnvironment from making further changes. After that, NeighborDropDown and the Death
 * setter hide, damage, drop or explode the pieces.
 */
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Islands;
using Unity.Utils;
using UnityEngine;
using Hash = BelriNex.Model.User.NeighbourSide;

namespace BelriNex.Unity.Game.BuildingGameObject {
  public class WallJoiner : MonoBehaviour, IBuildingEnvironment, IShowDeath, IShowDestroyed, IComponent {

    /// <summary>
    /// All eight direction flags, used to require that no big building touches the tile on any side
    /// or corner.
    /// </summary>
    private const Hash Nearby0 = Hash.Left | Hash.Right | Hash.Up | Hash.Down | Hash.LeftUp | Hash.LeftDown | Hash.RightUp | Hash.RightDown;

    /// <summary>
    /// The base body and the four wall segments are existing children, only switched with SetActive
    /// and never instantiated here.
    /// </summary>
    public GameObject BaseBody;
    public GameObject WallLeftForBuildingUp;
    public GameObject WallLeftForBuildingDown;
    public GameObject WallBottomForBuildingLeft;
    public GameObject WallBottomForBuildingRight;
    [Space(10)]
    public GameObject WallGroundLeftPrefab;
    public GameObject WallGroundUpPrefab;
    public GameObject WallGroundRightPrefab;
    public GameObject WallGroundDownPrefab;
    [Space(10)]
    public GameObject AirPrefab;
    [Space(10)]
    public GameObject ExplosionPrefab;

    /// <summary>
    /// Instances built by ChangePrefabVisible. Each is null until first needed and null again after
    /// it is destroyed.
    /// </summary>
    private GameObject _nearbyBuildingNone;
    private GameObject _islandToLeft;
    private GameObject _islandToUp;
    private GameObject _islandToRight;
    private GameObject _islandToDown;

    /// <summary>
    /// Keeps DoDeath from running twice.
    /// </summary>
    private bool _death = false;

    /// <summary>
    /// Set by PrepareForBattle. Once it is set, UpdateEnvironment returns at once and the layout
    /// stays frozen.
    /// </summary>
    private bool _warStarted = false;


    public bool NeedDestroyContainer => false;


    /// <summary>
    /// Assigning false is ignored, so a dead tile cannot be revived through this property.
    /// </summary>
    public bool Death {
      get { return _death; }
      set {
        if (value) DoDeath();
      }
    }

    /// <summary>
    /// Rebuilds the layout from the neighbour masks. A null neighbors argument leaves the current
    /// layout untouched.
    /// </summary>
    public void UpdateEnvironment(BelriNex.Model.User.ICityObject building, NeighborInfo neighbors = null) {
      if (_warStarted || (neighbors == null)) return;

      Hash hasWalls = neighbors.NeighbourWalls;
      Hash hasBigBuildings = neighbors.NeighbourBigBuildings;
      Hash hasSmallIslands = neighbors.SmallIslands;

      // Both a wall and a big building must be adjacent. A tile with only wall neighbours takes
      // the else branch and shows just the air filler.
      bool hasSomeBuildingNearby = (hasBigBuildings != Hash.None) && (hasWalls != Hash.None);

      if (hasSomeBuildingNearby) {
        // One ground piece per side that has a small island. It is created when the flag is set
        // and destroyed when it is clear.
        ChangePrefabVisible(ref _islandToLeft,  ((hasSmallIslands & Hash.Left)  != Hash.None), WallGroundLeftPrefab);
        ChangePrefabVisible(ref _islandToDown,  ((hasSmallIslands & Hash.Down)  != Hash.None), WallGroundDownPrefab);
        ChangePrefabVisible(ref _islandToUp,    ((hasSmallIslands & Hash.Up)    != Hash.None), WallGroundUpPrefab);
        ChangePrefabVisible(ref _islandToRight, ((hasSmallIslands & Hash.Right) != Hash.None), WallGroundRightPrefab);

        //only one of the two sides may be enabled - left wall up or down, bottom wall left or right

        bool wallLeftUp   = false;
        bool wallLeftDown = false;
        // Left-side segments apply only when another wall lies to the left.
        if ((hasWalls & Hash.Left) != Hash.None) {

          wallLeftUp = ((hasSmallIslands & Hash.Up) != Hash.None) ||
                       ((hasBigBuildings & Hash.Up) != Hash.None) ||
                       ((hasBigBuildings & Hash.LeftUp) != Hash.None) ||
                       NeighbourWallHasIsland(neighbors, Hash.Up, Hash.Left) ||
                       NeighbourWallHasIsland(neighbors, Hash.LeftUp, Hash.Right);

          wallLeftDown = ((hasSmallIslands & Hash.Down) != Hash.None) ||
                         ((hasSmallIslands & Hash.Left) != Hash.None) ||
                         ((hasBigBuildings & Hash.Down) != Hash.None) ||
                         ((hasBigBuildings & Hash.LeftDown) != Hash.None) ||
                         NeighbourWallHasIsland(neighbors, Hash.Left, Hash.Right);

          // When both left segments qualify, the down one wins if a big building lies Down or
          // LeftDown. Example: small islands Up and Down with no big buildings make both true, so
          // the up segment is kept and the down one is cleared.
          if (wallLeftUp && wallLeftDown) {
            if (((hasBigBuildings & Hash.Down) != Hash.None) || ((hasBigBuildings & Hash.LeftDown) != Hash.None)) {
              wallLeftUp = false;
            } else {
              wallLeftDown = false;
            }
          }
        }

        bool wallBottomLeft = false;
        bool wallBottomRight = false;
        // Bottom segments apply only when another wall lies below.
        if ((hasWalls & Hash.Down) != Hash.None) {

          wallBottomLeft = ((hasSmallIslands & Hash.Left) != Hash.None) ||
                           ((hasSmallIslands & Hash.Down) != Hash.None) ||
                           ((hasBigBuildings & Hash.Left) != Hash.None) ||
                           ((hasBigBuildings & Hash.LeftDown) != Hash.None) ||
                           NeighbourWallHasIsland(neighbors, Hash.Down, Hash.Up);

          wallBottomRight = ((hasSmallIslands & Hash.Right) != Hash.None) ||
                            ((hasBigBuildings & Hash.Right) != Hash.None) ||
                            ((hasBigBuildings & Hash.RightDown) != Hash.None) ||
                            NeighbourWallHasIsland(neighbors, Hash.Right, Hash.Down) ||
                            NeighbourWallHasIsland(neighbors, Hash.RightDown, Hash.Up);

          // Same tie-break for the bottom segment: the right segment wins when a big building lies
          // Right or RightDown, otherwise the left one does.
          if (wallBottomLeft && wallBottomRight) {
            if (((hasBigBuildings & Hash.Right) != Hash.None) || ((hasBigBuildings & Hash.RightDown) != Hash.None)) {
              wallBottomLeft = false;
            } else {
              wallBottomRight = false;
            }
          }
        }

        ChangeVisible(WallLeftForBuildingUp, wallLeftUp);
        ChangeVisible(WallLeftForBuildingDown, wallLeftDown);
        ChangeVisible(WallBottomForBuildingLeft, wallBottomLeft);
        ChangeVisible(WallBottomForBuildingRight, wallBottomRight);

        // The air filler shows only when no segment was chosen, no big building touches any of the
        // eight directions, and neither the right wall nor the upper wall has an island on its
        // perpendicular sides.
        var enable =
          !wallLeftUp &&
          !wallLeftDown &&
          !wallBottomLeft &&
          !wallBottomRight &&
          ((hasBigBuildings & (Nearby0)) == Hash.None) &&
          !NeighbourWallHasIsland(neighbors, Hash.Right, Hash.Up | Hash.Down) &&
          !NeighbourWallHasIsland(neighbors, Hash.Up, Hash.Left | Hash.Right);

        ChangePrefabVisible(ref _nearbyBuildingNone, enable, AirPrefab);

      } else {
        // With no qualifying neighbours, island pieces are hidden rather than destroyed, so a
        // later update reactivates the same instances.
        ChangePrefabVisible(ref _nearbyBuildingNone, true, AirPrefab);
        ChangeVisible(WallLeftForBuildingUp, false);
        ChangeVisible(WallLeftForBuildingDown, false);
        ChangeVisible(WallBottomForBuildingLeft, false);
        ChangeVisible(WallBottomForBuildingRight, false);
        ChangeVisible(_islandToLeft, false);
        ChangeVisible(_islandToUp, false);
        ChangeVisible(_islandToRight, false);
        ChangeVisible(_islandToDown, false);
      }
    }

    /// <summary>
    /// Warms the battle pool with 8 explosions except on the home scene, then deactivates the
    /// GameObject carrying the first collider found on this object or its children.
    /// </summary>
    public void PrepareForBattle() {
      _warStarted = true;

      if ((ExplosionPrefab != null) && (Share.Pools != null) && (Share.Pools.BattlePool != null) && (Share.Scenes.TopScene != Share.PrimaryScenes.HomeScene)) {
        Share.Pools.BattlePool.CreatePool(ExplosionPrefab, 8);
      }

      var collider = GetComponentInChildren<Collider>();
      if (collider != null) collider.gameObject.SetActive(false);
    }

    public void SetDestroyedPercent(int percent) {
    }

    /// <summary>
    /// The Left and Down branches compare for equality, so they react only to that single flag. The
    /// damage checks below test bits, so a combined mask can damage several island pieces at once.
    /// </summary>
    public void NeighborDropDown(Hash side) {
      if (side == Hash.Left) {
        ChangeVisible(WallLeftForBuildingUp, false);
        ChangeVisible(WallLeftForBuildingDown, false);
        FallDown(_islandToUp);
        FallDown(_islandToDown);
      }

      if (side == Hash.Down) {
        ChangeVisible(WallBottomForBuildingLeft, false);
        ChangeVisible(WallBottomForBuildingRight, false);
        FallDown(_islandToLeft);
        FallDown(_islandToRight);
      }

      // Each island piece is marked damaged when any of its four listed neighbour flags appears in
      // side.
      if ((_islandToDown != null) && ((side & (Hash.Down1 | Hash.LeftDown1 | Hash.LeftDownDown1 | Hash.RightDownDown1)) != Hash.None)) {
        ChangeToDamaged(_islandToDown);
      }
      if ((_islandToRight != null) && ((side & (Hash.Right1 | Hash.RightRightUp1 | Hash.RightDown1 | Hash.RightRightDown1)) != Hash.None)) {
        ChangeToDamaged(_islandToRight);
      }
      if ((_islandToUp != null) && ((side & (Hash.Up1 | Hash.LeftUp1 | Hash.LeftUpUp1 | Hash.RightUpUp1)) != Hash.None)) {
        ChangeToDamaged(_islandToUp);
      }
      if ((_islandToLeft != null) && ((side & (Hash.Left1 | Hash.LeftLeftUp1 | Hash.LeftDown1 | Hash.LeftLeftDown1)) != Hash.None)) {
        ChangeToDamaged(_islandToLeft);
      }
    }

    /// <summary>
    /// Forces a fixed layout: the air filler is destroyed, only the left-up and bottom-right
    /// segments follow the arguments, and all island pieces are hidden.
    /// </summary>
    public void SetWalls(bool left, bool down) {
      ChangePrefabVisible(ref _nearbyBuildingNone, false, AirPrefab);
      ChangeVisible(WallLeftForBuildingUp, left);
      ChangeVisible(WallLeftForBuildingDown, false);
      ChangeVisible(WallBottomForBuildingLeft, false);
      ChangeVisible(WallBottomForBuildingRight, down);
      ChangeVisible(_islandToLeft, false);
      ChangeVisible(_islandToUp, false);
      ChangeVisible(_islandToRight, false);
      ChangeVisible(_islandToDown, false);
    }

    /// <summary>
    /// Only active islands change. A piece missing WallIslandDamaged is logged and left alone.
    /// </summary>
    private void ChangeToDamaged(GameObject island) {
      if ((island != null) && island.activeSelf) {
        var wall = island.GetComponent<WallIslandDamaged>();
        if (wall != null) {
          wall.Damaged = true;
        } else {
          Debug.LogError("Island " + island + " has not WallIslandDamaged", island);
        }
      }
    }

    /// <summary>
    /// Hides the filler, explodes each still-visible fixed part and drops each active island piece.
    /// </summary>
    private void DoDeath() {
      if (_death) return;

      _death = true;

      ChangeVisible(_nearbyBuildingNone, false);

      DestroyInExplosion(BaseBody);
      DestroyInExplosion(WallLeftForBuildingUp);
      DestroyInExplosion(WallLeftForBuildingDown);
      DestroyInExplosion(WallBottomForBuildingLeft);
      DestroyInExplosion(WallBottomForBuildingRight);

      FallDown(_islandToLeft);
      FallDown(_islandToUp);
      FallDown(_islandToRight);
      FallDown(_islandToDown);
    }

    /// <summary>
    /// findWallAt should be a single flag, because the list lookup matches the Key by equality. The
    /// list is scanned from the end, and the result is false when no entry matches. Example:
    /// findWallAt Up with hasIslandTo Left|Right is true when the wall above has an island on
    /// either side.
    /// </summary>
    private static bool NeighbourWallHasIsland(NeighborInfo neighbors, Hash findWallAt, Hash hasIslandTo) {
      if ((neighbors.NeighbourWalls & findWallAt) != Hash.None) {
        var list = neighbors.NeighborsData;
        var count = list.Count;
        while (count-- > 0) {
          if (list[count].Key == findWallAt) {
            return ((list[count].Value.SmallIslands & hasIslandTo) != Hash.None);
          }
        }
      }
      return false;
    }

    private void ChangeVisible(GameObject obj, bool enable) {
      if (obj != null) {
        obj.SetActive(enable);
      }
    }

    /// <summary>
    /// Enabling creates the instance under this transform with local coordinates kept, or
    /// reactivates a hidden one. Disabling destroys it and clears the reference. A missing prefab
    /// is logged and leaves obj null.
    /// </summary>
    private void ChangePrefabVisible(ref GameObject obj, bool enable, GameObject prefab) {
      if (enable) {
        if (obj == null) {
          if (prefab == null) {
            Debug.LogError("Undefined prefab at " + gameObject, gameObject);
          } else {
            obj = Instantiate(prefab);
            obj.transform.SetParent(transform, false);
          }
        } else if (!obj.activeSelf) {
          obj.SetActive(true);
        }
      } else if (obj != null) {
        Destroy(obj);
        obj = null;
      }
    }

    private void DestroyInExplosion(GameObject obj) {
      // Null or already hidden objects are skipped, so repeated calls spawn no extra explosions.
      if ((obj == null) || !obj.activeSelf) return;

      obj.SetActive(false);

      // The explosion is only spawned when the pool exists. The object is hidden either way.
      if ((ExplosionPrefab != null) && (Share.Pools != null) && (Share.Pools.BattlePool != null)) {
        var explosion = Share.Pools.BattlePool.GetFromPool(ExplosionPrefab, 8);
        explosion.transform.position = obj.transform.position;
      }
    }

    private void FallDown(GameObject obj) {
      // Only active pieces are handed to FallPieces, so hidden or already dropped pieces are not
      // dropped again.
      if ((obj != null) && obj.activeSelf) {
        FallPieces.DoFallPiece(obj, null);
      }
    }

    /// <summary>
    /// Writes each neighbour entry to the log, using its model root as the log context.
    /// </summary>
    private void DebugLogNeighbors(BelriNex.Model.User.ICityObject building, NeighborInfo neighbors) {
      if (building != null) {
        Debug.LogWarning("UpdateEnvironment for " + building + (neighbors == null ? ", neighbors is null" : ", neighbors:"), gameObject);
        if (neighbors != null) {
          var list = neighbors.NeighborsData;
          foreach (var item in list) {
            Debug.Log(" " + item.Key + "  " + item.Value.Building, item.Value.Container.Get<I3DModelComponent>().Root);
          }
        }
      }
    }
  }
}
