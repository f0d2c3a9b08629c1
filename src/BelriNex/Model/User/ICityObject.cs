using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	/// <summary>
	/// Describes object in City.
	/// </summary>
	[Dto]
	public interface ICityObject {
		/// <summary>
		/// Global identificator between all users.
		/// </summary>
		Identifier Id { get; }

		/// <summary>
		/// Local identificator between buildings. There is not conception of index in other objects.
		/// </summary>
		int Index { get; }

		/// <summary>
		/// Position is the center; rectangles are built from center and size.
		/// </summary>
		FVector Position { get; set; }
		Rotation Rotation { get; set; }
		FSize Size { get; }
	}
}
