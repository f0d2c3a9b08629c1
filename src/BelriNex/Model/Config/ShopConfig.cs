/*
 * Shop configuration with lookups over its tables. ResourcePrice prices Gold and Steam by binary
 * search over ResourcePrices, which must be sorted by ascending Count, and interpolates when no
 * exact count is listed. FindGood and FindCategory scan RealGoods and Categories.
 * GetShopCategories yields category names in a fixed order followed by the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  public class ShopConfig : ConfigItem
  {
    #region Constructors

    public ShopConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
      base(logFactory, ConfigItemId.Shop, Sign, new ConfigSerialization<ShopConfig>(ioProvider))
    {
    }

    #endregion

    #region Public members

    public int ResourcePrice(int count, ResourceId resource)
    {
      if (resource != ResourceId.Gold && resource != ResourceId.Steam)
        return -1;

      // The probe sets only Count, because the comparer looks at Count alone.
      var index = Array.BinarySearch(ResourcePrices, new ResourcePrice {Count = count}, ResourcePriceComparer);
      if (index >= 0)
        return ResourcePrices[index].Price;

      // With no exact match, the price is interpolated linearly between neighbouring entries and
      // rounded up, starting from (0, 0) below the first entry. For example, with (100, 10) and
      // (1000, 50), count 300 gives 10 + ceil(8000 / 900) = 19.
      // Above the last entry, the last segment is extended.
      index = ~index;
      // With a single entry, stepping back makes that entry the right end and (0, 0) the left end.
      // For (100, 10) alone, count 250 gives ceil(10 * 250 / 100) = 25.
      if (index > 0 && index == ResourcePrices.Length)
        --index;
      var left = index > 0 ? ResourcePrices[index - 1] : new ResourcePrice {Count = 0, Price = 0};
      var right = ResourcePrices[index];
      var dc = right.Count - left.Count;

      // Adding dc - 1 before dividing rounds up for non-negative products, and the long cast keeps
      // the product from overflowing int.
      return (int) (left.Price + ((long) (right.Price - left.Price) * (count - left.Count) + dc - 1) / dc);
    }

    /// <summary>
    /// Returns the first good with an equal Id, or null if none matches.
    /// </summary>
    public RealGood? FindGood(string id)
    {
      for (var i = 0; i != RealGoods.Length; ++i)
      {
        if (RealGoods[i].Id == id)
          return RealGoods[i];
      }
      return null;
    }

    /// <summary>
    /// Returns the first key, in the dictionary's enumeration order, whose id array contains id, or
    /// null when no category does.
    /// </summary>
    public string FindCategory(int id)
    {
      return Categories.Keys.FirstOrDefault(key => Categories[key].Contains(id));
    }

    /// <summary>
    /// As an iterator, this method reads Categories only when enumeration starts. "treasure" and
    /// "shield" are always yielded. The four named categories appear only if present, and the
    /// remaining keys follow in dictionary order.
    /// </summary>
    public IEnumerable<string> GetShopCategories()
    {
      var categories = new List<string>(Categories.Select(pair => pair.Key));

      yield return "treasure";
      string category;

      if (categories.Remove(category = "defence")) yield return category;
      if (categories.Remove(category = "resources")) yield return category;
      if (categories.Remove(category = "army")) yield return category;

      yield return "shield";

      if (categories.Remove(category = "decorations")) yield return category;

      foreach (var cat in categories)
        yield return cat;
    }

    #endregion

    #region private members

    public IDictionary<string, int[]> Categories;
    public IDictionary<TimeSpan, ShieldInfo> Shield;
    public TreasureInfo[] Treasure;
    public ResourcePrice[] ResourcePrices;

    public RealGood[] RealGoods;
    public int Discount;

    public const uint Sign = 0x30E70005;
    private static readonly IComparer<ResourcePrice> ResourcePriceComparer = new ResourcePriceComparer();

    #endregion
  }

  internal class ResourcePriceComparer : IComparer<ResourcePrice>
  {
    #region Constructors

    public ResourcePriceComparer()
    {
    }

    #endregion

    public int Compare(ResourcePrice x, ResourcePrice y)
    {
      return x.Count - y.Count;
    }
  }
}
