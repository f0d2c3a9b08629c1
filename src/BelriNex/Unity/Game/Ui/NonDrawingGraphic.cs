using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// An invisible graphic: it only catches touches on its rect, so a layer can take clicks
    /// without drawing anything.
    /// </summary>
    public class NonDrawingGraphic : Graphic
    {
    }
}
