/*
 * Hosts the achievements layer in a transparent-backed scene and closes it through the layer's
 * close button, first reporting the tutorial quest when one applies. CheckExternal is a static
 * check for quest 200110. It asks the social network whether the user belongs to a group, and on a
 * positive answer it calls TapClose for that quest.
 */
using System;
using System.Collections.Generic;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class AchievementsScene : SceneBase
    {
        private readonly AchievementsLayer _layer;

        public AchievementsScene() : base("Achievements", BackingSceneMode.Transparent)
        {
            _layer = this.InstantiateLayer<AchievementsLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _layer.Init(OnClose);
        }

        public override RenderMode CanvasRenderMode { get { return RenderMode.ScreenSpaceCamera; } }

        public void ScrollToFirstUncollected()
        {
            _layer.ScrollToFirstUncollected();
        }

        private void OnClose()
        {
            // The tutorial quest gets its TapClose before the scene closes.
            if (QuestsUtils.IsTutorialAchieves())
            {
                Share.Client.Pve.TapClose(QuestsUtils.TutorialQuest(), true);
            }
            Close();
        }

        public static void CheckExternal()
        {
            if (Share.Client != null && Share.User != null && Share.User.Pve.Quests.Taken.Contains(200110))
            {
                // A last authentication through the Facebook adapter counts as a positive result
                // without any query.
                if (FacebookAdapter.LastAuthenticate)
                {
                    GroupResult(true);
                }
                else if (Share.Socnet != null)
                {
                    switch (Share.AuthMode)
                    {
                        case AuthMode.VK:
                            Share.Socnet.IsGroupMember("skyclash", GroupResult);
                            break;
                        case AuthMode.Odnoklassniki:
                            Share.Socnet.IsGroupMember("53367225712728", GroupResult);
                            break;
                        // Any auth mode other than the two handled here throws.
                        default:
                            throw new Exception("Undefined Socnet.IsGroupMember " + Share.AuthMode);
                    }
                }
            }
        }

        private static void GroupResult(bool res)
        {
            // The quest is checked again because the answer comes back through a callback, and by
            // then the quest may no longer be taken.
            if (res && Share.User.Pve.Quests.Taken.Contains(200110))
            {
                Share.Client.Pve.TapClose(200110, true);
            }
        }

        protected override void Init()
        {
        }
        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches) { return null; }
    }
}
