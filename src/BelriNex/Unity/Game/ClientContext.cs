/*
 * Connects the networking client to the Unity app: delayed work is queued on the UI engine, and
 * notifications become local device notifications through UTNotifications, keyed by id.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;
using JetBrains.Annotations;
using Unity.Net;
using Unity.GameEngine;

namespace BelriNex.Unity.Game
{
	sealed class ClientContext : ClientContextBase, global::Client.Net.IClientContextBase, BelriNex.Client.Net.IClientContext
	{
		private readonly UiEngine _uiEngine;

		public ClientContext (UiEngine uiEngine, LogMaker.Factory logFactory, IEnumerable<string> endpoints, bool isEditor, bool isDebug, String rootKey, int port, bool https)
			: base(logFactory, endpoints, port, https)
		{
			_uiEngine = uiEngine;
			IsEditor = isEditor;
			IsDebug = isDebug;
			RootKey = rootKey;
			// The inherited Update is driven by the UI engine's per-frame event.
			_uiEngine.OnUpdate += Update;

			// Local is always true here, so the notification manager is set up and any shown
			// notifications are hidden when the context is built.
			if (Local) {
				UTNotifications.Manager.Instance.Initialize(false, 0, false);
				HideNotifications();
			}
		}

		public bool IsEditor { get; private set; }
        public bool IsDebug { get; private set; }
		public string RootKey { get; private set; }
	
        public override void Enqueue(Action action, TimeSpan delay)
		{
			_uiEngine.Enqueue(action, delay);
		}

		public override string Render(INotification notification)
		{
			return NotificationUtils.Text(notification);
		}
	
		public override bool Local
		{
			get { return true; }
		}

		/// <summary>
		/// The server time is converted to client time and then local time before scheduling; the
		/// id is the handle Remove later cancels, and the returned string is always empty.
		/// </summary>
		public override string Add(int id, DateTime when, string text)
		{			

			UTNotifications.Manager.Instance.ScheduleNotification(Share.Client.ServerToClientTime(when).ToLocalTime(), "Sky Clash", text, id, null, "skyclash_notification");
            
			return string.Empty;
		}

		public override void Remove(int id)
		{
			UTNotifications.Manager.Instance.CancelNotification(id);
		}

		public void HideNotifications()
		{
			if (Local) {
				UTNotifications.Manager.Instance.HideAllNotifications();
			}
		}
	}
}
