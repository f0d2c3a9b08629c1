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

		private static readonly string[] UnitKeys = { "Time.Days", "Time.Hours", "Time.Minutes", "Time.Seconds" };

		/// <summary>
		/// The two largest units of the span, as "1d 2h", "3h 5m" or "4m 10s"; a zero second unit
		/// is left out and a span under a second reads "0s". Detailed gives every unit from the
		/// largest non-zero one down to seconds ("1h 0m 5s"). The units are parted by separator
		/// (a space when null); roundUp counts a started second as a whole one.
		/// </summary>
		public static string ToUiString(this TimeSpan span, string separator = null, bool detailed = false, bool roundUp = false)
		{
			var units = Units(span, roundUp);
			var first = FirstUnit(units);
			var last = detailed ? units.Length - 1 : Math.Min(first + 1, units.Length - 1);
			if(!detailed && units[last] == 0)
				last = first;
			var result = UnitKeys[first].Lang(units[first]);
			for(var i = first + 1; i <= last; i++)
				result += (separator ?? " ") + UnitKeys[i].Lang(units[i]);
			return result;
		}

		/// <summary>
		/// The span in the smallest unit ToUiString shows when not detailed (hours for "1d 2h",
		/// minutes for "3h 5m", seconds below an hour): the text changes when this number does.
		/// </summary>
		public static int NumberForNotDetailedUiString(this TimeSpan span)
		{
			var units = Units(span, false);
			switch(FirstUnit(units))
			{
				case 0:
					return (int)span.TotalHours;
				case 1:
					return (int)span.TotalMinutes;
				default:
					return (int)span.TotalSeconds;
			}
		}

		/// <summary>
		/// Whole minutes and seconds as "05:07"; 75 minutes read "75:00".
		/// </summary>
		public static string ToUiStringMinSec(this TimeSpan span)
		{
			if(span < TimeSpan.Zero)
				span = TimeSpan.Zero;
			return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", (int)span.TotalMinutes, span.Seconds);
		}

		private static int[] Units(TimeSpan span, bool roundUp)
		{
			if(span < TimeSpan.Zero)
				span = TimeSpan.Zero;
			if(roundUp && span.Ticks % TimeSpan.TicksPerSecond != 0)
				span = TimeSpan.FromTicks((span.Ticks / TimeSpan.TicksPerSecond + 1) * TimeSpan.TicksPerSecond);
			return new[] { (int)span.TotalDays, span.Hours, span.Minutes, span.Seconds };
		}

		private static int FirstUnit(int[] units)
		{
			var first = 0;
			while(first < units.Length - 1 && units[first] == 0)
				first++;
			return first;
		}

		public static string ToUIString_Ago(this TimeSpan span)
		{
			return "Time.Ago".Lang(span.ToUiString());
		}
	}
}
