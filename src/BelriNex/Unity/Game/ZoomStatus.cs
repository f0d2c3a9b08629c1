namespace BelriNex.Unity.Game
{
	/// <summary>
	/// Internal zoom status: Ok is zero, Far is one and Close is two.
	/// </summary>
	enum ZoomStatus
	{
		Ok = 0,
		Far = 1,
		Close = 2
	}
}
