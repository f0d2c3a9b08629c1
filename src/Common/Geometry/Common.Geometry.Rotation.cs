/*
 * Four rotations numbered 0 to 3; Default is another name for R0.
 */
namespace Common.Geometry {
	public enum Rotation {
		Default = R0,
		R0 = 0,
		R90,
		R180,
		R270
	}
}
