/*
 * Enum naming two shooters, Main as the zero default and Super.
 */
namespace BelriNex.Model.Battle
{
    public enum Shooter
    {
        Main,
        Super,
    }
}
