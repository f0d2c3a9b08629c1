/*
 * Validates building placement. CorrectLocation flags non-integer corners and positions off the
 * map, given a border. CheckLocation adds an overlap test of the footprint's row masks against the
 * used-cell grid. It can treat listed objects as absent, for example so an object is not counted
 * against its own cells.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public static class CityUtils {
		/// <summary>
		/// Constant border between buildings in the City of any users.
		/// </summary>
		public const int HomeBaseBorder = 2;

		public static ChangeCityReply CheckLocation(
			BuildingConfig config, ulong[] usedMask, FRect rect, IEnumerable<ICityObject> ignored, bool withBorder
		) {
			return CheckLocation(config, usedMask, rect, ignored, withBorder ? HomeBaseBorder : 0);
		}

		/// <summary>
		/// Per-thread scratch buffer, allocated once with usedMask's length and reused across
		/// calls.
		/// </summary>
		[System.ThreadStatic]
		private static ulong[] _ignoredMask;

		public static ChangeCityReply CheckLocation(
			BuildingConfig config, ulong[] usedMask, FRect rect, IEnumerable<ICityObject> ignored, int border
		) {
			// Overlap is tested only when the location itself is valid.
			ChangeCityReply result = CorrectLocation(config, rect, border);
			if (result == ChangeCityReply.Success) {
				ObjectRect objectRect = rect.ObjectRect();
				if (ignored == null) {
					for (int y = objectRect.Y1; y != objectRect.Y2; y++) {
						if ((usedMask[y] & objectRect.Mask) != 0) {
							result |= ChangeCityReply.Overlap;
							break;
						}
					}
				} else {
					// For each row covered by an ignored object, ignoredMask holds usedMask with
					// that object's bits toggled by XOR. For example, row 0b1110 with ignored bits
					// 0b0110 becomes 0b1000. The local bits value marks which rows have such an
					// override.
					ulong[] ignoredMask = _ignoredMask ?? (_ignoredMask = new ulong[usedMask.Length]);
					ulong bits = 0;
					foreach (ICityObject obg in ignored) {
						ObjectRect r = obg.ObjectRect();
						for (int y = r.Y1; y != r.Y2; y++) {
							ulong ybit = 1ul << y;
							if ((bits & ybit) == 0) {
								ignoredMask[y] = (usedMask[y] ^ r.Mask);
								bits ^= ybit;
							} else {
								ignoredMask[y] ^= r.Mask;
							}
						}
					}

					// Rows with an override are checked against ignoredMask, the others against
					// usedMask, and the first hit sets Overlap.
					for (int y = objectRect.Y1; y != objectRect.Y2; y++) {
						ulong ybit = 1ul << y;
						if ((bits & ybit) != 0) {
							if ((ignoredMask[y] & objectRect.Mask) != 0) {
								result |= ChangeCityReply.Overlap;
								break;
							}
						} else {
							if ((usedMask[y] & objectRect.Mask) != 0) {
								result |= ChangeCityReply.Overlap;
								break;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Uses HomeBaseBorder as the border.
		/// </summary>
		public static ChangeCityReply CorrectLocation(BuildingConfig config, FRect rect) {
			return CorrectLocation(config, rect, HomeBaseBorder);
		}

		public static ChangeCityReply CorrectLocation(BuildingConfig config, FRect rect, int border) {
			ChangeCityReply result = ChangeCityReply.Success;
			if (!rect.X1.IsInt || !rect.Y1.IsInt) {
				result |= ChangeCityReply.InvalidPosition;
			}

			if (config.OutOfMap(rect, border)) {
				result |= ChangeCityReply.OutOfMap;
			}
			return result;
		}
	}
}
