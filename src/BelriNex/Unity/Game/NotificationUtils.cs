/*
 * Builds push-notification registration data for the current social network and turns
 * notifications into localised text. MakeNotificationData returns null when Share.Socnet is
 * missing or the auth mode is neither VK nor Odnoklassniki. Otherwise its token is the UTF-8 bytes
 * of the user's social id, and it expires 30 days from the current UTC time. Text decodes each
 * notification's Id according to its Type and reads current city state from Share to fill the
 * localisation arguments.
 */
using System;
using Common.Net;
using Common.Objects;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BelriNex.Unity.Game
{
    public static class NotificationUtils
    {
        public static NotificationData? MakeNotificationData()
        {
            if (Share.Socnet == null)
                return null;

            var data = new NotificationData
            {
                Expires = DateTime.UtcNow + TimeSpan.FromDays(30),
                Lang = Lang.Instance.Language
            };

            if (Share.AuthMode == AuthMode.VK)
            {
                data.Type = UserCredentialsType.Vk;
                data.Device = "VK";
                data.Token = System.Text.Encoding.UTF8.GetBytes(Share.Socnet.MySocialId);
                return data;
            }
            if (Share.AuthMode == AuthMode.Odnoklassniki)
            {
                data.Type = UserCredentialsType.Ok;
                data.Device = "OK";
                data.Token = System.Text.Encoding.UTF8.GetBytes(Share.Socnet.MySocialId);
                return data;
            }

            return null;
        }

        /// <summary>
        /// Returns null for any unhandled type. Id is a building index for Worker, a selector for
        /// WeaponReady, and a packed weapon key for Research.
        /// </summary>
        public static string Text(this INotification notification)
        {
            int localValue = notification.Id;
            switch ((NotificationType)notification.Type)
            {
                case NotificationType.Worker:
                    {
                        var building = Share.City.Buildings[localValue];

                        // A level below 1 selects the build message. Otherwise the upgrade message
                        // names the next level, so Level 3 shows 4.
                        if (building.Level < 1)
                            return "Push.Build".Lang(ShareUtils.DisplayName(building.Description));
                        else
                            return "Push.Upgrade".Lang(ShareUtils.DisplayName(building.Description), building.Level + 1);
                    }
                case NotificationType.ArmyReady:
                    return "Push.ArmyReady".Lang();
                case NotificationType.Shield:
                    return "Push.Shield".Lang();
                case NotificationType.WeaponReady:
                    // An Id of 1 reuses the army-ready text, and any other value gives the
                    // spells-ready text.
                    return localValue == 1
                        ? "Push.ArmyReady".Lang()
                        : "Push.SpellsReady".Lang();
                case NotificationType.Obstacle:
                    return "Push.Obstacle".Lang();
                case NotificationType.NewSeason:
                    return "Push.NewSeason".Lang();
                case NotificationType.Research:
                    {
                        // Id packs the weapon type in its high 16 bits and magicId in its low 16
                        // bits; for example, 0x00020005 gives type 2 and magicId 5.
                        var type = (WeaponType)(localValue >> 16);
                        var magicId = (localValue & 0xFFFF);
                        var weaponDesc = Share.ConfigCity.GetWeaponDescription(type, magicId);
                        // Names the level after the one currently learned.
                        var learnedLevel = Share.City.Research.LearnedLevel(type, magicId) + 1;
                        return "Push.Weapon".Lang(ShareUtils.DisplayName(weaponDesc), learnedLevel);
                    }
                default:
                    return null;
            }
        }
    }
}
