/*
 * Form for creating a new clan or editing an existing clan's options. ShowCreate or ShowChange
 * sets the mode and fills the fields, then pushes the scene; entering the scene stack runs Init.
 * Init clears the fields and rolls a random icon only in create mode, so values set by ShowChange
 * survive. Picking a swatch rewrites _icon and rebuilds all three chooser lists. Submitting checks
 * the options, then either creates the clan or changes its options; _creating blocks closing until
 * Result arrives.
 */
using System;
using Common.Nexus;
using Unity.Utils;

using BelriNex.Model.Clan;
using Unity.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class CreateClanLayer : UiLayerWithFrame
    {
        #pragma warning disable 169

        public TMP_InputField Name;
        public TextMeshProUGUI NameLabel;
        public TMP_InputField Desc;
        public TMP_InputField MinRating;
        public GameObject ListButtonPrefab;

        public Image Icon;
        public Toggle Opened;
        public Transform Colors;
        public Transform Patterns;
        public Transform Shapes;
        public CostButton CreateButton;
        public Button OkButton;

        #pragma warning restore 169

        int _icon;
        /// <summary>
        /// Frames counted since Init; Update uses it to trigger one delayed rebuild that scrolls to
        /// the selection.
        /// </summary>
        int _updates;
        bool _creating;
        bool _createMode;
        /// <summary>
        /// The last name for which the profanity warning was shown; submitting that same name again
        /// skips the warning.
        /// </summary>
        string _warned;

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            Init();
        }

        public void ShowCreate()
        {
            _createMode = true;
            OkButton.gameObject.SetActive(false);
            CreateButton.gameObject.SetActive(true);
            Name.gameObject.SetActive(true);
            NameLabel.gameObject.SetActive(false); 
            // The suggested minimum is three quarters of the user's rating minus 300, floored at
            // 0. For example, 2000 gives 1200, and 300 gives 0.
            MinRating.text = Math.Max(Share.User.Rating * 3 / 4 - 300, 0).ToString();
            ShareUtils.Push(Scene);
        }

        public void ShowChange(Model.Clan.Clan profile)
        {
            _createMode = false;
            OkButton.gameObject.SetActive(true);
            CreateButton.gameObject.SetActive(false);
            Name.gameObject.SetActive(false);
            NameLabel.gameObject.SetActive(true);
            Name.text = profile.Options.Name;
            NameLabel.text = profile.Options.Name;
            MinRating.text = profile.Options.MinRating.ToString();
            Desc.text = profile.Options.Description;
            _icon = profile.Options.Icon;
            Opened.isOn = profile.Options.Open;
            ShareUtils.Push(Scene);
        }

        void Init()
        {
            _updates = 0;
            _warned = null;
            if (_createMode)
            {
                Name.text = string.Empty;
                Desc.text = string.Empty;
                _icon = ClanIconHelper.Rand();
                CreateButton.Set(Share.ConfigCity.Misc.ClanCost, OnCreateButtonClick);
                Name.onValidateInput = ShareUtils.NameCharacterValidate;
            }
            
            Header.SetClose(Close);
            UpdateIcons(false);
        }

        void Close()
        {
            if (!_creating)
            {
                Scene.Close();
            }
        }

        protected override void BackButtonPressed()
        {
            Close();
        }

        void Update()
        {
            // Runs only once per Init, on the fourth frame, and rebuilds the lists with scrolling
            // so each list centers on its selected swatch.
            if (_updates == 3)
            {
                UpdateIcons(true);
            }
            ++_updates;
        }

        void SetIcon(int icon)
        {
            _icon = icon;
            UpdateIcons();
        }

        void UpdateIcons(bool scroll = false)
        {
            ClanIconHelper.SetImage(Icon, _icon, true);
            // Color swatches are previewed with shape 1 and the current pattern, but each one's
            // result keeps the current shape and pattern and swaps in only its color pair.
            UpdateList(Colors,
                ClanIconHelper.ColorPairs.Length/2,
                c => ClanIconHelper.MakeIcon(1, ClanIconHelper.Pattern(_icon), ClanIconHelper.ColorPairs[c*2], ClanIconHelper.ColorPairs[c*2 + 1]),
                c => ClanIconHelper.MakeIcon(ClanIconHelper.Shape(_icon), ClanIconHelper.Pattern(_icon), ClanIconHelper.ColorPairs[c*2], ClanIconHelper.ColorPairs[c*2 + 1]),
                scroll);
            // Pattern swatches are previewed with fixed colors, while each one's result keeps the
            // current shape and colors.
            UpdateList(Patterns,
                ClanIconHelper.PatternsMax,
                c => ClanIconHelper.MakeIcon(1, c, 10, 0),
                c => ClanIconHelper.MakeIcon(ClanIconHelper.Shape(_icon), c, ClanIconHelper.Color1(_icon), ClanIconHelper.Color2(_icon)),
                scroll);
            UpdateList(Shapes,
                7, // This number < ClanIconHelper.ShapesMax
                c => ClanIconHelper.MakeIcon(c, 0, 0, 0),
                c => ClanIconHelper.MakeIcon(c, ClanIconHelper.Pattern(_icon), ClanIconHelper.Color1(_icon), ClanIconHelper.Color2(_icon)),
                scroll);
        }

        /// <summary>
        /// Reuses existing children and instantiates the prefab only for missing slots; children
        /// past count are left as they are. A button is highlighted when its result equals the full
        /// packed _icon, and clicking it makes that result the new icon.
        /// </summary>
        void UpdateList(Transform list, int count, Func<int, int> viewMaker, Func<int, int> resultMaker, bool scroll)
        {
            RectTransform selection = null;
            for (var i = 0; i < count; ++i)
            {
                GameObject go;
                if (i >= list.childCount)
                {
                    go = Instantiate(ListButtonPrefab);
                    go.transform.SetParent(list, false);
                }
                else
                {
                    go = list.GetChild(i).gameObject;
                }

                var sw = viewMaker(i);
                var button = go.GetComponent<ClanIconChooserButtonScript>();
                ClanIconHelper.SetImage(button.Icon, sw);

                var result = resultMaker(i);
                button.Index = result;
                var isSelected = result == _icon;
                button.Back.enabled = isSelected;
                if (isSelected)
                {
                    selection = go.RectTransform();
                }

                button.SetAction(SetIcon);
            }

            if (scroll && selection != null)
            {
                // The ScrollRect is expected two levels above the list transform.
                list.parent.parent.gameObject.GetComponent<ScrollRect>().CenterToItem(selection);
            }
        }

        public void OnCreateButtonClick()
        {
            int minRating;
            // Unparsable text leaves minRating at 0, and the value is clamped to 0..10000.
            int.TryParse(MinRating.text.Trim(), out minRating);
            var options = new ClanOptions
            { 
                Name = Name.text.Trim(),
                Icon = _icon,
                Description = Desc.text.Trim(),
                MinRating = MathUtils.Clamp(minRating, 0, 10000),
                Open = Opened.isOn
            };
            ClanReply err;
            if (_createMode)
            {
                // A name that the profanity filter would change triggers a one-time warning.
                // Submitting the same name again goes ahead.
                if (_warned != options.Name && options.Name != RenameUserLayer.Antimat.RemoveMat(options.Name, false))
                {
                    _warned = options.Name;
                    MessageBoxLayer.ShowOkDialog(LangUtils.Lang("CreateClanLayer.Antiat.Header"), LangUtils.Lang("CreateClanLayer.Antiat.Text"), null);
                    return;
                }
                // The country is set only when creating; a change keeps whatever the clan already
                // has.
                options.Country = Share.User.Country;

                err = options.Check();
                if (err == ClanReply.Success)
                {
                    _creating = true;
                    Share.Client.Clan.Create(options, Result);
                }
            }
            else
            {
                err = options.Check();
                if (err == ClanReply.Success)
                {
                    _creating = true;
                    Share.Client.Clan.ChangeOptions(options, Result);
                }
            }
            if (err != ClanReply.Success)
            {
                MessageBoxLayer.ShowCreateClanReply(err);
            }
        }

        void Result(ClanReply res)
        {
            // A successful change shows no message; creation always reports its reply, and any
            // failure is shown.
            if (_createMode || res != ClanReply.Success)
            {
                MessageBoxLayer.ShowCreateClanReply(res);
            }
            _creating = false;
            if (res == ClanReply.Success)
            {
                // On success every scene above the home scene is popped.
                Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene, false);
            }
        }
    }
}
