/*
 * Checks object info by full id, optionally fetching it, and raises Updated with the id and its
 * info.
 */
namespace Client.Net {
	using System;
	using Common.Nexus;
	using Model.Types;
	
	public interface IInfoService {
		event Action<FullObjectId, IObjectInfo> Updated;

		bool Has(FullObjectId id, bool fetch);
		bool Missing(FullObjectId id);

		FullObjectId MakeUser(ObjectId id);
	}
}
