using UnityEngine.UI;

namespace BelriNex.Unity.Game.Audio
{
    /// <summary>
    /// A button's click sound: played by the button itself unless set to manual.
    /// </summary>
    public interface IAudioButton
    {
        void Play(Selectable but, bool enabled);
        void Manual(bool manual);
    }
}
