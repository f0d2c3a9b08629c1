namespace Unity.Utils
{
	/// <summary>
	/// Marks UI items that a cache may hide and hand out again instead of making new ones.
	/// </summary>
	public interface IUiCacheable
	{
		/// <summary>Readies a reused item to be filled again.</summary>
		void Reinit();
	}
}
