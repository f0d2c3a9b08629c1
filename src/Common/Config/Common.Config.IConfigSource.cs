/*
 * Lists config items under a subpath; exact defaults to false.
 */
namespace Common.Config {
	using System.Collections.Generic;

	public interface IConfigSource {
		IEnumerable<ConfigSourceItem> List(string subpath, bool exact = false);
	}
}
