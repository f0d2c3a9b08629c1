/*
 * Lists clans in the search view: recommended clans when the query is empty, and server search
 * results for the trimmed query otherwise. Each request clears the list and shows a loading note,
 * then OnGetClansList fills the scroll list or shows a not-found note. The create-clan button is
 * refreshed from the user's clan and ClanBunker state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Client;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using TMPro;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class ClanSearchScript : MonoBehaviour
    {
        public TMP_InputField SearchString;
        public TextMeshProUGUI NoteText;
        public SearchClanScrollOptimizer ScrollOptimizer;
        public GameObject CreateClanButton;
        /// <summary>
        /// Makes the one-time setup in ShowRecommendedClans run only once.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// On the first call it initialises the scroll list, limits the query to 12 characters and
        /// applies the shared name-character validator.
        /// </summary>
        public void ShowRecommendedClans()
        {
            if (!_isInitialized)
            {
                ScrollOptimizer.Init();
                SearchString.characterLimit = 12;
                SearchString.onValidateInput = ShareUtils.NameCharacterValidate;
                _isInitialized = true;
            }
            SetCreateClanButton();
            ClearSearchParameters();
            // Passing null empties the list while the request is pending.
            ScrollOptimizer.SetItems(null);
            SetNote("SearchClan.Loading");
            Share.Client.Info.RecommendedClans(true, OnGetClansList);
        }

        /// <summary>
        /// An empty request falls back to the recommended list; otherwise the query field is filled
        /// and searched.
        /// </summary>
        public void ShowSearchResult(string request)
        {
            if (!string.IsNullOrEmpty(request))
            {
                SearchString.text = request;
                OnSearchButtonClick();
            }
            else
            {
                ShowRecommendedClans();
            }
            SetCreateClanButton();
        }

        public void OnSearchButtonClick()
        {
            // A whitespace-only query, such as "  ", trims to empty and shows the recommended
            // clans, which also clears the field.
            var trim = SearchString.text.Trim();
            if (string.IsNullOrEmpty(trim))
            {
                ShowRecommendedClans();
                return;
            }
            ScrollOptimizer.SetItems(null);
            SetNote("SearchClan.Loading");
            Share.Client.Info.FindClans(trim, OnGetClansList);
        }

        public void OnCreateClanButtonClick()
        {
            Share.PrimaryScenes.ShowCreateClan();
        }

        private void SetCreateClanButton()
        {
            // The button needs the user to have no valid clan and a ClanBunker building above
            // level 0.
            var building = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.ClanBunker]);
            var @bool = !Share.User.Clan.Valid && building != null && building.Level > 0;
            CreateClanButton.SetActive(@bool);
        }

        private void SetNote(string text)
        {
            NoteText.text = LangUtils.Lang(text);
            NoteText.gameObject.SetActive(true);
        }

        private void HideNote()
        {
            NoteText.gameObject.SetActive(false);
        }

        private void ClearSearchParameters()
        {
            SearchString.text = string.Empty;
        }

        private void OnGetClansList(IEnumerable<ClanInfo> clansList)
        {
            // A result that is already a list is used as it is; anything else is copied once with
            // ToList.
            var list = clansList as IList<ClanInfo>;
            if (list == null)
            {
                list = clansList.ToList();
            }
            // An empty result shows the not-found note and leaves the list empty.
            if (list.Any())
            {
                HideNote();
                ScrollOptimizer.SetItems(list);
                return;
            }
            SetNote("SearchClan.DataNotFound");
        }
    }
}
