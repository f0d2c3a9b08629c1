/*
 * Value pairing a config item id with two uint values, Hash and Sign, as sent in a list by
 * IUser.OldConfigs.
 */
using BelriNex.Model.Config;

namespace BelriNex.Common.Net
{
    public struct OldConfig
    {
        public ConfigItemId Item;
        public uint Hash;
        public uint Sign;

        public override string ToString()
        {
            return string.Format("{{Item: {0}, Hash: {1}, Sign: {2}}}",
                Item,
                Hash,
                Sign);
        }
    }
}
