// The stand-in game server: ICity calls (CityProxy) answered with the ICityEvents CityEventsHandler reads.
using System;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Every numbered command is answered with Processed(its number), in arrival order; the client
    /// has already applied it to its own city, which stays the authority. Rename and ChangeCountry
    /// also update what others see of the user. ServerCity describes the city the server keeps.
    /// </summary>
    internal sealed class CityChannel
    {
        private const int ProcessedEvent = 1, ServerCityEvent = 2;
        private const int Rename = 11, ChangeCountry = 12, ServerCity = 33;

        private readonly Server _server;

        public CityChannel(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// SpawnGraves#24 to DisarmTraps#29, ServerCity#33 and AddResource#34 carry no command
        /// number; every other method's first argument is one.
        /// </summary>
        private static bool Numbered(int method)
        {
            return method >= 1 && method <= 35 && (method < 24 || method > 29) && method != 33 && method != 34;
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            if (method == ServerCity)
            {
                args.ReadDateTime();
                args.ReadBool();
                var obstacles = args.ReadBool();
                var text = Describe(peer.Account, obstacles);
                peer.Event(S2CCode.City, ServerCityEvent, w => w.WriteString(text));
                return;
            }
            if (!Numbered(method))
                return;
            var command = args.Read7BitEncodedInt();
            if (method == Rename)
            {
                args.ReadDateTime();
                peer.Account.Name = args.ReadString();
            }
            else if (method == ChangeCountry)
            {
                args.ReadDateTime();
                peer.Account.Country = args.Read7BitEncodedInt();
            }
            peer.Event(S2CCode.City, ProcessedEvent, w => w.Write7BitEncodedInt(command));
        }

        /// <summary>
        /// The kept city as the text of the Defender the model makes of it, obstacles on request.
        /// </summary>
        private static string Describe(Account account, bool obstacles)
        {
            if (account.City == null)
                return "";
            var city = account.City.City;
            var hq = city.Buildings.HqLevel();
            var defender = DefenderUtils.Make(account.Id, hq, hq, account.League, account.Rating, city, Weapon.EmptyWeapons);
            if (!obstacles)
                defender.Obstacles = new DefenderObstacle[0];
            return defender.ToString();
        }
    }
}
