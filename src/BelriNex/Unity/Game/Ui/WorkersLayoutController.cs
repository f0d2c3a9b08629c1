/*
 * Polls the city every frame and shows idle and total workers as idle/total, rewriting the text
 * only when either number changes. The buy button is hidden once the total equals the builder
 * limit, and OnClick relays to the Click event.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Unity.Localization;
using Unity.Utils;
using TMPro;

namespace BelriNex.Unity.Game.Ui
{
	public class WorkersLayoutController : MonoBehaviour
	{
		public TextMeshProUGUI WorkersText;
		public GameObject BuyWorkerButton;

		public event UnityAction Click;

		private int _workers;
		private int _active;
		private int _maximum = -1;

		public void Update()
		{
			City city = Share.City;
			int workers = city.Workers.Total;
			int active = city.Workers.Count;

			if (_maximum < 0)
			{
				// Computed once, from the HQ level at the first Update, and not refreshed
				// afterwards.
				_maximum = Share.ConfigCity.Building[SpecialBuilding.Builder].AvailableCount(city.Buildings.HqLevel());
			}

			if (workers != _workers || active != _active)
			{
				// Example: 5 workers with 2 busy shows 3/5.
				WorkersText.text = string.Format("{0}/{1}", workers - active, workers);
				_workers = workers;
				_active = active;

				if (BuyWorkerButton != null)
				{
					BuyWorkerButton.SetActive(_workers != _maximum);
				}
			}
		}

		public void OnClick()
		{
			if (Click != null)
			{
				Click.Invoke();
			}
		}
	}
}
