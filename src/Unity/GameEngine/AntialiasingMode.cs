/*
 * Two antialiasing targets, where Ui is zero and World is one.
 */
namespace Unity.GameEngine
{
    public enum AntialiasingMode
    {
        Ui,
        World,
    }
}
