// Stand-in for the Firebase Analytics SDK for Unity (Firebase.Analytics): events are accepted and dropped.
namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventLevelUp = "level_up";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string ParameterLevel = "level";
        public const string ParameterValue = "value";

        public static void LogEvent(string name, params Parameter[] parameters)
        {
        }
    }

    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
        }

        public Parameter(string parameterName, long parameterValue)
        {
        }
    }
}
