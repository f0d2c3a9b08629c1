// Stand-in for Unity's AndroidJNIHelper: there is no Java side; its debug switch is held.
namespace UnityEngine
{
    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }
}
