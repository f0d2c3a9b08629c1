using BelriNex.Model;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
	/// <summary>
	/// Holds only serialized settings and has no logic of its own.
	/// </summary>
	public class DrawPveGrid : MonoBehaviour
	{
		public bool CellNumbersAtServerFormat;

        /// <summary>
        /// 	Цвет сетки для отладки.
        /// </summary>
        public Color GizmoLineColor = new Color(0.4f, 0.4f, 0.3f, 1f);
	}
}
