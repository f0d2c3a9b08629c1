/*
 * Client context contract that adds editor, debug and root-key flags to the shared base, plus
 * ordinals for message and storage lists.
 */
using Client.Net;
using BelriNex.Common.Net;

namespace BelriNex.Client.Net
{
	public interface IClientContext
		: IClientContextBase
	{
		bool IsEditor { get; }
		bool IsDebug { get; }
		string RootKey { get; }
	}

	public enum MessageList
	{
		Mail = 0,
		Attack,
		Defence,
		Chat,
		ClanChat,
	}

	public enum StorageList
	{
		None = 0,
		City,
		Mail,
		ClanChat,
		Config,
		Attacks,
		Defences,
		Notifications
	}
}
