namespace Unity.Utils.Animations
{
	/// <summary>
	/// A spinning part, switched on and off like the behaviour it is.
	/// </summary>
	public interface IRotateBehaviour
	{
		bool enabled { get; set; }
	}

	/// <summary>
	/// A spinning part that can spin faster while its building works.
	/// </summary>
	public interface IExtraSpeedRotateBehaviour : IRotateBehaviour
	{
		bool ExtraSpeed { get; set; }
	}
}
