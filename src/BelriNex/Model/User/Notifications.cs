/*
 * Holds per-user notification values keyed by int id and one MineFullEvent per resource, and marks
 * the user's Notifications block modified on every change.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public class Notifications
  {
    [Version(1, 0)]
    public IDictionary<int, long> Value = new Dictionary<int, long>();

    [Version(3, 0)]
    public MineFullEvent[] MineEvents;

    private readonly IUserContext _user;

    public Notifications(IUserContext user)
    {
      _user = user;
    }

    public long this[int id]
    {
      // Reads the dictionary directly; use TryGetValue when the id may be absent.
      get { return Value[id]; }
      set
      {
        Value[id] = value;
        Modified();
      }
    }

    public void Remove(int id)
    {
      Value.Remove(id);
      Modified();
    }

    public MineFullEvent MineEvent(ResourceId res)
    {
      int id = (int) res;
      // A null or too short array yields a new default MineFullEvent instead of failing.
      return MineEvents == null || MineEvents.Length <= id ? new MineFullEvent() : MineEvents[id];
    }

    public void SetMineEvent(ResourceId res, MineFullEvent value)
    {
      ArrayUtils.SetAt(ref MineEvents, (int) res, value);
      Modified();
    }
    
    private void Modified()
    {
      UserContextUtils.SetModified(_user, UserBlock.Notifications);
    }

    public bool TryGetValue(int id, out long evt)
    {
      return Value.TryGetValue(id, out evt);
    }
  }
}
