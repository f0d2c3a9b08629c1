/*
 * Serves as the client-side ICity stub: each method turns one call into a serialized message and
 * hands it to an IVoidInvoker, addressed to the ObjectId given at construction. Every method
 * follows the same steps. It takes the current thread's ByteWriter and writes the method's ordinal
 * (1 to 35 in declaration order) as a 7-bit-encoded int. It then writes a fixed 32-bit constant
 * belonging to that method, appends the arguments in parameter order, and calls Invoke with 16,
 * the target id and the writer. No method returns data, and the only state is the two fields set
 * at construction.
 */
namespace BelriNex.Common.Net.RPC
{
	public sealed class CityProxy : ICity
	{
		/// <summary>
		/// Transport that receives every finished message; it is assigned once in the constructor
		/// and used unchanged by all methods.
		/// </summary>
		private global::Common.Net.IVoidInvoker _invoker;
		/// <summary>
		/// Identifies the receiving object; the same id accompanies every message this proxy sends.
		/// </summary>
		private global::Common.Nexus.ObjectId _id;
		public CityProxy(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
		{
			_invoker = invoker;
			_id = id;
		}
		
		/// <summary>
		/// Does the same thing as the constructor, but as a static method with the same parameters,
		/// so it can be passed as a method group.
		/// </summary>
		public static CityProxy Instantiate(global::Common.Net.IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
		{
			return new CityProxy(invoker, id);
		}
		
		/// <summary>
		/// Ordinal 1. Layout after the header: command, when, type, position, rotation, exactly in
		/// parameter order.
		/// </summary>
		public void Build(int command, global::System.DateTime when, int type, global::Common.Geometry.FVector position, global::Common.Geometry.Rotation rotation)
		{
			// The writer is fetched from ThisThread on each call instead of being kept in a field,
			// so the proxy itself holds no buffer between calls.
			global::Common.Nexus.ByteWriter writer_102 = global::Common.Nexus.ThisThread.Writer();
			// The ordinal and the 32-bit constant form the header. Changing either one changes the
			// bytes every receiver sees for Build, and so does reordering the argument writes
			// below.
			writer_102.Write7BitEncodedInt(1);
			writer_102.WriteUInt32(2881581367);
			writer_102.Write7BitEncodedInt(command);
			// DateTime has no direct ByteWriter method here, so it goes through
			// ByteWriterUtils.WriteDateTime, as it does in every method that carries a when.
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_102, when);
			writer_102.Write7BitEncodedInt(type);
			// The vector is encoded by FVectorIo.WriteFVector, so that helper's layout is embedded
			// in the middle of this message.
			global::Common.Geometry.FVectorIo.WriteFVector(writer_102, position);
			// Rotation goes out through an int cast, so only the integer that cast yields reaches
			// the wire.
			writer_102.Write7BitEncodedInt((int)rotation);
			// The first Invoke argument is the constant 16 in every method of this proxy; nothing
			// comes back to the caller.
			_invoker.Invoke(16, _id, writer_102);
		}
		
		/// <summary>
		/// Ordinal 2; same shape as Build except that the fourth field is an index rather than a
		/// type.
		/// </summary>
		public void Move(int command, global::System.DateTime when, int index, global::Common.Geometry.FVector p, global::Common.Geometry.Rotation rotation)
		{
			global::Common.Nexus.ByteWriter writer_121 = global::Common.Nexus.ThisThread.Writer();
			writer_121.Write7BitEncodedInt(2);
			writer_121.WriteUInt32(2699307342);
			writer_121.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_121, when);
			writer_121.Write7BitEncodedInt(index);
			global::Common.Geometry.FVectorIo.WriteFVector(writer_121, p);
			writer_121.Write7BitEncodedInt((int)rotation);
			_invoker.Invoke(16, _id, writer_121);
		}
		
		/// <summary>
		/// Ordinal 3. Collect(7, t, 2) writes 3, the constant, 7, t (through WriteDateTime) and 2,
		/// in that order.
		/// </summary>
		public void Collect(int command, global::System.DateTime when, int index)
		{
			global::Common.Nexus.ByteWriter writer_137 = global::Common.Nexus.ThisThread.Writer();
			writer_137.Write7BitEncodedInt(3);
			writer_137.WriteUInt32(2309239672);
			writer_137.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_137, when);
			writer_137.Write7BitEncodedInt(index);
			_invoker.Invoke(16, _id, writer_137);
		}
		
		/// <summary>
		/// Ordinal 4; same field list as Collect, so only the header tells the two messages apart.
		/// </summary>
		public void Upgrade(int command, global::System.DateTime when, int index)
		{
			global::Common.Nexus.ByteWriter writer_149 = global::Common.Nexus.ThisThread.Writer();
			writer_149.Write7BitEncodedInt(4);
			writer_149.WriteUInt32(1285783014);
			writer_149.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_149, when);
			writer_149.Write7BitEncodedInt(index);
			_invoker.Invoke(16, _id, writer_149);
		}
		
		/// <summary>
		/// Ordinal 5. Index, id and count are written as plain 7-bit ints, then
		/// CityIo.WriteProducerState writes the state, so that helper's layout becomes the tail of
		/// the message.
		/// </summary>
		public void Produce(int command, global::System.DateTime when, int index, int id, int count, global::BelriNex.Model.User.ProducerState state)
		{
			global::Common.Nexus.ByteWriter writer_166 = global::Common.Nexus.ThisThread.Writer();
			writer_166.Write7BitEncodedInt(5);
			writer_166.WriteUInt32(3088932513);
			writer_166.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_166, when);
			writer_166.Write7BitEncodedInt(index);
			writer_166.Write7BitEncodedInt(id);
			writer_166.Write7BitEncodedInt(count);
			global::BelriNex.Common.Net.RPC.CityIo.WriteProducerState(writer_166, state);
			_invoker.Invoke(16, _id, writer_166);
		}
		
		/// <summary>
		/// Ordinal 6. The field order is index, type (an int cast of the WeaponType), then id,
		/// following the parameter order.
		/// </summary>
		public void Research(int command, global::System.DateTime when, int index, global::BelriNex.Model.Types.WeaponType type, int id)
		{
			global::Common.Nexus.ByteWriter writer_185 = global::Common.Nexus.ThisThread.Writer();
			writer_185.Write7BitEncodedInt(6);
			writer_185.WriteUInt32(2772909955);
			writer_185.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_185, when);
			writer_185.Write7BitEncodedInt(index);
			writer_185.Write7BitEncodedInt((int)type);
			writer_185.Write7BitEncodedInt(id);
			_invoker.Invoke(16, _id, writer_185);
		}
		
		/// <summary>
		/// Ordinal 7. Like Produce but without id and count: only index, then the ProducerState
		/// through CityIo.
		/// </summary>
		public void ImmediateComplete(int command, global::System.DateTime when, int index, global::BelriNex.Model.User.ProducerState state)
		{
			global::Common.Nexus.ByteWriter writer_202 = global::Common.Nexus.ThisThread.Writer();
			writer_202.Write7BitEncodedInt(7);
			writer_202.WriteUInt32(421534243);
			writer_202.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_202, when);
			writer_202.Write7BitEncodedInt(index);
			global::BelriNex.Common.Net.RPC.CityIo.WriteProducerState(writer_202, state);
			_invoker.Invoke(16, _id, writer_202);
		}
		
		/// <summary>
		/// Ordinal 8; command, when and index, the same field list as Collect and Upgrade.
		/// </summary>
		public void ImmediateBuild(int command, global::System.DateTime when, int index)
		{
			global::Common.Nexus.ByteWriter writer_217 = global::Common.Nexus.ThisThread.Writer();
			writer_217.Write7BitEncodedInt(8);
			writer_217.WriteUInt32(3323216569);
			writer_217.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_217, when);
			writer_217.Write7BitEncodedInt(index);
			_invoker.Invoke(16, _id, writer_217);
		}
		
		/// <summary>
		/// Ordinal 9. workerIndex is encoded exactly like the index fields elsewhere; on the wire
		/// only the header separates it from Collect.
		/// </summary>
		public void Cancel(int command, global::System.DateTime when, int workerIndex)
		{
			global::Common.Nexus.ByteWriter writer_229 = global::Common.Nexus.ThisThread.Writer();
			writer_229.Write7BitEncodedInt(9);
			writer_229.WriteUInt32(4094442260);
			writer_229.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_229, when);
			writer_229.Write7BitEncodedInt(workerIndex);
			_invoker.Invoke(16, _id, writer_229);
		}
		
		/// <summary>
		/// Ordinal 10. index, unitIndex and count come before the ProducerState, the same positions
		/// Produce uses for index, id and count.
		/// </summary>
		public void Dequeue(int command, global::System.DateTime when, int index, int unitIndex, int count, global::BelriNex.Model.User.ProducerState state)
		{
			global::Common.Nexus.ByteWriter writer_246 = global::Common.Nexus.ThisThread.Writer();
			writer_246.Write7BitEncodedInt(10);
			writer_246.WriteUInt32(2833817313);
			writer_246.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_246, when);
			writer_246.Write7BitEncodedInt(index);
			writer_246.Write7BitEncodedInt(unitIndex);
			writer_246.Write7BitEncodedInt(count);
			global::BelriNex.Common.Net.RPC.CityIo.WriteProducerState(writer_246, state);
			_invoker.Invoke(16, _id, writer_246);
		}
		
		/// <summary>
		/// Ordinal 11; the only message carrying a string, which goes through
		/// ByteWriter.WriteString after the command and when prefix.
		/// </summary>
		public void Rename(int command, global::System.DateTime when, string name)
		{
			global::Common.Nexus.ByteWriter writer_262 = global::Common.Nexus.ThisThread.Writer();
			writer_262.Write7BitEncodedInt(11);
			writer_262.WriteUInt32(3209164307);
			writer_262.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_262, when);
			writer_262.WriteString(name);
			_invoker.Invoke(16, _id, writer_262);
		}
		
		/// <summary>
		/// Ordinal 12; country is a plain int after the prefix.
		/// </summary>
		public void ChangeCountry(int command, global::System.DateTime when, int country)
		{
			global::Common.Nexus.ByteWriter writer_274 = global::Common.Nexus.ThisThread.Writer();
			writer_274.Write7BitEncodedInt(12);
			writer_274.WriteUInt32(1357894332);
			writer_274.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_274, when);
			writer_274.Write7BitEncodedInt(country);
			_invoker.Invoke(16, _id, writer_274);
		}
		
		/// <summary>
		/// Ordinal 13. The resource is sent through an int cast, then count.
		/// </summary>
		public void BuyResource(int command, global::System.DateTime when, global::BelriNex.Model.Types.ResourceId resource, int count)
		{
			global::Common.Nexus.ByteWriter writer_287 = global::Common.Nexus.ThisThread.Writer();
			writer_287.Write7BitEncodedInt(13);
			writer_287.WriteUInt32(1809655438);
			writer_287.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_287, when);
			writer_287.Write7BitEncodedInt((int)resource);
			writer_287.Write7BitEncodedInt(count);
			_invoker.Invoke(16, _id, writer_287);
		}
		
		/// <summary>
		/// Ordinal 14. length is the only TimeSpan in this proxy and is written by
		/// ByteWriterUtils.WriteTimeSpan.
		/// </summary>
		public void BuyShield(int command, global::System.DateTime when, global::System.TimeSpan length)
		{
			global::Common.Nexus.ByteWriter writer_303 = global::Common.Nexus.ThisThread.Writer();
			writer_303.Write7BitEncodedInt(14);
			writer_303.WriteUInt32(2814548532);
			writer_303.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_303, when);
			global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(writer_303, length);
			_invoker.Invoke(16, _id, writer_303);
		}
		
		/// <summary>
		/// Ordinal 15; a single count after the prefix.
		/// </summary>
		public void BuyGems(int command, global::System.DateTime when, int count)
		{
			global::Common.Nexus.ByteWriter writer_314 = global::Common.Nexus.ThisThread.Writer();
			writer_314.Write7BitEncodedInt(15);
			writer_314.WriteUInt32(389215041);
			writer_314.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_314, when);
			writer_314.Write7BitEncodedInt(count);
			_invoker.Invoke(16, _id, writer_314);
		}
		
		/// <summary>
		/// Ordinal 16. Carries only the command and when prefix, with no further arguments.
		/// </summary>
		public void ClearRecentDefences(int command, global::System.DateTime when)
		{
			global::Common.Nexus.ByteWriter writer_324 = global::Common.Nexus.ThisThread.Writer();
			writer_324.Write7BitEncodedInt(16);
			writer_324.WriteUInt32(3462466889);
			writer_324.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_324, when);
			_invoker.Invoke(16, _id, writer_324);
		}
		
		/// <summary>
		/// Ordinal 17. The weapon is written by WeaponIo.WriteWeapon, then clan as a bool.
		/// </summary>
		public void DestroyWeapon(int command, global::System.DateTime when, global::BelriNex.Model.Types.Weapon weapon, bool clan)
		{
			global::Common.Nexus.ByteWriter writer_338 = global::Common.Nexus.ThisThread.Writer();
			writer_338.Write7BitEncodedInt(17);
			writer_338.WriteUInt32(393168239);
			writer_338.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_338, when);
			global::BelriNex.Model.Types.WeaponIo.WriteWeapon(writer_338, weapon);
			writer_338.WriteBool(clan);
			_invoker.Invoke(16, _id, writer_338);
		}
		
		/// <summary>
		/// Ordinal 18; count after the prefix.
		/// </summary>
		public void CollectGraves(int command, global::System.DateTime when, int count)
		{
			global::Common.Nexus.ByteWriter writer_355 = global::Common.Nexus.ThisThread.Writer();
			writer_355.Write7BitEncodedInt(18);
			writer_355.WriteUInt32(1901844655);
			writer_355.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_355, when);
			writer_355.Write7BitEncodedInt(count);
			_invoker.Invoke(16, _id, writer_355);
		}
		
		/// <summary>
		/// Ordinal 19; index after the prefix.
		/// </summary>
		public void RemoveObstacle(int command, global::System.DateTime when, int index)
		{
			global::Common.Nexus.ByteWriter writer_367 = global::Common.Nexus.ThisThread.Writer();
			writer_367.Write7BitEncodedInt(19);
			writer_367.WriteUInt32(1626147944);
			writer_367.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_367, when);
			writer_367.Write7BitEncodedInt(index);
			_invoker.Invoke(16, _id, writer_367);
		}
		
		/// <summary>
		/// Ordinal 20; same field list as RemoveObstacle, told apart only by the header.
		/// </summary>
		public void ReloadTrap(int command, global::System.DateTime when, int index)
		{
			global::Common.Nexus.ByteWriter writer_379 = global::Common.Nexus.ThisThread.Writer();
			writer_379.Write7BitEncodedInt(20);
			writer_379.WriteUInt32(840283139);
			writer_379.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_379, when);
			writer_379.Write7BitEncodedInt(index);
			_invoker.Invoke(16, _id, writer_379);
		}
		
		/// <summary>
		/// Ordinal 21. The achievement goes out through an int cast.
		/// </summary>
		public void CollectAchievement(int command, global::System.DateTime when, global::BelriNex.Model.Config.AchievementId achievement)
		{
			global::Common.Nexus.ByteWriter writer_392 = global::Common.Nexus.ThisThread.Writer();
			writer_392.Write7BitEncodedInt(21);
			writer_392.WriteUInt32(2715343916);
			writer_392.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_392, when);
			writer_392.Write7BitEncodedInt((int)achievement);
			_invoker.Invoke(16, _id, writer_392);
		}
		
		/// <summary>
		/// Ordinal 22. index is followed by reuse as a bool.
		/// </summary>
		public void Boost(int command, global::System.DateTime when, int index, bool reuse)
		{
			global::Common.Nexus.ByteWriter writer_404 = global::Common.Nexus.ThisThread.Writer();
			writer_404.Write7BitEncodedInt(22);
			writer_404.WriteUInt32(839023469);
			writer_404.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_404, when);
			writer_404.Write7BitEncodedInt(index);
			writer_404.WriteBool(reuse);
			_invoker.Invoke(16, _id, writer_404);
		}
		
		/// <summary>
		/// Ordinal 23. cammand fills the same slot that command holds in the other methods, right
		/// after the constant.
		/// </summary>
		public void BoostAll(int cammand, global::System.DateTime when, int descriptionId)
		{
			global::Common.Nexus.ByteWriter writer_418 = global::Common.Nexus.ThisThread.Writer();
			writer_418.Write7BitEncodedInt(23);
			writer_418.WriteUInt32(138351105);
			writer_418.Write7BitEncodedInt(cammand);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_418, when);
			writer_418.Write7BitEncodedInt(descriptionId);
			_invoker.Invoke(16, _id, writer_418);
		}
		
		/// <summary>
		/// Ordinal 24. This method and the ones down to DisarmTraps send no command or when; count
		/// follows the header directly.
		/// </summary>
		public void SpawnGraves(int count)
		{
			global::Common.Nexus.ByteWriter writer_428 = global::Common.Nexus.ThisThread.Writer();
			writer_428.Write7BitEncodedInt(24);
			writer_428.WriteUInt32(2428883539);
			writer_428.Write7BitEncodedInt(count);
			_invoker.Invoke(16, _id, writer_428);
		}
		
		/// <summary>
		/// Ordinal 25. The achievement as an int, then value.
		/// </summary>
		public void AddAchievement(global::BelriNex.Model.Config.AchievementId achievement, int value)
		{
			global::Common.Nexus.ByteWriter writer_440 = global::Common.Nexus.ThisThread.Writer();
			writer_440.Write7BitEncodedInt(25);
			writer_440.WriteUInt32(3990458868);
			writer_440.Write7BitEncodedInt((int)achievement);
			writer_440.Write7BitEncodedInt(value);
			_invoker.Invoke(16, _id, writer_440);
		}
		
		/// <summary>
		/// Ordinal 26; only the achievement after the header.
		/// </summary>
		public void ResetAchievement(global::BelriNex.Model.Config.AchievementId achievement)
		{
			global::Common.Nexus.ByteWriter writer_452 = global::Common.Nexus.ThisThread.Writer();
			writer_452.Write7BitEncodedInt(26);
			writer_452.WriteUInt32(328711442);
			writer_452.Write7BitEncodedInt((int)achievement);
			_invoker.Invoke(16, _id, writer_452);
		}
		
		/// <summary>
		/// Ordinal 27. description, level and count are written in that order.
		/// </summary>
		public void AddClanUnits(int description, int level, int count)
		{
			global::Common.Nexus.ByteWriter writer_466 = global::Common.Nexus.ThisThread.Writer();
			writer_466.Write7BitEncodedInt(27);
			writer_466.WriteUInt32(2358758310);
			writer_466.Write7BitEncodedInt(description);
			writer_466.Write7BitEncodedInt(level);
			writer_466.Write7BitEncodedInt(count);
			_invoker.Invoke(16, _id, writer_466);
		}
		
		/// <summary>
		/// Ordinal 28; index then level.
		/// </summary>
		public void ChangeLevel(int index, int level)
		{
			global::Common.Nexus.ByteWriter writer_479 = global::Common.Nexus.ThisThread.Writer();
			writer_479.Write7BitEncodedInt(28);
			writer_479.WriteUInt32(3874635436);
			writer_479.Write7BitEncodedInt(index);
			writer_479.Write7BitEncodedInt(level);
			_invoker.Invoke(16, _id, writer_479);
		}
		
		/// <summary>
		/// Ordinal 29. The message consists of the header alone, with no argument fields.
		/// </summary>
		public void DisarmTraps()
		{
			global::Common.Nexus.ByteWriter writer_489 = global::Common.Nexus.ThisThread.Writer();
			writer_489.Write7BitEncodedInt(29);
			writer_489.WriteUInt32(753941463);
			_invoker.Invoke(16, _id, writer_489);
		}
		
		/// <summary>
		/// Ordinal 30. index is followed by the layout, written by CityIo.WriteLayout.
		/// </summary>
		public void UpdateLayout(int command, global::System.DateTime when, int index, global::BelriNex.Model.User.Layout layout)
		{
			global::Common.Nexus.ByteWriter writer_502 = global::Common.Nexus.ThisThread.Writer();
			writer_502.Write7BitEncodedInt(30);
			writer_502.WriteUInt32(2030223169);
			writer_502.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_502, when);
			writer_502.Write7BitEncodedInt(index);
			global::BelriNex.Common.Net.RPC.CityIo.WriteLayout(writer_502, layout);
			_invoker.Invoke(16, _id, writer_502);
		}
		
		/// <summary>
		/// Ordinal 31; the same field list as Collect.
		/// </summary>
		public void ApplyLayout(int command, global::System.DateTime when, int index)
		{
			global::Common.Nexus.ByteWriter writer_516 = global::Common.Nexus.ThisThread.Writer();
			writer_516.Write7BitEncodedInt(31);
			writer_516.WriteUInt32(1201951093);
			writer_516.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_516, when);
			writer_516.Write7BitEncodedInt(index);
			_invoker.Invoke(16, _id, writer_516);
		}
		
		/// <summary>
		/// Ordinal 32; prefix only, the same shape as ClearRecentDefences.
		/// </summary>
		public void Tick(int command, global::System.DateTime when)
		{
			global::Common.Nexus.ByteWriter writer_528 = global::Common.Nexus.ThisThread.Writer();
			writer_528.Write7BitEncodedInt(32);
			writer_528.WriteUInt32(222498209);
			writer_528.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_528, when);
			_invoker.Invoke(16, _id, writer_528);
		}
		
		/// <summary>
		/// Ordinal 33. when is written with no command before it, then full and obstacles as two
		/// bools, in that order.
		/// </summary>
		public void ServerCity(global::System.DateTime when, bool full, bool obstacles)
		{
			global::Common.Nexus.ByteWriter writer_541 = global::Common.Nexus.ThisThread.Writer();
			writer_541.Write7BitEncodedInt(33);
			writer_541.WriteUInt32(2627995198);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_541, when);
			writer_541.WriteBool(full);
			writer_541.WriteBool(obstacles);
			_invoker.Invoke(16, _id, writer_541);
		}
		
		/// <summary>
		/// Ordinal 34; no command or when. res goes out through an int cast, then count.
		/// </summary>
		public void AddResource(global::BelriNex.Model.Types.ResourceId res, int count)
		{
			global::Common.Nexus.ByteWriter writer_555 = global::Common.Nexus.ThisThread.Writer();
			writer_555.Write7BitEncodedInt(34);
			writer_555.WriteUInt32(2282687296);
			writer_555.Write7BitEncodedInt((int)res);
			writer_555.Write7BitEncodedInt(count);
			_invoker.Invoke(16, _id, writer_555);
		}
		
		/// <summary>
		/// Ordinal 35, the last. The prefix, then achievement as an int, then level.
		/// </summary>
		public void Achieved(int command, global::System.DateTime when, global::BelriNex.Model.Config.AchievementId achievement, int level)
		{
			global::Common.Nexus.ByteWriter writer_568 = global::Common.Nexus.ThisThread.Writer();
			writer_568.Write7BitEncodedInt(35);
			writer_568.WriteUInt32(2093077827);
			writer_568.Write7BitEncodedInt(command);
			global::Common.Nexus.ByteWriterUtils.WriteDateTime(writer_568, when);
			writer_568.Write7BitEncodedInt((int)achievement);
			writer_568.Write7BitEncodedInt(level);
			_invoker.Invoke(16, _id, writer_568);
		}
	}
}
