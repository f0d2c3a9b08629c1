/*
 * Fills one journal row's sender label, elapsed-time label and text, either from a message or from
 * a bare text when no message is given.
 */
using Common.Nexus;
using Model.Messages;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class JournalMessagePanelElements : MonoBehaviour, IFillableMessageView
    {
        public UserLabelScript User;
        public TextMeshProUGUI Message;
        public TimeAgoScript TimeAgo;

        public void Fill(Message? m, string message)
        {
            if (m == null)
            {
                // Without a message, the row gets ObjectId.None as its user and the current time
                // as its age.
                User.SetUser(ObjectId.None);
                TimeAgo.SetTime(System.DateTime.Now);
                Message.text = message;
            }
            else
            {
                User.SetUser(m.Value.Header.From);
                TimeAgo.SetTime(m.Value.Time);
                // A null text falls back to the message header's own text.
                Message.text = message ?? m.Value.Header.Text;
            }
        }
    }
}
