/*
 * Flags enum of neighbour directions with one bit per side, so several sides combine into one
 * value by bitwise OR.
 */
using System;

namespace BelriNex.Model.User
{
    [Flags]
    public enum NeighbourSide
    {
        /// <summary>
        /// No side; Null is the same empty value under the name the neighbour scan uses.
        /// </summary>
        None = 0,
        Null = None,

        /// <summary>
        /// Bits 0 to 7 cover four straight and four diagonal sides; for example Left | Up gives 1 +
        /// 4 = 5.
        /// </summary>
        Left = 1 << 0, //1
        Right = 1 << 1, //2
        Up = 1 << 2, //4
        Down = 1 << 3, //8
        LeftUp = 1 << 4, //16
        LeftDown = 1 << 5, //32
        RightUp = 1 << 6, //64
        RightDown = 1 << 7, //128

        /// <summary>
        /// Bits 8 to 23 form a second group of names ending in 1, including two-step offsets such
        /// as LeftLeftUp1; the highest bit used is 23, so all combinations fit in an int.
        /// </summary>
        Left1 = 1 << 8, //256
        Right1 = 1 << 9, //512
        Up1 = 1 << 10, //1024
        Down1 = 1 << 11, //2048
        LeftUp1 = 1 << 12, //4096
        LeftLeftUp1 = 1 << 13, //8192
        LeftUpUp1 = 1 << 14, //16384
        LeftDown1 = 1 << 15, //32768
        LeftLeftDown1 = 1 << 16, //65536
        LeftDownDown1 = 1 << 17, //131072
        RightUp1 = 1 << 18, //262144
        RightRightUp1 = 1 << 19, //524288
        RightUpUp1 = 1 << 20, //1048576
        RightDown1 = 1 << 21, //2097152
        RightRightDown1 = 1 << 22, //4194304
        RightDownDown1 = 1 << 23, //8388608
    }
}
