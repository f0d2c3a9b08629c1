/*
 * Shows one level's name and stars, joins the given toggle group and runs the stored action when
 * the button is pressed.
 */
using System;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	/// <summary>
	/// Component for selecting level
	/// </summary>
	public class PveCampaignLevelUIComponent : MonoBehaviour
	{
		public GameObject[] Stars;
		public TextMeshProUGUI Name;
		public Toggle Toggle;

		private Action _action;

		public void Set(string name, int stars, ToggleGroup group, Action action)
		{
			Name.text = name;
			for (int i = 0; i < Stars.Length; ++i)
			{
				// The first stars objects are shown: 2 of 3 lights the first two, and any value at
				// or above the length shows them all.
				Stars[i].SetActive(i < stars);
			}
			Toggle.group = group;
			_action = action;
		}

		public void OnButton()
		{
			_action();
		}
	}
}
