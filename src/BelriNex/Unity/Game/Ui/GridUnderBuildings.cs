/*
 * Builds flat colored grid meshes beneath a parent transform and fades them in or out.
 * RecreateLayersForBase clears the shared rectangle grid, fills the base interior with the empty
 * color and adds building rectangles with borders. It then writes that grid into named layers,
 * deactivating any layer whose mesh gets no vertices. Layers must first be registered through
 * CreateNewLayer under the same names. For fades, Update must run each frame after StartAnim so
 * every layer's alpha follows the tween.
 */
using System.Collections.Generic;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
  public class GridUnderBuildings
  {
    protected const int ColorIdEmpty = 0;
    protected const int ColorIdObstacleBorder = 1;
    protected const int ColorIdObstacleInside = 2;
    protected const int ColorIdBorder = 3;
    protected const int ColorIdBuilding = 4;

    protected const float YPos = -0.3f;

    /// <summary>
    /// Chooses whether the empty layer is meshed as a chessboard or as a solid grid.
    /// </summary>
    protected readonly bool EmptyAsChessboard;

    protected readonly GameObject Container;
    internal readonly BelriNex.Unity.Game.Common.GridForRects Rects;
    protected readonly Dictionary<string, GridLayer> Layers;
    protected readonly TweenFloat Anim;


    public GridUnderBuildings(Transform parent, bool emptyAsChessboard, float yPos = YPos)
    {
      EmptyAsChessboard = emptyAsChessboard;
      Rects = new BelriNex.Unity.Game.Common.GridForRects();
      Layers = new Dictionary<string, GridLayer>();
      Anim = new TweenFloat(0, 1);

      Container = new GameObject("GridUnderBuildings");
      Container.transform.SetParent(parent, false);
      // The container's vertical offset, which defaults to -0.3, places the grid slightly below
      // its parent's origin.
      Container.transform.localPosition = new Vector3(0, yPos, 0);
    }

    public bool Visible
    {
      get { return Container.activeSelf; }
      set { Container.SetActive(value); }
    }

    public void RecreateLayersForBase(
      IEnumerable<global::Common.Geometry.FRect> buildingRects, global::Common.Geometry.FSize baseSize,
      int baseBorder = 0, string emptyLayerName = null, string buildingsLayerName = null, string borderLayerName = null)
    {
      Rects.Clear();
      // A base with zero size on both axes skips the empty fill.
      if (emptyLayerName != null && baseSize.Max() != 0)
      {
        // With a border of 1, the fill starts at (1,1) and Expand receives -2, keeping the border
        // cells out of the empty color.
        Rects.Fill(new global::Common.Geometry.FVector(baseBorder, baseBorder, false),
          (baseBorder == 0 ? baseSize : baseSize.Expand(-baseBorder * 2)), ColorIdEmpty);
      }

      // 3 is border, 4 is buildings
      Rects.AddRectsWithBorder(buildingRects, ColorIdBorder, ColorIdBuilding, true);

      GridLayer layer;

      int verticesCount;
      if (emptyLayerName != null)
      {
        // The indexer throws KeyNotFoundException when no layer was created under this name.
        layer = Layers[emptyLayerName];

        if (EmptyAsChessboard) verticesCount = Rects.SetChessboardGrid(layer.Mesh, 0);
        else verticesCount = Rects.SetSolidGrid(layer.Mesh, 0);

        // A layer that receives no vertices is deactivated rather than rendered empty.
        layer.SetActive(verticesCount > 0);
      }

      if (buildingsLayerName != null)
      {
        layer = Layers[buildingsLayerName];
        verticesCount = Rects.SetSolidGrid(layer.Mesh, ColorIdBuilding);
        layer.SetActive(verticesCount > 0);
      }

      if (borderLayerName != null)
      {
        layer = Layers[borderLayerName];
        verticesCount = Rects.SetBorder(layer.Mesh, ColorIdBorder);
        layer.SetActive(verticesCount > 0);
      }
    }

    protected void DisplayLayer(string layerName, int color)
    {
      // A null name is a no-op, so callers may pass optional layer names straight through.
      if (layerName == null) return;

      var layer = Layers[layerName];
      var verticesCount = Rects.SetBorder(layer.Mesh, color);
      layer.SetActive(verticesCount > 0);
    }

    protected GridLayer CreateNewLayer(string layerName, Material material)
    {
      var layer = new GameObject(layerName);
      var mesh = new Mesh();
      if (Container != null)
        layer.transform.SetParent(Container.transform, false);
      var mf = layer.AddComponent<MeshFilter>();
      mf.mesh = mesh;
      var mr = layer.AddComponent<MeshRenderer>();
      mr.sharedMaterial = material;
      var l = new GridLayer(layer, mesh, mr);
      // Dictionary.Add throws on a duplicate layer name.
      Layers.Add(layerName, l);
      return l;

    }

    public void StartAnim(bool inverse, float duration)
    {
      // If StartTween returns false, the final material state is applied at once and the finish
      // hook runs without any frames.
      if (Anim.StartTween(duration, inverse)) return;
      UpdateAnimMaterials();
      OnAnimFinished();
    }

    public virtual void Update()
    {
      if (Anim.Finished) return;

      Anim.Update();
      UpdateAnimMaterials();
      // The finish hook fires only on the frame the tween completes, because later calls return
      // early.
      if (Anim.Finished)
      {
        OnAnimFinished();
      }
    }

    protected virtual void OnAnimFinished()
    {
    }

    private void UpdateAnimMaterials()
    {
      // At value 0 the renderers are disabled entirely. Otherwise alpha is the layer's base alpha
      // times the tween value: base 0.5 at value 0.4 gives 0.2.
      var wasVisible = Anim.Value > 0;
      foreach (var layer in Layers.Values)
      {
        layer.MeshRenderer.enabled = wasVisible;
        var c = layer.Mat.color;
        c.a = layer.Alpha * Anim.Value;
        layer.Mat.color = c;
      }
    }


    protected class GridLayer
    {
      public readonly GameObject Layer;
      public readonly Mesh Mesh;
      public readonly MeshRenderer MeshRenderer;
      public readonly Material Mat;
      /// <summary>
      /// Captured once at construction so repeated fades scale from the starting alpha instead of
      /// compounding.
      /// </summary>
      public readonly float Alpha;

      public GridLayer(GameObject layer, Mesh mesh, MeshRenderer meshRenderer)
      {
        Layer = layer;
        Mesh = mesh;
        MeshRenderer = meshRenderer;
        if (meshRenderer != null)
        {
          // Renderer.material yields a per-renderer instance, so alpha changes here do not alter
          // the shared material.
          Mat = meshRenderer.material;
          Alpha = Mat.color.a;
        }
      }

      public void SetActive(bool visible) { Layer.SetActive(visible); }
    }
  }
}
