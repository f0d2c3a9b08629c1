/*
 * Scene ids: Home is 0, Battle is 1 and Pve is 2.
 */
namespace BelriNex.Unity.Game.Ui
{
	public enum FpsSceneId
	{
		Home = 0,
		Battle = 1,
		Pve = 2,
	}
}
