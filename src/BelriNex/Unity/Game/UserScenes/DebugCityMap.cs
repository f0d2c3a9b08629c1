/*
 * Draws an 89×89 grid of debug tiles to inspect integer maps stored row-major with index y*89+x.
 * The constructor creates one prefab copy per cell under a single root, gives each its own
 * material and builds a shared 27-color palette. The SetMap overloads then tint cells and write
 * their values as text, while Clear, SetAlpha and SetActive reset, fade or toggle the whole grid.
 * Most tints add onto the current color, so Clear is how a fresh picture starts.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes
{
    public class DebugCityMap
    {
        /// <summary>
        /// Map arrays passed in must hold exactly H*W = 7921 entries; every SetMap overload returns
        /// without drawing otherwise.
        /// </summary>
        private const int H = 89,
            W = 89,
            Length = H * W;

        private readonly Cell[] _cells;
        private readonly GameObject _root;

        /// <summary>
        /// Static, so each constructor call rebuilds it and all instances share it.
        /// </summary>
        private static Color[] _colors;

        public DebugCityMap()
        {
            // When the prefab is missing the constructor stops early and creates neither cells nor
            // a root.
            GameObject prefab = Share.PrefabLinks.DebugCell;
            if (prefab == null)
            {
                Debug.LogWarningFormat("Debug cell prefab not found");
                return;
            }

            Material mat = prefab.GetComponent<MeshRenderer>().sharedMaterial;

            _cells = new Cell[Length];
            _root = new GameObject("DebugCells");
            _root.transform.position = new Vector3(0, 0.3f, 0);

            for (int i = 0; i < Length; ++i)
            {
                int x = i % W,
                    y = i / W;

                // Cell i sits at column i % W and row i / W; for example i = 90 gives x = 1, y =
                // 1.
                _cells[i] = Cell.Create(prefab, mat, x, y, _root.transform);
            }

            SetActive(false);

            List<Color> colors = new List<Color>();

            // Three steps per channel times three channels give 27 colors, each with one channel
            // at full strength.
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    colors.Add(new Color(1, i / 3f, j / 3f));
                    colors.Add(new Color(i / 3f, 1, j / 3f));
                    colors.Add(new Color(i / 3f, j / 3f, 1));
                }
            }

            _colors = colors.ToArray();
        }

        public bool Active { get; private set; }

        /// <summary>
        /// Adds the scaled color on top rather than blending, so repeated calls keep brightening
        /// and may exceed 1; alpha is kept from the source.
        /// </summary>
        private static Color MixColors(Color source, Color newColor, float coef)
        {
            coef = Mathf.Clamp01(coef);
            return new Color(source.r + newColor.r * coef, source.g + newColor.g * coef, source.b + newColor.b * coef,
                source.a);
        }

        /// <summary>
        /// Shades positive cells by how small they are against div: value 3 with div 10 gives
        /// coefficient 0.7, and values at or above div add nothing after clamping.
        /// </summary>
        public void SetMap(int[] map, int div, Color c, bool updText = true)
        {
            if (map.Length != Length) return;
            for (int i = 0; i < Length; ++i)
            {
                if (map[i] > 0)
                {
                    _cells[i].Mat.color = MixColors(_cells[i].Mat.color, c, 1f - map[i] / (float) div);
                    if (updText) _cells[i].Text.text = map[i].ToString();
                }
            }
        }

        public void SetMap(int[] map, bool updText = true)
        {
            if (map.Length != Length) return;

            // Each distinct positive value gets a palette color in order of first appearance in
            // row-major order, so equal values share a color; from the 28th distinct value on,
            // cells turn black. This overload replaces colors instead of adding.
            Dictionary<int, int> dict = new Dictionary<int, int>();
            int index = 0;
            for (int i = 0; i < Length; ++i)
            {
                if (map[i] > 0)
                {
                    int ind;
                    if (!dict.TryGetValue(map[i], out ind)) dict[map[i]] = ind = index++;

                    Color c = ind >= _colors.Length ? Color.black : _colors[ind];
                    _cells[i].Mat.color = c;
                    if (updText) _cells[i].Text.text = map[i].ToString();
                }
            }
        }

        public void SetMap(int[] map, Color c, bool inverse = true, bool updText = true)
        {
            if (map.Length != Length) return;
            // Min and max cover all cells, including the zero and negative ones that are not
            // drawn. With min 0, max 10 and value 4 the coefficient is 0.4, or 0.6 when inverse; a
            // flat map gives 0, which inverse turns into full color.
            int min = map.Min(),
                max = map.Max();
            for (int i = 0; i < Length; ++i)
            {
                if (map[i] > 0)
                {
                    float coef = max == min ? 0f : (map[i] - min) / (float) (max - min);
                    if (inverse) coef = 1f - coef;
                    _cells[i].Mat.color = MixColors(_cells[i].Mat.color, c, coef);
                    // The text shows the value relative to the minimum.
                    if (updText) _cells[i].Text.text = (map[i] - min).ToString();
                }
            }
        }

        private static string NegVal(int v)
        {
            // Prints the subtracted value with its sign: 3 becomes "-3", -3 becomes "3" and 0
            // stays "0".
            return v > 0 ? "-" + v : (-v).ToString();
        }

        public void SetMap(int[] map1, int[] map2, Color c, bool inverse = true, bool updText = true)
        {
            if (map1.Length != Length || map2.Length != Length) return;
            int[] diff = new int[Length];
            for (int i = 0; i < Length; ++i)
            {
                diff[i] = map1[i] - map2[i];
            }

            int min = diff.Min(),
                max = diff.Max();
            for (int i = 0; i < Length; ++i)
            {
                // A cell is drawn when the difference is positive or the first map is set there,
                // so cells set only in the second map with a non-positive difference stay
                // untouched.
                if (diff[i] > 0 || map1[i] > 0)
                {
                    float coef = max == min ? 0f : (diff[i] - min) / (float) (max - min);
                    if (inverse) coef = 1f - coef;
                    _cells[i].Mat.color = MixColors(_cells[i].Mat.color, c, coef);
                    if (updText)
                        _cells[i].Text.text = string.Format("{0}\n{1}\n={2}", map1[i], NegVal(map2[i]), diff[i]);
                }
            }
        }

        public void SetAlpha(float alpha)
        {
            for (int i = 0; i < Length; ++i)
            {
                Color c = _cells[i].Mat.color;
                _cells[i].Mat.color = new Color(c.r, c.g, c.b, alpha);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < Length; ++i)
            {
                // Cleared cells are black at 0.75 alpha, the base that the additive tints build
                // on.
                _cells[i].Mat.color = new Color(0, 0, 0, 0.75f);
                _cells[i].Text.text = string.Empty;
            }
        }

        public void SetActive(bool value)
        {
            // Active records the request even when no root exists.
            if (_root != null) _root.SetActive(value);
            Active = value;
        }

        public void SelectPoints(List<Vector> pp, Color color)
        {
            for (int i = 0; i < pp.Count; ++i)
            {
                // Each point addresses the cell at twice its coordinates, matching the 0.5 spacing
                // of the cells; for example (3, 4) gives 4*178 + 6 = 718. A full-strength add
                // marks it.
                int ind = pp[i].Y*2*W + pp[i].X*2;
                _cells[ind].Mat.color = MixColors(_cells[ind].Mat.color, color, 1);
            }
        }

        private struct Cell
        {
            public Material Mat;
            public TextMesh Text;

            public static Cell Create(GameObject prefab, Material mat, int x, int y, Transform root)
            {
                GameObject go = Object.Instantiate(prefab);
                go.transform.parent = root;
                go.transform.localPosition = new Vector3(x*0.5f, 0, y*0.5f);

                // Each cell gets its own material copy, so per-cell color changes leave the
                // prefab's shared material alone.
                Material pmat = new Material(mat);
                go.GetComponent<MeshRenderer>().material = pmat;

                return new Cell {Mat = pmat, Text = go.GetComponentInChildren<TextMesh>()};
            }
        }
    }
}
