/*
 * Returns per-type versioned delegates: one reads a new value, one reads updates into an existing
 * value, and one writes.
 */
namespace Common.Nexus {
	using System;
	
	public interface IVersionedIoProvider {
		Func<ByteReader, TValue> GetReadVersioned<TValue>();
		Action<ByteReader, TValue> GetReadUpdateVersioned<TValue>();
		Action<ByteWriter, TValue> GetWriteVersioned<TValue>();
	}
}
