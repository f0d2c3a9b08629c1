/*
 * Pairs a weapon description id with a produced count; ToString prints both in braces.
 */
namespace BelriNex.Model.User
{
  public struct ProducedWeapon
  {
    public int DescriptionId;
    public int Count;

    public ProducedWeapon(int descriptionId, int count)
    {
      DescriptionId = descriptionId;
      Count = count;
    }

    public override string ToString()
    {
      return string.Format("{{desc={0},count={1}}}", DescriptionId, Count);
    }
  }
}
