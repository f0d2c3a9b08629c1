namespace Unity.GameEngine
{
	/// <summary>
	/// Which UiCanvas parent a layer goes under, from the back to the front.
	/// </summary>
	public enum LayerUiMode
	{
		Background,
		Base,
		Popup,
		Topmost
	}
}
