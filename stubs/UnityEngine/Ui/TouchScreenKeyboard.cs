// Stand-in for Unity's TouchScreenKeyboard: there is no on-screen keyboard; its setting is held.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
    }
}
