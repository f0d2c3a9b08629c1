/*
 * Enum choosing None or one of two bot strengths; None is zero and so the default.
 */
namespace BelriNex.Model.Battle
{
    public enum FakeSetting
    {
        None,
        StrongBot,
        WeakBot,
    }
}
