namespace Unity.Utils.Animations
{
	/// <summary>
	/// An effect that fades out instead of vanishing; Done once the fade has finished.
	/// </summary>
	public interface ISmothHideAnimation
	{
		bool Done { get; }
		void Hide();
	}
}
