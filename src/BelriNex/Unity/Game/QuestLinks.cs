/*
 * Component holding quest button sprites assigned in the inspector, and mapping a quest icon
 * string to one of them.
 */
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public class QuestLinks : MonoBehaviour
	{
		public Sprite ButtonBack;

		[Header("Спрайты для кнопок")]
		public Sprite DefaultQuestSprite;

		public Sprite VillageQuestSprite;
		public Sprite ChestQuestSprite;
		public Sprite HelperQuestSprite;
		public Sprite KingQuestSprite;
		public Sprite FishQuestSprite;
		public Sprite PirateQuestSprite;

		/// <summary>
		/// Matching is exact and case-sensitive, so "King" or a null icon falls through to the
		/// default branch.
		/// </summary>
		public Sprite GetButtonSprite(string icon)
		{
			switch (icon)
			{
				case "helper":
					return HelperQuestSprite;

				case "king":
					return KingQuestSprite;

				case "village":
					return VillageQuestSprite;

				case "chest":
					return ChestQuestSprite;

				case "fish":
					return FishQuestSprite;

				case "pirate":
					return PirateQuestSprite;

				// An unknown icon logs a warning and returns DefaultQuestSprite instead of
				// failing, which is null if that field was never assigned.
				default:
					Debug.LogWarningFormat("no quest icon {0}", icon);
					return DefaultQuestSprite;
			}
		}
	}
}
