/*
 * Gives every network service one shared Mediator and reaches the other services, serializers,
 * session, storage, user and context through it. Each property reads the Mediator member on every
 * access and does not cache it, so derived services always see what the Mediator holds at that
 * moment and share its state.
 */
using System.Collections.Generic;
using Client;
using Client.Net;
using Common.Nexus;
using LocalStorage;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Client.Net
{
	public class BaseService
	{
		#region Constructor

			internal BaseService(Mediator mediator)
			{
				Mediator = mediator;
			}

		#endregion

		#region Properties

			/// <summary>
			/// The only state kept here. It is set once in the constructor and never null-checked,
			/// so with a null mediator every property below throws when read.
			/// </summary>
			internal readonly Mediator Mediator;

			internal MessageFactory MessageFactory { get { return Mediator.MessageFactory; } }

			internal UserSerialization UserSerialization { get { return Mediator.UserSerialization; } }

			internal ClanSerialization ClanSerialization { get { return Mediator.ClanSerialization; } }

			internal BattleSerialization BattleSerialization { get { return Mediator.BattleSerialization; } }
			
			internal AuthService Auth { get { return Mediator.Auth; } }

			internal ConfigService Config { get { return Mediator.Config; } }

			internal InfoService Info { get { return Mediator.Info; } }

			internal CityService City { get { return Mediator.City; } }

			internal ClanService Clan { get { return Mediator.Clan; } }

			internal MailService Mail { get { return Mediator.Mail; } }

			internal BattleService Battle { get { return Mediator.Battle; } }

			internal ChatService Chat { get { return Mediator.Chat; } }

			internal LeagueService League { get { return Mediator.League; } }

			internal INotificationService Notification { get { return Mediator.Notification; } }

			internal Session Session { get { return Mediator.Session; } }

			internal LogMaker.Factory LogFactory { get { return Mediator.LogFactory; } }

			internal IStorage Storage { get { return Mediator.Storage; } }

			internal IUser UserProxy { get { return Mediator.UserProxy; } }

			internal User User { get { return Mediator.User; } }

			internal IClientContext Context { get { return Mediator.Context; } }
		#endregion

		/// <summary>
		/// Log of battle commands held by the Mediator. BattleService hands it to both the battle
		/// logger and the event logger, so outgoing and incoming battle traffic land in one
		/// collection.
		/// </summary>
		protected ICollection<string> CommandsLog { get { return Mediator.CommandsLog; } }

		protected void StoreCity()
		{
			Mediator.StoreCity();
		}
	}
}
