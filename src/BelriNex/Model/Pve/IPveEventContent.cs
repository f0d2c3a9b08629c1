/*
 * A PvE event payload that passes itself to an IPveEventContentVisitor.
 */
namespace BelriNex.Model.Pve
{
	public interface IPveEventContent
	{
		void Accept(IPveEventContentVisitor visitor);
	}
}
