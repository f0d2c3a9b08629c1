/*
 * Serializes ICellContent values as a 7-bit encoded type code followed by that type's own payload,
 * and reads them back by switching on the code. Writing goes through a visitor: the shared
 * CellContentWrite is bound to the target writer, then the content's Accept picks the Visit
 * overload that emits its code and hands off to the matching Pve*Io writer. Code 0 stands for null
 * in both directions.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public static class CellContentIo
	{
		/// <summary>
		/// One visitor per thread, created on first use. It holds the bound writer between Bind and
		/// Accept, so threads must not share it.
		/// </summary>
		[ThreadStatic]
		private static CellContentWrite _write;
		
		public static void WriteICellContent(this ByteWriter writer, ICellContent value)
		{
			if (value == null)
			{
				writer.Write7BitEncodedInt(0);
			}
			else
			{
				var write = _write;
				if (write == null)
				{
					_write = write = new CellContentWrite();
				}
				write.Bind(writer);
				value.Accept(write);
			}
		}
		
		public static ICellContent ReadICellContent(this ByteReader reader)
		{
			var code = reader.Read7BitEncodedInt();
			// These codes must stay equal to the ones the Visit overloads below emit.
			switch (code)
			{
				case 0:
					return null;
				case 1:
					return PveCampaignIo.ReadPveCampaign(reader);
				case 2:
					return PveFightIo.ReadPveFight(reader);
				case 3:
					return PveMineIo.ReadPveMine(reader);
				case 4:
					return PveTreasureIo.ReadPveTreasure(reader);
				case 5:
					return PveWorkIo.ReadPveWork(reader);
				case 6:
					return PveNpcIo.ReadPveNpc(reader);
				default:
					throw new Exception(string.Format("Unknown cell content code: {0}", code));
			}
		}
		
		private class CellContentWrite : ICellContentVisitor
		{
			private ByteWriter _writer;

			public void Visit(PveCampaign campaign)
			{
				_writer.Write7BitEncodedInt(1);
				PveCampaignIo.WritePveCampaign(_writer, campaign);
			}

			public void Visit(PveFight fight)
			{
				_writer.Write7BitEncodedInt(2);
				PveFightIo.WritePveFight(_writer, fight);
			}

			public void Visit(PveMine mine)
			{
				_writer.Write7BitEncodedInt(3);
				PveMineIo.WritePveMine(_writer, mine);
			}

			public void Visit(PveTreasure treasure)
			{
				_writer.Write7BitEncodedInt(4);
				PveTreasureIo.WritePveTreasure(_writer, treasure);
			}

			public void Visit(PveWork work)
			{
				_writer.Write7BitEncodedInt(5);
				PveWorkIo.WritePveWork(_writer, work);
			}

			public void Visit(PveNpc npc)
			{
				_writer.Write7BitEncodedInt(6);
				PveNpcIo.WritePveNpc(_writer, npc);
			}

			public void Bind(ByteWriter writer)
			{
				_writer = writer;
			}
		}
	}
}
