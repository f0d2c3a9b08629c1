namespace BelriNex.Unity.Game.Components.Battle
{
    /// <summary>
    /// A part of a pooled effect that returns something to its pool by itself; Destroy cancels
    /// that before the effect goes back.
    /// </summary>
    public interface IEffectWithAutoReturn
    {
        void Destroy();
    }
}
