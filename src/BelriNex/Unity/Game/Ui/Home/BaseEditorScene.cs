/*
 * Hosts the base layout editor, keeping a working Layout in _current that all edits change. The
 * constructor creates the layer and wires its buttons to this scene's handlers. On entering the
 * scene stack, _current is built either from the city's current placement, when no saved layouts
 * exist, or from layout 0, then buildings on obstacles are removed and the inventory is refreshed.
 * The working layout reaches the client only in OnLater, which stores it as layout 0, and in
 * OnApply, which stores it and then tries to apply it.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.User;
using Unity.GameEngine;
using UnityEngine;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BaseEditorScene : SceneBase
    {
        BaseEditorLayer _layer;
        /// <summary>
        /// Working layout; replaced wholesale by a successful move and stored to slot 0 only by
        /// OnLater and OnApply.
        /// </summary>
        Layout _current;

        public BaseEditorScene()
            : base("BaseEditor", BackingSceneMode.Generate)
        {
            _layer = InstantiateLayer<BaseEditorLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _layer.Init(OnRemoveAll, OnApply, OnLater, OnCopyBase, OnMove);
        }

        protected override void Init()
        {
        }

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            // Closes the chat opener and makes the chat panel the last sibling, so Unity UI draws
            // it over the editor.
            var chatPanel = Share.PrimaryScenes.Chat;
            if (chatPanel.Opener.isOn)
            {
                chatPanel.Opener.isOn = false;
            }

            chatPanel.transform.SetAsLastSibling();

            InitLayout();
        }

        void InitLayout()
        {
            // With no saved layouts the editor starts from the city's current placement; otherwise
            // it starts from layout slot 0.
            if (Share.City.Layouts.Count == 0)
            {
                _current = new Layout();
                _current.Copy(Share.City);
            }
            else
            {
                _current = new Layout(Share.City.Layouts[0]);
            }

            Debug.LogFormat("left {0} {1}", _current.Left(Share.City.Buildings).Count(), _current.Position.Count);

            // Any reply other than Ok produces a warning that some buildings were removed; they
            // then appear in the inventory through Left.
            if (_current.RemoveOnObstacles(Share.ConfigCity, Share.City) != ChangeCityReply.Ok)
            {
                MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("EditMode.Warning.PartlyRemoved"), true);
            }

            Debug.LogFormat("left2 {0}", _current.Left(Share.City.Buildings).Count());

            _layer.UpdateInventory(_current.Left(Share.City.Buildings));
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            Share.PrimaryScenes.Chat.Attach(this);
        }

        void OnLater()
        {
            Debug.LogFormat("later left {0} {1}", _current.Left(Share.City.Buildings).Count(), _current.Position.Count);
            // Stores the layout in slot 0 without applying it, then leaves the editor.
            Share.Client.City.UpdateLayout(0, _current);
            Close();
        }

        void OnApply()
        {
            Share.Client.City.UpdateLayout(0, _current);
            // The call with false comes first; only an Ok reply leads to the call with true. A
            // saved layout gets a warning shown with sure false, and every failure with sure true.
            var reply = Share.Client.City.ApplyLayout(0, false);
            string msg;
            bool sure = true;
            if (reply == ChangeCityReply.Ok)
            {
                Share.Client.City.ApplyLayout(0, true);
                sure = false;
                msg = global::Unity.Localization.LangUtils.Lang("EditMode.Warning.Saved");
            }
            else if (reply == ChangeCityReply.Overlap)
            {
                msg = global::Unity.Localization.LangUtils.Lang("EditMode.Warning.Overlap");
            }
            else if (reply == ChangeCityReply.InvalidCount || reply == ChangeCityReply.NotAvailable)
            {
                msg = global::Unity.Localization.LangUtils.Lang("EditMode.Warning.InvalidCount");
            }
            else
            {
                msg = global::Unity.Localization.LangUtils.Lang("EditMode.Warning.NeedReset");
            }

            // Every branch above assigns a message, so a warning is always shown, and the scene
            // closes even if applying failed, with the layout still stored in slot 0.
            if (msg != null)
            {
                MessageBoxLayer.Warning(msg, sure);
            }

            Close();
        }

        void OnRemoveAll()
        {
            // Both this handler and OnCopyBase rebuild the inventory from Left after changing the
            // layout.
            _current.Clear(Share.City);
            _layer.UpdateInventory(_current.Left(Share.City.Buildings));
        }

        void OnCopyBase()
        {
            _current.Copy(Share.City);
            _layer.UpdateInventory(_current.Left(Share.City.Buildings));
        }

        void OnMove(int dx, int dy)
        {
            // The move is tried on a separate Layout, and only an Ok result replaces _current, so
            // a rejected move leaves the working layout as it was. Replies other than Overlap and
            // OutOfMap are rejected with no warning.
            var newLayout = new Layout(_current);
            newLayout.Move(Share.City, dx, dy);
            var result = newLayout.RemoveOnObstacles(Share.ConfigCity, Share.City, false);
            if (result == ChangeCityReply.Overlap)
            {
                MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("EditMode.Warning.CantMoveObstacle"), true);
            }
            else if (result == ChangeCityReply.OutOfMap)
            {
                MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("EditMode.Warning.CantMoveBound"), true);
            }

            if (result == ChangeCityReply.Ok)
            {
                _current = newLayout;
            }
        }

        /// <summary>
        /// Returning null gives this scene no touch input state of its own.
        /// </summary>
        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            return null;
        }
    }
}
