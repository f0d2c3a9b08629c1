/*
 * Interface that runs pre-render effects for a given int count.
 */
namespace BelriNex.Unity.Game.Components.Battle
{
    public interface IBattlePrerender
    {
        void DoPreRenderEffects(int count);
    }
}
