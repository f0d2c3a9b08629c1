/*
 * Message codes for each traffic direction; a subsystem keeps one value in both directions, e.g.
 * City is 0x10 in each, while the low codes differ per direction.
 */
namespace BelriNex.Common.Net
{
	public enum C2SCode
	{
		Ping = 1,
		User = 2,
		Authentication = 3,
		City = 0x10,
		Clan = 0x11,
		Battle = 0x12,
		Chat = 0x13,
		Informer = 0x14,
		Editor = 0x15,
		League = 0x16,
		Pve = 0x17,
	}

	public enum S2CCode
	{
		User = 1,
		Mail = 2,
		Authentication = 3,
		Message = 5,
		Pong = 6,
		Bug = 7,
		City = 0x10,
		Clan = 0x11,
		Battle = 0x12,
		Chat = 0x13,
		Informer = 0x14,
		League = 0x16,
		Pve = 0x17,
	}

	public enum FailureReason
	{
		Attacking,
		Defending,
	}
}
