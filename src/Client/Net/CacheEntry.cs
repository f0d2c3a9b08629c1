/*
 * Holds a cached value of type TInfo together with the time it expires.
 */
namespace Client.Net {
	using System;
	
	internal struct CacheEntry<TInfo> {
		public TInfo Info;
		public DateTime Expires;
	}
}
