/*
 * Shader parameter and keyword names for the PvE map visibility mask.
 */
namespace ShaderParamNames
{
	public static class PveMap
	{
		public const string VisibilityTexture = "_gPVEmap_texture";
		public const string Boundaries = "_gPVEmap_boundaries";
		public const string TexAppliedKW = "WELVALIO_PVE_MAP_IS_MASKED";
	}
}
