namespace BelriNex.Model.Config
{
    /// <summary>
    /// An offer shown to the player for a limited time: its kind, its code (parts joined by ':')
    /// and, for unit and spell upgrades, the weapon it is about.
    /// </summary>
    public class SpecialOffer
    {
        public OfferType Type;
        public string StringCode;
        public int WeaponId;
    }
}
