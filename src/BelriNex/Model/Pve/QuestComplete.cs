/*
 * Event content for a completed quest, holding only the quest id; it is dispatched through the
 * event-content visitor and serialized as a version number followed by the id.
 */
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    public struct QuestComplete : IPveEventContent
    {
        public int Quest;

        public QuestComplete(int quest)
        {
            Quest = quest;
        }

        public void Accept(IPveEventContentVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string ToString()
        {
            return string.Format("{{Quest: {0}}}", Quest);
        }
    }

    public static class QuestCompleteIo
    {
        public static void WriteQuestComplete(this ByteWriter writer, QuestComplete value)
        {
            writer.Write7BitEncodedInt(1);
            writer.Write7BitEncodedInt(value.Quest);
        }

        public static QuestComplete ReadQuestComplete(this ByteReader reader)
        {
            // The version is read and ignored; the id always follows it.
            reader.Read7BitEncodedInt();
            return new QuestComplete {Quest = reader.Read7BitEncodedInt()};
        }
    }
}
