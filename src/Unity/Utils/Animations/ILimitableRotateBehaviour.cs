/*
 * Rotate behaviour that can also rotate to a given float angle.
 */
namespace Unity.Utils.Animations
{
    public interface ILimitableRotateBehaviour : IRotateBehaviour
    {
        void RotateToAngle(float angle);
    }
}
