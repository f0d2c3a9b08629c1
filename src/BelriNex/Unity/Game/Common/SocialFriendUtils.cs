/*
 * Maps friends' social-network ids to server user ids, then counts invited friends whose game
 * level is above 3. LoadMyFriends gets the in-app friends from Share.Socnet or Facebook and sends
 * the social ids not yet mapped to the server through AscServerIds. The returned pairs go into
 * SocialId2ServerId, and then the stored callback fires. CheckInvitedFirends does the same for
 * invited friends of one platform, after which LoadFriendsLevels reads their levels from the info
 * service and caches them in ServerId2Level. If a level is not loaded yet, it subscribes to the
 * info service's Updated event and reruns on each update until it can report. All state is static
 * and shared, and each flow only calls back the callback stored most recently.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using Common.Net;
using Model.Types;
using BelriNex.Client.Net;
using Unity.Social;

namespace BelriNex.Unity.Game.Common
{
    public static class SocialFriendUtils
    {
        /// <summary>
        /// Filled only from server answers in OnMyFriendsServer and OnInvitedFriendsServer and
        /// never cleared here, so an id resolved once is never sent to the server again.
        /// </summary>
        private static readonly Dictionary<string, ObjectId> SocialId2ServerId = new Dictionary<string, ObjectId>();
        /// <summary>
        /// A level is stored only from valid user info and then reused as is, so a later change of
        /// a friend's level is not read again through this cache.
        /// </summary>
        private static readonly Dictionary<ObjectId, int> ServerId2Level = new Dictionary<ObjectId, int>();

        /// <summary>
        /// Overwritten by every LoadMyFriends call, so only the latest caller is notified.
        /// </summary>
        private static Action _onFriendsLoaded;
        /// <summary>
        /// Number of invited friends across all platforms at the last check, compared with the
        /// current number to skip a recount.
        /// </summary>
        private static int _lastInvitedFriendsAll;
        /// <summary>
        /// Last reported count of invited friends above level 3.
        /// </summary>
        private static int _lastInvitedFirendsCount;
        private static SocnetPlatform _lastInvitedFriendsPlatform;
        /// <summary>
        /// Set while a level count is pending; CheckInvitedFirends returns early while it is true.
        /// </summary>
        private static bool _loadingInvitedFriends;
        private static Action<int> _onInvitedFirends;
        /// <summary>
        /// Delegate fields are filled lazily with ?? so the same instance is passed on each
        /// request.
        /// </summary>
        private static SocialFriend.SocialUsers _onOnMyFriends;
        private static Action<FacebookAdapter.UserShortInfo[]> _onFacebookFriends;
        private static Action<IList<KeyValuePair<string, ObjectId>>> _onInvitedFriendsServer;
        private static Action<IList<KeyValuePair<string, ObjectId>>> _onOnMyFriendsServer;
        private static Action<FullObjectId, IObjectInfo> _onInvitedInfoUpdated;
        private static Action<FullObjectId, IObjectInfo> _onInvitedInfoUpdatedForFriends;
        public static SocialFriend[] MyFriendsInApp { get; private set; }

        public static bool HaveFriends
        {
            // Null before the first friends load, an empty array after a load that returned no
            // list.
            get { return MyFriendsInApp != null && MyFriendsInApp.Length > 0; }
        }

        public static bool IsSocialLinked()
        {
            // The adapter must be ready and have a non-empty own id; otherwise a past Facebook
            // authentication also counts as linked.
            return (Share.Socnet != null && Share.Socnet.Ready && !string.IsNullOrEmpty(Share.Socnet.MySocialId) ||
                    SocnetUtils.FacebookLastAuthenticated());
        }

        public static ObjectId GetIdMyFriend(string socialId)
        {
            ObjectId serverId;
            if (SocialId2ServerId.TryGetValue(socialId, out serverId))
            {
                return serverId;
            }
            // Unknown ids, including all ids before the server answered, give ObjectId.Bad.
            return ObjectId.Bad;
        }

        /// <summary>
        /// Returns 0 when the id is not mapped or the user info is not valid yet; a level is cached
        /// only once the info is valid.
        /// </summary>
        public static int GetIdMyFriendLevel(string socialId)
        {
            ObjectId serverId;
            int level = 0;
            if (SocialId2ServerId.TryGetValue(socialId, out serverId))
            {
                if (!ServerId2Level.TryGetValue(serverId, out level))
                {
                    var sif = Share.Client.Info.User.Get(serverId);
                    if (sif.Valid())
                    {
                        ServerId2Level[serverId] = level = sif.Level;
                    }
                }
            }
            return level;
        }

        public static void LoadMyFriends(Action onFirendsLoaded)
        {
            _onFriendsLoaded = onFirendsLoaded;
            if (Share.Socnet != null)
            {
                if (Share.Socnet.MyInfo == null)
                {
                    Share.Socnet.GetMyInfo();
                }
                // Own info is requested first if missing; the friend list arrives in OnMyFriends.
                Share.Socnet.GetFriendsInApp(_onOnMyFriends ?? (_onOnMyFriends = OnMyFriends));
            }
            else if (SocnetUtils.FacebookLastAuthenticated())
            {
                if (!FacebookAdapter.MyInfo.HasValue)
                {
                    FacebookAdapter.GetPlayerInfo();
                }
                FacebookAdapter.GetMyFriends(_onFacebookFriends ?? (_onFacebookFriends = OnFacebookFriends));
            }
            else
            {
                // With no social source, completion runs at once with no pairs, so the callback
                // still fires on the current caches.
                OnMyFriendsServer(null);
            }
        }

        public static void CheckInvitedFirends(SocnetPlatform platform, Action<int> onInvitedFirends)
        {
            // Stored before the loading check, so a count already in progress reports to this
            // newest callback.
            _onInvitedFirends = onInvitedFirends;
            if (_loadingInvitedFriends)
            {
                return;
            }
            ObjectId myId;
            var client = Share.Client;
            if (client != null)
            {
                var user = Share.User;
                if (user != null)
                {
                    myId = user.Id;
                    // The invited list is keyed by the current user's id, so the key is set before
                    // the list is read.
                    InvitedFriends.BaseId = myId.ToString();
                }
            }
            var friends = InvitedFriends.GetInvitedFriends();
            var friendsCount = friends == null? 0: friends.Count;
            // For example, if 5 invited friends were seen last time and 5 now, the cached count is
            // reported with no server call; the platform argument is not compared here.
            if (_lastInvitedFriendsAll == friendsCount)
            {
                if (onInvitedFirends != null)
                {
                    onInvitedFirends(_lastInvitedFirendsCount);
                }
                return;
            }
            _lastInvitedFriendsAll = friendsCount;
            _lastInvitedFriendsPlatform = platform;
            if (_lastInvitedFriendsAll == 0)
            {
                _lastInvitedFirendsCount = 0;
                if (onInvitedFirends != null)
                {
                    onInvitedFirends(_lastInvitedFirendsCount);
                }
                return; 
            }
            // From here until LoadFriendsLevels reports, further checks return early.
            _loadingInvitedFriends = true;
            List<string> findServerIds = null;
            if (friends != null)
            {
                foreach (var friend in friends)
                {
                    // Only ids of the requested platform that are not mapped yet are sent to the
                    // server.
                    if (friend.Platform == platform && !SocialId2ServerId.ContainsKey(friend.Id))
                    {
                        if (findServerIds == null)
                        {
                            findServerIds = new List<string>(8);
                        }
                        findServerIds.Add(friend.Id);
                    }
                }
            }
            if (findServerIds != null)
            {
                AscServerIds(platform, findServerIds, _onInvitedFriendsServer ?? (_onInvitedFriendsServer = OnInvitedFriendsServer));
            }
            else
            {
                LoadFriendsLevels();
            }
        }

        public static SocialFriend FacebookShortInfoToSocialFriend(FacebookAdapter.UserShortInfo info)
        {
            return new SocialFriend(SocnetPlatform.Facebook, info.Id, info.Name, info.LastName, info.Image);
        }

        /// <summary>
        /// Platforms without a mapping are logged and sent as File.
        /// </summary>
        private static UserCredentialsType GetUserCredentialsType(SocnetPlatform socialType)
        {
            switch (socialType)
            {
                case SocnetPlatform.Vkontakte:
                    return UserCredentialsType.Vk;
                case SocnetPlatform.Odnoklassniki:
                    return UserCredentialsType.Ok;
                case SocnetPlatform.Facebook:
                    return UserCredentialsType.Facebook;
                default:
                    UnityEngine.Debug.LogError("Undefined socialType=" + socialType + " for UserCredentialsType");
                    return UserCredentialsType.File;
            }
        }

        private static void OnMyFriends(SocialFriend[] myFriends)
        {
            var findServerIds = new List<string>();
            // Takes the platform of the last friend needing lookup; it stays Undefined only when
            // no lookup is needed, and then AscServerIds makes no request.
            var socialType = SocnetPlatform.Undefined;
            if (myFriends != null)
            {
                MyFriendsInApp = myFriends;
                for (var i = 0; i < myFriends.Length; i++)
                {
                    var friend = myFriends[i];
                    if (friend != null && !string.IsNullOrEmpty(friend.SocialId) &&
                        !SocialId2ServerId.ContainsKey(friend.SocialId))
                    {
                        findServerIds.Add(friend.SocialId);
                        socialType = friend.SocialType;
                    }
                }
            }
            else
            {
                MyFriendsInApp = new SocialFriend[0];
            }
            AscServerIds(socialType, findServerIds, _onOnMyFriendsServer ?? (_onOnMyFriendsServer = OnMyFriendsServer));
        }

        private static void AscServerIds(SocnetPlatform socialType, List<string> ids,
            Action<IList<KeyValuePair<string, ObjectId>>> callback)
        {
            // With an empty list no request is made and the callback gets null, so every flow
            // still reaches its completion handler.
            if (ids.Count > 0)
            {
                Share.Client.Auth.FindFriends(GetUserCredentialsType(socialType), ids, callback);
            }
            else if (callback != null)
            {
                callback(null);
            }
        }

        private static void OnFacebookFriends(FacebookAdapter.UserShortInfo[] list)
        {
            SocialFriend[] friends = null;
            if (list != null)
            {
                friends = new SocialFriend[list.Length];
                for (var i = 0; i < list.Length; i++)
                {
                    friends[i] = FacebookShortInfoToSocialFriend(list[i]);
                }
            }
            OnMyFriends(friends);
        }

        private static void OnMyFriendsServer(IList<KeyValuePair<string, ObjectId>> obj)
        {
            if (obj != null)
            {
                foreach (var pair in obj)
                {
                    SocialId2ServerId[pair.Key] = pair.Value;
                    // The result is not used; the id is only passed to the user info service.
                    Share.Client.Info.User.Get(pair.Value);
                }
            }
            if (_onFriendsLoaded != null)
            {
                _onFriendsLoaded();
            }
        }

        private static void OnInvitedFriendsServer(IList<KeyValuePair<string, ObjectId>> obj)
        {
            if (obj != null)
            {
                foreach (var pair in obj)
                {
                    SocialId2ServerId[pair.Key] = pair.Value;
                }
            }
            LoadFriendsLevels();
        }

        private static void LoadFriendsLevels()
        {
            var friends = InvitedFriends.GetInvitedFriends();
            InfoService infoService = Share.Client.Info;
            if (_onInvitedInfoUpdated == null)
            {
                _onInvitedInfoUpdated = InfoOnUpdated;
            }
            // Both delegate fields wrap the same static method and so compare equal, so this
            // removes a handler added through either one; each pass starts unsubscribed and
            // subscribes at most once below.
            infoService.Updated -= _onInvitedInfoUpdated;
            var loadeding = false;
            var result = 0;
            var log = new StringBuilder();
            log.Append("[Check invited friends(").Append(friends != null ? friends.Count.ToString() : "<null>").Append(")");
            if (friends != null)
            {
                foreach (var friend in friends)
                {
                    ObjectId serverId;
                    // Friends of another platform, unmapped, or with an invalid server id are
                    // logged as wrong platform and not counted.
                    if (friend.Platform == _lastInvitedFriendsPlatform && SocialId2ServerId.TryGetValue(friend.Id, out serverId) && !serverId.Invalid)
                    {
                        int level;
                        if (!ServerId2Level.TryGetValue(serverId, out level))
                        {
                            var sif = Share.Client.Info.User.Get(serverId);
                            if (sif.Valid())
                            {
                                ServerId2Level[serverId] = level = sif.Level;
                            }
                            else
                            {
                                // One subscription is enough, since any update reruns the whole
                                // pass.
                                if (!loadeding)
                                {
                                    if (_onInvitedInfoUpdatedForFriends == null)
                                    {
                                        _onInvitedInfoUpdatedForFriends = InfoOnUpdated;
                                    }
                                    infoService.Updated += _onInvitedInfoUpdatedForFriends;
                                    loadeding = true;
                                }
                            }
                        }
                        // Only levels above 3 count: levels 2, 4 and 7 give 2. A level not loaded
                        // yet stays 0 and is not counted in this pass.
                        if (level > 3)
                        {
                            result++;
                        }
                        log.Append(" Friend:").Append(friend).Append(" level=").Append(level);
                    }
                    else
                    {
                        log.Append(" Friend:").Append(friend).Append(" has wrong platform");
                    }
                }
            }
            // If any level was missing, nothing is reported and the loading flag stays set; the
            // Updated handler reruns the pass until all levels are known.
            if (!loadeding)
            {
                log.Append("\nResult=").Append(result).Append("]");
                UnityEngine.Debug.Log(log);
                _lastInvitedFirendsCount = result;
                _loadingInvitedFriends = false;
                if (_onInvitedFirends != null)
                {
                    _onInvitedFirends(result);
                }
            }
        }

        /// <summary>
        /// Any info update starts a full recount, whichever object changed.
        /// </summary>
        private static void InfoOnUpdated(FullObjectId fullObjectId, IObjectInfo objectInfo)
        {
            LoadFriendsLevels();
        }
    }
}
