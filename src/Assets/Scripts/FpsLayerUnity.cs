/*
 * Exposes FpsLayer under this namespace without adding any members.
 */
namespace Assets.Scripts
{
    using Unity.GameEngine;

    public class FpsLayerUnity : FpsLayer
    {
    }
}
