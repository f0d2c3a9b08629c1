using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Catches errors and exceptions from the engine log and sends each as a "bug_report" statistic
    /// event, at most maxReports per session. Reports caught before CompleteInit wait until the
    /// statistics client exists.
    /// </summary>
    public class Bugreport
    {
        private readonly Main _main;
        private readonly int _maxReports;
        private readonly List<Dictionary<string, string>> _pending = new List<Dictionary<string, string>>();
        private int _caught;
        private bool _initialized;
        private bool _sending;

        public Bugreport(Main main, int maxReports)
        {
            _main = main;
            _maxReports = maxReports;
            LogMessageReceive = true;
            Application.logMessageReceived += OnLogMessage;
        }

        /// <summary> While false, log messages are ignored. </summary>
        public bool LogMessageReceive { get; set; }

        /// <summary>
        /// Called once Share is set up: sends the reports caught so far.
        /// </summary>
        public void CompleteInit()
        {
            _initialized = true;
            foreach (var report in _pending)
                Send(report);
            _pending.Clear();
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            if (!LogMessageReceive || _sending)
                return;
            if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert)
                return;
            if (_caught >= _maxReports)
                return;
            _caught++;

            var report = new Dictionary<string, string>();
            report["type"] = type.ToString();
            report["message"] = condition;
            report["stack"] = stackTrace ?? string.Empty;
            report["mode"] = _main.GameMode.ToString();
            if (_initialized)
                Send(report);
            else
                _pending.Add(report);
        }

        private void Send(Dictionary<string, string> report)
        {
            if (Share.Statistic == null)
                return;
            // Whatever the sending logs must not come back as another report.
            _sending = true;
            try
            {
                report["version"] = Share.AppVersion ?? string.Empty;
                report["user"] = Share.GetUserName() ?? string.Empty;
                Share.Statistic.SendEvent("bug_report", report);
            }
            finally
            {
                _sending = false;
            }
        }
    }
}
