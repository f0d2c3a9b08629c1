namespace Client.Net {
	using System;
	using Common.Net;
	using Common.Nexus;

	/// <summary>
	/// Measures the lag of a logged-in session: a ping goes out Interval after the last pong (or
	/// the login), carrying its send time, and the server echoes it on the pong channel. Command
	/// round trips reported through External count as samples too.
	/// </summary>
	public class PingService {
		private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

		private readonly ILogger _log;
		private readonly MediatorBase _mediator;
		private readonly int _pingCode;
		private PingState _state;
		private DateTime _sent;
		/// <summary>
		/// Changes whenever pinging starts or stops, so a timer of an earlier session does nothing.
		/// </summary>
		private int _round;

		public PingService(MediatorBase mediator, AuthService auth, int ping, int pong) {
			_log = mediator.LogFactory.GetClassLogger(typeof(PingService));
			_mediator = mediator;
			_pingCode = ping;
			mediator.Session.ListenPacket(pong, Pong);
			auth.Authed += Authed;
			auth.Closed += Stop;
		}

		/// <summary>
		/// The last measured round trip.
		/// </summary>
		public TimeSpan Lag { get; private set; }

		/// <summary>
		/// True when the last round trip, or the wait for the pong now due, is longer than value.
		/// </summary>
		public bool IsLagAbove(TimeSpan value) {
			if (_state == PingState.Sent && DateTime.UtcNow - _sent > value)
				return true;
			return Lag > value;
		}

		/// <summary>
		/// Takes the round trip of a command sent at sentUtc as a lag sample.
		/// </summary>
		public void External(DateTime sentUtc) {
			Lag = DateTime.UtcNow - sentUtc;
		}

		private void Authed(AuthResult result) {
			if (result != AuthResult.Success)
				return;
			_round++;
			Lag = TimeSpan.Zero;
			Schedule();
		}

		private void Stop() {
			_round++;
			_state = PingState.Idle;
		}

		private void Schedule() {
			_state = PingState.Delay;
			int round = _round;
			_mediator.Enqueue(() => {
				if (round == _round)
					Send();
			}, Interval);
		}

		private void Send() {
			if (!_mediator.Session.Active) {
				_state = PingState.Idle;
				return;
			}
			_sent = DateTime.UtcNow;
			_state = PingState.Sent;
			var writer = ThisThread.Writer();
			writer.WriteDateTime(_sent);
			_mediator.Session.Invoke(_pingCode, ObjectId.None, writer);
		}

		private void Pong(ByteReader data) {
			var sent = data.ReadDateTime();
			// A pong for an earlier ping is ignored.
			if (_state != PingState.Sent || sent != _sent)
				return;
			Lag = DateTime.UtcNow - sent;
			_log.Debug("Lag {0}", Lag);
			Schedule();
		}
	}
}
