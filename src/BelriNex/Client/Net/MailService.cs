/*
 * Keeps the user's mail in three local lists: attacks for message type 35, defences for type 36
 * and generic for all other types. The lists are filled from mail packets on channel 2.
 * PrepareEnter reloads the lists and puts the id and hash of every stored message into the enter
 * data. Remove deletes a message locally and then asks the server to delete it.
 */
namespace BelriNex.Client.Net {
	using System;
	using System.Collections.Generic;
	using global::Client.Net;
	using Common.Net;
	using global::Common.Nexus;
	using global::Model.Messages;
	using PrepareEnterData = BelriNex.Common.Net.EnterData;
	using MailEntry = BelriNex.Common.Net.MailEntry;

	public class MailService: BaseService {
		public readonly Messages Generic;
		public readonly Messages Attacks;
		public readonly Messages Defences;


		internal MailService(Mediator mediator)
			: base(mediator)
		{
			_log = LogMaker.GetClassLogger(LogFactory, typeof(MailService));
			Generic = mediator.CreateMessages(2);
			Attacks = mediator.CreateMessages(5);
			Defences = mediator.CreateMessages(6);
			ListenPackets();
		}


		public void Remove(long id) {
			DoRemove(id);
			UserProxy.RemoveMail(id);
		}

		#region Private members

		private readonly ILogger _log;

		private void FillEntries(List<MailEntry> entries, Messages messages) {
			foreach (var m in messages) {
				entries.Add(new MailEntry(m.Id, m.Hash));
			}
		}


		internal void PrepareEnter(ref PrepareEnterData data) {
			Load();
			var mail = new List<MailEntry>();
			FillEntries(mail, Generic);
			FillEntries(mail, Attacks);
			FillEntries(mail, Defences);
			data.Mail = mail.ToArray();
		}


		private void Load() {
			Generic.Load();
			Attacks.Load();
			Defences.Load();
		}


		private void HandleMail(ByteReader reader) {
			_log.Debug("HandleMail({0})", reader);
			// A packet starts with a list of removed message ids ended by a zero id, then holds
			// stored messages up to the end of the data.
			while (true) {
				var id = reader.Read7BitEncodedLong();
				if (id == 0) {
					break;
				}
				DoRemove(id);
			}
			while (reader.Left > 0) {
				var start = reader.Position;
				var msg = StoredMessageIo.ReadStoredMessage(reader);
				// The view spans exactly the bytes of this one message, so a list can keep the
				// message's raw form next to the parsed one.
				var view = new ByteView(reader.Data, start, reader.Position - start);
				switch (msg.Type) {
					case 35:
						Attacks.Add(msg, view);
						break;
					case 36:
						Defences.Add(msg, view);
						break;
					default:
						Generic.Add(msg, view);
						break;
				}
			}
		}


		/// <summary>
		/// The lists are tried in order, stopping at the first one that held the id; an unknown id
		/// changes nothing.
		/// </summary>
		private void DoRemove(long id) {
			if (!Generic.Remove(id)) {
				if (!Attacks.Remove(id)) {
					Defences.Remove(id);
				}
			}
		}


		private void ListenPackets() {
			Session.ListenPacket(2, HandleMail);
		}

		#endregion
	}
}
