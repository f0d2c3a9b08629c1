/*
 * Event content for a taken quest, holding only the quest id; it is dispatched through the
 * event-content visitor and serialized as a version number followed by the id.
 */
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    public struct QuestTaken : IPveEventContent
    {
        public int Quest;

        public QuestTaken(int quest)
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

    public static class QuestTakenIo
    {
        public static void WriteQuestTaken(this ByteWriter writer, QuestTaken value)
        {
            writer.Write7BitEncodedInt(1);
            writer.Write7BitEncodedInt(value.Quest);
        }

        public static QuestTaken ReadQuestTaken(this ByteReader reader)
        {
            // The version is read and ignored; the id always follows it.
            reader.Read7BitEncodedInt();
            return new QuestTaken {Quest = reader.Read7BitEncodedInt()};
        }
    }
}
