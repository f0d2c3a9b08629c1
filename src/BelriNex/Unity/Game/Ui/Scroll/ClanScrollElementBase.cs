/*
 * Common base for every element in the clan members list, bound to ClanMemberItemContent.
 */
using BelriNex.Unity.Game.Ui.Scroll;
using BelriNex.UnityWrappers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public abstract class ClanScrollElementBase : RealScrollItem<ClanMemberItemContent>
	{

	}
}
