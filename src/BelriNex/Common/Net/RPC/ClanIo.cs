namespace BelriNex.Common.Net.RPC
{
/// <summary>
/// Sealed and has no members, so it offers nothing to call, construct usefully or derive from.
/// </summary>
public sealed class ClanIo {
}

} // namespace BelriNex.Common.Net.RPC
