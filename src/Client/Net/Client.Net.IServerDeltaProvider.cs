/*
 * Exposes a single read-only TimeSpan named ServerDelta.
 */
namespace Client.Net {
	using System;
	
	public interface IServerDeltaProvider {
		TimeSpan ServerDelta {
			get;
		}
	}
}
