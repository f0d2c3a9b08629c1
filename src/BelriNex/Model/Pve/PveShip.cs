/*
 * Keeps the state of one PvE ship: a resource hold plus two unit lists, one for the player's own
 * units and one for clan units. Commands such as LoadUnits, SinkUnits and UnloadHold first check
 * through PvePath that the ship is docked. When doIt is false they only validate, so one call
 * serves as both a dry run and the real action. Combat helpers turn a flat index over the stacks
 * into a unit to lose or bring back, and record the change in caller-supplied lost lists. Mutating
 * methods end in Modified, and the constructor subscribes to path and research events that raise
 * unit levels while the ship is home.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve
{
	public class PveShip
	{
	    private ILogger _log;
		private readonly IPveContext _context;      

		/// <summary>
		/// Resources carried aboard; Overload compares its Total with the current ship level's Hold
		/// capacity.
		/// </summary>
		[Version(1, 0)]
		public Resources Hold;

		/// <summary>
		/// Player-owned stacks; the code edits a Weapon read from the list and then writes it back
		/// by index.
		/// </summary>
		public IList<Weapon> Units;

		/// <summary>
		/// Clan stacks, checked against ShipLevel.ClanRoom rather than Room in LoadUnits;
		/// Researched, PositionChanged, RemoveKamikadze and Cleanup touch only Units.
		/// </summary>
		[Version(2, 0)]
		public IList<Weapon> ClanUnits;

	    private readonly PvePath _path;
	    /// <summary>
	    /// Assigns _path and _context before subscribing, because both event handlers read them.
	    /// </summary>
	    public PveShip(LogMaker.Factory logFactory, IPveContext context, PvePath path)
		{
            _log = logFactory.GetClassLogger(typeof(PveShip));

			_context = context;
		    _path = path;
            _path.PositionChanged += PositionChanged;
			context.Researched += Researched;
			Units = new List<Weapon>();
            ClanUnits = new List<Weapon>();
		}

		/// <summary>
		/// Order in which AddResources hands out leftover single units after the proportional share
		/// is added.
		/// </summary>
		private static readonly ResourceId[] GiveRound = new[] {ResourceId.Gems, ResourceId.Gold, ResourceId.Steam};

        public int UnitsWeight
		{
			get { return _context.Config.WeaponWeight(Units); }
		}

        public int ClanUnitsWeight
        {
            get { return _context.Config.WeaponWeight(ClanUnits); }
        }

        public int KamikadzePower
        {
            get { return CalcKamikadzePower(Units) + CalcKamikadzePower(ClanUnits); }
        }

        public int ResurrectCount
        {
            get { return CalcResurrectCount(Units) + CalcResurrectCount(ClanUnits); }
        }

		public int HoldCapacity
		{
			get { return _context.Ship.Hold; }
		}

		/// <summary>
		/// Already true when the hold is exactly full, e.g. capacity 100 with Total 100.
		/// </summary>
		public bool Overload
		{
			get { return HoldCapacity <= Hold.Total; }
		}

		public bool HasUnits
		{
			get { return Units.Count + ClanUnits.Count > 0; }
		}

		/// <summary>
		/// Overload is tested before HasUnits, so a full hold with no units reports StorageFilled.
		/// </summary>
		public PveReply CanSail
		{
			get
			{
				if (Overload)
					return PveReply.StorageFilled;
				if (!HasUnits)
					return PveReply.NoUnits;
				return PveReply.Success;
			}
		}

        public bool AtHome
        {
            get { return _path.AtHome; }
        }

        /// <summary>
        /// Sums Weight times Count over both lists for units the monster is vulnerable to; monster
        /// 0 looks up no monster and gives 0.
        /// </summary>
        public int UnitsWeightAgains(int monster)
		{
			return UnitsWeightAgains(Units, monster) + UnitsWeightAgains(ClanUnits, monster);
		}

		public int UnitsPower(int monster)
		{
			return UnitsPower(monster, Units, ClanUnits);
		}

	    /// <summary>
	    /// Both lists add into one vulPow, so the percentage multiplier is applied once to the
	    /// combined vulnerable power; e.g. vulnerable power 50 with multiplier 150 adds 75, and
	    /// integer division truncates.
	    /// </summary>
	    public int UnitsPower(int monster, IList<Weapon> units, IList<Weapon> clanUnits)
	    {
            int result = 0;
            int vulPow = 0;
	        CalcPower(units, monster, ref vulPow, ref result);
            CalcPower(clanUnits, monster, ref vulPow, ref result);
            result += vulPow*_context.Config.Pve.Monsters.VulnerabilityMultiplier / 100;
	        return result;
	    }

        public int CountUnits(bool withKamikadze)
        {
	        return CountUnits(Units, withKamikadze) + CountUnits(ClanUnits, withKamikadze);
        }

		/// <summary>
		/// Percentage of capacity the hold would reach with add; e.g. hold 60 plus 30 in capacity
		/// 120 gives 9000 / 120 = 75, truncated.
		/// </summary>
		public int Load(Resources add)
		{
			return (Hold + add).Total * 100 / HoldCapacity;
		}

		public void Reset()
		{
			Hold = default(Resources);
			Units.Clear();
		    ClanUnits.Clear();
			Modified();
		}

        /// <summary>
        /// idx is a flat position over Units and then ClanUnits, skipping id-5 stacks; if Units
        /// absorbs it, ClanUnits is untouched, otherwise the remainder indexes ClanUnits. Returns
        /// the removed unit's PvePower, or 0 when idx runs past both lists.
        /// </summary>
        public int RemoveUnit(int idx, List<Weapon> lostUnits, List<Weapon> lostClanUnits)
		{
			int power = RemoveUnit(Units, ref idx, lostUnits);
			if (idx >= 0)
			    power = RemoveUnit(ClanUnits, ref idx, lostClanUnits);
			return power;
		}

        /// <summary>
        /// Same flat index as RemoveUnit, but it walks the lost lists and moves one unit from there
        /// back into the matching live list.
        /// </summary>
        public void ResurrectUnit(int idx, List<Weapon> lostUnits, List<Weapon> lostClanUnits)
        {
            ResurrectUnit(Units, ref idx, lostUnits);
            if (idx >= 0)
                ResurrectUnit(ClanUnits, ref idx, lostClanUnits);
        }

        /// <summary>
        /// Takes one unit from the first Units stack with id 5 and a positive count, records it as
        /// lost and returns its PvePower, or 0 if there is none. The emptied stack stays in the
        /// list until Cleanup.
        /// </summary>
        public int RemoveKamikadze(List<Weapon> lostUnits)
        {
            for (int i = 0; i != Units.Count; i++)
            {
                Weapon unit = Units[i];
                if (unit.Count > 0 && unit.DescriptionId == 5)
                {
                    unit.Count --;
                    Units[i] = unit;
                    AddLostUnit(lostUnits, unit);
                    Modified();
                    
                    return _context.Config.Unit[unit.DescriptionId].Level(unit.Level).PvePower;
                }
            }
            return 0;
        }

		/// <summary>
		/// Compacts Units in place and keeps order, e.g. counts [3,0,2] move to [3,2,…]; Utils.Trim
		/// is then given the kept count 2.
		/// </summary>
		public void Cleanup()
		{
			int to = 0;
			for(int from = 0; from != Units.Count; from ++)
			{
				if (Units[from].Count == 0)
					continue;

                if (to != from)
					Units[to] = Units[from];
				to ++;
			}

			Utils.Trim(Units, to);
			Modified();
		}

		/// <summary>
		/// Adds as much of value as the remaining hold space allows. When it does not all fit, the
		/// proportional part value * avail / sum goes in first, and the remaining space is filled
		/// one unit at a time.
		/// </summary>
		public void AddResources(Resources value)
		{
			ShipLevel ship = _context.Ship;
			int sum = value.Total;
			if (sum <= 0)
				return;

			int avail = ship.Hold - Hold.Total;
			if (avail <= 0)
				return;

			// Called before the branches, since each remaining path changes Hold.
			Modified();

			if (avail >= sum)
			{
				Hold += value;
				return;
			}

			if (avail > 0)
			{
				Resources part = value * avail / sum;
				Hold += part;
				value -= part;
				avail -= part.Total;

				// Cycles Gems, Gold, Steam, skipping any resource already used up in value, until
				// no space is left.
				int step = 0;
				while (avail > 0)
				{
					ResourceId id = GiveRound[step%GiveRound.Length];
					if (value[id] > 0)
					{
						Hold[id] ++;
						value[id] --;
						avail --;
					}
					step ++;
				}
			}
		}
        
        /// <summary>
        /// Order matters: docking first, then weight room, then TakeUnits with the same doIt flag.
        /// With doIt false, nothing on the ship changes. Incoming units merge through AddUnit into
        /// stacks with matching type, id and level.
        /// </summary>
        public PveReply LoadUnits(Weapon[] units, Weapon[] clanUnits, bool doIt)
        {
            if(_path.Sailing || !_path.AtHome)
                return PveReply.NotHome;

            ShipLevel ship = _context.Ship;

            int uw = _context.Config.WeaponWeight(units);
            
            // ship == null is tested first, so Room and ClanRoom are never read from a null level.
            if (ship == null || ship.Room < UnitsWeight + uw || ship.ClanRoom < ClanUnitsWeight + _context.Config.WeaponWeight(clanUnits))
                return PveReply.NoRoom;

            if (!_context.TakeUnits(units, clanUnits, doIt))
                return PveReply.NoUnits;

            if (doIt)
            {
                AddUnits(Units, units);
                AddUnits(ClanUnits, clanUnits);
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Removes exact stacks with doIt true and throws at the first one that fails; removals
        /// already done in the same call stay applied.
        /// </summary>
        internal void RemoveUnits(Weapon[] usedUnits, Weapon[] clanUnits)
        {
            foreach (Weapon unit in usedUnits)
            {
                PveReply result = RemoveUnit(unit.DescriptionId, unit.Level, unit.Count, false, true);
                if(result != PveReply.Success)
                    throw new Exception(String.Format("Failed to remove unit: {0}, {1}", unit, result));
            }
            foreach (Weapon unit in clanUnits)
            {
                PveReply result = RemoveUnit(unit.DescriptionId, unit.Level, unit.Count, true, true);
                if (result != PveReply.Success)
                    throw new Exception(String.Format("Failed to remove clan unit: {0}, {1}", unit, result));
            }
        }

	    /// <summary>
	    /// A count of zero also throws, not only negative counts.
	    /// </summary>
	    public PveReply SinkUnits(UnitDescription unit, int level, int count, bool clan, bool doIt)
	    {
            if(_path.Sailing || !_path.AtHome)
                return PveReply.NotHome;

	        if (count <= 0)
	            throw new Exception(String.Format("Negative amount of units to sink {0}: {1}", unit, count));

	        return RemoveUnit(unit.Id, level, count, clan, doIt);
	    }

        /// <summary>
        /// Only the first stack matching Unit type, id and level is checked; if it holds fewer than
        /// count, NoUnits is returned. A stack brought to zero is removed from the list, while the
        /// combat removals leave empty stacks for Cleanup.
        /// </summary>
        private PveReply RemoveUnit(int unit, int level, int count, bool clan, bool doIt)
        {
            IList<Weapon> units = clan ? ClanUnits : Units;
            for (int i = 0; i != units.Count; i++)
            {
                Weapon item = units[i];
                if (item.Type == WeaponType.Unit && item.DescriptionId == unit && item.Level == level)
                {
                    if (item.Count >= count)
                    {
                        if(doIt)
                        {
                            item.Count -= count;
                            if(item.Count == 0)
                                units.RemoveAt(i);
                            else
                                units[i] = item;
                            Modified();
                        }
                        return PveReply.Success;
                    }
                    return PveReply.NoUnits;
                }
            }
            return PveReply.NoUnits;
        }
        /// <summary>
        /// The first AddResource call, with false, only asks whether storage can take the hold.
        /// Hold is then reduced by whatever result holds after the real call, which receives it by
        /// ref.
        /// </summary>
        public PveReply UnloadHold(bool doIt)
		{
            if(_path.Sailing || !_path.AtHome)
                return PveReply.NotHome;

			if (Hold == Resources.Empty)
				return PveReply.NotExist;

			Resources result = Hold;
			if(!_context.AddResource(ref result, false))
				return PveReply.StorageFilled;

            if(doIt)
            {
			    _context.AddResource(ref result, true);
			    Hold -= result;
			    Modified();
            }
			return PveReply.Success;
		}

		/// <summary>
		/// Adds without any capacity check, unlike AddResources.
		/// </summary>
		public void LoadHold(ResourceId resource, int count)
		{
			Hold[resource] += count;
			Modified();
		}

        /// <summary>
        /// Subtracts each stack's count from idx, and the stack where idx turns negative loses one
        /// unit; e.g. counts [2,3] with idx 3 go 3−2=1, then 1−3=−2, so the second stack loses one.
        /// Empty stacks use up no index.
        /// </summary>
        internal int RemoveUnit(IList<Weapon> units, ref int idx, List<Weapon> lostUnits)
		{
			for (int i = 0; i != units.Count; i ++)
			{
				Weapon unit = units[i];
                if (unit.DescriptionId == 5)
                    continue;
				idx -= unit.Count;
				if (idx < 0)
				{
					unit.Count --;
					units[i] = unit;
					UnitDescription desc = _context.Config.Unit[unit.DescriptionId];
					AddLostUnit(lostUnits, unit);
					Modified();
					return desc.Level(unit.Level).PvePower;
				}
			}
			return 0;
		}

        /// <summary>
        /// Walks the lost list with the same index rule; the chosen lost entry loses one and a
        /// single unit of that type and level is merged into units.
        /// </summary>
        internal void ResurrectUnit(IList<Weapon> units, ref int idx, List<Weapon> lostUnits)
        {
            for (int i = 0; i != lostUnits.Count; i++)
            {
                Weapon unit = lostUnits[i];
                if (unit.DescriptionId == 5)
                    continue;
                idx -= unit.Count;
                if (idx < 0)
                {
                    unit.Count--;
                    lostUnits[i] = unit;
                    // The decremented copy is already written back, so resetting Count to 1 makes
                    // AddUnit add exactly one unit.
                    unit.Count = 1;
                    AddUnit(units, unit);
                    Modified();
                    return;
                }
            }
        }


		private void Modified()
		{
			_context.SetMapModified();
		}

		/// <summary>
		/// Acts only while at home, and only the first Units stack with that type and id takes the
		/// new level.
		/// </summary>
		public void Researched(WeaponType type, int id, int level)
		{
		    if (_path.AtHome)
		    {
		        for (int i = 0; i != Units.Count; i ++)
		        {
		            Weapon weapon = Units[i];
		            if( weapon.Type == type && weapon.DescriptionId == id)
		            {
		                weapon.Level = level;
		                Units[i] = weapon;
		                Modified();
		                break;
		            }
		        }
		    }
		}

	    /// <summary>
	    /// On a position change that leaves the ship home, each Units stack is raised to the
	    /// learned level if that is higher; levels are never lowered here.
	    /// </summary>
	    private void PositionChanged()
		{
		    if (_path.AtHome)
		    {
                for (int i = 0; i != Units.Count; i++)
                {
                    Weapon unit = Units[i];
                    int level = _context.LearnedLevel(unit.Type, unit.DescriptionId);
                    if (level > unit.Level)
                    {
                        unit.Level = level;
                        Units[i] = unit;
                        Modified();
                    }
                }
            }
		}

		private static void AddUnits(IList<Weapon> dest, Weapon[] units)
		{
			for(int i = 0; i != units.Length; i ++)
			{
				AddUnit(dest, units[i]);
			}
		}

		/// <summary>
		/// Merges into the first stack that matches type, id and level. Otherwise the source is
		/// appended as a new stack.
		/// </summary>
		private static void AddUnit(IList<Weapon> dest, Weapon source)
		{
			bool added = false;
			for (int i = 0; i != dest.Count; i ++)
			{
				Weapon weapon = dest[i];
				if (weapon.Type == source.Type && weapon.DescriptionId == source.DescriptionId && weapon.Level == source.Level)
				{
					weapon.Count += source.Count;
					dest[i] = weapon;
					added = true;
					break;
				}
			}
			if (!added)
				dest.Add(source);
		}

	    /// <summary>
	    /// Matches on id and level only, not on type, and always counts one unit; a new entry
	    /// starts with Count 1.
	    /// </summary>
	    private static void AddLostUnit(List<Weapon> lostUnits, Weapon unit)
	    {
            bool added = false;
            for (int i = 0; i != lostUnits.Count; i++)
            {
                if (lostUnits[i].DescriptionId == unit.DescriptionId)
                {
                    if (lostUnits[i].Level == unit.Level)
                    {
                        Weapon weapon = lostUnits[i];
                        weapon.Count ++;
                        lostUnits[i] = weapon;
                        added = true;
                        break;
                    }
                }
            }
            if (!added)
                lostUnits.Add(new Weapon(unit.Type, unit.DescriptionId, unit.Level, 1));
	    }

        /// <summary>
        /// Sums Count times level PvePower for id-5 stacks only.
        /// </summary>
        private int CalcKamikadzePower(IList<Weapon> units)
        {
            UnitConfig u = _context.Config.Unit;
            int power = 0;
            foreach (Weapon unit in units)
                if (unit.DescriptionId == 5)
                {
                    UnitDescription desc = u[unit.DescriptionId];
                    int upower = unit.Count * desc.Level(unit.Level).PvePower;
                    power += upower;
                }
            return power;
        }

        /// <summary>
        /// Sums Count times level PveResurrect for id-8 stacks only.
        /// </summary>
        private int CalcResurrectCount(IList<Weapon> units)
        {
            int result = 0;
            UnitConfig u = _context.Config.Unit;
            foreach (Weapon unit in units)
                if (unit.DescriptionId == 8)
                {
                    UnitDescription desc = u[unit.DescriptionId];
                    int res = unit.Count * desc.Level(unit.Level).PveResurrect;
                    result += res;
                }
            return result;
        }

	    /// <summary>
	    /// Ids 5 and 8 never count, and with no monster nothing is vulnerable, so the result is 0.
	    /// </summary>
	    private int UnitsWeightAgains(IList<Weapon> units, int monster)
		{
			UnitConfig u = _context.Config.Unit;
			int result = 0;
			PveMonster m = monster != 0 ? _context.Config.Pve.Monsters[monster] : null;
			foreach (Weapon unit in units)
			    if (unit.DescriptionId != 5 && unit.DescriptionId != 8)
			        if (m != null && m.VulnerableTo(unit.DescriptionId))
			            result += u[unit.DescriptionId].Weight*unit.Count;
			return result;
		}

		/// <summary>
		/// Splits the power of units other than ids 5 and 8 into vulPower, for units the monster is
		/// vulnerable to, and result for all others. Both are ref values, so totals build up across
		/// calls.
		/// </summary>
		private void CalcPower(IList<Weapon> units, int monster, ref int vulPower, ref int result)
		{
			UnitConfig u = _context.Config.Unit;
			PveMonster m = monster != 0 ? _context.Config.Pve.Monsters[monster] : null;
			foreach (Weapon unit in units)
			    if (unit.DescriptionId != 5 && unit.DescriptionId != 8)
			    {
			        UnitDescription desc = u[unit.DescriptionId];
			        int upower = unit.Count*desc.Level(unit.Level).PvePower;
			        if (m != null && m.VulnerableTo(unit.DescriptionId))
			            vulPower += upower;
			        else
			            result += upower;
			    }
		}

		/// <summary>
		/// With withKamikadze false, stacks with id 5 are left out of the count.
		/// </summary>
		private int CountUnits(IList<Weapon> units, bool withKamikadze)
		{
			int count = 0;
	        foreach (Weapon w in units)
	        {
	            if (withKamikadze || w.DescriptionId != 5)
	                count += w.Count;
	        }
			return count;
		}
	}
}
