/*
 * Quest event kinds: Taken is zero and Complete is one.
 */
namespace BelriNex.Model.User
{
	public enum QuestEventType
	{
		Taken = 0,
		Complete,
	}
}
