/*
 * Declares what client code needs from its host: a device id, a data folder, queueing an action
 * after a delay, connecting with a callback, and creating log factories, storage and notification
 * contexts.
 */
namespace Client.Net {
	using System;
	using Common.Net;
	using Common.Nexus;
	using LocalStorage;
	
	public interface IClientContextBase {
		bool RequiresEnqueue {
			get;
		}
		
		string DeviceId {
			get;
		}
		
		string DataFolder {
			get;
		}
		
		void Enqueue(Action action, TimeSpan delay);
		void Connect(Action<IConnection, string> callback);
		LogMaker.Factory CreateLogFactory();
		IStorage CreateStorage();
		
		INotificationContext CreateNotificationContext();
	}
}
