/*
 * Shows one player's profile: rating and league, battle and donation statistics, unlocked troop
 * and spell levels, achievements and an image of the headquarters. SetUser(ObjectId) uses the
 * local Share.User for the signed-in player and otherwise requests the profile through
 * Share.Client.Info with a callback, and both paths end in SetUser(User), which fills the widgets
 * and activates the panel. Activation runs OnEnable, which arms a one-shot HQ render done in the
 * next Update. While the signed-in player is shown, the panel listens to Share.User.InfoUpdated to
 * refill itself, and OnDisable drops that listener.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui
{
    public class UserInfoPanel : MonoBehaviour
    {
        public UserLabelScript User;
        public Button ViewUserButton;
        public Button ViewClanButton;
        public Button InviteButton;

        public TextMeshProUGUI LeagueName;
        public TextMeshProUGUI Rating;
        public LeagueIcon RatingLeagueIcon;
        public TextMeshProUGUI BestRating;
        public LeagueIcon BestRatingLeagueIcon;

        public TextMeshProUGUI AttacksWon;
        public TextMeshProUGUI DefenceWon;

        public TextMeshProUGUI TroopsDonated;
        public TextMeshProUGUI TroopsReceived;

        public TextMeshProUGUI MapOpened;
        public TextMeshProUGUI Stars;

        public TextMeshProUGUI UniqueId;

        public RawImage HqImage;

        public GameObject SpellsLabel;
        public Transform ArmyContent;
        public Transform SpellsContent;
        public Transform AchievementsContent;

        public System.Action<ObjectId> OnClanInfoAction;

        public GameObject AchievementPanelPrefab;

        private User _userProfile;
        private ObjectId _userId;
        private bool _needUpdateBuildingModel;

        public void SetUser(ObjectId userId)
        {
            // The subscription changes only when the shown id changes: leaving the signed-in
            // player unsubscribes and switching to them subscribes, so showing the same id twice
            // adds no second handler.
            if (_userId != userId)
            {
                if (_userId == Share.Client.Auth.User)
                    Share.User.InfoUpdated -= OnInfoUpdated;
                else if (userId == Share.Client.Auth.User)
                    Share.User.InfoUpdated += OnInfoUpdated;
            }
            _userId = userId;
            if (userId != Share.Client.Auth.User)
                Share.Client.Info.RequestUserProfile(userId, SetUser);
            else
                SetUser(Share.User);
        }

        private void SetUser(User user)
        {
            _userProfile = user;
            User.SetUser(user.Id);
            bool visitable = user.Id != Share.User.Id;
            // The low part of the id is shown as uppercase hexadecimal, so a Lo of 255 reads FF.
            UniqueId.text = System.Convert.ToString(user.Id.Lo, 16).ToUpper();
            ViewUserButton.gameObject.SetActive(visitable);
            ViewClanButton.gameObject.SetActive(user.Clan.Valid);
            // Inviting needs another player who has no clan, and a viewer whose clan rank
            // ClanPermissions allows to invite.
            InviteButton.gameObject.SetActive(visitable && !user.Clan.Valid && ClanPermissions.CanInvite(Share.User.ClanRank));

            LeagueName.text = global::Unity.Localization.Lang.Instance.TryGetText("League.Name", Share.ConfigCity.Raid.Leagues[user.League].Name);
            Rating.text = global::Unity.Localization.TimeUtils.ToStringWithSpaces(user.Rating);
            RatingLeagueIcon.SetLeague(user.League);

            var bestRatingValue = user.Statistics[StatisticId.BestRating];
            BestRating.text = global::Unity.Localization.TimeUtils.ToStringWithSpaces((int)bestRatingValue);
            // The icon's league is derived from the best rating value through the config's league
            // lookup.
            BestRatingLeagueIcon.SetLeague(Share.ConfigCity.Raid.FindLeague((int)bestRatingValue));

            AttacksWon.text = user.Statistics[StatisticId.AttackVictories].ToString();
            DefenceWon.text = user.Statistics[StatisticId.DefenceVictories].ToString();

            TroopsDonated.text = user.Statistics[StatisticId.Donated].ToString();
            TroopsReceived.text = user.Statistics[StatisticId.Received].ToString();
            Stars.text = user.Statistics[StatisticId.PveStars].ToString();
            MapOpened.text = user.Statistics[StatisticId.PveRevealed].ToString();

            // Earlier rows go back to the UI pool before the lists are rebuilt, so repeated calls
            // reuse them instead of piling up rows.
            Share.Pools.UiPool.AllChildrenToPool(ArmyContent, true);
            Share.Pools.UiPool.AllChildrenToPool(SpellsContent, true);
            // One row is added per level from 1 up to the city's highest factory level, showing
            // the research level learned for it; the second pool argument counts down, e.g. 3, 2,
            // 1 for a highest level of 3.
            int mostTroopsLevel = user.City.Buildings.MaxLevel(Share.ConfigCity.Building[SpecialBuilding.Factory]);
            for (int level = 1; level <= mostTroopsLevel; level++)
            {
                var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab, (mostTroopsLevel - level) + 1).GetComponent<WeaponPanelScript>();
                panel.Set(WeaponType.Unit, level, user.City.Research.LearnedLevel(WeaponType.Unit, level), true);
                panel.gameObject.transform.SetParent(ArmyContent, false);
            }
            int mostSpellsLevel = user.City.Buildings.MaxLevel(Share.ConfigCity.Building[SpecialBuilding.SpellFactory]);
            for (int level = 1; level <= mostSpellsLevel; level++)
            {
                var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab, (mostSpellsLevel - level) + 1).GetComponent<WeaponPanelScript>();
                panel.Set(WeaponType.Spell, level, user.City.Research.LearnedLevel(WeaponType.Spell, level), true);
                panel.gameObject.transform.SetParent(SpellsContent, false);
            }
            // With no spell factory level the loop adds nothing and the spells heading is hidden
            // too.
            SpellsLabel.SetActive(mostSpellsLevel > 0);

            FillAchievements(AchievementsContent, user.Achievements);

            gameObject.SetActive(true);
        }
        
        public void OnEnable()
        {
            if (!_userId.Valid)
                return;
            // Only the flag is set here; the HQ image is rendered in the next Update, which needs
            // _userProfile to have been set by then.
            _needUpdateBuildingModel = true;
        }

        public void Update()
        {
            if (_needUpdateBuildingModel)
            {
                var hq = _userProfile.City.Buildings.Hq();
                BuildingRendererHelper.ShowModelInfo(hq.Description, hq.Level, HqImage);
                _needUpdateBuildingModel = false;
            }
        }

        public void OnDisable()
        {
            // Clearing _userId makes the next SetUser for the signed-in player see a changed id
            // and subscribe again, balancing the unsubscribe here.
            if (_userId == Share.Client.Auth.User)
            {
                Share.User.InfoUpdated -= OnInfoUpdated;
                _userId = ObjectId.None; // сбрасываем скрытую реф. на Auth.User
            }
            global::Unity.GameEngine.UiModelRendererSimple.Enabled = false;
        }

        public void FillAchievements(Transform content, Achievements achievements)
        {
            // Unlike the pooled troop rows, achievement panels are destroyed and instantiated anew
            // on each call, one per AchievementId value.
            Utils.DestroyAllChildren(content);
            foreach (var achievementId in EnumUtils.Values<AchievementId>())
            {
                var achievement = achievements[achievementId];
                var panel = Instantiate(AchievementPanelPrefab).GetComponent<AchievementPanel>();
                panel.SetAchievement(achievementId, achievement, true, null, null);
                panel.gameObject.transform.SetParent(content, false);
            }
        }

        public void OnClanInfoClick()
        {
            if (OnClanInfoAction != null) OnClanInfoAction(_userProfile.Clan);
        }
        
        public void OnVisitPlayerButton()
        {
            Share.PrimaryScenes.ShowSeeUser(_userId, _userProfile);
        }

        public void OnInvite()
        {
            MessageBoxLayer.ShowClanInvite(_userId, User.GetUserName());
        }

        private void OnInfoUpdated()
        {
            // Refills the panel from Share.User whenever the signed-in player's data reports an
            // update.
            SetUser(_userId);
        }
    }
}
