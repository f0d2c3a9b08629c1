/*
 * Draws a layered grid under home-base buildings, with empty, border and obstacle-border layers
 * built from building and obstacle rectangles. Separate selected and error layers are filled from
 * their own rectangle set. Showing starts a forward animation at once, while hiding only records a
 * start time that Update checks each frame before starting the inverse animation. When an
 * animation ends with its value at zero or below and the border layer is active, every layer is
 * switched off along with the selection.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Unity.Game.Common;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
  public class HomeGridUnderBuildings : GridUnderBuildings
  {
    public const float DisplayGridDuration = 5;
    private const float EnableGridDuration = 1;
    private const float HideGridDuration = 1;
    private const string LayerNameEmpty = "empty";
    private const string LayerNameBorder = "border";
    private const string LayerNameObstacleBorder = "obstacle";
    private const string LayerNameSelected = "selected";
    private const string LayerNameError = "error";
    private const int ColorIdSelected = 3;
    private const int ColorIdError = 4;

    /// <summary>
    /// Zero means no hide is pending; a positive value is the Time.time at which hiding starts,
    /// e.g. AnimatedHide(2) called at time 10 stores 12.
    /// </summary>
    private float _animTimeStartHide;

    private readonly GridForRects _selectedRects;
    private readonly GridLayer _selectedNormalLayer;
    private readonly GridLayer _selectedErrorLayer;
    private bool _selectionVisible;

    public HomeGridUnderBuildings(Transform parent)
      : base(parent, emptyAsChessboard:false, yPos:-0.3f)
    {
      // The obstacle, selected and error layers all share this lift of 0.35 on Y.
      var panelN1ObstacleOffset = new Vector3(0, 0.35f, 0);
      CreateNewLayer(LayerNameEmpty, Share.PrefabLinks.GridHomeEmpty);
      CreateNewLayer(LayerNameBorder, Share.PrefabLinks.GridHomeBorder);
      var obstacleBorderLayer = CreateNewLayer(LayerNameObstacleBorder, Share.PrefabLinks.GridHomeObastacleBorder);
      obstacleBorderLayer.Layer.transform.localPosition = panelN1ObstacleOffset;

      _selectedRects = new GridForRects();
      _selectedNormalLayer = CreateNewLayer(LayerNameSelected, Share.PrefabLinks.GridHomeSelected);
      _selectedNormalLayer.Layer.transform.localPosition = panelN1ObstacleOffset;
      _selectedNormalLayer.SetActive(false);
      _selectedErrorLayer = CreateNewLayer(LayerNameError, Share.PrefabLinks.GridHomeError);
      _selectedErrorLayer.Layer.transform.localPosition = panelN1ObstacleOffset;
      _selectedErrorLayer.SetActive(false);
    }

    public void AnimatedShow()
    {
      StartAnim(inverse:false, duration:EnableGridDuration);
      // Clearing the pending time lets a show cancel an earlier AnimatedHide that has not fired
      // yet.
      _animTimeStartHide = 0;
    }
    public void AnimatedHide(float delay = 0)
    {
      _animTimeStartHide = Time.time + delay;
    }

    public bool SelectionVisible
    {
      get { return _selectionVisible; }
      set
      {
        _selectionVisible = value;
        _selectedNormalLayer.SetActive(value);
        _selectedErrorLayer.SetActive(value);
      }
    }


    #region internals

    public override void Update()
    {
      base.Update();
      // The time is reset before starting the animation so each hide request fires only once.
      if (_animTimeStartHide > 0 && _animTimeStartHide <= Time.time)
      {
        _animTimeStartHide = 0;
        StartAnim(inverse:true, duration:HideGridDuration);
      }
    }

    public void RecreateFullBase(FSize baseSize,
      IEnumerable<FRect> buildingRects,
      IEnumerable<FRect> obstacleRects)
    {
      // The same value tags the obstacle rects in Rects and then picks them out for the obstacle
      // mesh.
      const int rectAdd = 2;
      RecreateLayersForBase(buildingRects, baseSize, rectAdd, LayerNameEmpty, null, LayerNameBorder);
      int count;
      var l = Layers[LayerNameObstacleBorder];
      // With no obstacle list the count stays 0 and the obstacle layer is hidden.
      if (obstacleRects != null)
      {
        Rects.AddRects(obstacleRects, rectAdd);
        count = Rects.SetSolidGrid(l.Mesh, rectAdd);
      }
      else
        count = 0;
      l.SetActive(count > 0);
    }

    public void RecreateSelected(IEnumerable<FRect> selectedRects, IEnumerable<FRect> wrongRects)
    {
      // Clearing drops the previous selection; the two ids keep selected and wrong rects apart, so
      // each mesh gets only its own cells.
      _selectedRects.Clear();
      _selectedRects.AddRects(selectedRects, ColorIdSelected);
      _selectedRects.AddRects(wrongRects, ColorIdError);

      // Each layer is enabled only if its mesh received cells, overriding what SelectionVisible
      // last set.
      int count = _selectedRects.SetSolidGrid(_selectedNormalLayer.Mesh, ColorIdSelected);
      _selectedNormalLayer.SetActive(count > 0);
      count = _selectedRects.SetSolidGrid(_selectedErrorLayer.Mesh, ColorIdError);
      _selectedErrorLayer.SetActive(count > 0);
    }

    /// <summary>
    /// A finished animation whose value is above zero leaves the layers as they are.
    /// </summary>
    protected override void OnAnimFinished()
    {
      if (Layers[LayerNameBorder].Layer.activeSelf &&
          Anim.Value <= 0) // having fade-in layers and active - let's hide everything
        TurnOffAllLayers();
    }

    private void TurnOffAllLayers()
    {
      // Going through the property keeps _selectionVisible in step with the layers it turns off.
      SelectionVisible = false;
      foreach (var l in Layers.Values)
        l.SetActive(false);
    }

    #endregion
  }
}
