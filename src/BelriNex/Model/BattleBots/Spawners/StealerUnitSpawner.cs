/*
 * Smooth spawner for stealer units that first sends scouts before switching to the controller's
 * shared UsedSpawnPoints. The scouts are about an eighth of its units, sent in small groups, each
 * group from a newly reset spawn-point group. Scouting is skipped when the unit already uses the
 * shared points, when left / 8 is zero, or when the first group cannot be reset.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.BattleBots.Spawners
{
    internal class StealerUnitSpawner : SmoothUnitSpawner
    {
        private int _leftToScout;
        private int _leftInScoutGroup;
        private bool _scouting = true;
        /// <summary>
        /// Sorted indexes of the groups already used for scouting, passed to ResetGroup each time a
        /// new scout group starts.
        /// </summary>
        private readonly List<int> _spawnPointGroups = new List<int>();

        public StealerUnitSpawner(SpawnController spawnController, FightInfo fightInfo, UnitInfo unitInfo, int left)
            : base(spawnController, fightInfo, unitInfo, left)
        {
            Unit.SpawnPoints.ResetStep(70);
            if (unitInfo.SpawnPoints == spawnController.UsedSpawnPoints)
            {
                _scouting = false;
            }
            else
            {
                // For example, 20 units give 2 scouts; 7 units give 0, so scouting is turned off.
                _leftToScout = left / 8;
                if (_leftToScout <= 0 || !ResetScoutGroup())
                {
                    _scouting = false;
                }
            }
        }

        protected override void OnResetSpawnPoint(FVector pos)
        {
            base.OnResetSpawnPoint(pos);

            // While scouting, the step stays at the 70 set in the constructor.
            if (_scouting)
                return;

            bool inSplash = FightInfo.Towers.InSplashTowerRange(pos);
            int pointsStep = Unit.SmallLand
                ? (inSplash || RandomUtils.Next(FightInfo.Random, 3) < 1)
                    ? 200
                    : 80
                : 80;
            Unit.SpawnPoints.ResetStep(pointsStep);
        }

        protected override bool Spawn()
        {
            if (base.Spawn())
            {
                if (_scouting)
                {
                    _leftToScout--;
                    _leftInScoutGroup--;
                    // When a scout group runs out and scouts remain, a new group starts, and if no
                    // group can be reset, scouting ends early.
                    if (_leftToScout > 0 && _leftInScoutGroup == 0)
                    {
                        if (!ResetScoutGroup())
                        {
                            _leftToScout = 0;
                        }
                    }

                    // Once scouting ends, later spawns use the shared spawn points, and their
                    // group is reset.
                    if (_leftToScout == 0)
                    {
                        _scouting = false;
                        Unit.SpawnPoints = SpawnController.UsedSpawnPoints;
                        Unit.SpawnPoints.ResetGroup();
                    }
                }
                return true;
            }
            return false;
        }

        private bool ResetScoutGroup()
        {
            // The group size is a random roll capped by the scouts still to send, and it returns
            // false when ResetGroup gives a negative index.
            _leftInScoutGroup = System.Math.Min(_leftToScout, RandomUtils.Next(FightInfo.Random, 1, 4));
            int res = Unit.SpawnPoints.ResetGroup(_spawnPointGroups);
            if (res < 0)
                return false;
            _spawnPointGroups.Add(res);
            _spawnPointGroups.Sort();
            return true;
        }

        /// <summary>
        /// During scouting, units inside a group are 0 or 1 apart (by the parity of the scouts
        /// left), and the gap before a group's last unit is a roll between 15 and 40. After
        /// scouting the delay is Left % 3.
        /// </summary>
        protected override int NextUnitDelay()
        {
            return _scouting
                ? _leftInScoutGroup != 1
                    ? _leftToScout % 2
                    : RandomUtils.Next(FightInfo.Random, 15, 40)
                : Left % 3;
        }
    }
}
