/*
 * Looks up descriptions by numeric id or by name; it is covariant in the description type.
 */
namespace BelriNex.Model.Config
{
	public interface IDescriptions<out TDescription>
	{
		TDescription this[int id] { get; }
		TDescription this[string name] { get; }
	}
}
