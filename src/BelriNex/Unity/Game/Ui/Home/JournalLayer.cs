/*
 * A journal window with Defence, Attack and Mail toggle tabs. The owner passes a callback through
 * Init, which must run before any toggle fires. Turning a tab on calls the callback with that tab,
 * and every change updates the tab's look.
 */
using System;
using BelriNex.Model.Messages;
using TMPro;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class JournalLayer : UiLayerWithFrame
    {
        public Toggle DefenceButton;
        public Toggle AttackButton;
        public Toggle MailButton;
        public TextMeshProUGUI NoMessagesText;
        public JournalMessagesScrollOptimizer ScrollOptimizer;

        /// <summary>
        /// Defence is non-null and Attack is null, which fits the null check
        /// JournalBattlePanelElements.Fill uses to tell defence entries from attack entries.
        /// </summary>
        public const string Defence = "";
        public const string Attack = null;

        private Action<JournalTabs> _show;

        public void Init(Action<JournalTabs> show)
        {
            _show = show;
        }

        /// <summary>
        /// Checked in the order Attack, Defence, Mail, with None when no toggle is on.
        /// </summary>
        public JournalTabs GetActiveTab()
        {
            if (AttackButton.isOn)
            {
                return JournalTabs.Attack;
            }
            if (DefenceButton.isOn)
            {
                return JournalTabs.Defence;
            }
            if (MailButton.isOn)
            {
                return JournalTabs.Mail;
            }
            return JournalTabs.None;
        }

        public void OnCloseClick()
        {
            Scene.Close();
        }

        /// <summary>
        /// Only the switch to on invokes the callback, so changing tabs, which turns one off and
        /// another on, asks for one show.
        /// </summary>
        public void OnDefence(bool newValue)
        {
            if (newValue)
            {
                _show.Invoke(JournalTabs.Defence);
            }
            Utils.ChangeTabView(DefenceButton, newValue);
        }

        public void OnAttack(bool newValue)
        {
            if (newValue)
            {
                _show.Invoke(JournalTabs.Attack);
            }
            Utils.ChangeTabView(AttackButton, newValue);
        }

        public void OnMail(bool newValue)
        {
            if (newValue)
            {
                _show.Invoke(JournalTabs.Mail);
            }
            Utils.ChangeTabView(MailButton, newValue);
        }
    }
}
