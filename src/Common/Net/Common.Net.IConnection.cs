/*
 * A data sender that raises Data for received bytes and Closed when closed, and exposes both
 * endpoints with calls to start and stop receiving.
 */
namespace Common.Net {
	using System;
	using System.Net;
	using Common.Nexus;

	public interface IConnection : IDataSender {
		event Action<ByteReader> Data;
		event Action Closed;
		
		IPEndPoint RemoteEndPoint {
			get;
		}

		IPEndPoint LocalEndPoint {
			get;
		}

		void Start();
		void StopReceiving();
	}
}
