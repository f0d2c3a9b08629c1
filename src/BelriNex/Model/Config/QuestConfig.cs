/*
 * Holds the quest list of the configuration and keeps two lookup tables, one by id and one by
 * name, in step with it. Assigning Quests clears and refills both tables, so lookups reflect the
 * last assigned array.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Model.Config
{
  public class QuestConfig : ConfigItem
  {
    #region Constructors

    public QuestConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
      base(logFactory, ConfigItemId.Quest, Sign, new ConfigSerialization<QuestConfig>(ioProvider))
    {
    }

    #endregion

    #region properties

    public Quest[] Quests
    {
      get { return _quests; }

      set
      {
        _quests = value;
        InitQuests();
      }
    }

    /// <summary>
    /// Unlike the id indexer, an unknown name throws KeyNotFoundException, and the message names
    /// the missing quest.
    /// </summary>
    public Quest this[string name]
    {
      get
      {
        Quest quest;
        if (_name2Quest.TryGetValue(name, out quest))
          return quest;

        throw new KeyNotFoundException(String.Format("Quest not found: '{0}'", name));
      }
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public Quest this[int id]
    {
      get { return _id2Quest.GetOrDefault(id, null); }
    }

    #endregion

    #region Public members

    public bool HasQuest(int id)
    {
      return _id2Quest != null && _id2Quest.ContainsKey(id);
    }

    #endregion
    #region private members

    /// <summary>
    /// Add throws on a duplicate Id or Name. In that case _quests has already been replaced, and
    /// the tables hold only the quests that came before the duplicate. A null array leaves both
    /// tables empty.
    /// </summary>
    private void InitQuests()
    {
      _id2Quest.Clear();
      _name2Quest.Clear();
      if (_quests != null)
        for (var i = 0; i != _quests.Length; ++i)
        {
          var quest = _quests[i];
          _id2Quest.Add(quest.Id, quest);
          _name2Quest.Add(quest.Name, quest);
        }
    }

    public const uint Sign = 0xD92E0008;
    private Quest[] _quests;
    private readonly Dictionary<int, Quest> _id2Quest = new Dictionary<int, Quest>();
    private readonly Dictionary<string, Quest> _name2Quest = new Dictionary<string, Quest>();

    public int TutorialVersion;

    #endregion
  }
}
