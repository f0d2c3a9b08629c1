/*
 * Holds one unit's state while it is at home: its description, level, producing building, assigned
 * camp and target spot. Parking values are read from the graphics config for its name and level.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class UnitAtHome : global::Unity.Utils.IComponent
	{
		/// <summary>
		/// Shared counter that gives each new instance the next index, starting at 0.
		/// </summary>
		private static int _lastId;

		public UnitAtHome(UnitDescription desc, int level, ProducerBuilding producer) {
			Description = desc;
			Level = level;
			Index = _lastId++;
			Producer = producer;

			var unitConfig = ConfigGraphics.GetUnitConfig(Description.Name, level);
			ParkingRadius = unitConfig.ParkingRadius;
			ParkingType = unitConfig.ParkingType;
			ParkingHeight = unitConfig.CampParkingY;
		}

		public UnitDescription Description { get; private set; }
		public int Level { get; private set; }
		public int Index { get; private set; }
		public CampBuilding Camp { get; set; }
		public Vector3 CampLocalPosition { get; set; } // target camp position in camp local space
		public bool AtCamp { get; set; }
		public ProducerBuilding Producer { get; private set; }

		public ConfigGraphics.UnitParkingType ParkingType { get; set; }
		public float ParkingRadius { get; private set; }
		public float ParkingHeight { get; private set; }

		public override string ToString() {
			// Prints the description id, not the per-instance index.
			return string.Format("[UnitAtHome id={0}]", Description.Id);
		}
	}
}
