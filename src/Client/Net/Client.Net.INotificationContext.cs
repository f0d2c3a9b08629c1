/*
 * Adds, removes and renders notifications; Add takes an int id, a time and text, and returns a
 * string.
 */
namespace Client.Net {
	using System;
	using Common.Objects;

	public interface INotificationContext {
		bool Local {
			get;
		}
		
		string Add(int id, DateTime when, string text);
		void Remove(int id);
		string Render(INotification notification);
	}
}
