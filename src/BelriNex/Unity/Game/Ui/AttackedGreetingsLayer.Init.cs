using System.Linq;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public partial class AttackedGreetingsLayer
    {
        /// <summary>
        /// Shows the rating lost or won in all defences while away, and one row per defence, newest
        /// first, made from the ListElement template: who attacked and how long ago.
        /// </summary>
        public void Init(OfflineEvents events)
        {
            var total = events.Defences.Sum(d => d.RatingChange);
            RatingChange.text = total.ToString("+#;-#;0");

            ListElement.SetActive(false);
            foreach (var defence in events.Defences.OrderByDescending(d => d.Time))
            {
                var row = Instantiate(ListElement);
                row.transform.SetParent(List.transform, false);
                var label = row.GetComponentInChildren<UserLabelScript>(true);
                if (label != null)
                {
                    label.SetUser(defence.Attacker);
                }
                var timeAgo = row.GetComponentInChildren<TimeAgoScript>(true);
                if (timeAgo != null)
                {
                    timeAgo.SetTime(defence.Time);
                }
                row.SetActive(true);
            }
        }
    }
}
