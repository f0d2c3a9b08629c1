namespace Unity.GameEngine
{
	/// <summary>
	/// One camera gesture. Update runs for each touch batch; Release when the gesture is replaced.
	/// </summary>
	public interface ICameraMoverState
	{
		void Update();
		void Release();
	}
}
