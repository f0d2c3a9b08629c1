/*
 * A framed window with three panels: user info with clan search, clan info, and leaderboard.
 * Moving from one panel to another pushes the old panel's context onto a stack, so the header's
 * back button can restore it. BindPanel is the entry point: it runs the one-time wiring, hides
 * every panel and fills the chosen one, optionally starting a fresh history. Clan clicks inside
 * the user panels take the same switching path, and leaving the scene stack empties the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class InfoAndRatingsLayer : UiLayerWithFrame
    {
        public ClanInfoPanel ClanInfoPanel;
        public UserInfoAndClanSearchPanel UserInfoAndClanSearchPanel;
        public LeaderboardPanel LeaderboardPanel;
        public GameObject MyLeagueChangedBackground;
        public GameObject TopEdgeBackgroundForTabs;

        private WindowContentPanel _activePanel;
        private bool _initialized;

        /// <summary>
        /// Maps each panel type to its panel. None maps to null, and FindComponents adds the other
        /// entries.
        /// </summary>
        private readonly Dictionary<PanelType, WindowContentPanel> Type2Panel = new Dictionary<PanelType, WindowContentPanel>
        {
            { PanelType.None, null }
        };

        /// <summary>
        /// Guarded by _initialized so the wiring and dictionary adds happen once; because of this,
        /// every entry path calls it first.
        /// </summary>
        private void FindComponents()
        {
            if (!_initialized)
            {
                UserInfoAndClanSearchPanel.OnClanInfoAction = OnClanInfoClick;
                Type2Panel.Add(PanelType.UserInfoAndSearch, UserInfoAndClanSearchPanel);

                UserInfoAndClanSearchPanel.UserInfoPanel.OnClanInfoAction = OnClanInfoClick;

                ClanInfoPanel.OnClanPerksAction = OnClanPerksClick;

                Type2Panel.Add(PanelType.ClanInfo, ClanInfoPanel);

                Type2Panel.Add(PanelType.Leaderboard, LeaderboardPanel);

                LeaderboardPanel.MainWindowBackground = MyLeagueChangedBackground;

                Header.SetClose(Close);
                _initialized = true;
            }
        }

        private void Close()
        {
            Scene.Close();
        }

        private readonly Stack<WindowContext> _contextsStack = new Stack<WindowContext>();
        
        private void ClearStack()
        {
            _contextsStack.Clear();
            _activePanel = null;
        }


        protected override void OnExitSceneStack()
        {
            ClearStack();
        }

        /// <summary>
        /// The outgoing panel's context is tagged with its type so the back handler can find the
        /// right panel. The back button appears only while the history is non-empty. The league
        /// background shows only on the leaderboard while a league change is unseen.
        /// </summary>
        private void SetActivePanel(WindowContentPanel newActivePanel, ObjectId id)
        {
            FindComponents();
            if (_activePanel != null)
            {
                WindowContext oldContext = _activePanel.GetContext();
                oldContext.PanelType = _activePanel.Type;

                _contextsStack.Push(oldContext);

                _activePanel.gameObject.SetActive(false);
            }

            newActivePanel.FillPanel(id);

            _activePanel = newActivePanel;
            
            SetHeaderViewForActivePanel();

            Header.SetBack(_contextsStack.Count == 0 ? null : (Action) OnBackButtonClick);

            MyLeagueChangedBackground.SetActive(newActivePanel.Type == PanelType.Leaderboard && Share.User.UnseenLeagueChange);
        }
        
        public void BindPanel(PanelType panelType, ObjectId id, bool clearStack = false)
        {
            FindComponents();
            if (clearStack)
            {
                ClearStack();
            }

            foreach (var panel in Type2Panel.Values)
            {
                if (panel != null) // nulls ok in the dictionary
                {
                    panel.gameObject.SetActive(false);
                }
            }

            WindowContentPanel selected = Type2Panel[panelType];
            SetActivePanel(selected, id);
            // The change is reported as seen only after the panel is set up, so the background
            // still shows on this opening.
            if (panelType == PanelType.Leaderboard && Share.User.UnseenLeagueChange)
            {
                Share.Client.SeenLeagueChange(Share.User.League, Share.User.LeagueIndex);
            }
        }

        private void OnClanInfoClick(ObjectId clanId)
        {
            SetActivePanel(ClanInfoPanel, clanId);
        }

        private void OnClanPerksClick()
        {
        }

        /// <summary>
        /// A panel with tabs shows the tab strip in place of a header title.
        /// </summary>
        private void SetHeaderViewForActivePanel()
        {
            TopEdgeBackgroundForTabs.SetActive(_activePanel.HasTabs);
            Header.Title.SetActive(!_activePanel.HasTabs);
            if (!_activePanel.HasTabs)
            {
                Header.SetText(_activePanel.Header);
            }
        }

        /// <summary>
        /// Pops the latest context, restores that panel from it, and hides the back button once the
        /// history is empty.
        /// </summary>
        private void OnBackButtonClick()
        {
            FindComponents();
            _activePanel.gameObject.SetActive(false);

            WindowContext oldContext = _contextsStack.Pop();
            _activePanel = Type2Panel[oldContext.PanelType];

            _activePanel.RestoreFromContext(oldContext);

            SetHeaderViewForActivePanel();
            if (!_contextsStack.Any())
                Header.SetBack(null);
        }
    }
}
