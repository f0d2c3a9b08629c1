/*
 * Area3 is 6 and MouseRightButton is 7, just after HandRotation's implicit 5.
 */
namespace BelriNex.Unity.Game
{
    public enum TutorialSprite
    {
        Area1,
        Area2,
        Arrow,
        Hand,
        Hand3Fingers,
        HandRotation,
        MouseRightButton = 7,
        Area3 = 6
    }
}
