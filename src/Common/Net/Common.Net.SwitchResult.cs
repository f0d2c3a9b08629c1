/*
 * Outcomes of switching to another id; Success is zero.
 */
namespace Common.Net {
	public enum SwitchResult {
		Success,
		NotAvailable,
		TooFrequently,
		UnknownCode
	}
}
