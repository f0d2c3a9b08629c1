/*
 * Describes a cache of object data for one Kind, keyed by ObjectId, with load, upsert and fetch
 * calls.
 */
namespace Client.Net {
	using Common.Nexus;

	public interface IKindCache {
		int Kind {
			get;
		}
		
		void Load();
		void Upsert(ObjectId id, byte[] data);
		bool Fetch(ObjectId id);
		bool Has(ObjectId id, bool fetch);
		bool Missing(ObjectId id);
	}
}
