/*
 * Base for panels shown inside a window. Type is fixed at construction and Header is set by
 * subclasses. Every panel must save and restore its state through WindowContext, while HasTabs and
 * FillPanel default to no tabs and no action.
 */
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public abstract class WindowContentPanel : MonoBehaviour
    {
        public PanelType Type { get; private set; }
        public string Header { get;  protected set; }

        public abstract void RestoreFromContext(WindowContext windowContext);
        public abstract WindowContext GetContext();

        protected WindowContentPanel(PanelType panelType)
        {
            Type = panelType;
        }

        public virtual bool HasTabs
        {
            get { return false; }
        }

        public virtual void FillPanel(ObjectId id, int activeTab = -1)
        {
        }
    }
}
