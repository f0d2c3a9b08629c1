/*
 * Accumulates recent defences, payments and the highest damage per index until Clear resets them
 * all. Every change marks the OfflineEvents block through the shared modified-blocks object.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Model.User
{
  public class OfflineEvents
  {
    private readonly global::Common.Objects.ModifiedBlocksBase _modified;

    public OfflineEvents(global::Common.Objects.ModifiedBlocksBase modified)
    {
      _modified = modified;
      Defences = new List<RecentDefence>();
      Payments = new List<Payment>();
      Damages = new int[0];
    }

    public ICollection<RecentDefence> Defences { get; private set; }
    public ICollection<Payment> Payments { get; private set; }
    public int[] Damages { get; internal set; }

    public int Count
    {
      // Counts defences only; payments are not included.
      get { return Defences.Count; }
    }

    public bool IsReadOnly
    {
      get { return true; }
    }

    public void DebugInit(ObjectId attacker)
    {
      for (int i = 0; i < 3; i++)
      {
        // Adds three sample defences with rating changes -13, -3 and 7, dated 1, 21 and 41 hours
        // ago.
        Defences.Add(new RecentDefence
          {
            Attacker = attacker, 
            RatingChange = (sbyte) (i*10 - 13),
            Time = DateTime.UtcNow - TimeSpan.FromHours(i*20 + 1)
          });
      }
    }

    public void Clear()
    {
      Defences.Clear();
      Payments.Clear();
      Damages = new int[0];
      Modified();
    }

    public void AddDefence(ObjectId enemy, int ratingChange, DateTime time, int[] buildingDamage)
    {
      Defences.Add(new RecentDefence
        {
          Attacker = enemy,
          RatingChange = (sbyte) ratingChange,
          Time = time
        });
      ApplyDamages(buildingDamage);
      Modified();
    }

    public void ApplyDamages(int[] damages)
    {
      // The array grows to the incoming length while keeping old values, and each slot keeps the
      // larger damage: [5, 0] merged with [3, 8, 2] becomes [5, 8, 2].
      if (Damages.Length < damages.Length)
      {
        int[] newDamages = new int[damages.Length];
        Array.Copy(Damages, 0, newDamages, 0, Damages.Length);
        Damages = newDamages;
      }
      for (int i = 0; i != damages.Length; i++)
      {
        Damages[i] = Math.Max(Damages[i], damages[i]);
      }
      Modified();
    }

    public void AddPayment(Payment payment)
    {
      Payments.Add(payment);
      Modified();
    }

    private void Modified()
    {
      _modified.Set((int) UserBlock.OfflineEvents);
    }
  }
}
