/*
 * An internal label that shows a user's info together with clan info.
 */
using BelriNex.Model.Clan;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui
{
	internal interface IUserLabel
	{
		void ShowInfo(UserInfo userInfo, ClanInfo info);
	}
}
