/*
 * Keeps a single registry that pushes user and clan info to the labels showing them, fed by the
 * user and clan Updated events subscribed in the private constructor. Labels are held in lists of
 * weak references keyed by user id and by clan id, so registration does not keep a label alive,
 * and dead entries are pruned whenever a list is walked. It also records each user's clan and each
 * clan's members, so a clan update can refresh its members' labels. Register and RegisterClan
 * apply cached info at once; later changes flow through UserUpdated and ClanUpdated.
 */
using System.Collections.Generic;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui
{
    class UserLabelUpdater
    {
        public static readonly UserLabelUpdater Instance = new UserLabelUpdater();

        public void Clear()
        {
            // All four maps are emptied but the event subscriptions stay, so new registrations
            // work afterwards.
            _clanLabels.Clear();
            _clanMembers.Clear();
            _user2Clan.Clear();
            _labels.Clear();
        }

        private readonly IDictionary<ObjectId, List<System.WeakReference>> _labels = new System.Collections.Generic.Dictionary<ObjectId, List<System.WeakReference>>();
        private readonly IDictionary<ObjectId, ObjectId> _user2Clan = new System.Collections.Generic.Dictionary<ObjectId, ObjectId>();
        private readonly IDictionary<ObjectId, System.Collections.Generic.HashSet<ObjectId>> _clanMembers = new System.Collections.Generic.Dictionary<ObjectId, System.Collections.Generic.HashSet<ObjectId>>();
        private readonly IDictionary<ObjectId, List<System.WeakReference>> _clanLabels = new System.Collections.Generic.Dictionary<ObjectId, List<System.WeakReference>>();

        internal void Register(ObjectId id, IUserLabel label, ObjectId oldId)
        {
            // Removing from the old id first means re-registering under the same id leaves a
            // single entry, not a duplicate.
            RemoveOld(_labels, label, oldId);
            if (id.Valid)
            {
                AddLabel(_labels, id, label);
                var info = Share.Client.Info.User.Get(id, true);
                // Cached info is applied at once only when valid; otherwise the label waits for
                // UserUpdated.
                if (info.Valid()) ApplyInfo(label, info);
            }
        }

        internal void RegisterClan(ObjectId id, IUserLabel label, ObjectId oldId)
        {
            RemoveOld(_clanLabels, label, oldId);
            if (id.Valid)
            {
                AddLabel(_clanLabels, id, label);
                ClanInfo info = Share.Client.Info.Clan.Get(id, true);
                if (info != null && info.Valid())
                    label.ShowInfo(new UserInfo(), info);
            }
        }

        private void AddLabel(IDictionary<ObjectId, List<System.WeakReference>> labels, ObjectId id, IUserLabel label)
        {
            var reference = new System.WeakReference(label);
            List<System.WeakReference> list;
            if (!labels.TryGetValue(id, out list)) labels[id] = list = new List<System.WeakReference>();
            list.Add(reference);
        }

        private static void RemoveOld(IDictionary<ObjectId, List<System.WeakReference>> labels, IUserLabel label, ObjectId oldId)
        {
            List<System.WeakReference> list;
            if (oldId.Valid && labels.TryGetValue(oldId, out list))
            {
                int currentIndex = 0;
                // Compacts the list in place, keeping live labels other than this one in order;
                // e.g. [A, dead, label, B] becomes [A, B], and an emptied list has its key
                // removed.
                for (int i = 0; i != list.Count; ++i)
                {
                    var currentUserLabel = list[i].Target as IUserLabel;
                    if (currentUserLabel != null && currentUserLabel != label)
                    {
                        if (currentIndex != i) list[currentIndex] = list[i];
                        ++currentIndex;
                    }
                }
                if (currentIndex == 0) labels.Remove(oldId);
                else if (currentIndex != list.Count) list.RemoveRange(currentIndex, list.Count - currentIndex);
            }
        }

        private void ApplyInfo(IUserLabel label, UserInfo info)
        {
            ClanInfo clanInfo = info.Clan.Valid ? Share.Client.Info.Clan.Get(info.Clan, true) : null;
            label.ShowInfo(info, clanInfo);
            StoreMembership(info);
        }

        private void StoreMembership(UserInfo info)
        {
            // A user without a clan loses the user-to-clan record but stays in any members set;
            // UserUpdated removes them from the old set. Set and dictionary writes make repeat
            // calls harmless.
            if (info.Clan.Valid)
            {
                var members = _clanMembers.FindOrAddNew(info.Clan);
                members.Add(info.Id);
                _user2Clan[info.Id] = info.Clan;
            }
            else _user2Clan.Remove(info.Id);
        }

        private void UserUpdated(ObjectId id, UserInfo info)
        {
            ObjectId oldClan;
            // Read before ApplyInfo records the new clan. Membership moves only when a clan was
            // recorded for this user and it differs from the new one.
            var known = _user2Clan.TryGetValue(id, out oldClan);
            foreach (IUserLabel label in Labels(_labels, id))
                ApplyInfo(label, info);

            if (known && oldClan != info.Clan)
            {
                System.Collections.Generic.HashSet<ObjectId> oldMembers;
                if (oldClan.Valid && _clanMembers.TryGetValue(oldClan, out oldMembers))
                    oldMembers.Remove(id);
                // Stores the new membership again for users with no live labels, where the loop
                // above recorded nothing.
                StoreMembership(info);
            }
        }

        private static System.Collections.Generic.IEnumerable<IUserLabel> Labels(IDictionary<ObjectId, List<System.WeakReference>> labels, ObjectId id)
        {
            List<System.WeakReference> list;
            if (labels.TryGetValue(id, out list))
            {
                // The same compaction as RemoveOld runs lazily while labels are yielded, so it
                // completes only when the caller enumerates to the end, as the foreach loops here
                // do.
                int currentIndex = 0;
                for (int i = 0; i != list.Count; ++i)
                {
                    var label = list[i].Target as IUserLabel;
                    if (label != null)
                    {
                        if (currentIndex != i) list[currentIndex] = list[i];
                        ++currentIndex;
                        yield return label;
                    }
                }
                if (currentIndex == 0) labels.Remove(id);
                else if (currentIndex != list.Count) list.RemoveRange(currentIndex, list.Count - currentIndex);
            }
        }

        private void ClanUpdated(ObjectId id, ClanInfo info)
        {
            System.Collections.Generic.HashSet<ObjectId> members;
            if (_clanMembers.TryGetValue(id, out members))
            {
                // Each member's labels get that member's user info from Share.Client.Info with the
                // new clan info; then labels registered on the clan itself get an empty UserInfo,
                // which UserLabelScript treats as clan-only.
                foreach (ObjectId user in members)
                    foreach (IUserLabel label in Labels(_labels, user))
                    {
                        UserInfo userInfo = Share.Client.Info.User.Get(user, true);
                        label.ShowInfo(userInfo, info);
                    }
            }

            foreach (IUserLabel label in Labels(_clanLabels, id))
                label.ShowInfo(new UserInfo(), info);
        }

        private UserLabelUpdater()
        {
            Share.Client.Info.User.Updated += UserUpdated;
            Share.Client.Info.Clan.Updated += ClanUpdated;
        }
    }
}
