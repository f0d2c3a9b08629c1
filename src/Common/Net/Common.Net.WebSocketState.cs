/*
 * Three connection states, Idle, Handshake and Active, with Idle as the zero default.
 */
namespace Common.Net {
	public enum WebSocketState {
		Idle,
		Handshake,
		Active
	}
}
