/*
 * Plain data for a dialog: an ordered list of items, each naming an NPC, its text, a stat id and a
 * Dark flag.
 */
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public struct Dialog
	{
		public IList<DialogItem> Items;

		public override string ToString()
		{
			return string.Format("{{Items: {0}}}", Output.Enumerable(Items));
		}
	}	
	
	public class DialogItem
	{
		public string Npc;
		public string Text;
		public string StatId;
		public bool Dark;
		
		public DialogItem()
		{}

		public DialogItem(string npc, string text, string statId, bool dark)
		{
			Npc = npc;
			Text = text;
			StatId = statId;
			Dark = dark;
		}

		public override string ToString()
		{
			// Only Npc and Text are printed; StatId and Dark are left out.
			return string.Format("{{Npc: {0}, Text: {1}}}", Npc, Text);
		}
	}
}
