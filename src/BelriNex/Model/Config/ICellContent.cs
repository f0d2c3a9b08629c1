/*
 * Map cell content that passes itself to an ICellContentVisitor through Accept.
 */
namespace BelriNex.Model.Config
{
	public interface ICellContent
	{
		void Accept(ICellContentVisitor visitor);
	}
}
