/*
 * Message body that mentions a clan. MentionedObjects first yields any object a subclass supplies
 * through AnotherMentionedObject, then the clan when it is not empty. The base class supplies no
 * extra object.
 */
using System.Collections.Generic;
using Common.Nexus;
using Model.Messages;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages
{
  public class ClanMessageBody : IMessageBody
  {
    public ObjectId Clan;

    public ClanMessageBody(ObjectId clan)
    {
      Clan = clan;
    }

    protected virtual FullObjectId? AnotherMentionedObject()
    {
      return null;
    }

    #region IMessageBody members

    public IEnumerable<FullObjectId> MentionedObjects()
    {
      var o = AnotherMentionedObject();
      if (o.HasValue)
        yield return o.Value;

      if (!Clan.Empty)
        yield return Clan.Clan();
    }

    #endregion

    public override string ToString()
    {
      return Clan.ToString();
    }
  }
}
