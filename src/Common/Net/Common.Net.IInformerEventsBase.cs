/*
 * Delivers the raw info bytes for an object of a given kind and id.
 */
namespace Common.Net {
	using Common.Nexus;
	
	public interface IInformerEventsBase {
		void Info(int kind, ObjectId id, byte[] data);
	}
}
