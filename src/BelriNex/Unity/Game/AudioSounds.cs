/*
 * Sound ids in numbered ranges: UI and building handling below 50, general cues from 50, battle
 * spells from 80, buildings from 100, resources from 110, unit hits from 120, and None at 1000.
 */
namespace BelriNex.Unity.Game
{
	public enum AudioSounds
	{
		//UI
		ButtonClick = 0,
		BackButtonClick = 1,
		CloseButtonClick = 2,
		TabClick = 3,
		GetAchievementButtonClick = 4,
		DisabledButtonClick = 5,
		ConfirmActionButtonClick = 6,
		BuyButtonClick = 7,
		SendMessageButtonClick = 8,
		StartResearchButtonClick = 9,
		FinishNowButtonClick = 10,
		ShopClick = 11,
        BattleClick = 12,
		RedAlert = 13,
		WhiteAlert = 14,

		//взятие/установка/отмена установки здания
		BuildingSelected = 15,
		BuildingMoveDone = 16,
		HoldButtonShortClick = 17,

		SelectObstacle = 18,

		
		ButtonOpenWindow = 19,

		ShipBell = 20,
		
		BattleCompleteStarAnimation = 21,

		//здание двигается
		BuildingMoving = 22,
		//отмена установки здания
		BuildingSelectionCanceled = 23,
        
		//Квесты
		QuestNpcGirlAppearance = 24,
		QuestNpcRobotAppearance = 25,
		QuestNpcDialogBubble = 26,

		/// <summary>
		/// No member uses the values 27 to 49.
		/// </summary>
		Error = 50,
		Achieve = 51,
		LeagueUp = 52,
		Map = 53,
		Button1 = 54,

		//_Battle_
		// Spells
		SpellShellLaunch = 80,
		SpellShellExplosion = 81,
		SpellMedkitLaunch = 82,
		SpellMedkitEnd = 83,
		SpellAoeLaunch = 84,
		SpellAoeExplosion = 85,

		// Buildings
		BldDone = 100,
		/// <summary>
		/// No member uses the values 86 to 99.
		/// </summary>
		BldHit = 101,
		BldSmoke = 102,
		BldDestroyed = 103,
		WallDestroyed = 104,

		// Resources
		ResGotCrystal = 110,
		/// <summary>
		/// No member uses the values 105 to 109.
		/// </summary>
		ResGotGold = 111,
		ResGotGoldWar = 112,
		ResGotSteam = 113,
		ResGotSteamWar = 114,

		// Units
		Hit = 120,
		/// <summary>
		/// No member uses the values 115 to 119.
		/// </summary>
		GiantHit = 121,

		/// <summary>
		/// None lies far above every grouped range.
		/// </summary>
		None = 1000,
	}
}
