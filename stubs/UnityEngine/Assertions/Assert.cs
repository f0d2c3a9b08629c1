// Stand-in for Unity's UnityEngine.Assertions namespace; the project only imports it, no member is called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
