/*
 * Hosts two tabs, a user profile shown through UserInfoPanel and clan search shown through
 * ClanSearchScript, and switches between them with Unity toggles. FillPanel opens clan search when
 * given ObjectId.None and the profile otherwise, with the player's own id as the fallback subject.
 * GetContext saves the active tab as the sibling index of its toggle under Tabs, plus the search
 * text, and RestoreFromContext reads that record back to reopen the same view.
 */
using Common.Nexus;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using Utils = Unity.Utils.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class UserInfoAndClanSearchPanel : WindowContentPanel
    {
        public Toggle UserInfoTab;
        public Toggle ClanSearchTab;

        public Transform Tabs;

        public UserInfoPanel UserInfoPanel;
        public ClanSearchScript ClanSearchScript;

        public System.Action<ObjectId> OnClanInfoAction;

        private enum Tab
        {
            UserInfo,
            ClanSearch
        }

        private ObjectId _id;

        private UserInfoAndClanSearchPanel() : base(Home.PanelType.UserInfoAndSearch)
        {
        }

        public override bool HasTabs { get { return true; } }

        public void OnUserInfoTabValueChanged(bool value)
        {
            Utils.ChangeTabView(UserInfoTab, value);

            // The profile view is hidden first and shown again by UserInfoPanel.SetUser once the
            // profile is set, so for another player it stays hidden until the requested profile
            // arrives.
            UserInfoPanel.gameObject.SetActive(false);
            if (value) UserInfoPanel.SetUser(_id);
        }

        public void OnClanSearchTabValueChanged(bool value)
        {
            Utils.ChangeTabView(ClanSearchTab, value);
            if (value) ClanSearchScript.ShowRecommendedClans();
            ClanSearchScript.gameObject.SetActive(value);
        }

        private void SetTabText(Toggle tabToggle, string text)
        {
            // The toggle must have descendants named Active and Inactive, each holding a
            // TextMeshProUGUI, and both get the same text.
            var activeText = Utils.FindRecursive(tabToggle.gameObject, "Active").GetComponentInChildren<TextMeshProUGUI>();
            var inactiveText = Utils.FindRecursive(tabToggle.gameObject, "Inactive").GetComponentInChildren<TextMeshProUGUI>();
            activeText.text = inactiveText.text = text;
        }

        public override void FillPanel(ObjectId id, int activeTab = -1)
        {
            _id = (id != ObjectId.None) ? id : Share.User.Id;
            if (id == ObjectId.None)
            {
                SetTab(Tab.ClanSearch);
            }
            else
            {
                SetTab(Tab.UserInfo);
            }
            SetUserInfoTabText();

            gameObject.SetActive(true);
        }
        
        private void ResetTabs()
        {
            UserInfoTab.isOn = false;
            // Unity's Toggle raises onValueChanged only when isOn changes, so the handlers are
            // called directly to hide both views even if a toggle was already off.
            OnUserInfoTabValueChanged(false);
            ClanSearchTab.isOn = false;
            OnClanSearchTabValueChanged(false);
        }

        private void SetTab(Tab tab)
        {
            var toggle = Tab2Toggle(tab);
            SetTab(toggle);
        }

        private void SetTab(Toggle toggle)
        {
            ResetTabs();
            // A toggle can still be on after ResetTabs, and assigning true again would raise no
            // event, so in that case the handler is invoked by hand.
            if (toggle.isOn)
            {
                toggle.onValueChanged.Invoke(true);
            }
            else
            {
                toggle.isOn = true; //будет поднят флаг Invoke
            }
        }

        private void SetUserInfoTabText()
        {
            SetTabText(UserInfoTab, (_id == Share.User.Id) ? LangUtils.Lang("UserInfo.MyTabName") : LangUtils.Lang("UserInfo.OthersTabName"));
        }

        private Toggle Tab2Toggle(Tab tab)
        {
            switch (tab)
            {
                case Tab.UserInfo:
                    return UserInfoTab;
                case Tab.ClanSearch:
                    return ClanSearchTab;

                default:
                    return null;
            }
        }

        private int GetActiveTabIndex()
        {
            // Every child of Tabs is expected to carry a Toggle; the first one that is on gives
            // the index, and -1 means none is on.
            foreach (Transform t in Tabs)
            {
                if (t.GetComponent<Toggle>().isOn)
                    return t.transform.GetSiblingIndex();
            }
            return -1;
        }

        public override void RestoreFromContext(Home.WindowContext windowContext)
        {
            _id = windowContext.ObjectId;
            SetUserInfoTabText();
            // The saved index is matched against the clan search toggle's sibling index, as
            // GetContext stored it; any other value, including -1, goes through FillPanel, which
            // still picks clan search if the saved id is ObjectId.None.
            if (windowContext.ActiveTab == ClanSearchTab.transform.GetSiblingIndex())
            {
                SetTab(Tab.ClanSearch);
                ClanSearchScript.ShowSearchResult(windowContext.SearchText);
                ClanSearchScript.gameObject.SetActive(true);
                gameObject.SetActive(true);
            }
            else FillPanel(windowContext.ObjectId);
        }

        public override Home.WindowContext GetContext()
        {
            int activeTab = GetActiveTabIndex();
            // Search text is kept only while clan search is active; otherwise an empty string is
            // saved.
            return new Home.WindowContext
            {
                ObjectId = _id,
                ActiveTab = activeTab,
                SearchText = (activeTab == ClanSearchTab.transform.GetSiblingIndex()) ? ClanSearchScript.SearchString.text : string.Empty
            };
        }
    }
}
