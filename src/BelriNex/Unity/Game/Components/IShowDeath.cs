/*
 * A component with a death flag, battle preparation, and a flag for whether its container must be
 * destroyed.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
	public interface IShowDeath: IComponent
	{
		bool Death { get; set; }
		void PrepareForBattle();
		bool NeedDestroyContainer { get; }
	}
}
