namespace Client.Net {
	using System;
	using Common.Nexus;
	using Model.Messages;

	/// <summary>
	/// Turns stored messages into shown ones, decoding each body by the message type with the
	/// reader the game supplies. A body that fails to decode leaves Body null.
	/// </summary>
	public class MessageFactory {
		private readonly ILogger _log;
		private readonly Func<ILogger, int, ByteReader, IMessageBody> _readBody;

		public MessageFactory(LogMaker.Factory logFactory, Func<ILogger, int, ByteReader, IMessageBody> readBody) {
			_log = logFactory.GetClassLogger(typeof(MessageFactory));
			_readBody = readBody;
		}

		/// <summary>
		/// From the bytes StoredMessageIo wrote.
		/// </summary>
		public Message CreateMessage(byte[] data) {
			return CreateMessage(new ByteReader(data).ReadStoredMessage());
		}

		public Message CreateMessage(StoredMessage stored) {
			var message = new Message {
				Id = stored.Id,
				Time = stored.Time,
				Header = new MessageHeader {Type = stored.Type, From = stored.From, Text = stored.Text},
				Hash = stored.Hash
			};
			try {
				message.Body = _readBody(_log, stored.Type, new ByteReader(stored.Body ?? new byte[0]));
			} catch (Exception e) {
				_log.Error(e, "Bad body of message " + stored);
			}
			return message;
		}
	}
}
