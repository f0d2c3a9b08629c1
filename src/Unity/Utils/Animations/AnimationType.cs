/*
 * Two animation types, where Tutorial is zero and Entered is one.
 */
namespace Unity.Utils.Animations
{
    public enum AnimationType
    {
        Tutorial,
        Entered,
    }
}
