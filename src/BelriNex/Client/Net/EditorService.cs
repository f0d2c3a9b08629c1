/*
 * Edits the current user's city as a level. Each edit method first gets a reply from the
 * building-action rules; only when doIt is set and the reply is Ok does it store the city locally
 * and send the same edit to the server. Levels are saved and loaded as JSON text, keyed by name,
 * in a "levels" subfolder of the given data folder. Loading a level replaces the city, uploads the
 * whole serialized user and then notifies the mediator. Test starts a battle with the current user
 * as attacker against a defender parsed from JSON.
 */
namespace BelriNex.Client.Net {
	using System.Collections.Generic;
	using System.Linq;
	using global::Common.Geometry;
	using global::Common.Nexus;
	using global::Common.Objects;
	using Model.Battle;
	using Model.Config;
	using Model.Types;
	using Model.User;
	using PrepareEnterData = BelriNex.Common.Net.EnterData;
	using MailEntry = BelriNex.Common.Net.MailEntry;
	using EditorProxy = BelriNex.Common.Net.RPC.EditorProxy;
	using EditorLogger = BelriNex.Common.Net.RPC.EditorLogger;
	using EditorTee = BelriNex.Common.Net.RPC.EditorTee;
	using IEditor = BelriNex.Common.Net.IEditor;
	using B = Model.User.BuildingActions;
	using MiniJSON = global::Common.Nexus.MiniJSON;

	public class EditorService: BaseService {
		private readonly ILogger _log;
		private readonly IEditor _editor;


		internal EditorService(Mediator mediator, string dataFolder): base(mediator) {
			_log = LogMaker.GetClassLogger(LogFactory, typeof (EditorService));
			// The tee passes each editor call to both the commands logger and the session proxy,
			// so every edit sent to the server is also logged.
			_editor = new EditorTee(new EditorLogger(CommandsLog), new EditorProxy(Session, ObjectId.None));
			_levels = new DataFolder(System.IO.Path.Combine(dataFolder, "levels"));
		}


		public IEnumerable<string> ListLevels() {
			return _levels.List();
		}


		/// <summary>
		/// The file is keyed by the user's current name. Load renames the user to the loaded level,
		/// so a later Save writes back to the same entry.
		/// </summary>
		public void Save() {
			_levels.Save(User.Name, MiniJSON.Json.Serialize(User.City.ToJson()));
		}


		public void Load(string name) {
			FromJson((Dictionary<string, object>) MiniJSON.Json.Deserialize(_levels.Load(name)));
			User.ChangeName(name);
		}


		/// <summary>
		/// With doIt false this method stores, sends and logs nothing; it only returns the reply.
		/// The three edit methods below follow the same pattern.
		/// </summary>
		public ChangeCityReply ChangeLevel(int index, int level, bool doIt) {
			var cr = B.ChangeLevel(User, index, level, doIt);
			if (doIt) {
				if (cr == ChangeCityReply.Ok) {
					StoreCity();
					_editor.ChangeLevel(index, level);
				}
				else {
					_log.Error("Failed to change level {0}, {1}: {2}", index, level, cr);
				}
			}
			return cr;
		}


		public ChangeCityReply ChangeUnitLevel(WeaponType type, int id, int level, bool doIt) {
			var cr = B.ChangeUnitLevel(User, type, id, level, doIt);
			if (doIt) {
				if (cr == ChangeCityReply.Ok) {
					StoreCity();
					_editor.ChangeUnitLevel(type, id, level);
				}
				else {
					_log.Error("Failed to change unit level {0} {1}, {2}: {3}", type, id, level, cr);
				}
			}
			return cr;
		}


		public ChangeCityReply AddObstacle(ObstacleDescription description, FVector pos, Rotation rotation, bool doIt) {
			var cr = B.AddObstacle(User, description, pos, rotation, doIt);
			if (doIt) {
				if (cr == ChangeCityReply.Ok) {
					StoreCity();
					// Only the description's Id goes to the server; the full description is used
					// just for the local rule check.
					_editor.AddObstacle(description.Id, pos, rotation);
				}
				else {
					_log.Error("Failed to add obstacle {0}, {1}, {2}: {3}", description, pos, rotation, cr);
				}
			}
			return cr;
		}


		public ChangeCityReply MoveObstacle(int index, FVector pos, Rotation rotation, bool doIt) {
			var cr = B.MoveObstacle(User, index, pos, rotation, doIt);
			if (doIt) {
				if (cr == ChangeCityReply.Ok) {
					StoreCity();
					_editor.MoveObstacle(index, pos, rotation);
				}
				else {
					_log.Error("Failed to move obstacle {0}, {1}, {2}: {3}", index, pos, rotation, cr);
				}
			}
			return cr;
		}


		/// <summary>
		/// Order matters: the city is replaced and stored before the user is serialized, so the
		/// upload carries the new city, and the mediator is told only after the upload call.
		/// </summary>
		public void FromJson(Dictionary<string, object> root) {
			User.City.FromDefender(Defender.FromJson(root));
			StoreCity();

			var writer = ThisThread.Writer();
			User.Modified.Serialization.WriteAll(User, writer);
			_editor.Upload(new ByteView(writer));
			Mediator.UserUpdatedByEditor();
		}


		public void Test(Dictionary<string, object> root, bool pve) {
			var hq = User.City.Buildings.HqLevel();
			var defender = Defender.FromJson(root);
			// The parsed defender's clan units are replaced with one fixed Unit weapon before the
			// battle.
			defender.ClanUnits = new[] {new Weapon(WeaponType.Unit, 1, 1, 10)};
			// The attacker is built from the current user's own weapons, research and clan units,
			// so a test plays the user's army against the edited level.
			var att = new Attacker(Auth.User, false, hq, User.Clan, User.League, User.Rating, User.City.Weapons,
				User.City.Research, User.City.Weapons.ClanUnits.ToArray(), null);
			Battle.Test(att, defender, pve);
		}

		#region Private Members

		private readonly DataFolder _levels;

		#endregion
	}
}
