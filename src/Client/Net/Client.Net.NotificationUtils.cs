namespace Client.Net {
	using Common.Objects;

	internal static class NotificationUtils {
		/// <summary>
		/// One int for the pair: the type in the high 16 bits, the id in the low 16, so type 4 with
		/// id 2 gives 0x40002 and each scheduled entry can be cancelled by the same number.
		/// </summary>
		public static int FullId(this INotification notification) {
			return notification.Type << 16 | notification.Id & 0xFFFF;
		}
	}
}
