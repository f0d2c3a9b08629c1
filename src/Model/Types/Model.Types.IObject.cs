namespace Model.Types
{
	/// <summary>
	/// Marks a full object (user, clan, battle) as the informer delivers it.
	/// </summary>
	public interface IObject
	{
	}
}
