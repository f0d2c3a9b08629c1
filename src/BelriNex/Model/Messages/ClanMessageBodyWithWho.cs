/*
 * Clan message body that also names a user. A non-empty Who is mentioned as a user ahead of the
 * clan, and ToString prints both.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages {
    public class ClanMessageBodyWithWho : ClanMessageBody
{
  public ObjectId Who;

  public ClanMessageBodyWithWho(ObjectId clan, ObjectId who) : base(clan)
  {
    Who = who;
  }

  protected override FullObjectId? AnotherMentionedObject()
  {
    return Who.Empty ? null : (FullObjectId?) Who.User();
  }

  public override string ToString() {
    return string.Format("{{Clan: {0}, Who: {1}}}", Clan, Who);
  }
}
}
