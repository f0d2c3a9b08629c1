using Common.Nexus;
using Model.Types;

namespace BelriNex.Model.Clan
{
    /// <summary>
    /// Short clan info as the informer and clan events send it.
    /// </summary>
    public class ClanInfo : IObjectInfo
    {
        public ObjectId Id { get; set; }
        public string Name;
        public int Icon;
        public int Members;
        public int League;
        public bool War;

        public bool Valid()
        {
            return Id.Valid;
        }

        public override string ToString()
        {
            return string.Format("{{Id: {0}, Name: {1}, Icon: {2}, Members: {3}}}", Id, Name, Icon, Members);
        }
    }
}
