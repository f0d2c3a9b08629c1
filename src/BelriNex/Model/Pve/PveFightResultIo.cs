/*
 * Serializes a PvE fight result with a leading format version. The reader accepts the older
 * version 1 layout, which has no lost clan units.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public static class PveFightResultIo
    {
        public static void WritePveFightResult(this ByteWriter writer, PveFightResult value)
        {
            // The version comes first. The fields follow in a fixed order that ReadPveFightResult
            // must mirror.
            writer.Write7BitEncodedInt(2);
            writer.WriteBool(value.Win);
            writer.WriteArray(value.Monsters, ByteWriterUtils.WriteIntInt);
            writer.WriteResources(value.Reward);
            writer.WriteArray(value.LostUnits, WeaponIo.WriteWeapon);
            writer.WriteArray(value.LostClanUnits, WeaponIo.WriteWeapon);
        }

        public static PveFightResult ReadPveFightResult(this ByteReader reader)
        {
            var version = reader.Read7BitEncodedInt();
            return new PveFightResult
            {
                Win = reader.ReadBool(),
                Monsters = reader.ReadArray(ByteReaderUtils.ReadIntInt),
                Reward = reader.ReadResources(),
                LostUnits = reader.ReadArray(WeaponIo.ReadWeapon),
                LostClanUnits = version >= 2 ? reader.ReadArray(WeaponIo.ReadWeapon) : Weapon.EmptyWeapons
            };
        }
    }
}
