namespace Common.Nexus {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Actions handed in from any thread and run by Process on the owning thread: each once its
	/// delay has passed, earlier due times first and equal ones in the order added. An action
	/// that throws is logged and the rest still run.
	/// </summary>
	public class ActionQueue {
		private readonly ILogger _log;
		private readonly bool _debug;
		private readonly List<Entry> _entries = new List<Entry>();
		private readonly List<Entry> _due = new List<Entry>();
		private long _serial;

		private struct Entry {
			public DateTime Due;
			public long Serial;
			public Action Action;
		}

		/// <summary>
		/// With debug on, each action is logged at Debug level as it runs.
		/// </summary>
		public ActionQueue(LogMaker.Factory logFactory, bool debug) {
			_log = LogMaker.GetClassLogger(logFactory, typeof(ActionQueue));
			_debug = debug;
		}

		public void Add(Action action) {
			Add(action, TimeSpan.Zero);
		}

		public void Add(Action action, TimeSpan delay) {
			lock (_entries)
				_entries.Add(new Entry {Due = DateTime.UtcNow + delay, Serial = _serial++, Action = action});
		}

		/// <summary>
		/// Runs the actions due now. Actions added while they run wait for the next call.
		/// </summary>
		public void Process() {
			var now = DateTime.UtcNow;
			lock (_entries) {
				for (var i = 0; i < _entries.Count; i++) {
					if (_entries[i].Due <= now)
						_due.Add(_entries[i]);
				}
				if (_due.Count == 0)
					return;
				_entries.RemoveAll(e => e.Due <= now);
			}
			_due.Sort((a, b) => a.Due != b.Due ? a.Due.CompareTo(b.Due) : a.Serial.CompareTo(b.Serial));
			foreach (var entry in _due) {
				try {
					if (_debug)
						_log.Debug("run {0}", entry.Action.Method.Name);
					entry.Action();
				} catch (Exception exc) {
					_log.Error(exc, "queued action failed");
				}
			}
			_due.Clear();
		}
	}
}
