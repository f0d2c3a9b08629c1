/*
 * Drives the production window of one producer building: the weapon panels it can make, its queue
 * with minus buttons, timers, capacity texts and a finish-now button. A press-and-hold on a weapon
 * panel or a minus button is kept as one pending change in _virtualItem. A positive count adds
 * units and a negative count removes them from a queue slot. Each count is first checked with
 * Produce or Dequeue called with false, and is sent with true only when the hold ends or a limit
 * is reached. SyncVirtualQueue copies the building's queue into _virtualQueue and applies the
 * pending change, and OnSomethingUpdated redraws everything from that copy. Set must run first,
 * since most methods read the building it stores.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ProducerViewScript : MonoBehaviour
    {
        public Transform ProductionList;
        public Image BigImage;
        public TextMeshProUGUI Count;
        public PressAndHoldButton BigMinus;
        public GameObject NoProduction;
        public GameObject ButtonBlock;
        public GameObject TotalTimeLabel;
        public Transform Queue;
        public TextMeshProUGUI QueueTxt;
        public CountDownTimerScript TotalTime;
        public CountDownTimerScript CurrentTime;
        public GameObject ProgressBar;
        public GameObject Stopped;
        public TextMeshProUGUI TotalUnits;
        public CostButton NowButton;
        public GameObject TutorialClose;
        public GameObject TutorialFinishNow;
        public GameObject TutorialProduce;

        private ProducerBuilding _bld;
        private Action<WeaponType, int> _onInfo;
        /// <summary>
        /// Virtual queue length recorded when a dequeue hold starts; OnSomethingUpdated compares
        /// against it to notice that slots shifted, so that the pending slot index no longer points
        /// at the held slot.
        /// </summary>
        private int _queueLengthOnDequeue;
        private ProductionQueue _virtualQueue;
        /// <summary>
        /// Pending hold: with a positive Count, Description is the weapon id being added; with a
        /// negative Count, Description is the queue slot index being reduced. A freshly constructed
        /// item is used to clear it.
        /// </summary>
        private QueuedProduction _virtualItem;
        /// <summary>
        /// Release count and largest single release, only reported in the tutorial statistics sent
        /// by OnClose.
        /// </summary>
        private int _taps;
        private int _maxTap;
        /// <summary>
        /// Set when finish-now is used; only reported in OnClose.
        /// </summary>
        private bool _immediate;
        /// <summary>
        /// True once OnUnitPressed has already sent the first unit of the current hold, so later
        /// counts from the button are one higher than what is still pending.
        /// </summary>
        private bool _firstGone;
        /// <summary>
        /// Caller-owned tally of net units sent per description while this window is open; releases
        /// add to it and dequeues subtract from it.
        /// </summary>
        private Dictionary<IWeaponDescription, int> _ordered;

        public void Set(ProducerBuilding bld, Action<WeaponType, int> onInfo, Dictionary<IWeaponDescription, int> ordered)
	    {
            _bld = bld;
	        _onInfo = onInfo;
            _ordered = ordered;
            _taps = 0;
            _maxTap = 0;
	        _immediate = false;
	        _firstGone = false;
            
            // Made for this building, whose descriptions and capacity it reads; SyncVirtualQueue
            // overwrites its contents from the building on each refresh.
            _virtualQueue = new ProductionQueue(bld);

            _virtualItem = new QueuedProduction();
            // The caller's dictionary is emptied, so its totals start from zero each time the
            // window is set up.
            _ordered.Clear();

            InitProductionList();
            OnSomethingUpdated();

            if (QuestsUtils.InTutorial())
            {
                Share.Statistic.SendEvent("1st_wnd_make_open");
                Share.Statistic.SendRepeatingEvent("wnd_make_open");
            }
	    }

        /// <summary>
        /// Returns old panels to the pool, then adds one panel per description of the building's
        /// weapon type whose Producer matches its DescriptionId. The panel Index is the weapon id,
        /// which UpdateProductionList and ButtonForUnit rely on.
        /// </summary>
        private void InitProductionList()
        {
            ClearProductionList();
            IEnumerable<IWeaponDescription> descriptions = null;
            if (_bld.ProduceType == WeaponType.Unit)
            {
                descriptions = Share.ConfigCity.Unit.Descriptions;
            }
            else if (_bld.ProduceType == WeaponType.Spell)
            {
                descriptions = Share.ConfigCity.Spell.Descriptions;
            }
            foreach (var weaponDescription in descriptions)
            {
                if (weaponDescription.Type == _bld.ProduceType && weaponDescription.Producer == _bld.DescriptionId)
                {
                    var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab);

                    var script = panel.GetComponent<WeaponPanelScript>();
                    var level = ShareUtils.GetCurrentUpgradeLevel(weaponDescription);
                    script.Set(weaponDescription.Type, weaponDescription.Id, level, level > 1).SetIndex(weaponDescription.Id);

                    // Panels needing a higher building level get no press handler or cost here;
                    // UpdateProductionList turns them into disabled panels with a level warning.
                    if (weaponDescription.ProducerLevel <= _bld.Level)
                    {
                        script.EnablePressAndHold(OnUnitPressed, OnUnitReleased, TimeSpan.Zero);
                        var cost = weaponDescription.WeaponLevel(level).Cost;
                        script.SetCost(cost);
                    }
                    
                    // The info button is left off while in the tutorial.
                    if (!QuestsUtils.InTutorial())
                    {
                        script.EnableInfo(OnWeaponInfo);
                    }

                    panel.transform.SetParent(ProductionList, false);
                }
            }
        }

        /// <summary>
        /// Refreshes each panel from _virtualQueue, so its count includes a held amount that has
        /// not yet been sent. Checks run in order: level too low gives a disabled panel with a
        /// warning; none producible or the tutorial limit gives Inactive; otherwise the cost check
        /// picks Active or HighPrice.
        /// </summary>
        private void UpdateProductionList()
        {
            int cnt = ProductionList.transform.childCount;
            for (int i = 0; i < cnt; i++)
            {
                WeaponPanelScript script = ProductionList.transform.GetChild(i).GetComponent<WeaponPanelScript>();
                var desc = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, script.Index);
                if (desc.ProducerLevel > _bld.Level)
                {
                    script.SetDisabled().SetNeedProducer(_bld.ProduceType, desc.ProducerLevel);
                    var message = (_bld.ProduceType == WeaponType.Spell)
                        ? LangUtils.Lang("Barrack.Spells.NeedLevelMessage", desc.ProducerLevel)
                        : LangUtils.Lang("Barrack.Units.NeedLevelMessage", desc.ProducerLevel);
                    script.EnableButton(index => MessageBoxLayer.Warning(message));
                    continue;
                }
                script.SetCount(_virtualQueue.CountInQueue(desc.Id), false);
                if (desc.LearnedLevel() > 1)
                {
                    script.SetLevel(desc.LearnedLevel());
                }
                if (_bld.MaxProduce(script.Index) == 0 || TutorialLimit())
                {
                    script.SetState(WeaponPanelState.Inactive);
                    continue;
                }
                var isEnough = script.Cost.DoCheckEnough();
                script.SetState(isEnough ? WeaponPanelState.Active : WeaponPanelState.HighPrice);
            }
        }

        /// <summary>
        /// In the tutorial, blocks ordering once the virtual queue's used amount reaches the
        /// parent's available capacity for WeaponType.Unit, whatever this building produces.
        /// </summary>
        private bool TutorialLimit()
        {
            return QuestsUtils.InTutorial() && (_virtualQueue.Used >= _bld.Parent.Weapons.CapacityAvailable(WeaponType.Unit));
        }

        private void OnWeaponInfo(int id)
        {
            _onInfo(_bld.ProduceType, id);
        }

        /// <summary>
        /// Ends a produce hold by finding the largest count not above cnt that the check call
        /// accepts, sending it, and warning with the reply for the full count. For example, cnt 5
        /// with room for 3 tries 5 and 4, then sends 3 and still warns with the reply for 5. It
        /// returns early when the release is not for the pending item.
        /// </summary>
        private void OnUnitReleased(int id, int cnt)
        {
            // Counted before the early returns, so every release counts as a tap.
            _taps++;
            // One unit of this hold was already sent on press, so it is taken off the button's
            // count.
            if (_firstGone)
            {
                cnt--;
            }
            _firstGone = false;
            if (cnt > _maxTap)
                _maxTap = cnt;

            if (id != _virtualItem.Description) return;
            if (_virtualItem.Count <= 0) return;
            if (TutorialLimit())
                cnt = _virtualItem.Count;

            var desc = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, id);

            // Reply for the full count, used only to pick the warning below; a count of 0 is
            // treated as success.
            var result = cnt == 0 ? ChangeCityReply.Success :  Share.Client.City.Produce(_bld.Index, desc, cnt, false);

            while (cnt > 0 && Share.Client.City.Produce(_bld.Index, desc, cnt, false) != ChangeCityReply.Success)
                cnt--;

            // Clearing the pending item before sending makes any later release of this button
            // return early.
            _virtualItem = new QueuedProduction();
            ButtonForUnit(id).ThisButton.ForceRelease();
            if (cnt > 0)
            {
                _ordered.Increase(desc, cnt);
                Share.Client.City.Produce(_bld.Index, desc, cnt, true);
            }

            if (result == ChangeCityReply.InvalidCount)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("Production.NoPlaceInQueue"));
            }
            else if (result == ChangeCityReply.NoResources)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.NotEnoughSteam.Header"));
            }
            else if (result != ChangeCityReply.Success)
            {
                Debug.LogError("unknown error code here: " + result);
            }
            
            OnSomethingUpdated();
        }

        /// <summary>
        /// Called while a weapon panel is held, with cnt as the running count. Any other pending
        /// produce or dequeue is sent first. On success the count becomes pending and the first
        /// unit is sent at once; on failure it goes straight to OnUnitReleased, which sends what
        /// fits and warns.
        /// </summary>
        private void OnUnitPressed(int id, int cnt, int dif)
        {
            // When _firstGone is set, one unit is already sent, so the pending amount is cnt minus
            // one.
            if (TutorialLimit()) cnt = _virtualItem.Count;
            else if (_firstGone) cnt--;
            var desc = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, id);
            if (_virtualItem.Description != id && _virtualItem.Count > 0)
                OnUnitReleased(_virtualItem.Description, _virtualItem.Count);
            if (_virtualItem.Count < 0)
                DequeueReleased(_virtualItem.Description, -_virtualItem.Count);

            if (QuestsUtils.InTutorial())
                Share.Statistic.SendEvent("order_1");
            var result = Share.Client.City.Produce(_bld.Index, desc, cnt, false);
            if (result == ChangeCityReply.Success)
            {
                // Capacity in use across the city from real queues only, leaving out the pending
                // hold.
                var capUsed = Share.City.Weapons.ProducedWeight(_bld.ProduceType) + QueuesSum(withVirtual: false);
                var capMax = Share.City.Buildings.WeaponCapacity(_bld.ProduceType);
                // If at least one more unit fits but the full count would reach capacity, the hold
                // is capped and sent now. Example: capMax 20, capUsed 14, Weight 2, cnt 5 gives 16
                // < 20 and 24 >= 20, so to_order is 6 / 2 = 3.
                if (capUsed + desc.Weight < capMax && capUsed + cnt * desc.Weight >= capMax)
                { // order more than we have 
                    var to_order = (capMax - capUsed) / desc.Weight;
                    // Reset so that OnUnitReleased sends to_order as it is, without taking one
                    // off.
                    _firstGone = false;
                    _virtualItem = new QueuedProduction(id, to_order);
                    OnUnitReleased(id, to_order);
                    return;
                }

                // Only the first press event of a new hold sends a unit right away; the pending
                // item then holds the rest.
                bool showOneDown = _virtualItem.Count <= 0 && cnt > 0;
                _virtualItem = new QueuedProduction(id, cnt);
                if (showOneDown && !_firstGone)
                {
                    _firstGone = true;
                    _virtualItem.Count--;
                    _ordered.Increase(desc, 1);
                    Share.Client.City.Produce(_bld.Index, desc, 1, true);
                }
            }
            else
            {
                // A rejected count is still stored as pending, because OnUnitReleased needs a
                // matching pending item before it will lower the count to what fits.
                _virtualItem = new QueuedProduction(id, cnt);
                OnUnitReleased(id, cnt);
            }
            OnSomethingUpdated();
        }

        private void ClearProductionList()
        {
            Share.Pools.UiPool.AllChildrenToPool(ProductionList);
        }

        private void ClearQueueList()
        {
            Share.Pools.UiPool.AllChildrenToPool(Queue);
        }

        /// <summary>
        /// Draws _virtualQueue: slot 0 goes in the large image with BigMinus, and slot i &gt; 0
        /// goes in child i - 1 of Queue, whose panel Index is i. Existing children are reused, and
        /// missing ones are taken from the pool.
        /// </summary>
        private void InitQueue()
        {
            List<QueuedProduction> q = _virtualQueue.Queue;
            if (q.Count == 0)
            {
                NoProduction.SetActive(true);
                ClearQueueList();
            }
            else
            {
                NoProduction.SetActive(false);
                var desc = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, q[0].Description);
                BigImage.sprite = Share.PrefabLinks.UnitLinks.GetWeaponPicture(_bld.ProduceType, desc.Id, desc.LearnedLevel());
                Count.text = "x" + q[0].Count;
                BigMinus.Events(
                    (cnt, dif) => OnDequeuePressed(0, cnt, dif),
                    cnt => DequeueReleased(0, cnt));
                //proceed others
                for (int i = 1; i < q.Count; i++)
                {
                    if (Queue.childCount >= i)
                    {
                        var ch = Queue.GetChild(i - 1).gameObject;
                        var panel = ch.GetComponent<WeaponPanelScript>();
                        if (panel.DescriptionId != q[i].Description)
                        {
                            panel.SetSprite(_bld.ProduceType, q[i].Description, 0);
                        }
                        panel.SetCount(q[i].Count, false);
                    }
                    else
                    {
                        GameObject panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab);
                        panel.transform.SetParent(Queue, false);
                        var script = panel.GetComponent<WeaponPanelScript>();
                        script.Set(_bld.ProduceType, q[i].Description, Share.City.Research.LearnedLevel(_bld.ProduceType, q[i].Description), false).SetIndex(i).SetCount(q[i].Count, false);
                        script.EnablePressAndHold(OnDequeuePressed, (index, cnt) => DequeueReleased(index, cnt), TimeSpan.Zero);
                        script.EnableMinus();
                        script.EnableExtendedClick();
                    }
                }
                // Leaves q.Count - 1 children, because slot 0 is not shown in Queue; for example,
                // 3 slots leave 2 children.
                while (Queue.childCount >= q.Count)
                {
                    Share.Pools.UiPool.ReturnToPool(Queue.GetChild(Queue.childCount - 1).gameObject);
                }
            }
            // Layout is forced so that the ScrollRect two levels above Queue sees the new size
            // before its position is clamped into the range 0 to 1.
            Canvas.ForceUpdateCanvases();
            var srect = Queue.transform.parent.parent.GetComponent<ScrollRect>();
            if (srect.verticalNormalizedPosition < 0)
                srect.verticalNormalizedPosition = 0;
            if (srect.verticalNormalizedPosition > 1)
                srect.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Ends a dequeue hold on slot index and returns false unless the pending item is a
        /// negative count for that slot. Otherwise it lowers cnt until the check call accepts it,
        /// clears and releases the hold, and sends it. It returns true only when the sent dequeue
        /// succeeds, in which case it has already redrawn the window.
        /// </summary>
        private bool DequeueReleased(int index, int cnt)
        {
            if (index != _virtualItem.Description) return false;
            if (_virtualItem.Count >= 0) return false;

            while (cnt > 0 && Share.Client.City.Dequeue(_bld.Index, index, cnt, false) != ChangeCityReply.Success)
                cnt--;

            _virtualItem = new QueuedProduction();
            ReleaseDequeButton(index);
            if (cnt > 0)
            {
                // The slot's description is read before sending, while index still points at that
                // slot.
                _ordered.Increase(_bld.DescriptionInQueue(index), -cnt);
                bool ok = Share.Client.City.Dequeue(_bld.Index, index, cnt, true) == ChangeCityReply.Success;
                OnSomethingUpdated();
                return ok;
            }
            return false;
        }

        /// <summary>
        /// Called while a minus button is held. A pending produce is sent first, and so is a
        /// pending dequeue on another slot. On success the hold becomes a pending negative count,
        /// and the queue is synced to see what the slot has left. If the queue got shorter or the
        /// slot has no units left, the dequeue is sent right away.
        /// </summary>
        private void OnDequeuePressed(int index, int cnt, int dif)
        {
            if (_virtualItem.Count > 0)
            {
                OnUnitReleased(_virtualItem.Description, _virtualItem.Count);
            }
            if (_virtualItem.Description != index && _virtualItem.Count < 0)
                DequeueReleased(_virtualItem.Description, -_virtualItem.Count);

            var result = Share.Client.City.Dequeue(_bld.Index, index, cnt, false);
            if (result == ChangeCityReply.Success)
            {
                // Length before the pending dequeue is applied; OnSomethingUpdated also compares
                // against it later.
                _queueLengthOnDequeue = _virtualQueue.Count;
                _virtualItem = new QueuedProduction(index, -cnt);
                SyncVirtualQueue();
                var got = _queueLengthOnDequeue == _virtualQueue.Count ? _virtualQueue[index].Count : 0;
                if (got <= 0)
                {
                    DequeueReleased(index, cnt);
                    return;
                }

                OnSomethingUpdated();
            }
            else
            {
                DequeueReleased(index, cnt);
            }
        }

        /// <summary>
        /// Index 0 is the big minus button; any other slot maps to child index - 1 of Queue.
        /// </summary>
        private void ReleaseDequeButton(int index)
        {
            if (index == 0)
            {
                BigMinus.ForceRelease();
            }
            else
            {
                Queue.GetChild(index - 1).GetComponent<WeaponPanelScript>().ThisButton.ForceRelease();
            }
        }

        /// <summary>
        /// Fills the texts and the timer block from _virtualQueue. When the queue will pause, the
        /// timers are hidden. When the building is paused, they are frozen at full durations from
        /// now; otherwise they run to the queue's finish time and to the end of the first item.
        /// </summary>
        private void InitTextsAndButtons()
        {
            QueueTxt.text = LangUtils.Lang("Production.QueueLength", _virtualQueue.Used, ((ProducerLevel)_bld.LevelDescription).QueueLength);

            var used = Share.City.Weapons.ProducedWeight(_bld.ProduceType) + QueuesSum();
            var max = Share.City.Buildings.WeaponCapacity(_bld.ProduceType);
            TotalUnits.text = LangUtils.Lang("Production.TotalUnits", used, max);

            TutorialClose.SetActive(QuestsUtils.InTutorial() && (!QuestsUtils.TutorialNeedProduce()));
            TutorialFinishNow.SetActive(QuestsUtils.InTutorial() && (used >= max));
            TutorialProduce.SetActive(QuestsUtils.InTutorial() && (used < max));

            if (_virtualQueue.Count == 0)
            {
                ButtonBlock.SetActive(false);
            }
            else
            {   
                if (_virtualQueue.WillBePaused)
                {
                    Stopped.SetActive(true);

                    TotalTimeLabel.SetActive(false);
                    TotalTime.gameObject.SetActive(false);
                    ProgressBar.gameObject.SetActive(false);
                    CurrentTime.gameObject.SetActive(false);
                    NowButton.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    Stopped.SetActive(false);

                if (_bld.Paused)
                    {
                        TotalTime.Set(Share.City.Now, _virtualQueue.TotalDuration).SetUpdating(false);
                        CurrentTime.Set(Share.City.Now, _virtualQueue.FirstDuration).SetUpdating(false);
                    }
                    else
                    {
                        TotalTime.Set(_virtualQueue.FinishTime);
                        CurrentTime.Set(_bld.ProductionStart, _bld.FirstDuration);
                    }
                    TotalTimeLabel.SetActive(true);
                    ProgressBar.gameObject.SetActive(true);
                    TotalTime.gameObject.SetActive(true);
                    CurrentTime.gameObject.SetActive(true);

                    NowButton.Set(ImmediateCost, ImmediateComplete);
                    NowButton.SetDisabled(CheckImmediateDisabled, LangUtils.Lang("Production.CantCompleteWarning"));
                    NowButton.transform.parent.gameObject.SetActive(true);
                }
                ButtonBlock.SetActive(true);
            }
        }

        /// <summary>
        /// Adds up queue usage of constructed producers of this building's type. With withVirtual
        /// set, this building's share comes from _virtualQueue, so a held amount is included;
        /// without it, its real QueueUsed is counted.
        /// </summary>
        private int QueuesSum(bool withVirtual = true)
        {
            var cnt = 0;
            foreach (var bld in Share.City.Buildings.ConstructedBuildings<ProducerBuilding>())
            {
                if (ReferenceEquals(_bld, bld) && withVirtual)
                {
                    cnt += _virtualQueue.Used;
                }
                else
                {
                    if (bld.ProduceType == _bld.ProduceType)
                        cnt += bld.QueueUsed;
                }
            }
            return cnt;
        }

        /// <summary>
        /// True when no constructed producer of the type has a non-empty queue while unpaused,
        /// including when there are none.
        /// </summary>
        public static bool AllStopped(WeaponType type)
        {
            foreach (var bld in Share.City.Buildings.ConstructedBuildings<ProducerBuilding>())
            {
                if (bld.ProduceType == type && bld.QueueUsed > 0 && !bld.Paused) return false;
            }
            return true;
        }

        private bool CheckImmediateDisabled()
        {
            return !_virtualQueue.ImmediateCompleteAvailable;
        }

        private void ImmediateComplete()
        {
            _immediate = true;
            Share.Client.City.ImmediateComplete(_bld.Index, true);
        }

        /// <summary>
        /// The reported cost is never below zero.
        /// </summary>
        private int ImmediateCost()
        {
            return Math.Max(WorkerUtils.ImmediateCompleteCost(_virtualQueue).Value, 0);
        }

        /// <summary>
        /// Finds the production panel by weapon id, or returns null when none matches.
        /// </summary>
        private WeaponPanelScript ButtonForUnit(int id)
        {
            int cnt = ProductionList.transform.childCount;
            for (int i = 0; i < cnt; i++)
            {
                WeaponPanelScript script = ProductionList.transform.GetChild(i).GetComponent<WeaponPanelScript>();
                if (script.Index == id) return script;
            }
            return null;
        }

        public void OnSomethingUpdated()
        {
            // During a dequeue hold, a change in queue length since the hold began means slots
            // moved up by one, so the pending index is lowered and sent; a successful send has
            // already redrawn the window, hence the return. Slot 0 has nowhere to move to, so its
            // hold is dropped and the big minus released.
            if (_virtualItem.Count < 0 && _virtualQueue.Count != _queueLengthOnDequeue)
            {
                if (_virtualItem.Description > 0)
                {
                    _virtualItem = new QueuedProduction(_virtualItem.Description - 1, _virtualItem.Count);
                    if (DequeueReleased(_virtualItem.Description, -_virtualItem.Count)) return;
                }
                else
                {
                    _virtualItem = new QueuedProduction();
                    ReleaseDequeButton(0);
                }
            }
            // Syncing must come first, since the following steps read _virtualQueue.
            SyncVirtualQueue();
            UpdateProductionList();
            InitTextsAndButtons();
            InitQueue();
        }

        /// <summary>
        /// Returns all panels of both lists to the UI pool.
        /// </summary>
        internal void OnExitSceneStack()
        {
            ClearProductionList();
            ClearQueueList();
        }

        /// <summary>
        /// Sends the tutorial statistics gathered in _taps, _maxTap and _immediate; does nothing
        /// outside the tutorial.
        /// </summary>
        public void OnClose()
        {
            if (QuestsUtils.InTutorial())
            {
                var toSend = new Dictionary<string, string>
                {
                    {"n_taps", _taps.ToString()},
                    {"max_tap", _maxTap.ToString()},
                    {"finish_now", _immediate ? "1" : "0"},
                    {"n_produced", Share.City.Weapons.ProducedWeight(_bld.ProduceType).ToString()},
                    {"n_queued", QueuesSum().ToString()}
                };
                Share.Statistic.SendEvent("1st_wnd_make_close", toSend);
                Share.Statistic.SendRepeatingEvent("wnd_make_close", toSend);
            }
        }

        /// <summary>
        /// Overwrites _virtualQueue with the building's queue, then applies the pending hold: a
        /// positive count as Produce of weapon Description, a negative one as Dequeue from slot
        /// Description.
        /// </summary>
        private void SyncVirtualQueue()
        {
            _bld.CopyTo(_virtualQueue);
            if (_virtualItem.Count > 0)
            {
                _virtualQueue.Produce(_virtualItem.Description, _virtualItem.Count);
            }
            else if (_virtualItem.Count < 0)
            {
                _virtualQueue.Dequeue(_virtualItem.Description, -_virtualItem.Count);
            }
        }
    }
}
