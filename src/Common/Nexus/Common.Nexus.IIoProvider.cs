/*
 * Returns per-type delegates that write a value or read updates into an existing value.
 */
namespace Common.Nexus {
	using System;
	
	public interface IIoProvider {
		Action<ByteReader, TValue> GetReadUpdate<TValue>();
		Action<ByteWriter, TValue> GetWrite<TValue>();
	}
}
