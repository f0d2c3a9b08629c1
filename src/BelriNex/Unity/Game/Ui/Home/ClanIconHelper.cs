/*
 * Packs a clan icon into one int, one byte each for shape, pattern, first color and second color
 * from high to low, and unpacks it again. SetImage encodes the four parts into an Image's color
 * channels.
 */
using System;
using Common.Nexus;
using UnityEngine;
using UnityEngine.UI;
using Random = Common.Nexus.Random;

namespace BelriNex.Unity.Game.Ui.Home
{
    public static class ClanIconHelper
    {
        public const int ColorsMax = 15;
        public const int ShapesMax = 9;
        public const int PatternsMax = 16;

        /// <summary>
        /// A flat list of color index pairs, read two entries at a time: entry 2k is the first
        /// color of pair k and entry 2k+1 the second.
        /// </summary>
        public static readonly int[] ColorPairs = {
            0, 1,
            0, 2,
            0, 3,
            0, 4,
            0, 5,
            0, 6,
            0, 7,
            0, 8,
            0, 9,
            0, 10,
            0, 11,
            0, 12,
            0, 13,
            0, 14,
            1, 2,
            1, 3,
            1, 4,
            1, 5,
            1, 6,
            1, 7,
            1, 8,
            1, 9,
            1, 11,
            1, 14,
            2, 3,
            2, 4,
            2, 5,
            2, 6,
            2, 7,
            2, 8,
            2, 9,
            2, 10,
            2, 11,
            2, 12,
            2, 13,
            3, 4,
            3, 5,
            3, 6,
            3, 9,
            3, 11,
            3, 13,
            4, 6,
            4, 7,
            4, 8,
            4, 11,
            4, 12,
            4, 13,
            4, 14,
            5, 6,
            5, 7,
            5, 8,
            5, 11,
            5, 12,
            5, 13,
            5, 14,
            6, 7,
            6, 8,
            6, 9,
            6, 10,
            6, 11,
            6, 12,
            6, 13,
            6, 14,
            7, 9,
            7, 10,
            7, 11,
            7, 12,
            7, 13,
            8, 9,
            8, 10,
            8, 11,
            8, 13,
            8, 14,
            9, 10,
            9, 11,
            9, 12,
            9, 13,
            10, 11,
            10, 12,
            10, 13,
            11, 12,
            11, 13,
            11, 14,
            12, 14,
            13, 14
        };

        public static int Rand()
        {
            // The pair number times two gives the even index of the pair's first color.
            var pair = Random.Next(ColorPairs.Length / 2 - 1) * 2;
            // The pair fills the two color bytes. The third byte gets a random value bounded by
            // ColorsMax and the top byte one bounded by 6, so the shape and pattern are random
            // too.
            return ColorPairs[pair + 1] + (ColorPairs[pair] << 8) + (Random.Next(ColorsMax) << 16) + (Random.Next(6) << 24);
        }

        public static int MakeIcon(int shape, int pattern, int color1, int color2)
        {
            // For example, MakeIcon(1, 2, 3, 4) gives 0x01020304; each part must fit in one byte,
            // or it spills into the part above it.
            return shape << 24 | pattern << 16 | color1 << 8 | color2;
        }

        public static int Shape(int icon)
        {
            return (icon >> 24) & 0xFF;
        }

        public static int Pattern(int icon)
        {
            return (icon >> 16) & 0xff;
        }

        public static int Color1(int icon)
        {
            return (icon >> 8) & 0xff;
        }

        public static int Color2(int icon)
        {
            return icon & 0xff;
        }
        
        public static void SetImage(Image img, int icon, bool log = false)
        {
            SetImage(img, Shape(icon), Pattern(icon), Color1(icon), Color2(icon), log);
        }

        /// <summary>
        /// Red holds shape and pattern together, and green and blue hold the two colors. For
        /// example, shape 1 and pattern 2 give red (16 + 2 + 0.5) / 256 ≈ 0.072, and color 3 gives
        /// 3/15 + 1/30 ≈ 0.233.
        /// </summary>
        public static void SetImage(Image img, float shape, float pattern, float color1, float color2, bool log = false)
        {
            if (img != null)
            {
                img.color = new Color((shape * PatternsMax + pattern + 0.5f) / 256f, color1 / ColorsMax + 1f / 30f, color2 / ColorsMax + 1f / 30f, 1f);
            }
        }
    }
}
