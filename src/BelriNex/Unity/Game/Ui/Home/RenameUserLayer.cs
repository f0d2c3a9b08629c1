/*
 * Popup layer where the player enters a user name, kept as one lazily created static instance.
 * ShowDialog builds it on first use and shows it. canCancel decides whether the close button and
 * Close work, and hides the Info text when true. RenameUser checks the trimmed name with Rename(s,
 * false) and only sends Rename(s, true) once that check passes and the Antimat warning step is
 * cleared.
 */
using Common.Nexus;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class RenameUserLayer : UiLayerWithFrame
    {
        public static readonly Antimat Antimat =  new Antimat("<вц>");
        private static RenameUserLayer _layer;

        public TMP_InputField Input;
        public GameObject Warning;
        public GameObject Info;
        public GameObject Window;

        private bool _canCancel;
        private bool _closed;
        private int _fails;

        public static bool IsShown()
        {
            // False before the first ShowDialog.
            return _layer != null && _layer.Active;
        }

        public static void ShowDialog(bool canCancel)
        {
            // Built once, then reused for every later dialog.
            if (_layer == null)
            {
                _layer = Share.UiLayerManager.InstantiateLayer<RenameUserLayer>(LayerUiMode.Popup);
                _layer.gameObject.SetActive(false);
                _layer.Init();
                _layer.Input.onValidateInput = ShareUtils.NameCharacterValidate;
            }
            _layer.Show(canCancel);
        }

        private void Show(bool canCancel)
        {
            RectTransform wrt = Window.RectTransform();
            // Moves the window by the distance between its top and the screen's top edge, so the
            // two line up.
            wrt.position += new Vector3(0, Screen.height - Window.TopWorld(), 0);

            if (QuestsUtils.InTutorial())
            {
                // In the tutorial, reports the whole seconds since Share.StartTime.
                Share.Statistic.SendEvent("wnd_enter_name_open", "t_sec_total",
                    ((int) (System.DateTime.UtcNow - Share.StartTime).TotalSeconds).ToString(), false);
            }
            _closed = false;
            Warning.SetActive(false);
            Info.SetActive(!canCancel);
            Input.text = string.Empty;
            _canCancel = canCancel;
            Header.SetClose(canCancel ? (System.Action) Close : null);
            Active = true;
            Input.Select();
            Input.ActivateInputField();
        }

        private void Init()
        {
            transform.SetAsLastSibling();
            // Names are limited to 12 characters.
            Input.characterLimit = 12;
        }

        public void Close()
        {
            // Does nothing when the dialog was shown without cancel, so a name must be submitted.
            if (_canCancel)
            {
                _closed = true;
                Active = false;
            }
        }

        public void OnEndEdit(string s)
        {
            // Submits only when Enter was pressed this frame, so losing focus alone does not
            // submit.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Return) || UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                RenameUser();
            }
        }

        public void RenameUser()
        {
            // Ignores submits that arrive after the layer was closed.
            if (_closed)
            {
                return;
            }

            string s = Input.text.Trim();

            var result = Share.Client.City.Rename(s, false);
            if (result == ChangeCityReply.Success)
            {
                // If Antimat.RemoveMat changes the name, the first accepted submit only shows
                // Warning and counts a fail; a second submit while Warning is still shown goes
                // through with the same name.
                if (Antimat.RemoveMat(s, false) != s && !Warning.activeSelf)
                {
                    Warning.SetActive(true);
                    Info.SetActive(false);
                    _fails ++;
                    return;
                }
                if (QuestsUtils.InTutorial())
                {
                    Share.Statistic.SendEvent("enter_name_finish", "n_enter", (_fails + 1).ToString(), false);
                }
                Share.Client.City.Rename(s, true);
                _closed = true;
                Active = false;
            }
            else
            {
                _fails ++;
            }
            // The reply box is shown on every failure, and on success only when the dialog could
            // be cancelled.
            if (_canCancel || result != ChangeCityReply.Success)
            {
                MessageBoxLayer.ShowRenameReply(result);
            }
        }
    }
}
