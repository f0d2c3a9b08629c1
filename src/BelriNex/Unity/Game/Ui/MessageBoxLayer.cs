/*
 * Hosts one shared popup layer that shows modal message boxes (confirmations, errors, text input,
 * "not enough resources" and "cannot build" offers) and short red or white warning toasts. The
 * static Show* and Warning entry points drive the single instance: each dialog is built by
 * UpdateBody, which fills the header and either the message or the input field, and then one
 * UpdateAction* call, which sets the button, stores the click callback and activates the layer.
 * While the layer is open, Update runs an optional per-frame callback that can redraw the box or
 * close it when the game state changes. OnAction and OnClose both end in Close, which clears every
 * stored callback. Warnings raised while the top scene suppresses them are queued in static lists
 * and replayed when the top scene changes.
 */
namespace BelriNex.Unity.Game.Ui
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Game.Audio;
    using Model;
    using Model.Clan;
    using Model.Config;
    using Model.Types;
    using Model.User;
    using TMPro;
    using Unity;
    using global::Unity.Localization;
    using global::Unity.Utils;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class MessageBoxLayer : Home.UiLayerWithFrame
    {
#pragma warning disable 649
        public TMP_InputField InputField;
        public TextMeshProUGUI InputTextTitle;

        public TextMeshProUGUI MessageText;
        public TextMeshProUGUI ActionText;
        public GameObject ActionButtons;
        public GameObject CancelButton;
        public CostButton CostButton;
        public GameObject Window;
        public Image BackgroundImage;
#pragma warning restore 649

        private WarningMessages _warnings;
        /// <summary>
        /// Red warnings queued while the top scene refuses them; static, so the queue survives
        /// until TopSceneChanged finds a scene that accepts red warnings.
        /// </summary>
        private static readonly List<string> HoldWarningsRed = new List<string>();
        /// <summary>
        /// Same queue for white warnings, flushed on its own against the scene's NoWarnings(false)
        /// answer.
        /// </summary>
        private static readonly List<string> HoldWarningsWhite = new List<string>();

        /// <summary>
        /// Callback for the main or cost button. OnAction gives it priority over _inputTextAction,
        /// and Close clears it.
        /// </summary>
        private UnityAction _actionClick;
        /// <summary>
        /// Per-frame callback run by Update while the box is open; it re-checks game state and
        /// redraws or closes the box.
        /// </summary>
        private UnityAction _updateAction;
        private UnityAction<string> _inputTextAction;
        /// <summary>
        /// Live gem price for the cost button. The closure set in UpdateActionCost closes the box
        /// once this reaches zero or below.
        /// </summary>
        private Func<int> _cost;

        /// <summary>
        /// World-to-local shift that aligns the input dialog's window with the layer's top edge.
        /// Its sign records whether the shift is applied: negative while the window is moved up,
        /// positive once Reset has moved it back.
        /// </summary>
        private static Vector3 _offset;
        /// <summary>
        /// The single layer instance. The Show* methods use it directly, so Instantiate must run
        /// before any of them; only Warning calls Instantiate itself.
        /// </summary>
        private static MessageBoxLayer _instance;

        /// <summary>
        /// Lazily creates the popup layer once and returns the same object on every later call.
        /// </summary>
        public static MessageBoxLayer Instantiate()
        {
            if (_instance != null) return _instance;

            _instance = Share.UiLayerManager.InstantiateLayer<MessageBoxLayer>(global::Unity.GameEngine.LayerUiMode.Popup);

            // The layer starts hidden; the UpdateAction* methods set Active to show it.
            _instance.gameObject.SetActive(false);
            _instance.Init();

            // Subscribed only on first creation, so held warnings are flushed once per change of
            // the top scene.
            Share.Scenes.TopChanged += TopSceneChanged;

            return _instance;
        }

        /// <summary>
        /// Replays held warnings when the new top scene accepts that colour. Each list is copied to
        /// an array and cleared before the coroutine starts, because Warning may add to the same
        /// list again if the scene turns them away by delivery time.
        /// </summary>
        private static void TopSceneChanged(global::Unity.GameEngine.SceneBase scene)
        {
            if (HoldWarningsRed.Count > 0 && !scene.NoWarnings(true))
            {
                var ww = HoldWarningsRed.ToArray();
                HoldWarningsRed.Clear();
                Share.PrefabLinks.StartCoroutine(SendHoldedWarnings(ww, true));
            }

            if (HoldWarningsWhite.Count > 0 && !scene.NoWarnings(false))
            {
                var ww = HoldWarningsWhite.ToArray();
                HoldWarningsWhite.Clear();
                Share.PrefabLinks.StartCoroutine(SendHoldedWarnings(ww, false));
            }
        }

        /// <summary>
        /// Spaces replayed warnings 0.3 s apart. Red batches wait a further 0.15 s first, so three
        /// red warnings appear at about 0.15, 0.45 and 0.75 s. Each goes back through Warning,
        /// which checks the current top scene again.
        /// </summary>
        private static IEnumerator SendHoldedWarnings(string[] ww, bool red)
        {
            if (red)
            {
                yield return new WaitForSeconds(0.15f);
            }

            for (var i = 0; i < ww.Length; i++)
            {
                Warning(ww[i], red);
                yield return new WaitForSeconds(0.3f);
            }
        }

        /// <summary>
        /// Shows a toast at once or holds it for TopSceneChanged. Red toasts use the BattleWarning
        /// font prefab and the red alert sound; white ones use BigButton and the white alert sound.
        /// </summary>
        public static void Warning(string txt, bool red = true)
        {
            if (Share.Scenes.TopScene.NoWarnings(red))
            {
                (red ? HoldWarningsRed : HoldWarningsWhite).Add(txt);
            }
            else
            {
                var fonts = Share.PrefabLinks.GetFonts();
                // The text object comes from the UI pool rather than being created, and the
                // warning display receives the pooled wrapper.
                var o = Share.Pools.UiPool.GetPooledObject(red ? fonts.BattleWarning : fonts.BigButton, 3);
                var text = o.Model.GetComponent<TextMeshProUGUI>();
                text.text = txt;
                // Instantiate here lets warnings work before any dialog has created the layer.
                Instantiate()._warnings.Message(o);
                if (red)
                {
                    AudioSoundExt.Play(AudioSounds.RedAlert);
                }
                else
                {
                    AudioSoundExt.Play(AudioSounds.WhiteAlert);
                }
            }
        }

        public static void ShowLowHq(Building building, UnityAction selectHq)
        {
            _instance.InitLowHq(building, selectHq);
        }

        public static void ShowCantUpgrade(Building building, UnityAction upgrade, int count = 1)
        {
            _instance.InitCantUpgrade(building, upgrade, count);
        }

        public static void ShowCantRemoveObstacle(Obstacle obstacle, UnityAction removeObstacle)
        {
            _instance.InitCantRemoveObstacle(obstacle, removeObstacle);
        }

        public static void ShowCantBuild(Home.SelectedBuilding building, FVector pos, Rotation rot, UnityAction build)
        {
            _instance.InitCantBuild(building, pos, rot, build);
        }

        public static void ShowCantBoost(Building building, ChangeCityReply code)
        {
            _instance.InitCantBoost(building, code);
        }

        public static void ShowNotEnough(Cost cost, UnityAction action = null, string text = null)
        {
            _instance.InitNotEnough(cost, action, 0, text);
        }

        public static void ShowMoreGems()
        {
            _instance.InitMoreGems();
        }

        /// <summary>
        /// Chooses the "B" or "O" variant of the header and message keys, depending on whether obj
        /// is a building or an obstacle description. A non-null obj of any other type makes the
        /// ObstacleDescription cast throw.
        /// </summary>
        public static void ShowConfirmImmediate(Description obj, Func<int> cost, UnityAction action)
        {
            var isBuilding = obj is BuildingDescription;
            var b = isBuilding ? "B" : "O";
            var header = 
                LangUtils.Lang($"MessageBox.ConfirmImmediateBuild.Header{b}");
            var objectName = isBuilding ? 
                ShareUtils.DisplayName((BuildingDescription)obj) : ShareUtils.DisplayName((ObstacleDescription)obj);
            var text = 
                LangUtils.Lang($"MessageBox.ConfirmImmediateBuild.Message{b}", objectName);
            _instance.InitConfirmImmediate(header, text, cost, action);
        }

        public static void ShowPveConfirmImmediate(Func<int> cost, UnityAction action)
        {
            _instance.InitConfirmImmediate(
                LangUtils.Lang("MessageBox.ConfirmImmediatePve.Header"), 
                LangUtils.Lang("MessageBox.ConfirmImmediatePve.Message"), cost, action);
        }
        
        public static void ShowCantAttack(AttackResult reply)
        {
            _instance.InitCantAttack(reply);
        }

        public static void ShowRequestHelpReply(ClanReply reply)
        {
            _instance.RequestHelpReply(reply);
        }

        public static void ShowRenameReply(Model.User.ChangeCityReply renameReply)
        {
            _instance.InitRenameReply(renameReply);
        }

        public static void ShowInviteReply(ClanReply inviteReply)
        {
            _instance.InitInviteReply(inviteReply);
        }

        public static void ShowCreateClanReply(ClanReply createClanReply)
        {
            _instance.InitCreateClanReply(createClanReply);
        }

        /// <summary>
        /// Turns a join-clan server reply into a toast. Only Success is white; every other reply is
        /// red, and unlisted replies fall back to the generic Failed text and are logged.
        /// </summary>
        public static void ShowJoinClanReply(ClanReply reply, string clanName)
        {
            string msg;
            var red = true;
            const string JoinClanLocalizationPrefix = "MessageBox.JoinClan.";

            switch (reply)
            {
                case ClanReply.Success:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "Success", clanName); red = false;
                    break;

                case ClanReply.NoSuchMember:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "NoSuchMember", clanName);
                    break;

                case ClanReply.InvitationRequired:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "InvitationRequired", clanName);
                    break;

                case ClanReply.EmptyClan:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "EmptyClan");
                    break;

                case ClanReply.NoSpace:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "NoSpace");
                    break;

                case ClanReply.InOtherClan:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "InOtherClan");
                    break;

                case ClanReply.RequestAlreadySent:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "RequestAlreadySent");
                    break;

                case ClanReply.LowRating:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "LowRating");
                    break;

                default:
                    msg = LangUtils.Lang(JoinClanLocalizationPrefix + "Failed");
                    Debug.LogWarning("Unhandled JoinClan reply: ClanReply = " + reply);
                    break;
            }
            Warning(msg, red);
        }

        public static void ShowLeaveClanDialog(Action<ClanReply> leaveClanReplyHandler, string clanName)
        {
            // The leave request is sent only if the player confirms the dialog.
            UnityAction action = () => Share.Client.Clan.Leave(leaveClanReplyHandler);

            const string localizationPrefix = "MessageBox.";
            _instance.UpdateBody(LangUtils.Lang(localizationPrefix + "ConfirmationHeader"),
                LangUtils.Lang(localizationPrefix + "LeaveClan.Question", clanName), false, 0)
                .UpdateActionTextLang("Yes", action, true);
        }

        /// <summary>
        /// With no action given, the button falls back to Close, and an empty label shows the
        /// localized "Ok".
        /// </summary>
        public static void ShowError(string message, UnityAction action = null, string actionText = null)
        {
            const string localizationPrefix = "MessageBox.";
            _instance.UpdateBody(LangUtils.Lang(localizationPrefix + "ErrorHeader"), message, false, 0).UpdateActionTextLang(actionText, action);
        }

        /// <summary>
        /// Asks for confirmation before calling Application.Quit.
        /// </summary>
        public static void TryQuit()
        {
            const string localizationPrefix = "MessageBox.";
            ShowConfirmationDialog(LangUtils.Lang(localizationPrefix + "QuitGame.Question"), Application.Quit);
        }

        public static void ShowConfirmationDialog(string question, UnityAction action)
        {
            const string localizationPrefix = "MessageBox.";
            _instance.UpdateBody(LangUtils.Lang(localizationPrefix + "ConfirmationHeader"), question, false, 0).UpdateActionTextLang("Yes", action, true);
        }

        /// <summary>
        /// The string overloads below differ in how the button label is produced. "Yes" goes
        /// through localization lookup; buttonText is used as given.
        /// </summary>
        public static void ShowConfirmationDialog(string header, string question, UnityAction action)
        {
            _instance.UpdateBody(header, question, false, 0).UpdateActionTextLang("Yes", action, true);
        }

        public static void ShowConfirmationDialog(string header, string question, string buttonText, UnityAction action)
        {
            _instance.UpdateBody(header, question, false, 0).UpdateActionText(buttonText, action, true);
        }

        public static void ShowConfirmationDialog(string header, string question, string buttonText, UnityAction action, string cancelButtonText)
        {
            _instance.UpdateBody(header, question, false, 0).UpdateActionText(buttonText, action, true, cancelButtonText);
        }

        public static void ShowOkDialog(string header, string txt, UnityAction action = null)
        {
            _instance.UpdateBody(header, txt).UpdateActionText(LangUtils.Lang("Ok"), action);
        }

        public static void ShowCancelBuildingConfirmation(Building building, string question, UnityAction action)
        {
            _instance.InitCancelBuildingConfirmation(building, question, action);
        }

        /// <summary>
        /// Opens a text-input dialog for the invite message and sends the invite with the trimmed
        /// text when it is confirmed; the server reply comes back through ShowInviteReply.
        /// </summary>
        public static void ShowClanInvite(ObjectId whom, string name)
        {
            ShowInputTextDialog(LangUtils.Lang("MessageBox.Invite", name), LangUtils.Lang("MessageBox.InviteLabel"), s =>
            Share.Client.Clan.Invite(whom, s, ShowInviteReply));
        }

        /// <summary>
        /// Shows the input-field variant with a localized Cancel button and then lifts the window
        /// to the layer's top edge.
        /// </summary>
        public static void ShowInputTextDialog(string header, string title, UnityAction<string> action, string actionText = null, int limit = 0)
        {
            _instance
                .UpdateBody(header, title, true, limit)
                .UpdateActionInputText(action, actionText, true, LangUtils.Lang("Cancel"));
            var win = _instance.Window.RectTransform();
            // The offset is measured once, from world-space top edges, and cached in the static
            // field; dividing by lossyScale.y converts it to the window's local units. Example:
            // layer top 500, window top 300, scale 0.5 gives an offset of 400.
            if (_offset == Vector3.zero)
            {
                // calc offsets
                var max = _instance.Window.transform.TransformPoint(win.rect.max).y;
                var max2 = _instance.transform.TransformPoint(_instance.RectTransform().rect.max).y;
                _offset = new Vector3(0, max2 - max, 0)/win.lossyScale.y;
            }
            win.localPosition += _offset; 
            // Flipping the sign marks the window as shifted, so Reset adds the now negative offset
            // to move it back and flips it positive again.
            _offset.y *= -1;
        }

        /// <summary>
        /// Offers unit production and polls every frame, closing the box by itself as soon as the
        /// city has units.
        /// </summary>
        public static void ShowZeroUnits(UnityAction produce)
        {
            _instance._updateAction = () =>
            {
                if (Share.City.Weapons.HasUnitsWithClan)
                {
                    _instance.Close();
                }
            };
            _instance.UpdateBodyLang("MessageBox.ZeroUnits.Header", "MessageBox.ZeroUnits.Message")
                .UpdateActionTextLang("MessageBox.ZeroUnits.Action", produce);
        }

        public static void ShowZeroUnits(Building barrack, UnityAction action)
        {
            _instance._updateAction = () =>
            {
                if (Share.City.Weapons.HasUnitsWithClan)
                {
                    _instance.Close();
                }
            };
            // Price of finishing the barrack's current job at once; 0 when no worker is attached,
            // and a price at or below zero closes the box.
            Func<int> cost = () =>
            {
                var worker = barrack.Worker();
                return worker == null ? 0 : worker.ImmediateCompleteCost().Value;
            };
            _instance.UpdateBodyLang("MessageBox.ZeroUnits.Header", "MessageBox.ZeroUnits.NoBarracks.Message")
                .UpdateActionCost(ResourceId.Gems, cost, action);
        }

        /// <summary>
        /// Wired to the input field's end-edit event. The action fires only if Return or keypad
        /// Enter went down this frame, so losing focus by clicking elsewhere does not submit the
        /// text.
        /// </summary>
        public void OnEndEdit()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) OnAction();
        }

        /// <summary>
        /// Tells the player which headquarters level the building's next level needs.
        /// </summary>
        private void InitLowHq(Building building, UnityAction selectHq)
        {
            var level = building.NextLevelDescription.RequiresHq;
            var name = ShareUtils.DisplayName(building.Description);
            const string localizationPrefix = "MessageBox.LowHq.";
            UpdateBody(LangUtils.Lang(localizationPrefix + "Header", level), LangUtils.Lang(localizationPrefix + "Message", level, name));
            UpdateActionTextLang(LangUtils.Lang(localizationPrefix + "Action"), selectHq);
        }

        private void InitCantUpgrade(Building building, UnityAction upgrade, int count = 1)
        {
            // BuildUpdate overwrites CompleteCost with 0 or a real builder price before comparing,
            // so a stored -1 keeps the first comparison from matching and the box is drawn on the
            // first pass.
            _prevState.CompleteCost = -1;
            // Re-evaluated every frame through Update. The upgrade price is multiplied by count (a
            // price of 100 with count 3 needs 300), and the NoResources flag is added when stock
            // is below that total, on top of whatever the service reply already holds.
            _updateAction = () =>
            {
                var cost = Share.City.Buildings.Cost(building.Description, building.Level + 1, false) * count;
                var code = Share.CityService.Upgrade(building.Index, false);
                var resources = Share.City.Resources.Value;
                if (resources[cost.Resource] < cost.Value)
                {
                    code |= ChangeCityReply.NoResources;
                }

                var state = new BuildUpdateState
                {
                    Result = code,
                    Cost = cost,
                    Description = building.Description,
                    Building = null,
                    Action = upgrade
                };
                BuildUpdate(state);
            };
            // Called once at once so the box is filled in this frame, not on the next Update.
            _updateAction();
        }

        private void InitCantRemoveObstacle(Obstacle obstacle, UnityAction removeObstacle)
        {
            _prevState.CompleteCost = -1;
            _updateAction = () =>
            {
                var state = new BuildUpdateState
                {
                    Result = Share.CityService.RemoveObstacle(obstacle.Index, false),
                    Description = obstacle.Description,
                    Action = removeObstacle,
                    Building = null,
                    Cost = obstacle.Description.CollectCost
                };
                BuildUpdate(state);
            };
            _updateAction();
        }

        private void InitCantBuild(Home.SelectedBuilding building, FVector pos, Rotation rot, UnityAction build)
        {
            // Same forced redraw as in InitCantUpgrade. Here Building holds the placed selection,
            // so the Overlap case can offer to move it.
            _prevState.CompleteCost = -1;
            _updateAction = () =>
            {
                // A new building is priced at level 1.
                var cost = Share.City.Buildings.Cost(building.BuildingDescription, 1, false);
                var state = new BuildUpdateState
                {
                    Result = Share.CityService.Build(building.BuildingDescription, pos, rot, false),
                    Description = building.BuildingDescription,
                    Action = build,
                    Building = building,
                    Cost = cost
                };
                BuildUpdate(state);
            };
            _updateAction();
        }

        /// <summary>
        /// Only the NoResources reply is handled. Any other code leaves the layer untouched; with
        /// NoResources, the boost config's price goes to the not-enough dialog.
        /// </summary>
        private void InitCantBoost(Building building, ChangeCityReply code)
        {
            if (code == ChangeCityReply.NoResources)
            {
                BoostConfig not;
                building.BoostAvailable(out not);
                ShowNotEnough(not.Cost, null);
            }
        }

        private void InitCancelBuildingConfirmation(Building building, string question, UnityAction action)
        {
            // Closes the confirmation by itself once construction ends. ShowConfirmationDialog
            // leaves _updateAction untouched, so this check stays active.
            _updateAction = () =>
            {
                if (!building.UnderConstruction) Close();
            };
            ShowConfirmationDialog(question, action);
        }

        /// <summary>
        /// Snapshot of one BuildUpdate pass. As a struct, Equals compares every field, including
        /// the delegate and cost, so a frame whose snapshot matches the previous one skips the
        /// redraw.
        /// </summary>
        private struct BuildUpdateState
        {
            public bool PleaseBuildBuilder;

            public string TargetName;
            public IWorker Builder;
            public string TextID;
            public int CompleteCost;
            public Cost Cost;
            public Description Description;
            public ChangeCityReply Result;
            public Home.SelectedBuilding Building;
            public UnityAction Action;

            /// <summary>
            /// True when even a full storage could not hold the price, so buying the missing amount
            /// cannot help.
            /// </summary>
            public bool LowStorageCapacity
            {
                get { return Share.City.Buildings.ResourceCapacity(Cost.Resource) < Cost.Value; }
            }

            public bool NoBuilders
            {
                get { return ((Result & ChangeCityReply.Busy) == ChangeCityReply.Busy); }
            }

            public bool NoResources
            {
                get { return ((Result & ChangeCityReply.NoResources) == ChangeCityReply.NoResources); }
            }

            public bool WrongPosition
            {
                // True when either placement flag is set in the reply.
                get { return (Result & (ChangeCityReply.OutOfMap | ChangeCityReply.Overlap)) != 0; }
            }

            public override string ToString()
            {
                return "PleaseBuildBuilder = " + PleaseBuildBuilder + " TargetName = " + TargetName + " Builder = " + Builder
                       + " TextID = " + TextID + " CompleteCost = " + CompleteCost + " Cost = " + Cost
                       + " Description = " + Description + " Result = " + Result
                       + " Building = " + Building + " Action = " + Action;
            }
        }

        private BuildUpdateState _prevState;

        /// <summary>
        /// Picks one message from the reply flags, in this priority: no worker exists, storage too
        /// small, all workers busy (optionally also short of the resource), short of the resource,
        /// bad placement, otherwise close.
        /// </summary>
        private void BuildUpdate(BuildUpdateState newstate)
        {
            // The derived fields are reset before use so the Equals check compares freshly
            // computed values only.
            newstate.CompleteCost = 0;
            newstate.Builder = null;
            newstate.TargetName = String.Empty;
            if (newstate.NoBuilders)
            {
                // The busy worker chosen by Min is the one the offer will finish at once.
                newstate.Builder = Share.User.City.Workers.Min();
                if (newstate.Builder != null)
                {
                    // Two-letter key suffix: the first letter says whether the worker is busy on a
                    // building, the second whether the target is a building. A worker building a
                    // house while the player clears an obstacle gives "BO", so the text key is
                    // "MessageBO".
                    newstate.TextID =
                        (newstate.Builder is WorkerBuilding ? "B" : "O") +
                        (newstate.Description is BuildingDescription ? "B" : "O");
                    newstate.TargetName = newstate.Builder.AcceptEx<WorkerDisplayNameVisitor>(new WorkerDisplayNameVisitor()).Result;
                    var completeCost = newstate.Builder.ImmediateCompleteCost();
                    newstate.CompleteCost = completeCost.Value;
                }
                else
                {
                    newstate.PleaseBuildBuilder = true;
                }
            }
            // Stops per-frame callers from redrawing the box, or repeating a warning toast, while
            // nothing has changed.
            if (newstate.Equals(_prevState)) return;
            _prevState = newstate;
            if (newstate.PleaseBuildBuilder)
            {
                // This fallback text is fixed and not localized.
                UpdateBody("No workers", "Please, build worker's house first");
                UpdateActionText();
            }
            else if (newstate.LowStorageCapacity)
            {
                // Storage-capacity problems only produce a toast; the message box content is not
                // changed.
                if (newstate.Description is ObstacleDescription)
                {
                    Warning(LangUtils.Lang("Warning.NotEnoughRes"));
                }
                else
                {
                    Warning(LangUtils.Lang("Warning.LowCapacity"));
                }
            }
            else if (newstate.NoBuilders)
            {
                // The ".<resource name>" suffix selects the key group that also mentions the
                // missing resource.
                var state = "MessageBox.AllWorkersBusy" + (newstate.NoResources ? ("." + Model.Types.Resources.Name(newstate.Cost.Resource)) : String.Empty);
                var text = "Message" + newstate.TextID;
                var objectName = newstate.Description is ObstacleDescription 
                    ? ShareUtils.DisplayName((ObstacleDescription)newstate.Description) : ShareUtils.DisplayName((BuildingDescription)newstate.Description);
                // Missing amount, for example a price of 1000 wood with 700 in stock leaves 300 to
                // buy.
                var resourceLack = newstate.Cost.Value - Share.User.City.Resources.Value[newstate.Cost.Resource];
                var message = newstate.NoResources
                                  ? Lang.Instance.FormatP(state, text, newstate.TargetName, resourceLack, objectName)
                                  : Lang.Instance.FormatP(state, text, newstate.TargetName, objectName);
                // One gem price covers both problems: finishing the worker's job now plus buying
                // the missing resources. For example, 12 gems for the job plus 8 for the shortage
                // makes a 20-gem button.
                var cost = newstate.CompleteCost + (newstate.NoResources ? Share.ConfigCity.Shop.ResourcePrice(resourceLack, newstate.Cost.Resource) : 0);
                UpdateBody(Lang.Instance[state, "Header"], message);
                // This uses the fixed-price overload, which leaves _updateAction in place, so the
                // caller's per-frame check keeps running and can redraw when the state changes.
                UpdateActionCost(ResourceId.Gems, cost, () =>
                    {
                        // The order matters: the resources are bought and the worker freed before
                        // the original action runs, so that action finds both.
                        if (newstate.NoResources)
                        {
                            Share.CityService.BuyResource(resourceLack, newstate.Cost.Resource, true);
                        }
                        Share.CityService.ImmediateBuild(Share.City.Workers.IndexOf(newstate.Builder), true);
                        newstate.Action();
                    });
            }
            else if (newstate.NoResources)
            {
                InitNotEnough(newstate.Cost, newstate.Action);
            }
            else if (newstate.WrongPosition)
            {
                // Stops re-evaluation, so the overlap message stays until the player acts.
                _updateAction = null;
                UpdateBodyLang("MessageBox.Overlap.Header", "MessageBox.Overlap.Message");
                if (newstate.Building == null)
                {
                    UpdateActionText();
                }
                else
                {
                    // Moves the selection to a free spot and closes.
                    UpdateActionTextLang("MessageBox.Overlap.Action", () =>
                        {
                            if (newstate.Building != null) newstate.Building.MoveToFreePlace();
                            Close();
                        });
                }
            }
            else
            {
                // A non-success reply that fits none of the branches is only logged, and the box
                // closes.
                if (newstate.Result != ChangeCityReply.Success) Debug.LogWarning("Undefined building error=" + newstate.Result);
                Close();
            }
        }

        /// <summary>
        /// Offers to buy a missing resource with gems. A gem shortage goes to the gem-shop prompt
        /// instead, and a storage capacity below the price gives only a toast.
        /// </summary>
        private void InitNotEnough(Cost cost, UnityAction onBuy, int baseCost = 0, string text = null)
        {
            if (cost.Resource == ResourceId.Gems)
            {
                InitMoreGems();
                return;
            }
            if (Share.City.Buildings.ResourceCapacity(cost.Resource) < cost.Value)
            {
                Warning(LangUtils.Lang("Warning.LowCapacity"));
                return;
            }
            // For example, a price of 1000 with 700 in stock means 300 are missing; the shop price
            // for those 300 is added to baseCost.
            var resourceLack = cost.Value - Share.City.Resources.Value[cost.Resource];
            baseCost += Share.ConfigCity.Shop.ResourcePrice(resourceLack, cost.Resource);
            var s = Model.Types.Resources.Name(cost.Resource);

            // A caller's text replaces the default message, while the header always comes from the
            // resource's key.
            var message = text ?? LangUtils.Lang("MessageBox.NotEnough" + s + ".Message", resourceLack.ToStringWithSpaces());
            UpdateBody(LangUtils.Lang("MessageBox.NotEnough" + s + ".Header"), message);
            UpdateActionCost(ResourceId.Gems, baseCost, () =>
                {
                    // Buys exactly the missing amount, then runs the caller's follow-up if one was
                    // given.
                    Share.CityService.BuyResource(resourceLack, cost.Resource, true);
                    if (onBuy != null) onBuy();
                });
        }

        /// <summary>
        /// Only NoUnits, NoResources and Shutdown produce a red toast; other results are logged and
        /// show nothing.
        /// </summary>
        private void InitCantAttack(AttackResult reply)
        {
            const string localizationPrefix = "MessageBox.FindEnemy.";
            string msgTextId = null;

            switch (reply)
            {
                case AttackResult.NoUnits:
                    msgTextId = localizationPrefix + "NoUnits";
                    break;

                case AttackResult.NoResources:
                    msgTextId = localizationPrefix + "NoResources";
                   break;

                case AttackResult.Shutdown:
                    msgTextId = localizationPrefix + "Shutdown";
                    break;

                default:
                    Debug.Log("InitCantAttack. Wrong AttackResult=" + reply);
                    break;
            }

            if (!string.IsNullOrEmpty(msgTextId))
            {
                Warning(LangUtils.Lang(msgTextId));
            }

        }

        /// <summary>
        /// Success gives a white toast; NoSpace and every other reply give red ones.
        /// </summary>
        private void RequestHelpReply(ClanReply reply)
        {
            var red = true;
            string messageLangId;
            switch (reply)
            {
                case ClanReply.NoSpace:
                    messageLangId = "MessageBox.ClanHelp.NoSpace";
                    break;

                case ClanReply.Success:
                    messageLangId = "MessageBox.ClanHelp.Success";
                    red = false;
                    break;

                default:
                    messageLangId = "MessageBox.ClanHelp.Fail";
                    break;
            }
            Warning(LangUtils.Lang(messageLangId), red);
        }

        /// <summary>
        /// Uses the live-price overload, so the box closes by itself when the immediate-completion
        /// price drops to zero or below.
        /// </summary>
        private void InitConfirmImmediate(string header, string text, Func<int> cost, UnityAction action)
        {
            UpdateBody(header, text);
            UpdateActionCost(ResourceId.Gems, cost, action);
        }

        /// <summary>
        /// The action button opens the shop's treasure category.
        /// </summary>
        private void InitMoreGems()
        {
            UpdateBodyLang("MessageBox.MoreGems.Header", "MessageBox.MoreGems.Message");
            UpdateActionTextLang("MessageBox.MoreGems.Action", Share.PrimaryScenes.ShopScene.ShowTreasureCategory);
        }

        private void InitRenameReply(Model.User.ChangeCityReply renameReply)
        {
            string msg;
            bool red = true;
            const string LocalizationPrefix = "MessageBox.RenameUserLayer.";

            switch (renameReply)
            {
                case Model.User.ChangeCityReply.Success:
                    msg = LangUtils.Lang(LocalizationPrefix + "Success"); red = false;
                    break;

                case Model.User.ChangeCityReply.AlreadyNamed:
                    msg = LangUtils.Lang(LocalizationPrefix + "AlreadyNamed");
                    break;

                case Model.User.ChangeCityReply.InvalidCount:
                    // The fixed numbers are passed as format arguments into the localized text.
                    msg = LangUtils.Lang(LocalizationPrefix + "InvalidCount", 3, 12);
                    break;

                default:
                    msg = LangUtils.Lang(LocalizationPrefix + "Failed");
                    Debug.Log("RenameUserFailed. ChangeCityReply=" + renameReply);
                    break;
            }

            Warning(msg, red);
        }

        /// <summary>
        /// NoSpace and EmptyClan reuse the join-clan texts; other unlisted replies are logged and
        /// shown as Failed.
        /// </summary>
        private void InitInviteReply(ClanReply inviteReply)
        {
            string msgTextId;
            var red = true;
            const string localizationPrefix = "MessageBox.InviteUser.";
            const string joinClanPrefix = "MessageBox.JoinClan.";
            switch (inviteReply)
            {
                case ClanReply.Success:
                    msgTextId = localizationPrefix + "Success";
                    red = false;
                    break;

                case ClanReply.InOtherClan:
                    msgTextId = localizationPrefix + "InOtherClan";
                    break;

                case ClanReply.AlreadyMember:
                    msgTextId = localizationPrefix + "AlreadyMember";
                    break;

                case ClanReply.Denied:
                    msgTextId = localizationPrefix + "Denied";
                    break;

                case ClanReply.AlreadyInvited:
                    msgTextId = localizationPrefix + "AlreadyInvited";
                    break;

                case ClanReply.NoSpace:
                    msgTextId = joinClanPrefix + "NoSpace";
                    break;

                case ClanReply.EmptyClan:
                    msgTextId = joinClanPrefix + "EmptyClan";
                    break;

                default:
                    msgTextId = localizationPrefix + "Failed";
                    Debug.Log("CantInviteUser. ClanReply=" + inviteReply);
                    break;
            }
            Warning(LangUtils.Lang(msgTextId), red);
        }

        /// <summary>
        /// Maps a create-clan reply to a toast. BadIcon is logged as an error but shown as the
        /// generic failure, and fixed numbers are passed into the BadName and BadDescription texts.
        /// </summary>
        private void InitCreateClanReply(ClanReply createClanReply)
        {
            string msg;
            bool red = true;
            const string LocalizationPrefix = "MessageBox.CreateClan.";

            switch (createClanReply)
            {
                case ClanReply.Success:
                    msg = LangUtils.Lang(LocalizationPrefix + "Success"); red = false;
                    break;

                case ClanReply.AlreadyMember:
                    msg = LangUtils.Lang(LocalizationPrefix + "AlreadyMember");
                    break;

                case ClanReply.BadName:
                    msg = LangUtils.Lang(LocalizationPrefix + "BadName", 3, 12);
                    break;

                case ClanReply.BadDescription:
                    msg = LangUtils.Lang(LocalizationPrefix + "BadDescription", 100);
                    break;

                case ClanReply.BadIcon:
                    Debug.LogError("Bad icon reply");
                    msg = LangUtils.Lang(LocalizationPrefix + "Failed");
                    break;

                default:
                    msg = LangUtils.Lang(LocalizationPrefix + "Failed");
                    Debug.Log("CantCreateClan. ClanReply=" + createClanReply);
                    break;
            }

            Warning(msg, red);
        }

        /// <summary>
        /// Empty or null keys become empty text instead of being looked up.
        /// </summary>
        private MessageBoxLayer UpdateBodyLang(string headerTextId, string textId, bool asInputText = false)
        {
            return UpdateBody(string.IsNullOrEmpty(headerTextId) ? string.Empty : LangUtils.Lang(headerTextId),
                string.IsNullOrEmpty(textId) ? string.Empty : LangUtils.Lang(textId), asInputText);
        }

        /// <summary>
        /// Switches the body between message mode and input mode and returns this so an
        /// UpdateAction* call can be chained after it.
        /// </summary>
        private MessageBoxLayer UpdateBody(string headerText, string text, bool asInputText = false, int limit = 0)
        {
            if (_instance == null) throw new Exception("MessageBoxLayer was not created");

            Header.SetText(headerText);
            InputField.transform.parent.gameObject.SetActive(asInputText);
            MessageText.gameObject.SetActive(!asInputText);
            if (asInputText)
            {
                InputTextTitle.text = text;
                InputField.text = String.Empty;
                // A limit of 0 means the chat's maximum message length.
                InputField.characterLimit = limit == 0 ? Share.Client.Chat.MaxMessageLen : limit;
                InputField.onValidateInput = ValidateInput;
                // Turns off the background image's raycast blocking while in input mode; Reset
                // turns it back on.
                BackgroundImage.raycastTarget = false;
            }
            else
            {
                MessageText.text = text;
            }
            return this;
        }

        /// <summary>
        /// TextMeshPro validation hook: returning '\0' rejects the typed character. Line breaks are
        /// accepted only while the text holds fewer than 10 '\n', so with 9 one more fits and with
        /// 10 it is refused. Tab is always accepted, and other characters go to CheckChar.
        /// </summary>
        private char ValidateInput(string text, int charindex, char addedchar)
        {
            if (addedchar == '\n' || addedchar == '\r')
            {
                return (CountLines(text) < 10) ? addedchar : '\0';
            }
            if (addedchar == '\t')
            {
                return addedchar;
            }
            return ShareUtils.CheckChar(addedchar) ? addedchar : '\0';
        }

        /// <summary>
        /// Counts only '\n', so a '\r' does not count toward the line limit.
        /// </summary>
        private int CountLines(string txt)
        {
            int count = 0;
            for (int i = 0; i < txt.Length; i++)
            {
                if (txt[i] == '\n') ++count;
            }
            return count;
        }

        private void UpdateActionTextLang(string actionText = null, UnityAction actionClick = null, bool showCancel = false, string cancelText = null)
        {
            // The same string is passed as key and fallback, so callers may pass either a key or
            // ready text.
            UpdateActionText(Lang.Instance.GetOrDefault(actionText, actionText), actionClick, showCancel, cancelText);
        }

        /// <summary>
        /// Configures the plain button mode: the label defaults to the localized "Ok", the click
        /// defaults to Close, and the cost button is hidden before the layer is shown.
        /// </summary>
        private void UpdateActionText(string actionText = null, UnityAction actionClick = null, bool showCancel = false, string cancelText = null)
        {
            ActionText.text = string.IsNullOrEmpty(actionText) ? LangUtils.Lang("Ok") : actionText;
            _actionClick = actionClick ?? Close;
            ActionButtons.SetActive(true);
            ShowCancelButton(showCancel, cancelText);
            CostButton.gameObject.SetActive(false);
            Active = true;
        }

        /// <summary>
        /// When shown, the cancel label defaults to the localized "No".
        /// </summary>
        private void ShowCancelButton(bool showCancel, string cancelText)
        {
            CancelButton.SetActive(showCancel);
            if (!showCancel) return;

            var txt = CancelButton.FindComponentRecursive<TextMeshProUGUI>();
            txt.text = string.IsNullOrEmpty(cancelText) ? LangUtils.Lang("No") : cancelText;
        }

        private void UpdateActionInputText(UnityAction<string> inputTextAction, string actionText = null, bool showCancel = false, string cancelText = null)
        {
            ActionText.text = String.IsNullOrEmpty(actionText) ? LangUtils.Lang("Ok") : actionText;
            _inputTextAction = inputTextAction;
            // Clearing the click callback sends OnAction to the input callback instead.
            _actionClick = null;
            ActionButtons.SetActive(true);
            CancelButton.SetActive(false);
            ShowCancelButton(showCancel, cancelText);
            CostButton.gameObject.SetActive(false);
            Active = true;

            // The field is focused automatically only on desktop devices.
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                InputField.ActivateInputField();
            }
        }

        /// <summary>
        /// Fixed-price variant. It leaves _updateAction untouched, so any per-frame check set
        /// earlier keeps running.
        /// </summary>
        private void UpdateActionCost(ResourceId resource, int cost, UnityAction actionClick)
        {
            _actionClick = actionClick;
            CostButton.Set(resource, cost, OnAction);
            ActionButtons.SetActive(false);
            CostButton.gameObject.SetActive(true);
            Active = true;
        }

        /// <summary>
        /// Live-price variant. It replaces _updateAction, so a caller's earlier per-frame check no
        /// longer runs, and the box closes once the price reaches zero or below.
        /// </summary>
        private void UpdateActionCost(ResourceId resource, Func<int> cost, UnityAction actionClick)
        {
            _actionClick = actionClick;
            _cost = cost;
            CostButton.Set(resource, cost, OnAction);
            ActionButtons.SetActive(false);
            CostButton.gameObject.SetActive(true);
            _updateAction = () =>
            {
                if (_cost() <= 0)
                {
                    Close();
                }
            };
            Active = true;
        }

        public void Update()
        {
            // Skipped while the layer is disabling, so callbacks do not run on a closing box.
            if (_updateAction != null && !Disabling)
            {
                _updateAction();
            }
        }

        /// <summary>
        /// Runs the click callback if one is set, otherwise the input callback with the trimmed
        /// text, and then always closes the box. The click callback is cleared right after its
        /// call, so a repeated click cannot run it again.
        /// </summary>
        public void OnAction()
        {
            if (_actionClick != null)
            {
                // The cost button's values are fixed before the callback runs, while the shown
                // price is still current.
                CostButton.FixValues();
                _actionClick();
                _actionClick = null;
            }
            else if (_inputTextAction != null)
            {
                _inputTextAction(InputField.text.Trim());
            }
            Close();
        }

        public void OnClose()
        {
            Close();
        }

        /// <summary>
        /// Called once by Instantiate: creates the warning display and routes the header's close
        /// button to Close.
        /// </summary>
        private void Init()
        {
            _warnings = new WarningMessages(Share.UiEngine);

            Header = gameObject.FindComponentRecursive<WindowHeader>();
            Header.SetClose(Close);
        }

        /// <summary>
        /// Drops every stored callback so nothing from the previous dialog fires later, and
        /// restores the background raycast and the window position.
        /// </summary>
        private void Reset()
        {
            _actionClick = null;
            _updateAction = null;
            _cost = null;
            _inputTextAction = null;
            BackgroundImage.raycastTarget = true;
            // A negative y means ShowInputTextDialog has shifted the window, so the shift is
            // undone here.
            if (_offset.y < 0)
            {
                var win = _instance.Window.RectTransform();
                win.localPosition += _offset;
                _offset.y *= -1;
            }
        }

        /// <summary>
        /// The shared exit path for both buttons, the header close and the automatic closes.
        /// </summary>
        private void Close()
        {
            Reset();
            Active = false;
        }
    }
}
