/*
 * A message body that refers to a single object, exposed as its only mentioned object and printed
 * by its id.
 */
using System.Collections.Generic;
using Common.Nexus;
using Model.Messages;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages 
{
    public class ObjectMessageBody : IMessageBody 
    {
        public FullObjectId Id;

        public ObjectMessageBody() { }

        public IEnumerable<FullObjectId> MentionedObjects()
        {
            // A body whose inner id is empty mentions nothing and yields an empty sequence.
            if (!Id.Id.Empty)
                yield return Id;
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
