using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Inspector hint: the editor shows the field only while the bool member named ConditionName is
	/// true (false with Inverse). It has no effect at run time.
	/// </summary>
	public class HidableFieldAttribute : PropertyAttribute
	{
		public readonly string ConditionName;
		public readonly bool Inverse;

		public HidableFieldAttribute(string conditionName, bool inverse = false)
		{
			ConditionName = conditionName;
			Inverse = inverse;
		}
	}
}
