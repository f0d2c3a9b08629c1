// Stand-in for the app store's in-app billing: the store never becomes ready, so nothing is sold and every purchase fails.
using System;
using BelriNex.Model.Config;

namespace BelriNex.Unity.Game
{
    public static class Billing
    {
        public static bool Ready
        {
            get { return false; }
        }

        public static void Init()
        {
        }

        public static void BuyLot(RealGood? good, Action onSuccess, Action onError)
        {
            if (onError != null)
            {
                onError();
            }
        }

        /// <summary>
        /// The store's price text for the good; none without a store.
        /// </summary>
        public static string GetCost(RealGood good)
        {
            return null;
        }
    }
}
