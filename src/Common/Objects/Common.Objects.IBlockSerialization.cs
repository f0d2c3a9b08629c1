/*
 * Reads or writes a value whole or one numbered block at a time; the in modifier lets a serializer
 * for a base type serve derived types.
 */
namespace Common.Objects {
	using Common.Nexus;

	public interface IBlockSerialization<in TValue> {
		int[] Blocks {
			get;
		}
		
		bool WriteBlock(TValue value, int block, ByteWriter writer);
		void ReadBlock(TValue value, int block, ByteReader reader);
		void CompleteRead(TValue value);
		void ReadAll(TValue value, ByteReader reader);
		void WriteAll(TValue value, ByteWriter writer);
	}
}
