/*
 * Base state shared by placed city buildings: description, level, position, rotation and the
 * owning Buildings collection, from which HQ level, current time and modified flags are read.
 * Level 0 marks a building that is not constructed; InitConstruction resets to it and
 * DoneConstruction raises it. Locate keeps the city's occupancy mask in step with position
 * changes, and the static TryUpdate helpers let subclasses merge incoming values while recording
 * whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public abstract class Building : IBuilding, ICityObject
	{
		public int Index;

		public abstract void Accept(IBuildingVisitor visitor);

		protected Building()
		{
		}

		public Buildings Parent { get; internal set; }

		public BuildingDescription Description { get; internal set; }

		public int Level { get; internal set; }

		public FVector Position { get; internal set; }

		public Rotation Rotation { get; internal set; }

		public FSize Size
		{
			get { return Description.Size(Rotation); }
		}

		public DateTime Now
		{
			get { return Parent.Now; }
		}

		public virtual BuildingFill Fill { get; set; }

		public bool UpgradeAvailable
		{
			get
			{
				// Short-circuit order matters: Level is checked against MaxLevel first, so
				// Description.Level(Level + 1) is not looked up past the top level; the next
				// level's RequiresHq is then compared with the HQ description's MaxLevel.
				return
					Level < Description.MaxLevel &&
					LevelDescription.Upgradable &&
					Description.Level(Level + 1).RequiresHq <= Parent.Hq().Description.MaxLevel;
			}
		}

		public bool UnderConstruction
		{
			get { return this.Worker() != null; }
		}

		public int DescriptionId
		{
			get { return Description.Id; }
		}

		protected void Modified()
		{
			Parent.Modified.Set(ExtraBlock);
		}

		public virtual void Init()
		{
		}

		public virtual void InitConstruction()
		{
			Level = 0;
		}

		public virtual void DoneConstruction(DateTime start, DateTime finish)
		{
			// Upgradable levels step up by one; a non-upgradable building instead takes the HQ's
			// current level, e.g. an HQ at level 4 puts it at 4.
			if (LevelDescription.Upgradable)
				++Level;
			else
				Level = Parent.HqLevel();
			// -1 is the base value of ExtraBlock and means there is no extra block to flag.
			var modifies = ExtraBlock;
			if (modifies != -1)
				Parent.Modified.Set(modifies);
		}

		public virtual void Added()
		{
		}

		public BuildingLevel LevelDescription
		{
			get { return Description.Level(Level); }
		}

		public BuildingLevel NextLevelDescription
		{
			get { return Description.Level(Level + 1); }
		}

		public BuildingLevel MaxLevelDescription
		{
			get { return Description.Level(Description.MaxLevel); }
		}

		public bool Constructed
		{
			get { return Level > 0; }
		}

		public virtual int ExtraBlock
		{
			get { return -1; }
		}

		protected virtual void AppendFields(StringBuilder builder)
		{
			builder.Append(", Type=").Append(Description.Id);
			builder.Append(", Index=").Append(Index);
			builder.Append(", Level=").Append(Level);
			builder.Append(", Center=").Append(Position);
			builder.Append(", Rotation=").Append(Rotation);
		}

		public override string ToString()
		{
			var s = GetType().ToString();
			// Strips the namespace: for BelriNex.Model.User.BuilderBuilding the text starts
			// "[BuilderBuilding"; with no dot, LastIndexOf gives -1 and the whole name is copied.
			var dot = s.LastIndexOf('.');
			var builder = new StringBuilder();
			builder.Append('[');
			builder.Append(s, dot + 1, s.Length - dot - 1);
			AppendFields(builder);
			builder.Append(']');
			return builder.ToString();
		}

		internal void Locate(FVector p, Rotation rotation)
		{
			// The old footprint is cleared while Position and Rotation still hold the old values;
			// a building with no Parent just stores the new ones.
			if (Parent != null)
				Parent.City.ClearMask(this.ObjectRect(), true);
			Position = p;
			Rotation = rotation;
			if (Parent != null)
			{
				Parent.City.SetMask(this, false, false);
				Parent.SetModified(UserBlock.Header);
			}
		}

		protected static void TryUpdatePrimitive<TValue>(ref TValue exists, ref TValue newValue, ref bool changed)
		{
			// changed is only ever set to true, so callers can pass one flag through several
			// updates and read it once.
			if (!exists.Equals(newValue))
			{
				exists = newValue;
				changed = true;
			}
		}

		protected static void TryUpdate(ref int exists, ref int newValue, ref bool changed)
		{
			TryUpdatePrimitive(ref exists, ref newValue, ref changed);
		}

		protected static void TryUpdate(ref DateTime exists, ref DateTime newValue, ref bool changed)
		{
			TryUpdatePrimitive(ref exists, ref newValue, ref changed);
		}

		/// <summary>
		/// Syncs exists in place to newValue: shared indexes are overwritten where unequal, extra
		/// new items are appended, and surplus items are removed from the end so earlier indexes
		/// stay valid. Example: [1,2,3,4] against [1] removes indexes 3, 2 and 1, leaving [1].
		/// </summary>
		protected static void TryUpdate<TValue>(IList<TValue> exists, IList<TValue> newValue, ref bool changed)
		{
			var existsCount = exists.Count;
			var newCount = newValue.Count;
			var count = Math.Min(existsCount, newCount);
			for (var i = 0; i != count; ++i)
			{
				if (!exists[i].Equals(newValue[i]))
				{
					exists[i] = newValue[i];
					changed = true;
				}
			}
			if (count < newCount)
			{
				changed = true;
				exists.Add(newValue[count]);
				while (++count != newCount)
					exists.Add(newValue[count]);
			}
			else if (count < existsCount)
			{
				changed = true;
				exists.RemoveAt(--existsCount);
				while (existsCount-- > count)
					exists.RemoveAt(existsCount);
			}
		}
	}
}
