// Stand-in for Unity's UnityEngine.EventSystems event data (BaseEventData, PointerEventData, RaycastResult).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }
    }

    /// <summary>One object hit by a UI ray cast.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
