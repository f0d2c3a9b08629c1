/*
 * Drives the base layout editor's on-screen controls and shows the buildings not yet placed in the
 * layout. The owning scene must call Init with its callbacks before any button handler runs,
 * because the handlers invoke those delegates without checking them. UpdateInventory groups the
 * buildings it is given by description id and level and shows one pooled panel per group with its
 * count. OnMove and OnMoveOk switch between the main controls with the inventory and the arrow
 * buttons, and OnOpenControls slides the whole layer sideways.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BaseEditorLayer : UiLayerBase
    {
        public TextMeshProUGUI RemoveModeText;
        public RectTransform ControlsPanel;
        public RectTransform InventoryContent;
        public GameObject InventoryObject;
        public InventoryItemPanel InventoryItemSample;
        public GameObject MoveButtons;

        /// <summary>
        /// True while the layer is shifted sideways; each OnOpenControls call flips it and moves
        /// the layer the other way.
        /// </summary>
        bool _closed;
        /// <summary>
        /// In this class it is read only by UpdateRemoveModeText, to pick the label.
        /// </summary>
        bool _removeMode;
        /// <summary>
        /// Packed (description id, level) key to building count; cleared and refilled on every
        /// UpdateInventory call.
        /// </summary>
        Dictionary<int, int> _items = new Dictionary<int, int>();
        Action _removeAll;
        Action _apply;
        Action _later;
        Action _copyBase;
        Action<int, int> _moveBase;

        protected override bool HaveCloseAnimation
        {
            get { return false; }
        }

        /// <summary>
        /// Stores the scene's handlers; a button pressed before this runs would call a null
        /// delegate.
        /// </summary>
        internal void Init(Action removeAll, Action apply, Action later, Action copyBase, Action<int, int> moveBase)
        {
            _removeAll = removeAll;
            _apply = apply;
            _later = later;
            _copyBase = copyBase;
            _moveBase = moveBase;
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                // Each activation starts with remove mode off and the label to match.
                _removeMode = false;
                UpdateRemoveModeText();
            }
        }

        public void OnOpenControls()
        {
            // Converts the panel's width to world units using the y scale. Example: width 300 and
            // lossy scale 0.5 give 150; with _closed false the layer moves 150 left, and the next
            // call moves it 150 right again.
            float offset = ControlsPanel.GetWidth() * ControlsPanel.lossyScale.y;
            offset = _closed ? offset : -offset;
            var rectTransform = this.RectTransform();
            rectTransform.position = rectTransform.position + new Vector3(offset, 0, 0);
            _closed = !_closed;
        }

        /// <summary>
        /// Reuses the existing child at this index, or takes a new panel from the UI pool and
        /// parents it, so panels are recycled between refreshes.
        /// </summary>
        public InventoryItemPanel InventoryItem(Transform parent, int index)
        {
            InventoryItemPanel itemPanel;
            if (index < parent.childCount)
            {
                itemPanel = parent.GetChild(index).GetComponent<InventoryItemPanel>();
            }
            else
            {
                itemPanel = Share.Pools.UiPool.GetFromPool(InventoryItemSample.gameObject, 3).GetComponent<InventoryItemPanel>();
                itemPanel.gameObject.transform.SetParent(parent, false);
            }

            return itemPanel;
        }

        public void UpdateInventory(IEnumerable<Building> left)
        {
            _items.Clear();
            foreach (var building in left)
            {
                // Packs the description id into the high 16 bits and the level into the low 16, so
                // buildings with the same pair share one key and one panel. Example: id 5, level 3
                // gives 327683; at the Set call, 327683 >> 16 = 5 and 327683 & 0xFFFF = 3. A level
                // above 65535 would spill into the id bits.
                var itemKey = building.DescriptionId << 16 | building.Level;
                _items.Increase(itemKey, 1);
            }

            int i = 0;
            foreach (var itemKey in _items.Keys)
            {
                var itemPanel = InventoryItem(InventoryContent, i++);
                itemPanel.Set(itemKey >> 16, (itemKey & 0xFFFF), _items[itemKey]);
            }

            // i is now the number of panels used; every child from index i on goes back to the
            // pool, so an empty input removes all panels.
            Share.Pools.UiPool.TailChildrenToPool(InventoryContent, i);
        }

        public void OnRemoveAll()
        {
            _removeAll();
        }

        public void OnRemoveMode()
        {
            _removeMode = !_removeMode;
            UpdateRemoveModeText();
        }

        void UpdateRemoveModeText()
        {
            RemoveModeText.text = LangUtils.Lang(_removeMode ? "EditMode.RemoveModeOn" : "EditMode.RemoveModeOff");
        }

        /// <summary>
        /// Hides the main controls and the inventory while the arrow buttons are shown; OnMoveOk
        /// restores them.
        /// </summary>
        public void OnMove()
        {
            MoveButtons.SetActive(true);
            ControlsPanel.gameObject.SetActive(false);
            InventoryObject.SetActive(false);
        }

        public void OnAsBase()
        {
            _copyBase();
        }

        public void OnApply()
        {
            _apply();
        }

        public void OnLater()
        {
            _later();
        }

        public void OnCancel()
        {
            // Closing the scene happens only after the player confirms; nothing is passed to the
            // apply or later callbacks.
            MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("EditMode.Confirm.Cancel"), Scene.Close);
        }

        /// <summary>
        /// Each arrow sends a one-cell step as (dx, dy), with up as positive y.
        /// </summary>
        public void OnUp()
        {
            _moveBase(0, 1);
        }

        public void OnDown()
        {
            _moveBase(0, -1);
        }

        public void OnLeft()
        {
            _moveBase(-1, 0);
        }

        public void OnRight()
        {
            _moveBase(1, 0);
        }

        public void OnMoveOk()
        {
            MoveButtons.SetActive(false);
            ControlsPanel.gameObject.SetActive(true);
            InventoryObject.SetActive(true);
        }
    }
}
