/*
 * Lists the three ping states: Idle, Delay and Sent, with Idle as zero.
 */
namespace Client.Net {
	internal enum PingState {
		Idle,
		Delay,
		Sent
	}
}
