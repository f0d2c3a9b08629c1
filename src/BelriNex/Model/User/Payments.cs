/*
 * Records the user's purchases and the running Total of their shop prices. Payment looks up the
 * good, rejects a repeat of the same credentials type and order id, and otherwise records a new
 * entry through Add. Add adds the price and marks the Payments block modified.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
  public struct Payment
  {
    [Version(1, 0)] public UserCredentialsType Type;
    public string OrderId;
    public string ItemId;
    public DateTime Time;

    public override string ToString()
    {
      return string.Format("Type: {0}, OrderId: {1}, ItemId: {2}, Time: {3}", Type, OrderId, ItemId, Time);
    }
  }

  public class Payments
  {
    [Version(1, 0)]
    public IList<Payment> Value = new List<Payment>();
    [Version(2, 0)]
    public int Total;
    private readonly IUserContext _user;

    public Payments(IUserContext user)
    {
      _user = user;
    }

    /// <summary>
    /// True if Value exists and has at least one payment
    /// </summary>
    public bool HasPurchases
    {
      get { return Value != null && Value.Count > 0; }
    }

    public int Count
    {
      get { return Value != null ? Value.Count : 0; }
    }

    public void Add(Payment payment, RealGood? good = null)
    {
      if (good == null)
      {
        // The lookup throws for an unknown item before anything is recorded.
        good = FindGood(payment.ItemId);
      }
      Value.Add(payment);
      Total += good.Value.Price;
      UserContextUtils.SetModified(_user, UserBlock.Payments);
    }

    public bool Payment(UserCredentialsType type, string itemId, string orderId, out Payment payment, out RealGood good)
    {
      // The lookup comes first, so an unknown item throws even when the order is a duplicate.
      good = FindGood(itemId);
      if (Value != null)
      {
        for (int i = 0; i != Value.Count; i++)
        {
          if (Value[i].Type == type && Value[i].OrderId == orderId)
          {
            payment = new Payment();
            // A duplicate returns false with a default payment and changes nothing.
            return false;
          }
        }
      }
      else
      {
        // A null list is replaced so that Add can append.
        Value = new List<Payment>();
      }
      payment = new Payment {Type = type, OrderId = orderId, ItemId = itemId, Time = DateTime.UtcNow};
      Add(payment, good);
      return true;
    }

    private RealGood FindGood(string itemId)
    {
      RealGood? good = _user.Config.Shop.FindGood(itemId);
      if (good == null)
      {
        throw new Exception(string.Format("Unknown good: {0}", itemId));
      }
      return good.Value;
    }
  }
}
