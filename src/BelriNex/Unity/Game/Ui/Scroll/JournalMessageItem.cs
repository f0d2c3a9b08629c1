/*
 * Base row for journal messages; it shows the new-message label when the bound content is marked
 * new.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public abstract class JournalMessageItem : RealScrollItem<JournalMessageItemContent>
	{
		public GameObject NewMessageLabel;

		protected override void ApplyContent()
		{
			if (NewMessageLabel != null && Content != null)
			{
				NewMessageLabel.SetActive(Content.IsNew);
			}
		}
	}
}
