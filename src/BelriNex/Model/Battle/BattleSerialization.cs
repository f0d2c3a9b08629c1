/*
 * Reads and writes a Battle as a block file keyed by a fixed signature and version. The
 * constructor registers one write and read handler per BattleBlock, covering attacker, defender,
 * recorded actions and summary. Each reader fills the matching Battle member from the byte stream,
 * and each writer hands off to the matching IO helper and returns true.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model.Battle
{
  public class BattleSerialization : BlockSerialization<Battle, BattleBlock>
  {
    private const int Signature = 0x71F00FC8;
    public const int Version = 1;

    /// <summary>
    /// onlyLatest is passed to the base class together with the signature and version.
    /// </summary>
    public BattleSerialization(LogMaker.Factory logFactory, bool onlyLatest)
      : base(logFactory, Signature, Version, onlyLatest) {
      BlockHandler(BattleBlock.Attacker, WriteAttacker, ReadAttacker);
      BlockHandler(BattleBlock.Defender, WriteDefender, ReadDefender);
      BlockHandler(BattleBlock.Actions, WriteActions, ReadActions);
      BlockHandler(BattleBlock.Summary, WriteSummary, ReadSummary);
    }


    private static void ReadAttacker(Battle battle, int block, int version, ByteReader reader) {
      battle.Attacker = AttackerUtils.ReadAttacker(reader);
    }

    private static bool WriteAttacker(Battle battle, int block, ByteWriter writer) {
      AttackerUtils.WriteAttacker(writer, battle.Attacker);
      return true;
    }

    private static void ReadDefender(Battle battle, int block, int version, ByteReader reader) {
      battle.Defender = DefenderIo.ReadDefender(reader);
    }

    private static bool WriteDefender(Battle battle, int block, ByteWriter writer) {
      DefenderIo.WriteDefender(writer, battle.Defender);
      return true;
    }


    private static void ReadActions(Battle battle, int block, int version, ByteReader reader) {
      battle.Actions.AddActions(reader);
    }

    private static bool WriteActions(Battle battle, int block, ByteWriter writer) {
      // Writes the bytes returned by ActionsAfter(0); ReadActions feeds them back through
      // AddActions.
      writer.WriteBytes(battle.Actions.ActionsAfter(0));
      return true;
    }

    private static void ReadSummary(Battle battle, int block, int version, ByteReader reader) {
      battle.Summary = BattleSummaryIo.ReadBattleSummary(reader, -1);
    }

    private static bool WriteSummary(Battle battle, int block, ByteWriter writer) {
      BattleSummaryIo.WriteBattleSummary(writer, battle.Summary);
      return true;
    }

  }
}
