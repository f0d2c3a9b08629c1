/*
 * Requests info or a profile for an object given by kind and id.
 */
namespace Common.Net {
	using Common.Nexus;
	
	public interface IInformerBase {
		void GetInfo(int kind, ObjectId id);
		void Profile(int kind, ObjectId id);
	}
}
