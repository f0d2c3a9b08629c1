/*
 * Two-value graphics setting enum, where Sd is zero and so the default.
 */
namespace BelriNex.Unity.Game
{
    public enum ClientGraphicsSettings
    {
        Sd,
        Hd,
    }
}
