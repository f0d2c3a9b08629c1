/*
 * Flag bits combine, for example Mortar | Tesla is 1 + 16 = 17.
 */
namespace BelriNex.Model.Types
{
    using System;

    [Flags]
    public enum HasDefenceFlags
    {
        Mortar = 1,
        Air = 2,
        SunGun = 4,
        Wind = 8,
        Tesla = 16,
    }
}
