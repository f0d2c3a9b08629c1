namespace Unity.Ads
{
    /// <summary>
    /// Каналы реклам + none если отключить 
    /// </summary>
    public enum AdsChannel
    {
        /// <summary>
        /// None is 0, so a default-initialised channel is the disabled one.
        /// </summary>
        None,
        Adcolony,
        Admob,
        Supersonic,
        Appodeal,
        UnityAds,
    }
}
