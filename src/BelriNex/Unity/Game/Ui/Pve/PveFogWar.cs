/*
 * Builds the PvE fog-of-war overlay as several mesh layers under one root object, plus a mask
 * texture that PveFogWarMask publishes to shaders. Each Update call sorts every map cell into a
 * FogCellType in LastMap, then marks cells under exploration and closed cells next to the cursor,
 * and folds the result into a hash. The mask and all mesh layers are rebuilt from scratch only
 * when that hash changes or on the first call for a map size. Each layer method turns cells into
 * quads, and CreateTriangles supplies their index list. Update also returns the earliest time an
 * exploration finishes.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveFogWar
  {
    /// <summary>
    /// Per-cell state shared by the meshes and the mask: Opened cells are revealed and have no fog,
    /// Closed cells are neither revealed nor explored, Explored cells are explored but not
    /// revealed, and Exploring marks cells under active exploration or next to the cursor.
    /// </summary>
    public enum FogCellType
    {
      Opened,
      Closed,
      Exploring,
      Explored,
    }

    /// <summary>
    /// Cell state of a cloud field (CloudBuilder): no cloud, a flat cloud, or a cloud with a hill.
    /// </summary>
    public enum FogState
    {
      Empty,
      Cloud,
      Hill,
    }

    /// <summary>
    /// Bit flags, so one Opened cell can record several edges that face a non-opened neighbour.
    /// </summary>
    [Flags]
    private enum Sides
    {
      None = 0,
      Left = 1,
      Right = 2,
      Up = 4,
      Down = 8,
    }

    /// <summary>
    /// Height in view units of the lower edge of every border strip; the upper edge stays at the
    /// cell corners.
    /// </summary>
    private const float BorderDeltaY = -0.5f;

    /// <summary>
    /// One mesh per layer. Only _fog is always created; the others stay null when their material is
    /// null, and their update calls then return at once.
    /// </summary>
    private readonly Mesh _fog;
    private readonly Mesh _fogToExplore;
    private readonly Mesh _fogExplored;
    private readonly Mesh _border;
    private readonly Mesh _outside;
    /// <summary>
    /// When set, fog layer UVs advance by 0.5 per cell instead of spreading 0 to 1 over the whole
    /// grid. _outsideSize is the width of the surrounding band in cells.
    /// </summary>
    private readonly bool _fog2x2;
    private readonly float _outsideSize;

    /// <summary>
    /// Cell states from the last Update, indexed [column, row]. The array is fully rewritten on
    /// each call and reallocated when the map size changes.
    /// </summary>
    private FogCellType[,] LastMap { get;set;  }

    private readonly PveFogWarMask _cellsTexture; 

    private bool _inited;
    /// <summary>
    /// Hash of the state the visuals were last built from; a different hash in Update triggers a
    /// rebuild.
    /// </summary>
    private int _lashHashCode;

    // reused
    private readonly List<KeyValuePair<Vector, TimeSpan>> _tempExploringList = new List<KeyValuePair<Vector, TimeSpan>>();

    /// <summary>
    /// Creates the root under parent, adds the mask component to it, and adds one child mesh layer
    /// for each material that was supplied.
    /// </summary>
    public PveFogWar(Transform parent, Material pveFogMaterial,
      Material pveFogToExploreMaterial, Material pveFogExploredMaterial, bool fog2x2, 
      Material pveBorderFogMaterial, Material pveOutsideFogMaterial, float outsideSize)
    {
      Root = new GameObject("PveFogWar");

      var root = Root.transform;
      root.SetParent(parent, false);
      root.localPosition = new Vector3(0, 0.2f, 0);//z fighting with other pve decos

      _cellsTexture = Root.AddComponent<PveFogWarMask>();
      _fog2x2 = fog2x2;
      _fog = CreateNewLayer(root, "fog", pveFogMaterial);
      _fogToExplore = pveFogToExploreMaterial != null ? CreateNewLayer(root, "toExplore", pveFogToExploreMaterial) : null;
      _fogExplored = pveFogExploredMaterial != null ? CreateNewLayer(root, "explored", pveFogExploredMaterial) : null;
      _border = pveBorderFogMaterial != null ? CreateNewLayer(root, "border", pveBorderFogMaterial) : null;
      _outside = pveOutsideFogMaterial != null ? CreateNewLayer(root, "outside", pveOutsideFogMaterial) : null;
      _outsideSize = outsideSize;
    }

    public GameObject Root { get; private set; }

    /// <summary>
    /// Recomputes all cell states for map and rebuilds the visuals if anything changed. Returns the
    /// earliest UTC time at which an exploring cell finishes, or DateTime.MaxValue when none does.
    /// cursorPosition is a cell coordinate whose closed neighbours get the Exploring look.
    /// </summary>
    public DateTime Update(PveMap map, Vector cursorPosition)
    {
      int cols = map.Cols;
      int rows = map.Rows;
      // A new size needs a new array. Clearing _inited forces a rebuild even if the hash happens
      // to match.
      if (LastMap == null || LastMap.GetLength(0) != cols || LastMap.GetLength(1) != rows)
      {
        LastMap = new FogCellType[cols, rows];
        _inited = false;
      }

      int revealedCount = 0;

      int hashCode = cols * rows;
      for (int r = 0; r != rows; r++)
      {
        for (int c = 0; c != cols; c++)
        {
          Vector pos = new Vector(c, r);
          bool revealed = map.Revealed(pos);
          FogCellType type;
          // Revealed takes precedence over explored; a cell that is neither is Closed.
          if (revealed)
          {
            revealedCount++;
            type = FogCellType.Opened;
          }
          else if (map.Explored(pos))
            type = FogCellType.Explored;
          else
            type = FogCellType.Closed;

          LastMap[c, r] = type;
          // The hash starts from the cell count and mixes in each state with wrapping
          // multiplication. For example, a 2x1 map of Closed then Opened gives 2*314159+1, then
          // that times 314159 plus 0.
          hashCode = unchecked(hashCode*314159 + (int)type);
        }
      }


      PvePath path = map.Path;
      // Starts at MaxValue, so it is returned unchanged when no cell is being explored.
      DateTime nextCompleteTime = DateTime.MaxValue;

      //add exploring
      if (path.Status == PveStatus.Explore)
      {
        path.ExploringInfo(_tempExploringList);
        if (_tempExploringList.Count > 0)
        {
          DateTime utcNow = DateTime.UtcNow;
          foreach (KeyValuePair<Vector, TimeSpan> info in _tempExploringList)
          {
            // Each entry holds a cell and its remaining time, and the smallest sum wins: remaining
            // times of 30 s and 10 s give now plus 10 s.
            DateTime time = utcNow + info.Value;
            if (time < nextCompleteTime)
              nextCompleteTime = time;

            Vector cell = info.Key;
            // The per-cell hash was taken before this point, so exploring cells enter it through
            // their position instead; cell (3,2) adds 203.
            hashCode = unchecked(hashCode*314159 + (cell.Y*100 + cell.X));
            // This overrides any earlier state, including Opened or Explored.
            LastMap[cell.X, cell.Y] = FogCellType.Exploring;
          }
        }
      }


      //cursor
      foreach (Vector v in PveMapConfig.Neighbors)
      {
        Vector pos = cursorPosition + v;
        // Only closed neighbours that the path allows to explore are marked; ShouldExplore also
        // keeps out the cells beyond the map's edge.
        if (path.ShouldExplore(pos) && LastMap[pos.X, pos.Y] == FogCellType.Closed)
        {
          hashCode = unchecked(hashCode*314159 + (pos.Y*100 + pos.X));
          LastMap[pos.X, pos.Y] = FogCellType.Exploring;
        }
      }

      // Counts only revealed cells and uses integer division, so 1 revealed cell out of 3 gives
      // 33.
      Share.PveAnimator.RevealedPercent = revealedCount*100/(cols*rows);

      //update
      if (!_inited || _lashHashCode != hashCode)
      {
        // The mask and every layer are rebuilt together from LastMap, which by now includes the
        // Exploring marks.
        _lashHashCode = hashCode;
        _inited = true;
        _cellsTexture.UpdateCells(LastMap);

        UpdateFogMesh(_fog, LastMap, FogCellType.Closed, _fog2x2);
        UpdateFogMesh(_fogToExplore, LastMap, FogCellType.Exploring, _fog2x2);
        UpdateFogMesh(_fogExplored, LastMap, FogCellType.Explored, _fog2x2);
        UpdateBorderMesh(_border, LastMap);
        // The second array dimension is passed as maxX because the fog and border meshes also use
        // it for the first Model2View coordinate.
        UpdateOutsideMesh(_outside, _outsideSize, LastMap.GetLength(1), LastMap.GetLength(0));
      }
      return nextCompleteTime;
    }

    public void Exit()
    {
      // Clearing the stored hash makes the next Update rebuild unless its hash happens to be zero.
      // The mask then withdraws its global shader state.
      _lashHashCode = 0;//reset
      if (_cellsTexture != null)
      {
        _cellsTexture.Exit();
      }
    }

    /// <summary>
    /// Adds a named child with a MeshFilter and MeshRenderer and returns the empty mesh, which the
    /// update methods later refill. The material is set as sharedMaterial, so no per-renderer copy
    /// is made.
    /// </summary>
    private static Mesh CreateNewLayer(Transform parent, string layerName, Material material)
    {
      Mesh mesh = new Mesh();
      GameObject go = new GameObject(layerName);
      Transform tr = go.transform;
      tr.SetParent(parent, false);
      MeshFilter filter = go.AddComponent<MeshFilter>();
      filter.mesh = mesh;
      MeshRenderer renderer = go.AddComponent<MeshRenderer>();
      renderer.sharedMaterial = material;
      return mesh;
    }

    /// <summary>
    /// Builds one quad for each cell whose state equals myType, which gives every state its own
    /// layer. With no matching cell, the mesh is left empty.
    /// </summary>
    private static void UpdateFogMesh(Mesh targetMesh, FogCellType[,] ar, FogCellType myType, bool material2x2)
    {
      if (targetMesh == null)
        return;

      int maxX = ar.GetLength(0);
      int maxY = ar.GetLength(1);

      // With material2x2 the UV step is 0.5 per cell, so cell 3 gets 1.5 to 2.0. Otherwise UVs
      // span the grid, so with 10 cells, cell 3 gets 0.3 to 0.4.
      float widthCells = material2x2 ? 2 : maxX;
      float heightCells = material2x2 ? 2 : maxY;

      List<Vector3> vertices = new List<Vector3>();
      List<Vector2> uv = new List<Vector2>();
      for (int i = 0; i < maxX; i++)
      {
        for (int j = 0; j < maxY; j++)
        {
          if (ar[j, i] == myType)
          {
            vertices.Add(ViewPve.Model2View(j, i));
            vertices.Add(ViewPve.Model2View(j, i + 1));
            vertices.Add(ViewPve.Model2View(j + 1, i + 1));
            vertices.Add(ViewPve.Model2View(j + 1, i));

            float x1 = j/heightCells;
            float x2 = (j + 1)/heightCells;

            float y1 = i/widthCells;
            float y2 = (i + 1)/widthCells;

            uv.Add(new Vector2(x1, y1));
            uv.Add(new Vector2(x1, y2));
            uv.Add(new Vector2(x2, y2));
            uv.Add(new Vector2(x2, y1));
          }
        }
      }

      // Clear comes first and triangles come last, so the index list never refers to vertices that
      // do not exist; Unity rejects that when the vertex count shrinks.
      targetMesh.Clear();
      targetMesh.vertices = vertices.ToArray();
      targetMesh.uv = uv.ToArray();
      targetMesh.triangles = CreateTriangles(vertices);
      targetMesh.RecalculateNormals();
    }

    /// <summary>
    /// Adds a downward strip along each side of an Opened cell that touches a non-opened cell,
    /// which outlines the revealed areas.
    /// </summary>
    private static void UpdateBorderMesh(Mesh targetMesh, FogCellType[,] ar)
    {
      if (targetMesh == null)
        return;

      int maxX = ar.GetLength(0) - 1;
      int maxY = ar.GetLength(1) - 1;

      List<Vector3> vertices = new List<Vector3>();
      List<Vector2> uv = new List<Vector2>();
      for (int i = 0; i <= maxX; i++)
      {
        for (int j = 0; j <= maxY; j++)
        {
          if (ar[j, i] == FogCellType.Opened)
          {
            Sides side = Sides.None;
            // Neighbours outside the array are skipped, so the map's outer edge never gets a
            // strip.
            if (j > 0 && ar[j - 1, i] != FogCellType.Opened)
            {
              side |= Sides.Left;
            }
            if (j < maxY && ar[j + 1, i] != FogCellType.Opened)
            {
              side |= Sides.Right;
            }
            if (i > 0 && ar[j, i - 1] != FogCellType.Opened)
            {
              side |= Sides.Down;
            }
            if (i < maxX && ar[j, i + 1] != FogCellType.Opened)
            {
              side |= Sides.Up;
            }

            if (side != Sides.None)
            {
              // v0 and v2 are opposite corners from Model2View. v1 and v3 combine their x and z at
              // height 0 to form the other two corners.
              Vector3 v0 = ViewPve.Model2View(j, i);
              Vector3 v2 = ViewPve.Model2View(j + 1, i + 1);
              Vector3 v1 = new Vector3(v0.x, 0, v2.z);
              Vector3 v3 = new Vector3(v2.x, 0, v0.z);

              // Sides are taken in the order v0→v1→v2→v3→v0 around the cell, so every strip has
              // the same winding relative to its cell. For example, Left and Up flags give two
              // strips, which is eight vertices.
              if ((side & Sides.Left) != 0)
              {
                AddBorder(v0, v1, vertices, uv);
              }
              if ((side & Sides.Up) != 0)
              {
                AddBorder(v1, v2, vertices, uv);
              }
              if ((side & Sides.Right) != 0)
              {
                AddBorder(v2, v3, vertices, uv);
              }
              if ((side & Sides.Down) != 0)
              {
                AddBorder(v3, v0, vertices, uv);
              }
            }
          }
        }
      }

      targetMesh.Clear();
      targetMesh.vertices = vertices.ToArray();
      targetMesh.uv = uv.ToArray();
      targetMesh.triangles = CreateTriangles(vertices);
      targetMesh.RecalculateNormals();
    }

    /// <summary>
    /// Appends one quad that runs from edge a-b at its own height down to the same edge at
    /// BorderDeltaY.
    /// </summary>
    private static void AddBorder(Vector3 a, Vector3 b, List<Vector3> vertices, List<Vector2> uv)
    {
      Vector3 a1 = a;
      a1.y = BorderDeltaY;
      Vector3 b1 = b;
      b1.y = BorderDeltaY;
      vertices.Add(a);
      vertices.Add(b);
      vertices.Add(b1);
      vertices.Add(a1);

      // V runs along the edge, and U runs from the upper edge to the dropped one.
      uv.Add(new Vector2(0, 0));
      uv.Add(new Vector2(0, 1));
      uv.Add(new Vector2(1, 1));
      uv.Add(new Vector2(1, 0));
    }

    /// <summary>
    /// Covers a frame around the grid with eight quads, a 3x3 arrangement minus the centre, each
    /// extending sizeInCells beyond the grid.
    /// </summary>
    private static void UpdateOutsideMesh(Mesh targetMesh, float sizeInCells, int maxX, int maxY)
    {
      if (targetMesh == null)
        return;

      float widthCells = maxY + sizeInCells*2;
      float heightCells = maxX + sizeInCells*2;

      List<Vector3> vertices = new List<Vector3>();
      List<Vector2> uv = new List<Vector2>();
      for (int i = -1; i <= 1; i++)
      {
        for (int j = -1; j <= 1; j++)
        {
          if (j != 0 || i != 0)
          {
            // Example with maxX 10 and sizeInCells 5: j = -1 spans -5 to 0, j = 0 spans 0 to 10,
            // and j = 1 spans 10 to 15.
            float x1 = j < 0 ? -sizeInCells : j > 0 ? maxX : 0;
            float x2 = j < 0 ? 0 : j > 0 ? sizeInCells + maxX : maxX;
            float y1 = i < 0 ? -sizeInCells : i > 0 ? maxY : 0;
            float y2 = i < 0 ? 0 : i > 0 ? sizeInCells + maxY : maxY;
            vertices.Add(ViewPve.Model2View(x1, y1));
            vertices.Add(ViewPve.Model2View(x1, y2));
            vertices.Add(ViewPve.Model2View(x2, y2));
            vertices.Add(ViewPve.Model2View(x2, y1));

            // All eight quads share one UV space over the whole frame. With the numbers above,
            // heightCells is 20, so x values -5, 0, 10 and 15 map to 0, 0.25, 0.75 and 1.
            x1 = (x1 + sizeInCells)/heightCells;
            x2 = (x2 + sizeInCells)/heightCells;
            y1 = (y1 + sizeInCells)/widthCells;
            y2 = (y2 + sizeInCells)/widthCells;
            uv.Add(new Vector2(x1, y1));
            uv.Add(new Vector2(x1, y2));
            uv.Add(new Vector2(x2, y2));
            uv.Add(new Vector2(x2, y1));
          }
        }
      }

      targetMesh.Clear();
      targetMesh.vertices = vertices.ToArray();
      targetMesh.uv = uv.ToArray();
      targetMesh.triangles = CreateTriangles(vertices);
      targetMesh.RecalculateNormals();
    }

    /// <summary>
    /// Each group of four vertices becomes two triangles, (0,1,2) and (0,2,3). Callers add vertices
    /// in fours, so 8 vertices give 0,1,2,0,2,3,4,5,6,4,6,7.
    /// </summary>
    private static int[] CreateTriangles(List<Vector3> vertices)
    {
      int[] indices = new int[vertices.Count/4*6];
      int indiceVal = 0;
      int vectorIndex = 0;
      while (indiceVal < indices.Length)
      {
        indices[indiceVal++] = vectorIndex;
        indices[indiceVal++] = vectorIndex + 1;
        indices[indiceVal++] = vectorIndex + 2;

        indices[indiceVal++] = vectorIndex;
        indices[indiceVal++] = vectorIndex + 2;
        indices[indiceVal++] = vectorIndex + 3;

        vectorIndex += 4;
      }

      return indices;
    }
  }
}
