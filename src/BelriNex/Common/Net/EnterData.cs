/*
 * Plain value holding the data passed to IUser.Enter: UserProxy writes it through
 * UserIo.WriteEnterData and UserLogger prints it through this ToString. ToString passes the three
 * arrays, ConfigHashes, CityHash and Mail, through Output.Enumerable for display.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net
{
    public struct EnterData
    {
        public int LastCommand;
        public DateTime Time;
        public uint[] ConfigHashes;
        public uint[] CityHash;
        public ObjectId LastClan;
        public long LastClanChatMessage;
        public MailEntry[] Mail;

        public override string ToString()
        {
            return string.Format("{{LastCommand: {0}, Time: {1}, ConfigHashes: {2}, CityHash: {3}, LastClan: {4}, LastClanChatMessage: {5}, Mail: {6}}}",
                LastCommand, Time, Output.Enumerable(ConfigHashes), Output.Enumerable(CityHash), LastClan, LastClanChatMessage, Output.Enumerable(Mail));
        }
    }
}
