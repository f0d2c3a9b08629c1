/*
 * A PvE map view: cells indexed by point, reveal checks, status, position and destination, dynamic
 * cell content, and unit sinking.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public interface IPveMap
	{
		MapCell this[Vector point] { get; }
		PveStatus Status { get; }
		Vector Position { get; }
		Vector Destination { get; }

		bool Revealed(Vector point);
		void AddDynamic(Vector point, ICellContent content);
		void SinkUnits();
	}
}
