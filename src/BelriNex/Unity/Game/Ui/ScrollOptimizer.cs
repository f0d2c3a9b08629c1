namespace BelriNex.Unity.Game.Ui
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.UI;

    using global::Unity.Utils;

    /// <summary>
    /// Less component working like "RecycleView" for android.
    /// But while view is new for each data item, here will just update component with new values
    /// So all item classes should work like MVC: Update(ItemData) just update state of gameobject and other garbage.
    /// But also you must attach new view when new item inserted into optimizer and remove when item deleted.
    /// You must call corresponfd function for this actions.
    /// Also this component will take care about ScrollRect position: it will be on top if new item insetred with top on first position and user does not scrolled down
    /// 
    /// Probably it is not required an algorithm for optimization is easy to do, but may be required in scenario with a lot of objects.
    /// </summary>
    /// <typeparam name="TItem">The item type</typeparam>
    public abstract class ScrollOptimizer<TItem> : MonoBehaviour
    {
        public ScrollRect ScrollRect;

        public IList<TItem> Items
        {
            get;
            private set;
        }

        public RectTransform Content
        {
            get;
            private set;
        }

        /// <summary>
        /// Every child of Content counts as a panel, so nothing else may be parented there.
        /// </summary>
        protected void InitContent(IList<TItem> items = null, RectTransform content = null)
        {
            Content = content ?? ScrollRect.content;

            SetItems(items);
        }

        public void RemoveAll()
        {
            // Each removal must detach the last child from Content, or PanelsCount never drops and
            // this never ends.
            while (PanelsCount > 0)
            {
                RemovePanelForItem(Content.GetChild(Content.childCount - 1).gameObject);
            }
        }

        public void SetItems(IList<TItem> items)
        {
            RemoveAll();
            // Null becomes an empty list. A given list is kept by reference: callers change it,
            // then report the change through OnNewItems, OnItemInserted or OnDeleteItem.
            Items = items == null ? new List<TItem>() : items;
            ScrollRect.verticalNormalizedPosition = 1;
            UpdateContent();
        }

        private void Layout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(Content);
        }

        public int PanelsCount
        {
            get
            {
                return Content.childCount;
            }
        }

        private void UpdateContent()
        {
            if (Items.Count > PanelsCount)
            {
                // New panels go to sibling 0, so panel order is the reverse of Items and item 0 is
                // the last child. Example: adding items 0, 1, 2 gives siblings 2, 1, 0.
                for (var i = PanelsCount; i < Items.Count; i++)
                {
                    var obj = GetPanelForItem(i);
                    obj.transform.SetParent(Content, false);
                    obj.transform.SetSiblingIndex(0);
                }
            }
            else if (Items.Count < PanelsCount)
            {
                // Fewer items than panels means a removal was not reported. Panels are never
                // removed here.
                string log_str = string.Empty;
                log_str = System.Environment.StackTrace;
                Debug.LogError("ondelete must have been called! " + log_str);
            }
        }

        public void OnNewItems(bool forceScrollToTop = false)
        {
            // Jump to the top when the list is hidden or empty, or when the first panel's top is
            // less than 60 above the scroll rect's top, which means the user has not scrolled
            // away.
            var needScrollToTop = !gameObject.activeSelf ||
                PanelsCount == 0 ||
                Content.GetChild(0).gameObject.TopWorld() - this.ScrollRect.gameObject.TopWorld() < 60f;
            UpdateContent();
            if (needScrollToTop || forceScrollToTop)
            {
                ScrollRect.verticalNormalizedPosition = 1;
            }
        }

        public void OnItemInserted(int index)
        {
            // The item must already be in Items at this index.
            var obj = GetPanelForItem(index);
            obj.transform.SetParent(Content, false);
            obj.transform.SetSiblingIndex(Index2Sibling(index));
        }

        public void OnItemChanged(int itemIndex, int panelIndex)
        {
            GetPanelForItem(itemIndex, PanelAtIndex(panelIndex));
        }

        public void OnDeleteItem(int index)
        {
            // Call while the panel still exists. The index is mapped against the current child
            // count.
            RemovePanelForItem(PanelAtIndex(index));
        }

        /// <summary>
        /// Item index to sibling index. With 5 panels, item 0 is sibling 4 and item 4 is sibling 0.
        /// </summary>
        private int Index2Sibling(int index)
        {
            return Content.childCount - index - 1;
        }

        private GameObject PanelAtIndex(int index)
        {
            return Content.GetChild(Index2Sibling(index)).gameObject;
        }

        protected abstract void RemovePanelForItem(GameObject obj);

        protected abstract GameObject GetPanelForItem(int index, GameObject obj = null);
    }
}
