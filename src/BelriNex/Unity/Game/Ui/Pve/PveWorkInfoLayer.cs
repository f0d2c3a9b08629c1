/*
 * Tip for a work point on the PvE map that shows the work's time, localized name and first
 * non-zero reward, plus either a start button or an error text. UpdateStatus runs every frame and
 * from the button; it asks the PvE client whether the work can be done and maps each non-Ok reply
 * to a warning key. OnButton checks again before hiding the tip and passing the point to the start
 * callback given in Set.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveWorkInfoLayer : TipLayer
	{
		private Vector _workPoint;
		private Action<Vector> _onStart;
		public TextMeshProUGUI TimeText;
		public TextMeshProUGUI TitleText;
		public ResourceAmount Reward;
		public GameObject Button;
		public TextMeshProUGUI Error;
		private string _prevWarning = string.Empty;

		public void Set(Vector workpoint, Action<Vector> onStart)
		{
			_workPoint = workpoint;
			_onStart = onStart;
			// Precondition: the cell must hold a PveWork, because any other content makes work
			// null.
			var work = Share.User.Pve.Map[workpoint].Content as PveWork;
			TimeText.text = work.Time.ToUiString(null, false, false);
			TitleText.text = Lang.Instance.GetOrDefault("Work.Name", work.Name, work.Name);
			Resources resources = work.Reward;
			Reward.Set(resources.FirstNonZero(), (int) resources[resources.FirstNonZero()], false);
			UpdateStatus();
		}

		private void UpdateStatus()
		{
			PveReply reply = Share.Client.Pve.Work(_workPoint, false);
			string warning = null;
			// Replies without their own text reuse the not-available message.
			if (reply == PveReply.TooFar)
				warning = "Pve.ErrorToFar";
			else if (reply == PveReply.Sailing)
				warning = "Pve.ErrorSailing";
			else if (reply == PveReply.NotAvailable)
				warning = "Pve.ErrorWorkNotAvailable";
			else if (reply != PveReply.Ok)
				warning = "Pve.ErrorWorkNotAvailable";
			if (warning != _prevWarning)
			{
				Button.SetActive(warning == null);
				Error.gameObject.SetActive(warning != null);
				if (warning != null)
					Error.text = warning.Lang();
			}
		}

		public void Update()
		{
			UpdateStatus();
		}

		public void OnButton()
		{
			UpdateStatus();
			// The button's active flag, just refreshed, gates the start, so the work starts only
			// on an Ok reply.
			if (Button.activeSelf)
			{
				Active = false;
				_onStart(_workPoint);
			}
		}
	}
}
