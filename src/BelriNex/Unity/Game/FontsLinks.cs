using UnityEngine;
using TMPro;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Prefab links are assigned in the Inspector. Unity matches them by field name, so renaming a
    /// field drops its assignment. Header attributes only group fields in the Inspector.
    /// </summary>
    public class FontsLinks : MonoBehaviour
    {
		/// <summary>
		/// Font whose character table HasCharacter reads.
		/// </summary>
		public TMP_FontAsset FontAsset;

		public GameObject UsualTextPrefab;
		// большой текст
		public GameObject BigTextPrefab;
		/// <summary>
		/// ShopHeader and ShopButtonTitle come before the first Header, so they show above every
		/// group in the Inspector.
		/// </summary>
		public GameObject ShopHeader;
		public GameObject ShopButtonTitle;

		// UI игровой
		[Header("UI игровой")]
		// основной текст
		public GameObject BaseText;
		// маленький текст
		public GameObject SmallText;
		// обычный текст
		public GameObject Common;
		// оставшееся где-нибудь время
		public GameObject BuildingTimer;
		// Текст в большой кнопке
		public GameObject BigButton;
		public GameObject BuildingLevel;
		// Название здания в окне здания
		public GameObject BuildingName;
		public GameObject SquareButton;
		// Текст кнопки ускорения
		public GameObject BoostTime;
		public GameObject BuildingTag;

		// UI чатик
		[Header("UI чатик")]
		// Таб активный
		public GameObject ChatActiveTab;
		// Таб неактивный
		public GameObject ChatInactiveTab;
		// Сообщение в чатике
		public GameObject ChatMessage;
		// Сообщение в чатике для администрации
		public GameObject ChatMessageRed;
		// Сообщение в чатике собственное
		public GameObject ChatMessageGreen;
		// Имя юзера
		public GameObject ChatUserName;
		// Имя юзера свое
		public GameObject ChatUserNameGreen;
		// Кнопки в чатике
		public GameObject ChatRedButtons;
		// Кнопки в чатике
		public GameObject ChatGreenButtons;
		// Текст в чатике
		public GameObject ChatText;
		// Время сообщения
		public GameObject ChatMessageTime;
		// Название клана
		public GameObject ChatClanName;
		public GameObject ChatTextEnterButton;

		// UI военный завод
		[Header("UI военный завод")]
		public GameObject BarrackCommon;
		public GameObject BarrackUnitsLevel;
		public GameObject BarrackHighPrice;
		public GameObject BarrackSimpleText;
		public GameObject BarrackGemCost;
		public GameObject BarrackTotalTime;
		public GameObject BarrackRequirement;

		// UI ачивки
		[Header("UI ачивки")]
		public GameObject AchievementsCommon;
		public GameObject AchievementsName;
		public GameObject AchievementsSimpleText;
		public GameObject AchievementsComplete;

		// UI журнал
		[Header("UI журнал")]
		public GameObject JournalRankScore;

		// UI окно результатов боя
		[Header("UI окно результатов боя")]
		public GameObject BattleResultDamage;
		public GameObject BattleResultWin;
		public GameObject BattleResultDefeat;

		// UI окно боя
		[Header("UI окно боя")]
		public GameObject BattleCommon;
		public GameObject BattleWarning;

		// UI магазин
		[Header("UI магазин")]
		public GameObject ShopButtonAmount;

		// UI ресурсы
		[Header("UI ресурсы")]
		public GameObject ResourcesGold;
		public GameObject ResourcesSteam;

		// UI диалоги
		[Header("UI диалоги")]
		public GameObject QuestDialog;

        /// <summary>
        /// Checks only this font asset's own character table. FontAsset must be assigned, otherwise
        /// this throws.
        /// </summary>
        public bool HasCharacter(char c)
        {
			return FontAsset.characterDictionary.ContainsKey(c);
		}
	}
}
