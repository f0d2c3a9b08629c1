/*
 * Content for one journal row: an optional message, a new flag and a size. Only content built with
 * temp true accepts ResetSize, which replaces the size and runs the optional callback once, then
 * drops it.
 */
using System;
using Model.Messages;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class JournalMessageItemContent : IScrollItemContent, IResizableScrollItem
	{
		public readonly bool Temp;
		Action _onResetSize;

		public JournalMessageItemContent(Message? message, bool isNew, Vector2 size, Action onResetSizeAction = null, bool temp = false)
		{
			Message = message;
			IsNew = isNew;
			Size = size;
			_onResetSize = onResetSizeAction;
			Temp = temp;
		}
		public Message? Message { get; private set; }
		public bool IsNew { get; private set; }
		public Vector2 Size { get; private set; }
		
		public void ResetSize(float width, float height)
		{
			// Later calls still change the size but no longer run the callback.
			if (Temp)
			{
				Size = new Vector2(width, height);
				if (_onResetSize != null)
				{
					_onResetSize();
					_onResetSize = null;
				}
			}
		}
	}
}
