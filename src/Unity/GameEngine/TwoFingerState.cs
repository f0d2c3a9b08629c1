namespace Unity.GameEngine
{
	/// <summary>
	/// The gesture two fingers settle on; Undefined until the movement tells them apart.
	/// </summary>
	public enum TwoFingerState
	{
		Undefined,
		Scale,
		Tilt,
		Rotate
	}
}
