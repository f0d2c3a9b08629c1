/*
 * Scroll item resized to an explicit float width and height.
 */
namespace BelriNex.Unity.Game.Ui.Scroll
{
    public interface IResizableScrollItem
    {
        void ResetSize(float width, float height);
    }
}
