/*
 * A visitor that writes each PvE event content type as its tag code followed by that type's
 * serialized body, into the writer supplied by Bind.
 */
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    internal class PveEventContentWrite : IPveEventContentVisitor
    {
        private ByteWriter _writer;
        public PveEventContentWrite() { }

        /// <summary>
        /// Bind must be called before any Visit, otherwise _writer is null. Each call replaces the
        /// previous writer.
        /// </summary>
        public void Bind(ByteWriter writer)
        {
            _writer = writer;
        }

        public void Visit(PveFightResult evt)
        {
            // Codes 1 to 5 here must equal the cases read back in ReadIPveEventContent.
            _writer.Write7BitEncodedInt(1);
            _writer.WritePveFightResult(evt);
        }

        public void Visit(PvePickedTreasure evt)
        {
            _writer.Write7BitEncodedInt(2);
            _writer.WritePvePickedTreasure(evt);
        }

        public void Visit(PveWorkComplete evt)
        {
            _writer.Write7BitEncodedInt(3);
            _writer.WritePveWorkComplete(evt);
        }

        public void Visit(QuestComplete evt)
        {
            _writer.Write7BitEncodedInt(4);
            _writer.WriteQuestComplete(evt);
        }
        
        public void Visit(QuestTaken evt)
        {
            _writer.Write7BitEncodedInt(5);
            _writer.WriteQuestTaken(evt);
        }
    }
}
