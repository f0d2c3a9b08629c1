/*
 * A notification's type, id and time, all read-only.
 */
namespace Common.Objects {
	using System;

	public interface INotification {
		int Type {
			get;
		}
		int Id {
			get;
		}
		DateTime Time {
			get;
		}
	}
}
