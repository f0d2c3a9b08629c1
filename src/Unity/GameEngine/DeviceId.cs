/*
 * Returns a per-install identifier kept in PlayerPrefs. On first use it creates and stores one
 * from a fixed prefix, the local time with colons replaced by hyphens, and a random number; later
 * calls return the stored value.
 */
using System;
using UnityEngine;

namespace Unity.GameEngine
{
    public static class DeviceId
    {
        public static string GetDeviceUniqueIdentifier()
        {
            var id = PlayerPrefs.GetString("identifier");

            if (string.IsNullOrEmpty(id))
            {
                id = "ANDROID_" + DateTime.Now.ToString("o").Replace(':', '-') + "_" + UnityEngine.Random.Range(0, int.MaxValue);
                PlayerPrefs.SetString("identifier", id);
            }

            return id;
        }
    }
}
