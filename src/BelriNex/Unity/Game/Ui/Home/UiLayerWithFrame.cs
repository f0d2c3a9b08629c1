/*
 * A framed UI layer with a header that adds a window-open sound on activation and a close-click
 * sound on deactivation.
 */
using BelriNex.Unity.Game.Audio;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class UiLayerWithFrame : UiLayerBase
	{
		public WindowHeader Header;

		protected override void PlaySound(bool active)
		{
			base.PlaySound(active);
			if (active)
				AudioSoundExt.PlaySingle(AudioSounds.ButtonOpenWindow);
			else
				AudioSoundExt.PlaySingle(AudioSounds.CloseButtonClick, true);
		}
	}
}
