/*
 * Shows a chat message list through ScrollOptimizer, drawing row panels from a UI pool of Prefab
 * and filling each with ChatMessage.Fill. Init must run first, since it creates the pool and sets
 * the clan flag before the content is built. Change, removal and ignore lookups scan only the
 * instantiated child panels, so messages without a live panel are not found by id.
 */
using System.Collections.Generic;
using Client.Net;
using Common.Nexus;
using Model.Messages;
using System.Linq;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class ChatMessagesScrollOptimizer : ScrollOptimizer<Message>
    {
        public GameObject Prefab;

        private bool _clan;

        public void Init(IList<Message> messages, RectTransform content, bool clan)
        {
            Share.Pools.UiPool.CreatePool(Prefab);
            _clan = clan;
            InitContent(messages, content);
        }

        public void OnMessageChanged(Messages messages, long id)
        {
            var indexAll = GetIndexById(id);
            var indexMessages = messages.IndexOf(id);
            if (indexAll < 0)
            {
                Debug.LogErrorFormat("on change {0} {1} {2} {3} {4}", indexAll, indexMessages, id, Items.Count, PanelsCount);
                return;
            }
            OnItemChanged(indexMessages, indexAll);
        }

        public void OnMessageRemoved(IEnumerable<long> ids)
        {
            List<long> messageIds = ids.ToList();
            // More than 10 removals rebuild the whole list through SetItems instead of deleting
            // rows one by one.
            if (messageIds.Count > 10)
            {
                SetItems(Items);
                return;
            }
            foreach (long messageId in messageIds)
            {
                int id = GetIndexById(messageId);
                if (id >= 0)
                {
                    OnDeleteItem(id);
                }
            }
        }

        /// <summary>
        /// Child order runs opposite to item order: child i maps to index PanelsCount − 1 − i, e.g.
        /// with 5 panels child 0 is item 4. An unknown id logs an error and returns -1.
        /// </summary>
        private int GetIndexById(long id)
        {
            for (var i = 0; i < PanelsCount; i++)
            {
                if (Content.GetChild(i).GetComponent<ChatMessage>().Id == id)
                {
                    return PanelsCount - 1 - i;
                }
            }
            Debug.LogError("No message with id = " + id);
            return -1;
        }

        /// <summary>
        /// Rechecks every instantiated row from that sender, hiding those whose type is removable.
        /// </summary>
        public void Ignore(ObjectId id)
        {
            for (var i = 0; i < PanelsCount; i++)
            {
                var msg = Content.GetChild(i).GetComponent<ChatMessage>();
                if (msg.Sender == id)
                {
                    msg.CheckIgnore();
                }
            }
        }

        protected override GameObject GetPanelForItem(int index, GameObject obj = null)
        {
            var go = obj ?? Share.Pools.UiPool.GetFromPool(Prefab);
            var msg = go.GetComponent<ChatMessage>();
            // Clan is set before Fill because Fill reads it to choose the clan or rank block.
            msg.Clan = _clan;
            msg.Fill(Items[index], null);
            // The label takes the tag of the content it sits in.
            msg.UserLabelScript.tag = Content.tag;
            return go;
        }

        protected override void RemovePanelForItem(GameObject obj)
        {
            Share.Pools.UiPool.ReturnToPool(obj);
        }
    }
}
