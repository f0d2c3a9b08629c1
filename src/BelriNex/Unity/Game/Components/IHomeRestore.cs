/*
 * Switches an object between its ruined and normal display.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
	public interface IHomeRestore
	{
		void SetRuined(bool ruined);
	}
}
