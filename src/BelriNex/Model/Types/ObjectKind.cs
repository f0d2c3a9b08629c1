/*
 * Kinds of server object, numbered from 1: user, clan, battle, chat, league, top.
 */
namespace BelriNex.Model.Types
{
	public enum ObjectKind
	{
		User = 1,
		Clan,
		Battle,
		Chat,
		League,
		Top,
	}
}
