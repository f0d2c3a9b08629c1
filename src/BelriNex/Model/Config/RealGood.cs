/*
 * Purchasable item with an amount and a base Price. VkPrice is Price times 10 and OkPrice is Price
 * times 70, so Price 3 gives 30 and 210.
 */
namespace BelriNex.Model.Config
{
  public struct RealGood
  {
    #region Public members

    public string Id;
    public int Amount;
    public int Price;

    public int VkPrice()
    {
      return Price * 10;
    }

    public int OkPrice()
    {
      return VkPrice() * 7;
    }

    #endregion
  }
}
