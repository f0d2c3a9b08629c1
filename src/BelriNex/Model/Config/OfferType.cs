/*
 * Declares the offer kind enum and a RealGoodExtra enum; both use None as zero, the value an unset
 * field holds, and OfferType keeps Uninited as a separate member.
 */
namespace BelriNex.Model.Config
{
    public enum OfferType
    {
        None,
        Uninited,
        RealGood,
        Gold,
        Steam,
        UnitUpgrade,
        SpellUpgrade,
    }

    public enum RealGoodExtra
    {
        None,
        Builder,
        Builder2,
        Hq4,
        Hq5,
        Hq6,
        Hq7,
        Hq8,
        Hq9,
        Hq10,
    }

}
