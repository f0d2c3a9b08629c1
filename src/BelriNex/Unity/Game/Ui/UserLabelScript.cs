/*
 * Displays a compact user label (name, level, rating, league and an optional clan block) fed by
 * UserLabelUpdater. SetUser clears the widgets and registers the label under a user id and a clan
 * id, and the updater then calls ShowInfo with cached or freshly updated data. ShowInfo merges
 * user and clan data into the properties and redraws only once valid user info is present.
 */
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class UserLabelScript : MonoBehaviour, IUserLabel
    {
		public TextMeshProUGUI Level;
		public LeagueIcon LeagueIcon;
        public GameObject InfoImage;
        public TextMeshProUGUI Rating;
		public TextMeshProUGUI ClanRank;
		public TextMeshProUGUI Username;
        public TextMeshProUGUI Clanname;
        public Image ClanIcon;

        public GameObject ClanBlock;
        public GameObject UsernameBlock;
        public GameObject LevelBlock;

        public UserInfo UserInfo { get; private set; }
        public ClanInfo ClanInfo { get; private set; }

        private ObjectId _user;
        private ObjectId _clan;
        private bool _interactableForUser = false;

        void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo clanInfo)
        {
            // The updater holds this object only through a weak reference, so it can call in after
            // Unity has destroyed the component; Unity's overloaded bool check catches that.
            if (!this)
                return;
            // Clan-only updates arrive with an empty UserInfo, which fails Valid and so leaves the
            // stored user data in place.
            if (userInfo.Valid()) UserInfo = userInfo;
            // With an Invalid clan id any clan info is taken, an Empty clan id always clears it,
            // and a set clan id accepts only info for that same clan.
            if (_clan.Invalid) ClanInfo = clanInfo;
            else if (_clan.Empty) ClanInfo = null;
            else if (clanInfo != null && clanInfo.Id == _clan) ClanInfo = clanInfo;

            if (UserInfo.Valid()) DoShowInfo();
        }

        public void SetUser(ObjectId user)
        {
            SetUser(user, ObjectId.Bad);
        }

        public void SetUser(ObjectId user, ObjectId clan, bool unsubscribe = true)
        {
            // State is reset before registering because Register and RegisterClan may call
            // ShowInfo at once with cached data, which a later reset would wipe.
            SetDefault(user);
            UserInfo = new UserInfo();
            ClanInfo = null;

            var oldUser = _user;
            var oldClan = _clan;

            _user = user;
            _clan = clan;

            UserLabelUpdater.Instance.Register(user, this, oldUser);
            UserLabelUpdater.Instance.RegisterClan(clan, this, oldClan);
            SetInteractableForUser(false);
            ShowFullInfo(false);
        }

        private static System.Collections.Generic.HashSet<ObjectId> _printed;

        private void DoShowInfo()
        {
            if (!string.IsNullOrEmpty(UserInfo.Name) && Share.IsDebug)
            {
                // The set is static, so in debug builds each user's name and id is logged once per
                // id across all labels.
                if (_printed == null) _printed = new System.Collections.Generic.HashSet<ObjectId>();
                if (!_printed.Contains(UserInfo.Id))
                {
                    Debug.LogFormat("user {0}, id {1}", UserInfo.Name, UserInfo.Id);
                    _printed.Add(UserInfo.Id);
                }
            }
            Username.text = string.IsNullOrEmpty(UserInfo.Name) ? UserInfo.Id.ToString() : UserInfo.Name;
            if (Level != null) Level.text = UserInfo.Level.ToString();
            if (Rating != null) Rating.text = TimeUtils.ToStringWithSpaces(UserInfo.Rating);
            if (LeagueIcon != null) LeagueIcon.SetLeague(UserInfo.League);
            // When the caller fixed no clan, the label follows the user's own clan by subscribing
            // to it; ClanInfo then arrives through a later ShowInfo.
            if (_clan.Invalid && UserInfo.Clan.Valid && ClanInfo == null) // update subscribe
            {
                var oldClan = _clan;
                _clan = UserInfo.Clan;
                UserLabelUpdater.Instance.RegisterClan(UserInfo.Clan, this, oldClan);
            }

            if (ClanBlock != null) ClanBlock.SetActive(ClanInfo != null);
            if (ClanInfo == null) return;
            if (Clanname != null) Clanname.text = ClanInfo.Name;
            if (ClanRank != null)
            {
                var text = LangUtils.Lang("ClanRank." + UserInfo.ClanRank.ToString("G"));
                // The rank is blanked when the shown clan is not the user's own.
                ClanRank.text = _clan.Invalid || (ClanInfo != null && UserInfo.Clan == ClanInfo.Id) ? text : string.Empty;
            }
            if (ClanIcon != null)
            {
                ClanIconHelper.SetImage(ClanIcon, ClanInfo.Icon);
            }
        }

        public void ShowFullInfo(bool showFullInfo)
        {
        }

        public ObjectId GetUserId()
        {
            return _user;
        }

        public string GetUserName()
        {
            return Username.text;
        }

        public void OnUserLabelClick()
        {
            // The player's own label ignores clicks until SetInteractableForUser enables it.
            if (_user == Share.Client.Auth.User && !_interactableForUser)
                return;

            // A label tagged UserMainLabel opens the profile screen; any other opens the user
            // menu.
            if (CompareTag("UserMainLabel")) Share.PrimaryScenes.ShowUserInfo(_user);
            else UserLabelMenuLayer.OpenUserMenu(this);
        }

        public void SetInteractableForUser(bool value = true)
        {
            _interactableForUser = value;
            if (InfoImage != null) InfoImage.SetActive(_user != Share.Client.Auth.User || value);
        }

        private void SetDefault(ObjectId id)
        {
            Username.text = Share.IsDebug ? id.ToString() : string.Empty;
            if (Level != null) Level.text = string.Empty;
            if (LeagueIcon != null) LeagueIcon.SetLeague(0);
            if (Rating != null) Rating.text = string.Empty;
            ClanBlock.SetActive(false);
        }
    }
}
