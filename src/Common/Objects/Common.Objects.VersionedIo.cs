namespace Common.Objects {
	using System;
	using Common.Nexus;

	/// <summary>
	/// Block handlers for one field of the owner, written and read in place with the provider's
	/// versioned IO; the field's own bytes carry its version.
	/// </summary>
	public class VersionedIo<TOwner, TValue> {
		private readonly Func<TOwner, TValue> _field;
		private readonly Action<ByteReader, TValue> _read;
		private readonly Action<ByteWriter, TValue> _write;
		private readonly bool _mangled;

		/// <summary>
		/// With mangled set, Write leaves the field out.
		/// </summary>
		public VersionedIo(IVersionedIoProvider ioProvider, Func<TOwner, TValue> field, bool mangled) {
			_field = field;
			_read = ioProvider.GetReadUpdateVersioned<TValue>();
			_write = ioProvider.GetWriteVersioned<TValue>();
			_mangled = mangled;
			if (_read == null || _write == null)
				throw new ArgumentException("No versioned IO for " + typeof(TValue).Name, "ioProvider");
		}

		public bool Write(TOwner owner, int block, ByteWriter writer) {
			if (_mangled)
				return false;
			_write(writer, _field(owner));
			return true;
		}

		public void Read(TOwner owner, int block, int version, ByteReader reader) {
			_read(reader, _field(owner));
		}
	}
}
