/*
 * Keeps a social-network share toggle's on/off state in PlayerPrefs. Awake loads it (defaulting to
 * on) and sets the network icon. OnValueChanged writes the toggle's current value back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Common 
{
	[RequireComponent(typeof(Toggle))]
	public class SocnetWallpostToggle : MonoBehaviour
	{
		public enum WallpostShareType
		{
			Underfined = 0,
			Achievement = 1,
			BattleWin = 2,
		}
		
		public Image Icon;
		public Image CheckMark;
		public WallpostShareType Type;

		private Toggle toggle;
		private string prefName = string.Empty;
		private const string PrefNamePrefix = "WallpostShareType";
			
		public void Awake()
		{
			toggle = GetComponent<Toggle>();
			if(Share.Socnet != null)
			{
				// The key joins the prefix, the network type and the numeric share type, so each
				// network stores its own choice per share type.
				prefName = PrefNamePrefix + Share.Socnet.Type + (int) Type;
				toggle.isOn = PlayerPrefs.GetInt(prefName, 1) != 0;
			}
			Icon.sprite = SocnetUtils.SocnetIcon;
		}

		public void OnValueChanged()
		{
			if(Share.Socnet != null)
			{
				// Writes only when a network is set, matching the case where Awake built the key.
				PlayerPrefs.SetInt(prefName, toggle.isOn ? 1 : 0);
			}
		}
	}
}
