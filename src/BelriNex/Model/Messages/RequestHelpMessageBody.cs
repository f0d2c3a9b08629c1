/*
 * A clan message asking for help, carrying a used count and a total count, which are stored as
 * given and printed together with the clan.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages
{
    public class RequestHelpMessageBody : ClanMessageBody
    {
        public int Used;
        public int Total;

        public RequestHelpMessageBody(ObjectId clan, int used, int total) : base(clan)
        {
            Used = used;
            Total = total;
        }

        public override string ToString()
        {
            return string.Format("{{Clan: {0}, Used: {1}, Total: {2}}}", Clan, Used, Total);
        }
    }
}
