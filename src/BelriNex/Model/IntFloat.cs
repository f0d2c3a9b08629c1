namespace BelriNex.Model
{
    // Represents a fixed point. Value can be converted to a float (the most precise way), to an int,
    // or to an int with rounding.
    public struct IntFloat
    {
        /// <summary>
        /// 8 fractional bits, so 1.0 is 256. Example: FromFloat(1.5) is 384.
        /// </summary>
        public const int Shift = 8;
        public const int Mul = 1 << Shift;
        public const int HalfMul = 1 << (Shift - 1);
        public const float InvMul = 1f / Mul;

        /// <summary>
        /// The cast truncates toward zero.
        /// </summary>
        public static int FromFloat(float v) { return (int)(v * Mul); }
        public static int FromInt(int v) { return v * Mul; }
        /// <summary>
        /// Example: FromRel(1, 3) is 85. m * 256 overflows int once m exceeds about 8.3 million.
        /// </summary>
        public static int FromRel(int m, int d) { return (m * Mul) / d; }

        public static float ToFloat(int value) { return value * InvMul; }
        public static int ToInt(int value) { return value / Mul; }
        /// <summary>
        /// Rounds half up for non-negative values: 384 becomes 512. For negative values the
        /// remainder is negative, so they truncate toward zero: -384 becomes -256.
        /// </summary>
        public static int Round(int value)
        {
            var rem = value % Mul;
            return rem >= HalfMul ? value - rem + Mul : value - rem;
        }
        /// <summary>
        /// The result is still fixed-point, a multiple of Mul. CeilDiv works on plain ints, for
        /// example 7 and 2 give 4.
        /// </summary>
        public static int Ceil(int value) { return ((value + Mul - 1) / Mul) * Mul; }
        public static int CeilDiv(int n, int d) { return (n + d - 1) / d; }
    }
}
