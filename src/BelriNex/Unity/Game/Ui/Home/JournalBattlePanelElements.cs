/*
 * Fills one journal row for a battle message: opponent label, time, stolen gold and steam, damage,
 * stars, rating change, units used and the action buttons. It also handles replay, revenge and
 * sharing a replay to clan chat. Fill must run first, because the handlers use the message and
 * battle id it stores. A non-null second argument marks a defence entry and null marks an attack
 * entry.
 */
using Common.Nexus;
using Model.Messages;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Weapon = BelriNex.Model.Types.Weapon;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class JournalBattlePanelElements : MonoBehaviour, IFillableMessageView
    {
        public Image Background;
        public TimeAgoScript TimeAgo;

        public ResourceAmount GoldStolen, SteamStolen;

        public TextMeshProUGUI DestroyedPercent;
        public Transform Stars;
        public TextMeshProUGUI RatingChange;
        public Button ReplayButton;
        public Button RevengeButton;
        public GameObject ShareButton;
        public GameObject NoReplay;

        public GameObject UnitsContent;
        public UserLabelScript UserLabel;
        public TextMeshProUGUI EnemyRating;
        public TextMeshProUGUI BattleOutcome;

        private Message _message;
        private ObjectId _battleId;

        /// <summary>
        /// m must hold a value whose body is a BattleSummaryEx. The message sender is shown as the
        /// other player.
        /// </summary>
        public void Fill(Message? m, string notNullIfDefence)
        {
            _message = (Message)m;
            ObjectId attackerId = _message.Header.From;

            UserLabel.SetUser((ObjectId)attackerId);

            TimeAgo.SetTime(_message.Time);
            BattleSummaryEx bse = (BattleSummaryEx) _message.Body;
            BattleSummary b = bse.Summary;

            _battleId = bse.Id;

            GoldStolen.SetAmount((int) b.Resources.Gold);
            SteamStolen.SetAmount((int) b.Resources.Steam);

            DestroyedPercent.text = b.Damage + "%";

            // Each child of Stars is one star slot, in order. With three slots and 2 stars, the
            // sprites are filled, filled, empty.
            int i = 0;
            foreach (Transform t in Stars)
            {
                t.GetComponent<Image>().sprite = Share.PrefabLinks.SmallStars[(i++ < b.Stars ? 1 : 0)];
            }

            // Defence entries show the negated defender change and attack entries the attacker
            // change. The value is flipped again when the sender is the battle's attacker.
            int gained = notNullIfDefence != null ? -b.DefenderRatingChange : b.AttackerRatingChange;

            if (bse.Attacker == attackerId) // reverse for attacker
                gained = -gained;

            // The format gives 12 as "+12", -5 as "-5" and 0 as "0".
            RatingChange.text = gained.ToString("+#;-#;0");

            // Earlier unit panels go back to the pool first. Then one panel is added for each unit
            // type with a non-zero count, and clan reinforcements are flagged as clan units.
            Share.Pools.UiPool.AllChildrenToPool(UnitsContent.transform, true, false);
            foreach (Weapon unit in b.UsedUnits)
            {
                if (unit.Count > 0)
                {
                    GameObject panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab);
                    WeaponPanelScript wps = panel.GetComponent<WeaponPanelScript>();
                    wps.SetFromWeapon(unit);
                    panel.transform.SetParent(UnitsContent.transform, false);
                }
            }

            foreach (Weapon unit in b.ClanUnits)
            {
                if (unit.Count > 0)
                {
                    GameObject panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab);
                    WeaponPanelScript wps = panel.GetComponent<WeaponPanelScript>();
                    wps.SetFromWeapon(unit).SetClan(true);
                    panel.transform.SetParent(UnitsContent.transform, false);
                }
            }
            
            RevengeButton.gameObject.SetActive(notNullIfDefence != null && bse.RevengeAvailable);

            EnemyRating.text = TimeUtils.ToStringWithSpaces(bse.Summary.AttackerRating);

            // A change of 0 counts as lost, for both the outcome text key and the background
            // colour.
            BattleOutcome.text = LangUtils.Lang($"Journal.{(notNullIfDefence == null ? "Attack" : "Defence")}.{(gained > 0 ? "Won" : "Lost")}");

            Background.color = ColorUtils.Color((uint) (gained > 0 ? 0xd3f398ff : 0xfdb08eff));
            bool replayAvailable = BattleSummaryUtils.ReplayAvailable(b, Share.ConfigCity.Signs);

            ReplayButton.gameObject.SetActive(replayAvailable);
            // Sharing posts to clan chat, so the button also needs clan membership.
            ShareButton.SetActive(replayAvailable && !Share.User.Clan.Empty);
            NoReplay.SetActive(!replayAvailable);
        }

        public void OnReplay()
        {
            Share.PrimaryScenes.ShowBattleScene()
                .Replay(_battleId);
        }

        /// <summary>
        /// The attack is checked first. Only on success is the UI frozen and the revenge battle
        /// started; otherwise a message box gives the reason.
        /// </summary>
        public void OnRevenge()
        {
            AttackResult ar = Share.BattleService.Attack(false, _message.Header.From, _message.Id);
            if (ar == AttackResult.Success)
            {
                Share.UiEngine.Freezer.Freeze(1);
                Share.PrimaryScenes.BattleScene.Revenge(_message.Header.From, _message.Id);
            }
            else
            {
                MessageBoxLayer.ShowCantAttack(ar);
            }
        }

        public void OnShare()
        {
            MessageBoxLayer.ShowInputTextDialog(LangUtils.Lang("Journal.ShareReplay.Header"),
                LangUtils.Lang("Journal.ShareReplay.Placeholder"), ShareBattleReplay, LangUtils.Lang("Journal.ShareReplay.ActionText"));
        }
        
        private void ShareBattleReplay(string text)
        {
            Share.Client.Clan.ChatReplay(text, _battleId);
        }
    }
}
