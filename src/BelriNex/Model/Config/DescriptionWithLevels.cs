/*
 * Keeps a description's levels 1-based by storing a default placeholder at index 0. Subclasses
 * create the levels and can react when the list is replaced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public abstract class DescriptionWithLevels<TLevel> : Description
	{
		private TLevel[] _levels;

		public abstract TLevel CreateLevel();

		public int MaxLevel
		{
			get { return _levels.Length - 1; }
		}

		public TLevel Level(int level)
		{
			// Clamps to 1..MaxLevel: with three levels, Level(0) gives level 1 and Level(7) gives
			// level 3.
			return _levels[Math.Min(Math.Max(1, level), _levels.Length - 1)];
		}

		public IEnumerable<TLevel> Levels
		{
			get { for (var i = 1; i != _levels.Length; ++i) yield return _levels[i]; }
			set
			{
				var list = new List<TLevel> {default(TLevel)};
				foreach (var level in value)
				{
					list.Add(level);
				}
				_levels = list.ToArray();
				LevelsChanged();
			}
		}
		
		protected virtual void LevelsChanged()
		{}
		
		protected override void AppendFields(StringBuilder sb)
		{
			base.AppendFields(sb);
			// Before Levels is set, _levels is null and MaxLevel would throw, so -1 is shown
			// instead.
			sb.Append(",max level=").Append(_levels != null ? MaxLevel : -1);
		}
	}
}
