/*
 * Declares one callback, Disconnect, with no arguments and no result.
 */
namespace BelriNex.Common.Net
{
	public interface IPveEvents
	{
        void Disconnect();
    }
}
