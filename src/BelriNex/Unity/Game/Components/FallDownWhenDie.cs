/*
 * Plays a falling-pieces animation when asked to remove and sets RemoveDone from its completion
 * callback; an inactive object completes at once.
 */
using BelriNex.Unity.Game.Islands;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class FallDownWhenDie : MonoBehaviour, IRemovableModel
	{
		[ContextMenu("Test fall down")]
		public void DoRemove()
		{
			if (gameObject.activeInHierarchy)
			{
				FallPieces.DoFallPiece(gameObject, OnFallDone);
			}
			else
			{
				RemoveDone = true;
			}
		}

		public bool RemoveDone { get; private set; }

		private void OnFallDone()
		{
			RemoveDone = true;
		}
	}
}
