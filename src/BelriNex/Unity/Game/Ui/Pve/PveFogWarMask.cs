/*
 * Draws the fog cell states into a small point-filtered texture, one pixel per cell inside a
 * transparent one-pixel frame. It publishes that texture to shaders as global state: a keyword,
 * the texture and the world-space rectangle it covers. PveFogWar calls UpdateCells whenever the
 * fog changes. Exit, which OnDestroy also runs, withdraws the keyword and the texture.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveFogWarMask : MonoBehaviour
  {
    /// <summary>
    /// Transparent pixel used for the frame and for Opened cells, so those show no fog.
    /// </summary>
    private readonly Color32 _emptyPixel = new Color32(0, 0, 0, 0);

    /// <summary>
    /// _cells, _lastWidth, _lastHeight and _pixels are all replaced together by CreateNewTexture
    /// whenever the padded size changes.
    /// </summary>
    private Texture2D _cells;

    private int _lastWidth;
    private int _lastHeight;

    private Color32[] _pixels;

    /// <summary>
    /// True while the shader keyword is on; Exit undoes the global state only when this is set.
    /// </summary>
    private bool _enabled;

    public void Init(Color pveFogNormalColor, Color toExploreColor, Color exploredColor)
    {
    }

    public void UpdateCells(PveFogWar.FogCellType[,] map)
    {
      int maxX = map.GetLength(0);
      int maxY = map.GetLength(1);

      // One pixel of padding on every side, so a 10x8 map gives a 12x10 texture of 120 pixels.
      int width = maxX + 2;
      int height = maxY + 2;

      if (_lastWidth != width || _lastHeight != height)
      {
        CreateNewTexture(width, height);
      }

      // Colours are read again on every update, so changed prefab settings show on the next
      // rebuild.
      Color32 fogColor = Share.PrefabLinks.PveLinks.PveFogNormalColor;
      Color32 exploringColor = Share.PrefabLinks.PveLinks.PveFogToExploreColor;
      Color32 exploredColor = Share.PrefabLinks.PveLinks.PveFogExploredColor;

      // Pixels are written row by row starting with row 0, which SetPixels32 places at the bottom
      // of the texture. Pixel (j, i) shows cell (j-1, i-1).
      int index = 0;
      for (int i = 0; i < height; i++)
      {
        for (int j = 0; j < width; j++)
        {
          Color32 color;
          if (j <= 0 || i <= 0 || j > maxX || i > maxY)
          {
            color = _emptyPixel;
          }
          else
          {
            switch (map[j - 1, i - 1])
            {
              case PveFogWar.FogCellType.Opened:
                color = _emptyPixel;
                break;
              case PveFogWar.FogCellType.Closed:
                color = fogColor;
                break;
              case PveFogWar.FogCellType.Exploring:
                color = exploringColor;
                break;
              case PveFogWar.FogCellType.Explored:
                color = exploredColor;
                break;
              default:
                throw new System.ArgumentOutOfRangeException();
            }
          }

          _pixels[index++] = color;
        }
      }

      _cells.SetPixels32(_pixels);
      // No mipmaps are built, and the texture stays readable.
      _cells.Apply(false, false);
      // The keyword is set once here and the global texture on every update, so a texture made
      // for a new map size replaces the old one; Exit clears both.
      if (!_enabled)
      {
        _enabled = true;
        Shader.EnableKeyword("WELVALIO_PVE_MAP_IS_MASKED");
      }
      Shader.SetGlobalTexture("_gPVEmap_texture", _cells);
    }

    public void OnDestroy()
    {
      Exit();
    }

    public void Exit()
    {
      if (_enabled)
      {
        _enabled = false;
        Shader.DisableKeyword("WELVALIO_PVE_MAP_IS_MASKED");
        Shader.SetGlobalTexture("_gPVEmap_texture", null);
      }
    }

    private void CreateNewTexture(int w, int h)
    {
      _lastWidth = w;
      _lastHeight = h;
      _cells = new Texture2D(w, h, TextureFormat.ARGB32, false);
      // Point filtering keeps each cell a hard-edged square. Clamping repeats the transparent
      // frame for samples outside the texture.
      _cells.filterMode = FilterMode.Point;
      _cells.anisoLevel = 1;
      _cells.wrapMode = TextureWrapMode.Clamp;

      _pixels = new Color32[w * h];

      // The published rectangle runs from model (-1,-1) to (w-1,h-1), which is exactly the padded
      // area, so each pixel lines up with one cell. For a 10x8 map that is -1 to 11 by -1 to 9.
      Vector3 viewTopRight = ViewPve.Model2View(w - 1, h - 1);
      Vector3 viewBottomLeft = ViewPve.Model2View(-1, -1);//show outside
      const int border = 0;

      Shader.SetGlobalVector("_gPVEmap_boundaries", new Vector4(viewBottomLeft.x + border, viewBottomLeft.z + border, viewTopRight.x - border, viewTopRight.z - border));
    }
  }
}
