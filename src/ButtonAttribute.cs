/// <summary>
/// Inspector hint on a bool field: the editor draws a button labelled Label that calls the method
/// named MethodName on the component. It has no effect at run time.
/// </summary>
public class ButtonAttribute : UnityEngine.PropertyAttribute
{
    public readonly string MethodName;
    public readonly string Label;

    public ButtonAttribute(string methodName, string label = null)
    {
        MethodName = methodName;
        Label = label ?? methodName;
    }
}
