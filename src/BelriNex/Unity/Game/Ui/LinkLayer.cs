/*
 * Runs account linking between devices. From a chooser panel the user either shows a code issued
 * for this account or types a code from another device. Auth switch events are listened to only
 * while the layer is active. Applying a code freezes the UI and sets a flag that blocks closing
 * until Switched or SwitchFailed clears both.
 */
using System;
using System.Linq;
using System.Text;
using Client.Net;
using BelriNex.Common.Net;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Common.Net;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui
{
	public class LinkLayer : UiLayerWithFrame
	{
		public GameObject OldNewPanel,
		OldPanel, NewPanel;

		public TextMeshProUGUI OldCodeText;
		public TMP_InputField NewCodeInput;
		public Button NewCodeButton;
		public CountDownTimerScript Timeleft;

		bool _switching;

		public void Init()
		{
			Header.SetClose(Close);
		}

		public void Close()
		{
			if (_switching)
				return;
			Scene.Close();
		}

		public void Show()
		{
			Header.SetBack(null);
			OldNewPanel.SetActive(true);
			OldPanel.SetActive(false);
			NewPanel.SetActive(false);
			ShareUtils.Push(Scene);
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			if (value)
			{
				Share.Client.Auth.SwitchFailed += SwitchFailed;
				Share.Client.Auth.Switched += Switched;
			} else
			{
				Share.Client.Auth.SwitchFailed -= SwitchFailed;
				Share.Client.Auth.Switched -= Switched;
			}
		}

		void Switched(ObjectId arg1, byte[] arg2)
		{
			_switching = false;
			Share.UiEngine.Freezer.Unfreeze(4);
			Scene.Close();
		}

		/// <summary>
		/// Removes every space, so a code typed in the spaced groups that CodeReceived displays
		/// still passes CheckCode.
		/// </summary>
		string InputText()
		{
			return NewCodeInput.text.Trim().Replace(" ", string.Empty);
		}

		public void NewCodeUpdated()
		{
			NewCodeButton.interactable = AuthService.CheckCode(InputText());
		}

		void SwitchFailed(ObjectId obj, SwitchResult result)
		{
			Share.UiEngine.Freezer.Unfreeze(4);
			_switching = false;
            string loc;
			// Any unlisted result falls back to the bad-code message and is logged.
			switch (result)
			{
				case SwitchResult.NotAvailable:
					loc = "SettingsLayer.Link.NotAvailable";
					break;
				case SwitchResult.TooFrequently:
					loc = "SettingsLayer.Link.TooFrequent";
					break;
				case SwitchResult.UnknownCode:
					loc = "SettingsLayer.Link.BadCode";
					break;
				default:
                    loc = "SettingsLayer.Link.BadCode";
					Debug.LogErrorFormat("unknown code {0}", result);
					break;
			}
			MessageBoxLayer.Warning(loc.Lang(), true);
		}

		public void NewCodeOk()
		{
			Share.Client.Auth.ApplyLink(InputText());
			_switching = true;
			Share.UiEngine.Freezer.Freeze(4, true);
        }

		public void OnLinkAsOld()
		{
			Header.SetBack(Show);
			OldNewPanel.SetActive(false);
			OldPanel.SetActive(true);

			OldCodeText.text = "......";
			Share.Client.Auth.RequestLink(CodeReceived);
        }

		/// <summary>
		/// Splits the code into groups of four joined by spaces, so "ABCDEFGHIJ" becomes "ABCD EFGH
		/// IJ". The capacity allows one separator per four characters. The countdown then runs to
		/// till.
		/// </summary>
		void CodeReceived(String code, DateTime till)
		{
			StringBuilder sb = new StringBuilder(code.Length + code.Length/4 + 1);

			for (int i = 0; i < code.Length; i += 4)
			{
				if (i != 0)
					sb.Append(" ");
				sb.Append(code.Substring(i, Math.Min(4, code.Length - i)));
			}

            OldCodeText.text = sb.ToString();
            Timeleft.Set(till).Start();
        }

		public void OnLinkAsNew()
		{
			Header.SetBack(Show);
			OldNewPanel.SetActive(false);
			NewPanel.SetActive(true);

			// The submit button stays disabled until NewCodeUpdated finds the input valid.
			NewCodeButton.interactable = false;
			NewCodeInput.text = string.Empty;
			NewCodeInput.Select();
			NewCodeInput.ActivateInputField();
		}
	}
}
