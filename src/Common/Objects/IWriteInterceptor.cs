/*
 * A hook given a value, its serialization, a block number and a writer, which returns a bool.
 */
using Common.Nexus;

namespace Common.Objects {
    public interface IWriteInterceptor<TValue> {
        bool Write(IBlockSerialization<TValue> serialization, TValue value, int block, ByteWriter writer);
    }
}
