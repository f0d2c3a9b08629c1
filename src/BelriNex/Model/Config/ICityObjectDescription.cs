/*
 * Description of a placeable object: its Width, its Height and its numeric DescriptionId.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public interface ICityObjectDescription
	{
		FInt Width { get; }
		FInt Height { get; }
		int DescriptionId { get; }
	}
}
