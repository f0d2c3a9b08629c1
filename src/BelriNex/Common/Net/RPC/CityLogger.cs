/*
 * Records calls made through the ICity interface as text lines, and does not act on them. Each
 * method turns its name and arguments into one string and adds it to a collection the caller
 * supplies. A line reads ICity.Name, then the id in square brackets when it is not Empty, then the
 * arguments in parameter order inside parentheses, separated by a comma and a space. Times are
 * written by Output.AppendDateTime, and every other argument goes through StringBuilder.Append, so
 * its numeric or ToString text is what appears. Nothing changes after construction except that the
 * feed grows by one entry per call, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Common.Net.RPC {
	/// <summary>
	/// Implements ICity only as a recorder. No method returns a value or checks its arguments, so
	/// negative counts, odd indexes and any other input are written out just as received.
	/// </summary>
	public sealed class CityLogger : ICity {
		//Fields
		private ICollection<string> _feed;
		/// <summary>
		/// Tag that marks which object the lines belong to. When it reports Empty, the bracketed
		/// part is left out, so several loggers writing to one feed can be told apart only when
		/// they carry ids.
		/// </summary>
		private ObjectId _id;
		//Construct/Destruct
		public CityLogger(ICollection<string> feed, ObjectId id) {
			_feed = feed;
			_id = id;
		}
		/// <summary>
		/// Leaves _id at the default value of ObjectId, so lines from this logger carry a bracketed
		/// tag only if that default does not report Empty.
		/// </summary>
		public CityLogger(ICollection<string> feed) {
			_feed = feed;
		}
		/// <summary>
		/// Factory matching the two-argument constructor; it adds no behaviour of its own.
		/// </summary>
		public static CityLogger Instantiate(ICollection<string> feed, ObjectId id) {
			return new CityLogger(feed, id);
		}
		/// <summary>
		/// Factory for the untagged form; the id ends up as described for the one-argument
		/// constructor.
		/// </summary>
		public static CityLogger Instantiate(ICollection<string> feed) {
			return new CityLogger(feed);
		}
		//Operations
		public void Build(
			int command,
			DateTime when,
			int type,
			FVector position,
			Rotation rotation) {
			// Example: Build(5, when, 2, position, rotation) with no id gives ICity.Build(5,
			// <time>, 2, <position>, <rotation>). Position and rotation print through their own
			// ToString, so their text depends on FVector and Rotation.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Build");
			// This id check is repeated in every method. Changing the tag format means changing
			// each copy the same way, or anything parsing the feed will meet mixed forms.
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			// Output.AppendDateTime writes into the same builder instead of returning text. It
			// must sit between the separators so the time stays the second value of the line.
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(type);
			builder.Append(", ");
			builder.Append(position);
			builder.Append(", ");
			builder.Append(rotation);
			builder.Append(")");
			// Each call adds exactly one string. The builder is local, so nothing carries over
			// from one call to the next.
			_feed.Add(builder.ToString());
		}
		/// <summary>
		/// Same shape as Build, except the third value is an index instead of a type. The parameter
		/// name p never appears in the output, only its value.
		/// </summary>
		public void Move(
			int command,
			DateTime when,
			int index,
			FVector p,
			Rotation rotation) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Move");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(p);
			builder.Append(", ");
			builder.Append(rotation);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Collect(
			int command,
			DateTime when,
			int index) {
			StringBuilder builder = new StringBuilder();
			// Example: Collect(3, when, 7) on a logger whose id is X gives ICity.Collect[X](3,
			// <time>, 7).
			builder.Append("ICity.Collect");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Upgrade(
			int command,
			DateTime when,
			int index) {
			// Produces exactly the same argument shape as Collect; only the method name in front
			// tells the two entries apart.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Upgrade");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Produce(
			int command,
			DateTime when,
			int index,
			int id,
			int count,
			ProducerState state) {
			// Logs six values in parameter order. state is written through its ToString, so the
			// entry shows whatever text ProducerState gives.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Produce");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(id);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(", ");
			builder.Append(state);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Research(
			int command,
			DateTime when,
			int index,
			WeaponType type,
			int id) {
			// The line follows the parameter list exactly: index, then the WeaponType text, then
			// id.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Research");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(type);
			builder.Append(", ");
			builder.Append(id);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ImmediateComplete(
			int command,
			DateTime when,
			int index,
			ProducerState state) {
			// index comes before state, matching the parameter order; state prints through its
			// ToString.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ImmediateComplete");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(state);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ImmediateBuild(
			int command,
			DateTime when,
			int index) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ImmediateBuild");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Cancel(
			int command,
			DateTime when,
			int workerIndex) {
			// The third value is a worker index, but the line does not label it. A reader must
			// know the method name to tell it apart from the object index that Collect or Upgrade
			// log.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Cancel");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(workerIndex);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Dequeue(
			int command,
			DateTime when,
			int index,
			int unitIndex,
			int count,
			ProducerState state) {
			// Same six-value shape as Produce, with unitIndex in the place of id; the method name
			// is the only thing that tells the two lines apart.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Dequeue");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(unitIndex);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(", ");
			builder.Append(state);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Rename(
			int command,
			DateTime when,
			string name) {
			// name goes in unquoted and unescaped, so anyone splitting lines on ", " or ")" must
			// allow for names that contain them. A null name appends nothing, giving for example
			// ICity.Rename(1, <time>, ).
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Rename");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(name);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ChangeCountry(
			int command,
			DateTime when,
			int country) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ChangeCountry");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(country);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void BuyResource(
			int command,
			DateTime when,
			ResourceId resource,
			int count) {
			// The resource prints through its ToString, and the count follows it.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.BuyResource");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(resource);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void BuyShield(
			int command,
			DateTime when,
			TimeSpan length) {
			// length prints as TimeSpan text; for example, 90 minutes shows as 01:30:00.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.BuyShield");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(length);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void BuyGems(
			int command,
			DateTime when,
			int count) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.BuyGems");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ClearRecentDefences(
			int command,
			DateTime when) {
			// Logs only the command number and the time, so the parentheses hold two values.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ClearRecentDefences");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void DestroyWeapon(
			int command,
			DateTime when,
			Weapon weapon,
			bool clan) {
			// clan prints as True or False, which is the text StringBuilder.Append gives for a
			// bool.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.DestroyWeapon");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(weapon);
			builder.Append(", ");
			builder.Append(clan);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void CollectGraves(
			int command,
			DateTime when,
			int count) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.CollectGraves");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void RemoveObstacle(
			int command,
			DateTime when,
			int index) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.RemoveObstacle");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ReloadTrap(
			int command,
			DateTime when,
			int index) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ReloadTrap");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void CollectAchievement(
			int command,
			DateTime when,
			AchievementId achievement) {
			// Logs the achievement with a command and time. Compare AddAchievement and
			// ResetAchievement further down, which take neither.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.CollectAchievement");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(achievement);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Boost(
			int command,
			DateTime when,
			int index,
			bool reuse) {
			// reuse prints as True or False after the index.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Boost");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(reuse);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void BoostAll(
           int cammand,
           DateTime when,
           int descriptionId) {
			// cammand plays the same role as command in the other methods: it is the first value
			// in the parentheses.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.BoostAll");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
            builder.Append(cammand);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(descriptionId);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void SpawnGraves(
			int count) {
			// Unlike the methods above, this one and those after it up to DisarmTraps take no
			// command number or time. Their lines begin directly with the first argument, for
			// example ICity.SpawnGraves(4).
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.SpawnGraves");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(count);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void AddAchievement(
			AchievementId achievement,
			int value) {
			// Writes the achievement text followed by the integer value, with no command or time
			// before them.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.AddAchievement");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(achievement);
			builder.Append(", ");
			builder.Append(value);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ResetAchievement(
			AchievementId achievement) {
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ResetAchievement");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(achievement);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void AddClanUnits(
			int description,
			int level,
			int count) {
			// Three plain integers in parameter order: description, level, count.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.AddClanUnits");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(description);
			builder.Append(", ");
			builder.Append(level);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ChangeLevel(
			int index,
			int level) {
			// Example: ChangeLevel(2, 5) gives ICity.ChangeLevel(2, 5), plus the id in brackets
			// when one is set.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ChangeLevel");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(level);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void DisarmTraps() {
			// With no arguments, the line still ends in empty parentheses, ICity.DisarmTraps(), so
			// every entry keeps the same Name(...) shape.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.DisarmTraps");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void UpdateLayout(
			int command,
			DateTime when,
			int index,
			Layout layout) {
			// layout is appended as a whole object, so the entry holds only the text that Layout's
			// ToString returns.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.UpdateLayout");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(", ");
			builder.Append(layout);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ApplyLayout(
			int command,
			DateTime when,
			int index) {
            StringBuilder builder = new StringBuilder();
            builder.Append("ICity.ApplyLayout");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(index);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Tick(
			int command,
			DateTime when) {
			// Example: Tick(9, when) gives ICity.Tick(9, <time>).
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Tick");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void ServerCity(
			DateTime when,
			bool full,
			bool obstacles) {
			// Starts with the time instead of a command number, then the two flags as True or
			// False, for example ICity.ServerCity(<time>, True, False).
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.ServerCity");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(full);
			builder.Append(", ");
			builder.Append(obstacles);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void AddResource(
			ResourceId res,
			int count) {
			// Takes no command or time. BuyResource also logs a ResourceId and a count, so the two
			// lines differ only in the name and in that leading pair.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.AddResource");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(res);
			builder.Append(", ");
			builder.Append(count);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
		public void Achieved(
			int command,
			DateTime when,
			AchievementId achievement,
			int level) {
			// Command and time come first, as in the other command methods, then the achievement
			// and its level.
			StringBuilder builder = new StringBuilder();
			builder.Append("ICity.Achieved");
			if (!_id.Empty) {
				builder.Append("[");
				builder.Append(_id);
				builder.Append("]");
			}
			builder.Append("(");
			builder.Append(command);
			builder.Append(", ");
			Output.AppendDateTime(builder, when);
			builder.Append(", ");
			builder.Append(achievement);
			builder.Append(", ");
			builder.Append(level);
			builder.Append(")");
			_feed.Add(builder.ToString());
		}
	}
}
