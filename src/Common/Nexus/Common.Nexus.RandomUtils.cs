namespace Common.Nexus {
	/// <summary>
	/// Draws from an IRandom, or from the shared Random when it is null.
	/// </summary>
	public static class RandomUtils {
		public static int Next(IRandom random, int max) {
			return random != null ? random.Next(max) : Random.Next(max);
		}

		public static int Next(IRandom random, int min, int max) {
			return random != null ? random.Next(min, max) : Random.Next(min, max);
		}
	}
}
