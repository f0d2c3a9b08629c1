/*
 * Records attacker actions as a compact byte stream keyed by the battle's TicksLeft and replays
 * them against a Battle. Each entry is a 7-bit TicksLeft and an action byte; UseUnit alone adds a
 * slot byte and the raw X and Y. StartReading must run before DoActions or HasMoreAddUnits, and
 * DoActions is called once per tick.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
    public class BattleActions
    {
        private readonly ByteWriter _actions = new ByteWriter(4096, 65536);
        private ByteReader _reader;
        /// <summary>
        /// TicksLeft of the next entry, whose header has already been consumed, or -1 at the end of
        /// the stream.
        /// </summary>
        private int _next;

        public BattleActions() {}

        public void WriteUnit(int ticksLeft, int index, FVector pos)
        {
            _actions.Write7BitEncodedInt(ticksLeft);
            _actions.WriteUInt8((byte)BattleAction.UseUnit);
            // The slot is stored as one byte, matching the single byte DoAction reads back.
            _actions.WriteUInt8(index);
            _actions.Write7BitEncodedInt(pos.X.RawValue);
            _actions.Write7BitEncodedInt(pos.Y.RawValue);
        }

        public void WriteStop(int ticksLeft)
        {
            _actions.Write7BitEncodedInt(ticksLeft);
            _actions.WriteUInt8((byte)BattleAction.Stop);
        }

        public void WriteIdle(int ticksLeft)
        {
            _actions.Write7BitEncodedInt(ticksLeft);
            _actions.WriteUInt8((byte)BattleAction.Idle);
        }

        public bool HasActions() { return _actions.Position > 0; }

        public bool HasMoreAddUnits()
        {
            // Scans ahead without consuming anything. The next entry's tick header has already
            // been read, so the scan alternates an action byte with a skipped tick header. This
            // works because only UseUnit carries a payload and finding it ends the scan, and the
            // reader is rewound afterward.
            var position = _reader.Position;
            bool has = false;
            while (_reader.Left > 0)
            {
                var action = (BattleAction)_reader.ReadUInt8();
                if (action == BattleAction.UseUnit)
                {
                    has = true;
                    break;
                }
                else if(_reader.Left > 0) _reader.Read7BitEncodedInt();
            }
            _reader.Rewind(position);
            return has;
        }

        public ByteView ActionsAfter(int position)
        {
            return _actions.SubView(position);
        }

        public void AddActions(IByteView view)
        {
            _actions.WriteBytes(view);
        }

        public void StartReading()
        {
            _reader = new ByteReader(_actions);
            _next = _reader.Left > 0 ? _reader.Read7BitEncodedInt() : -1;
        }

        public BattleActionResult DoActions(Battle battle)
        {
            // Ticks count down, so every entry stamped at or above the current TicksLeft is due.
            // With entries at 3590 and 3580, the call at TicksLeft 3590 runs only the first. The
            // next header is read before a failure is returned, keeping _next in step with the
            // reader.
            while (_next >= battle.TicksLeft)
            {
                var res = DoAction(battle);
                _next = _reader.Left > 0 ? _reader.Read7BitEncodedInt() : -1;
                if (res != BattleActionResult.Success) return res;
            }
            return BattleActionResult.Success;
        }

        private BattleActionResult DoAction(Battle battle)
        {
            var action = (BattleAction)_reader.ReadUInt8();
            switch (action)
            {
                case BattleAction.UseUnit:
                {
                    byte index = _reader.ReadUInt8();
                    int x = _reader.Read7BitEncodedInt();
                    int y = _reader.Read7BitEncodedInt();
                    var pos = new FVector(x, y, true);
                    return battle.DoUseUnit(index, pos, true);
                }
                case BattleAction.Idle: return BattleActionResult.Success;
                case BattleAction.Stop: return battle.ShouldStop();
                default: return BattleActionResult.UnknownAction;
            }
        }
    }
}
