/*
 * Unloads the ship's hold through the PvE service and reports how much left the hold, or null when
 * the storage is full or the reply is unexpected.
 */
using BelriNex.Model.Types;
using BelriNex.Client.Net;
using BelriNex.Unity.Game.Ui;
using UnityEngine;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game
{
    public static class PveUtils
    {
        /// <summary> Выгрузить трюм (сервер сбрасывает в Old) </summary>
        /// <returns>По сути, это сколько было в трюме</returns>
        public static Resources? DoUnloadHold()
        {
            PveService service = Share.Client.Pve;
            // The first call passes false, and only its reply decides whether the real unload
            // below goes ahead.
            Model.User.PveReply reply = service.UnloadHold(false);
            switch (reply)
            {
                case Model.User.PveReply.StorageFilled:
                    MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("Warning.StorageFilled"), true);
                    return null;
                case Model.User.PveReply.Ok:
                    {
                        // The hold is read before the second call, so the difference is what was
                        // unloaded: 50 before and 0 after returns 50.
                        Resources result = Share.User.Pve.Map.Ship.Hold;
                        Share.Client.Pve.UnloadHold(true);
                        return result - Share.User.Pve.Map.Ship.Hold;
                    }
                default:
                    Debug.LogError("DoUnloadHold repl=" + reply);
                    return null;
            }
        }
    }
}
