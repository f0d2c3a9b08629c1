/*
 * Invokes an object by kind and id with a byte payload and no return value.
 */
namespace Common.Net {
	using Common.Nexus;
	
	public interface IVoidInvoker {
		void Invoke(int kind, ObjectId id, IByteView data);
	}
}
