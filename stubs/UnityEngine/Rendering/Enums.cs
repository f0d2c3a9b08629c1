// Stand-in for Unity's UnityEngine.Rendering enums used by the lighting settings.
namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3
    }

    public enum DefaultReflectionMode
    {
        Skybox = 0,
        Custom = 1
    }
}
