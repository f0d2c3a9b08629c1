/*
 * Single shake call, where pause is zero when it is omitted.
 */
namespace BelriNex.Unity.Game.Components
{
    public interface IShakeBounce
    {
        void ShakeBounce(float pause = 0);
    }
}
