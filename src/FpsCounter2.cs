/// <summary>
/// Each Update writes FpsCounter.Tick output into a UI Text, which is taken from the same
/// GameObject when unassigned; nothing is written while it is null.
/// </summary>
public class FpsCounter2 : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Text FpsText;
    private readonly Unity.GameEngine.FpsCounter _fpsCounter = new Unity.GameEngine.FpsCounter();

    public void Start()
    {
        if (FpsText == null)
        {
            FpsText = GetComponent<UnityEngine.UI.Text>();
        }
    }

    public void Update()
    {
        if (FpsText != null)
        {
            FpsText.text = _fpsCounter.Tick();
        }
    }
}
