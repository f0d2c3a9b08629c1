/*
 * Serializes quest conditions and actions into a ByteWriter by double dispatch: a condition's
 * Accept calls the matching Visit overload here, which writes a 7-bit encoded type tag from 1 to
 * 23 and then that type's own fields. Bind sets the target writer and must come before any Visit.
 * The same instance can be bound to a new writer and used again. Several types, such as
 * StayCondition or NeverCondition, carry no data and produce only their tag.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  internal class QuestConditionWriter : IQuestConditionVisitor
  {
    #region construction

    public QuestConditionWriter()
    {
    }

    #endregion

    #region Public members

    /// <summary>
    /// Later Visit calls write into this writer until the next Bind.
    /// </summary>
    public void Bind(ByteWriter writer)
    {
      _writer = writer;
    }

    #endregion

    #region IQuestConditionVisitor members

    /// <summary>
    /// Each tag value and the order of the fields after it fix the byte layout, so changing either
    /// changes the output for every existing condition of that kind.
    /// </summary>
    public void Visit(CompleteQuestCondition condition)
    {
      _writer.Write7BitEncodedInt(1);
      _writer.WriteInt32SWithLen(condition.Ids);
    }

    public void Visit(CompleteCampaignLevelCondition condition)
    {
      _writer.Write7BitEncodedInt(2);
      _writer.Write7BitEncodedInt(condition.Campaign);
      _writer.Write7BitEncodedInt(condition.Level);
    }

    public void Visit(PutTreasureAction condition)
    {
      _writer.Write7BitEncodedInt(3);
      _writer.WriteResources(condition.Resources);
    }

    public void Visit(TakeTreasureCondition condition)
    {
      _writer.Write7BitEncodedInt(4);
    }

    public void Visit(SpawnMonsterAction condition)
    {
      _writer.Write7BitEncodedInt(5);
      _writer.WriteInt32SWithLen(condition.Monsters);
    }

    public void Visit(KillMonsterCondition condition)
    {
      _writer.Write7BitEncodedInt(6);
    }

    public void Visit(TapCloseCondition condition)
    {
      _writer.Write7BitEncodedInt(7);
    }

    public void Visit(StayCondition condition)
    {
      _writer.Write7BitEncodedInt(8);
    }

    public void Visit(KillCountCondition condition)
    {
      _writer.Write7BitEncodedInt(9);
      _writer.Write7BitEncodedInt(condition.Monster);
      _writer.Write7BitEncodedInt(condition.Count);
    }

    public void Visit(QuestTakenCondition condition)
    {
      _writer.Write7BitEncodedInt(10);
      _writer.Write7BitEncodedInt(condition.Id);
    }

    public void Visit(WorkCondition condition)
    {
      _writer.Write7BitEncodedInt(11);
      _writer.WriteStringsWithLen(condition.Works);
    }

    public void Visit(BuildCondition condition)
    {
      _writer.Write7BitEncodedInt(12);
      _writer.WriteInt32SWithLen(condition.Descriptions);
      _writer.Write7BitEncodedInt(condition.Level);
      _writer.Write7BitEncodedInt(condition.Count);
    }

    public void Visit(MakeArmyCondition condition)
    {
      _writer.Write7BitEncodedInt(13);
      _writer.Write7BitEncodedInt(condition.Weight);
    }

    public void Visit(SetNameCondition condition)
    {
      _writer.Write7BitEncodedInt(14);
    }

    public void Visit(GiveUnitsAction condition)
    {
      _writer.Write7BitEncodedInt(15);
      _writer.Write7BitEncodedInt(condition.Description);
      _writer.Write7BitEncodedInt(condition.Level);
      _writer.Write7BitEncodedInt(condition.Count);
    }

    public void Visit(RevealCondition condition)
    {
      _writer.Write7BitEncodedInt(16);
    }

    /// <summary>
    /// The shield duration is written with WriteTimeSpan, unlike the counts in the neighbouring
    /// visits, which are written as 7-bit integers.
    /// </summary>
    public void Visit(GiveShieldAction condition)
    {
      _writer.Write7BitEncodedInt(17);
      _writer.WriteTimeSpan(condition.Duration);
    }

    public void Visit(PvpAttackCondition condition)
    {
      _writer.Write7BitEncodedInt(18);
      _writer.Write7BitEncodedInt(condition.Count);
    }

    public void Visit(RemoveFlyerCondition condition)
    {
      _writer.Write7BitEncodedInt(19);
      _writer.Write7BitEncodedInt(condition.Count);
    }

    public void Visit(GenerateFlyerAction condition)
    {
      _writer.Write7BitEncodedInt(20);
      // WriteArray hands each Flyers element to this delegate together with the writer, and the
      // delegate writes the element with WriteIntInt.
      _writer.WriteArray(condition.Flyers, ((w, kv) => { w.WriteIntInt(kv); }));
    }

    public void Visit(SinkUnitsCondition condition)
    {
      _writer.Write7BitEncodedInt(21);
    }

    public void Visit(SailingCondition condition)
    {
      _writer.Write7BitEncodedInt(22);
    }

    public void Visit(NeverCondition condition)
    {
      _writer.Write7BitEncodedInt(23);
    }

    #endregion

    #region private members

    /// <summary>
    /// Null until Bind is called, and every Visit writes through it.
    /// </summary>
    private ByteWriter _writer;

    #endregion
  }
}
