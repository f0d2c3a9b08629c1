/*
 * Holds the unit and spell prefabs and sprites assigned in the inspector and maps numeric ids and
 * levels onto them. GetUnit and GetSpell pick a per-level prefab array by id and clamp the level
 * to its last entry. The sprite and picture lookups ignore level and return OthersImage for
 * unknown ids. GetWeaponSprite and GetWeaponPicture dispatch to the unit or spell variant by
 * WeaponType.
 */
using System;
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public class UnitLinks : MonoBehaviour
	{
		/// <summary>
		/// Unit ids as matched in the switch statements; the tutorial bazooka id shares the regular
		/// bazooka's prefabs, icon and picture.
		/// </summary>
		public const int UnitIdMelee = 1;
		public const int UnitIdArcher = 2;
		public const int UnitIdTankGiant = 3;
		public const int UnitIdThief = 4;
		public const int UnitIdWallBomber = 5;
		public const int UnitIdAir = 6;
		public const int UnitIdBazooka = 7;
		public const int UnitIdHealer = 8;
		public const int UnitIdDragon = 9;
		public const int UnitIdTutorial = 10;
		public const int UnitIdTutorialBazooka = 11;

		/// <summary>
		/// Spell ids are numbered separately from unit ids, so the same number means a different
		/// weapon under each WeaponType.
		/// </summary>
		public const int SpellIdShell = 1;
		public const int SpellIdMedkit = 2;
		public const int SpellIdAoe = 3;

		[Header("Юниты по левелам")]
		public GameObject[] UnitArcher;
		public GameObject[] UnitMelee;
		public GameObject[] UnitTank;
		public GameObject[] UnitThief;
		public GameObject[] UnitWallBomber;
		public GameObject[] UnitAir;
		public GameObject[] UnitBazooka;
		public GameObject[] UnitHealer;
		public GameObject[] UnitDragon;
		public GameObject[] UnitTutorial;

		[Header("Тени под юнитами")]
		public GameObject UnitShadowDefPrefab;

		[Header("Иконки юнитов")]
		public Sprite ArcherImage;
		public Sprite MeleeImage;
		public Sprite TankImage;
		public Sprite ThiefImage;
		public Sprite WallbomberImage;
		public Sprite AirImage;
		public Sprite BazookaImage;
		public Sprite HealerImage;
		public Sprite DragonImage;
		public Sprite OthersImage;

		[Header("Картинки юнитов")]
		public Sprite ArcherPicture;
		public Sprite MeleePicture;
		public Sprite TankPicture;
		public Sprite ThiefPicture;
		public Sprite WallbomberPicture;
		public Sprite AirPicture;
		public Sprite BazookaPicture;
		public Sprite HealerPicture;
		public Sprite DragonPicture;

		[Header("Префабы спелов по левелам")]
		public GameObject[] SpellShell;
		public GameObject[] SpellMedkit;
		public GameObject[] SpellAOE;

		[Header("Иконки спелов")]
		public Sprite ShellImage;
		public Sprite MedkitImage;
		public Sprite AOEImage;
		
		[Header("Картинки спелов")]
		public Sprite ShellPicture;
		public Sprite MedkitPicture;
		public Sprite AOEPicture;

		[Header("Строитель")]
		public GameObject UnitBuilderPrefab;

		/// <summary>
		/// An unknown id, or an empty or unset array, logs a warning and returns null.
		/// </summary>
		public GameObject GetUnit(int unitId, int unitLevel)
		{
			GameObject[] models = null;
			switch (unitId)
			{
				case UnitIdMelee:
					models = UnitMelee;
					break;
				case UnitIdArcher:
					models = UnitArcher;
					break;
				case UnitIdTankGiant:
					models = UnitTank;
					break;
				case UnitIdThief:
					models = UnitThief;
					break;
				case UnitIdWallBomber:
					models = UnitWallBomber;
					break;
				case UnitIdAir:
					models = UnitAir;
					break;
				case UnitIdBazooka:
				case UnitIdTutorialBazooka:
					models = UnitBazooka;
					break;
				case UnitIdHealer:
					models = UnitHealer;
					break;
				case UnitIdDragon:
					models = UnitDragon;
					break;
				case UnitIdTutorial:
					models = UnitTutorial;
					break;
			}
			if (models != null && models.Length > 0)
			{
				// Levels are 1-based and capped at the end of the array: with 3 prefabs, level 2
				// picks index 1 and level 5 picks index 2. The level must be at least 1.
				return models[Math.Min(models.Length - 1, unitLevel - 1)];
			}
			Debug.LogWarning("Undefined unit model for id=" + unitId + " level=" + unitLevel);
			return null;
		}

		public GameObject GetSpell(int spellId, int spellLevel)
		{
			GameObject[] models = null;
			switch (spellId)
			{
				case SpellIdShell:
					models = SpellShell;
					break;
				case SpellIdMedkit:
					models = SpellMedkit;
					break;
				case SpellIdAoe:
					models = SpellAOE;
					break;
			}
			if (models != null && models.Length > 0)
			{
				return models[Math.Min(models.Length - 1, spellLevel - 1)];
			}
			Debug.LogWarning("Undefined spell model for id=" + spellId + " level=" + spellLevel);
			return null;
		}

		public Sprite GetWeaponSprite(WeaponType type, int wId, int wLevel)
		{
			if (type == WeaponType.Unit)
			{
				return GetUnitSprite(wId, wLevel);
			}
			else if (type == WeaponType.Spell)
			{
				return GetSpellSprite(wId, wLevel);
			}
			// Any WeaponType other than Unit or Spell throws.
			throw new Exception("Undefined WeaponType=" + type);
		}

		public Sprite GetWeaponPicture(WeaponType type, int wId, int wLevel)
		{
			// Unlike GetWeaponSprite, every type other than Unit is treated as a spell.
			if (type == WeaponType.Unit)
			{
				return GetUnitPicture(wId, wLevel);
			}
			else
			{
				return GetSpellPicture(wId, wLevel);
			}
		}

		public Sprite GetUnitSprite(int unitId, int unitLevel)
		{
			switch (unitId)
			{
				case UnitIdMelee:
					return MeleeImage;
				case UnitIdArcher:
					return ArcherImage;
				case UnitIdTankGiant:
					return TankImage;
				case UnitIdThief:
					return ThiefImage;
				case UnitIdWallBomber:
					return WallbomberImage;
				case UnitIdAir:
					return AirImage;
				case UnitIdBazooka:
					return BazookaImage;
				case UnitIdHealer:
					return HealerImage;
				case UnitIdDragon:
					return DragonImage;
				case UnitIdTutorial:
					// The tutorial unit yields a null icon rather than the fallback.
					return null;
				case UnitIdTutorialBazooka:
					return BazookaImage;
			}
			// Only the unit icon lookup warns on an unknown id; the spell and picture lookups fall
			// back silently.
			Debug.LogWarning("Undefined UnitSprite for unitId=" + unitId);
			return OthersImage;
		}

		public Sprite GetUnitPicture(int unitId, int unitLevel)
		{
			switch (unitId)
			{
				case UnitIdMelee:
					return MeleePicture;
				case UnitIdArcher:
					return ArcherPicture;
				case UnitIdTankGiant:
					return TankPicture;
				case UnitIdThief:
					return ThiefPicture;
				case UnitIdWallBomber:
					return WallbomberPicture;
				case UnitIdAir:
					return AirPicture;
				case UnitIdBazooka:
					return BazookaPicture;
				case UnitIdTutorialBazooka:
					return BazookaPicture;
				case UnitIdHealer:
					return HealerPicture;
				case UnitIdDragon:
					return DragonPicture;
			}
			// The tutorial unit has no case here, so it gets OthersImage; pictures share the
			// fallback icon.
			return OthersImage;
		}

		public Sprite GetSpellSprite(int id, int level)
		{
			switch (id)
			{
				case SpellIdShell:
					return ShellImage;
				case SpellIdMedkit:
					return MedkitImage;
				case SpellIdAoe:
					return AOEImage;
			}
			return OthersImage;
		}

		public Sprite GetSpellPicture(int id, int level)
		{
			switch (id)
			{
				case SpellIdShell:
					return ShellPicture;
				case SpellIdMedkit:
					return MedkitPicture;
				case SpellIdAoe:
					return AOEPicture;
			}
			return OthersImage;
		}
	}
}
