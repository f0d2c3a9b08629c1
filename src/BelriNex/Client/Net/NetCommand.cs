using BelriNex.Common.Net;

namespace BelriNex.Client.Net
{
    /// <summary>
    /// Channels the mediator itself sends and listens on (see C2SCode and S2CCode). End lies past
    /// every channel and sizes the commands log.
    /// </summary>
    internal enum NetCommand
    {
        UserStart = S2CCode.User,
        Ping = C2SCode.Ping,
        Auth = S2CCode.Authentication,
        /// <summary>
        /// Not sent by the server; the notification service takes it and reads nothing on it.
        /// </summary>
        ServerTime = 4,
        Pong = S2CCode.Pong,
        Chat = S2CCode.Chat,
        End = 0x18,
    }

    /// <summary>
    /// Server channels the services register their event handlers on.
    /// </summary>
    internal static class MethodId
    {
        public const int BugEvents = (int)S2CCode.Bug;
        public const int ClanEvents = (int)S2CCode.Clan;
    }

    /// <summary>
    /// Storage lists, by the names the mediator and the config service give them.
    /// </summary>
    internal enum StoreList
    {
        City = StorageList.City,
    }

    internal enum ListId
    {
        ConfigItem = StorageList.Config,
    }
}
