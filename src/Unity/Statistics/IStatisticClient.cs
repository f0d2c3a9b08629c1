using System.Collections.Generic;

namespace Unity.Statistics
{
	/// <summary>
	/// Analytics: named events with text parameters.
	/// </summary>
	public interface IStatisticClient
	{
		string TrackingId { get; set; }

		void SessionStart(string appVersion, string deviceId, string language);
		void SessionEnd();

		/// <summary>
		/// The player the following events belong to.
		/// </summary>
		void SetUserId(string userId);

		/// <summary>
		/// With once, an event already sent from this device is not sent again.
		/// </summary>
		void SendEvent(string name, bool once);
		void SendEvent(string name, Dictionary<string, string> parameters = null, bool once = false);
		void SendEvent(string name, string parameter, string value, bool once);

		/// <summary>
		/// An event sent every time, optionally with the device id and the session's age added.
		/// </summary>
		void SendRepeatingEvent(string name, Dictionary<string, string> parameters = null, bool withDevice = false, bool withSessionTime = false);
	}
}
