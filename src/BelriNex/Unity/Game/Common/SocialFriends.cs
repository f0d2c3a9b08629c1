/*
 * Loads the player's friends who use the app, taking them from the social network if one is set or
 * from Facebook if that was the last login. It then asks the server for the ObjectIds of friends
 * not seen before and caches them by social id. LoadMyFriends starts the chain, and OnMyFriends
 * and OnFacebookFriends turn either source into one list. OnMyFriendsServer merges the ids and
 * fires the stored callback, which every path reaches.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Social;
using UnityEngine;

namespace BelriNex.Unity.Game.Common
{
	public class SocialFriends
	{
		/// <summary>
		/// Grows across loads and is not cleared here, so later loads only ask for ids not yet
		/// cached.
		/// </summary>
		private readonly Dictionary<string, ObjectId> _socialId2ServerId = new Dictionary<string, ObjectId>();

		private Action _onFirendsLoaded;

		public SocialFriends()
		{
		}

		public SocialFriend[] MyFriendsInApp { get; private set; }

		public bool HaveFriends { get { return MyFriendsInApp != null && MyFriendsInApp.Length > 0; } }

		public bool IsSocialLinked()
		{
			// && binds before ||, so this is true when the social network reports an id, or when
			// Facebook was the last login.
			return Share.Socnet != null && !string.IsNullOrEmpty(Share.Socnet.MySocialId) || FacebookAdapter.LastAuthenticate;
		}

		public ObjectId GetIdMyFriend(string socialId)
		{
			ObjectId ret;
			if (!_socialId2ServerId.TryGetValue(socialId, out ret))
			{
				// Unknown ids, including ones not yet resolved by the server, come back as
				// ObjectId.Bad.
				ret = ObjectId.Bad;
			}

			return ret;
		}

		public void LoadMyFriends(Action onFirendsLoaded)
		{
			// Only one callback is kept; a second call before the first finishes replaces it.
			_onFirendsLoaded = onFirendsLoaded;
			if (Share.Socnet != null)
			{
				Share.Socnet.GetFriendsInApp(OnMyFriends);
			}
			else if (FacebookAdapter.LastAuthenticate)
			{
				FacebookAdapter.GetMyFriends(OnFacebookFriends);
			}
			else
			{
				OnMyFriendsServer(null);
			}
		}

		private static global::Common.Net.UserCredentialsType GetUserCredentialsType()
		{
			if (Share.Socnet != null)
			{
				switch (Share.Socnet.Type)
				{
					case SocnetPlatform.Vkontakte: return global::Common.Net.UserCredentialsType.Vk;
					default: Debug.LogError("Undefined Socnet.Type=" + Share.Socnet.Type + " for UserCredentialsType"); break;
				}
			}

			// Facebook friends also get this type, since only Share.Socnet is checked.
			return global::Common.Net.UserCredentialsType.File;
		}

		private void OnMyFriends(SocialFriend[] myFriends)
		{
			List<string> toLoad = new List<string>();
			if (myFriends != null)
			{
				MyFriendsInApp = myFriends;
				for (int i = 0; i < myFriends.Length; i++)
				{
					SocialFriend friend = myFriends[i];
					if (friend != null && !string.IsNullOrEmpty(friend.SocialId) && !_socialId2ServerId.ContainsKey(friend.SocialId))
					{
						toLoad.Add(friend.SocialId);
					}
				}
			}
			else
			{
				MyFriendsInApp = new SocialFriend[0];
			}

			if (toLoad.Count > 0)
			{
				Share.Client.Auth.FindFriends(GetUserCredentialsType(), toLoad, OnMyFriendsServer);
			}
			else
			{
				// With nothing to resolve, the callback runs at once, inside this call.
				OnMyFriendsServer(null);
			}
		}

		private void OnFacebookFriends(FacebookAdapter.UserShortInfo[] list)
		{
			SocialFriend[] arr = null;
			if (list != null)
			{
				arr = new SocialFriend[list.Length];
				for (int i = 0; i < list.Length; i++)
				{
					FacebookAdapter.UserShortInfo info = list[i];
					arr[i] = new SocialFriend(SocnetPlatform.Facebook, info.Id, info.Name, null, null);
				}
			}

			OnMyFriends(arr);
		}

		private void OnMyFriendsServer(IList<KeyValuePair<string, ObjectId>> obj)
		{
			// A null result skips the merge but still invokes the callback.
			if (obj != null)
			{
				foreach (KeyValuePair<string, ObjectId> p in obj)
				{
					_socialId2ServerId[p.Key] = p.Value;
				}
			}

			if (_onFirendsLoaded != null)
			{
				_onFirendsLoaded();
			}
		}
	}
}
