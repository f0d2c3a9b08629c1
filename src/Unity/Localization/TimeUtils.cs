using System;
using System.Globalization;

namespace Unity.Localization
{
	public static class TimeUtils
	{
		/// <summary>
		/// Digits in groups of three parted by spaces: 1234567 gives "1 234 567"; withSign puts
		/// "+" before a positive value.
		/// </summary>
		public static string ToStringWithSpaces(this long value, bool withSign = false)
		{
			var digits = Math.Abs(value).ToString(CultureInfo.InvariantCulture);
			var chars = new System.Text.StringBuilder();
			for(var i = 0; i < digits.Length; i++)
			{
				if(i > 0 && (digits.Length - i) % 3 == 0)
					chars.Append(' ');
				chars.Append(digits[i]);
			}
			if(value < 0)
				chars.Insert(0, '-');
			else if(withSign && value > 0)
				chars.Insert(0, '+');
			return chars.ToString();
		}

		public static string ToStringWithSpaces(this int value, bool withSign = false)
		{
			return ToStringWithSpaces((long)value, withSign);
		}

		/// <summary>
		/// The two largest units of the span, as "1d 2h", "3h 5m" or "4m 10s"; a zero second unit
		/// is left out and a span under a second reads "0s".
		/// </summary>
		public static string ToUiString(this TimeSpan span)
		{
			if(span < TimeSpan.Zero)
				span = TimeSpan.Zero;
			var units = new[] { (int)span.TotalDays, span.Hours, span.Minutes, span.Seconds };
			var keys = new[] { "Time.Days", "Time.Hours", "Time.Minutes", "Time.Seconds" };
			var first = 0;
			while(first < units.Length - 1 && units[first] == 0)
				first++;
			var result = keys[first].Lang(units[first]);
			if(first < units.Length - 1 && units[first + 1] != 0)
				result += " " + keys[first + 1].Lang(units[first + 1]);
			return result;
		}

		public static string ToUIString_Ago(this TimeSpan span)
		{
			return "Time.Ago".Lang(span.ToUiString());
		}
	}
}
