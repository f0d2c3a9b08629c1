/*
 * Serializes an attacker's profile and weapon lists to a versioned binary form and reads it back,
 * accepting older stream versions. WriteAttacker always emits the newest layout and uses
 * WriteWeapons for both weapon arrays. ReadAttacker checks the leading version and falls back to
 * defaults for fields that older layouts lack, so writer and reader must keep the same field
 * order.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
    public static class AttackerUtils
    {
        public static void WriteAttacker(this ByteWriter writer, Attacker attacker)
        {
            // 5 - added clan units
            // 4 - added league
            // 3 - added revenge
            writer.Write7BitEncodedInt(6);
            writer.WriteObjectId(attacker.Id);
            writer.WriteBool(attacker.Revenge);
            writer.Write7BitEncodedInt(attacker.HqLevel);
            writer.WriteObjectId(attacker.Clan);
            writer.Write7BitEncodedInt(attacker.League);
            writer.Write7BitEncodedInt(attacker.Rating);
            writer.WriteWeapons(attacker.Weapons);
            writer.WriteWeapons(attacker.ClanUnits);
        }
        
        public static Attacker ParseAttacker(this object obj)
        {
            throw new System.NotSupportedException(); 
        }
        
        public static object RenderAttacker(this Attacker attacker)
        {
            throw new System.NotSupportedException();
        }

        public static Attacker ReadAttacker(this ByteReader reader)
        {
            int version = reader.Read7BitEncodedInt();

            // Initializer assignments run top to bottom, so the reads consume the stream in the
            // order WriteAttacker wrote it. The && short-circuit skips the bool entirely below
            // version 3. Version 1 streams lack HQ level, revenge, league, clan and clan units.
            // Version 0 also stores its weapon list without a prefix, so ReadWeapons is told to
            // assume format 1.
            var attacker = new Attacker
            {
                Id = reader.ReadObjectId(),
                Revenge = version >= 3 && reader.ReadBool(),
                HqLevel = version >= 2 ? reader.Read7BitEncodedInt() : 0,
                Clan = version >= 6 ? reader.ReadObjectId() : ObjectId.None,
                League = version >= 4 ? reader.Read7BitEncodedInt() : 0,
                Rating = reader.Read7BitEncodedInt(),
                Weapons = reader.ReadWeapons((version >= 1) ? -1 : 1),
                ClanUnits = version >= 5 ? reader.ReadWeapons() : Weapon.EmptyWeapons,
            };
            return attacker;
        }

        public static void WriteWeapons(this ByteWriter writer, IEnumerable<Weapon> weapons)
        {
            if (weapons == null)
            {
                writer.Write7BitEncodedInt(0);
                return;
            }

            // Weapon format 2 stores each entry as a type byte, a description byte, a level byte
            // and a 7-bit count, and a zero byte ends the list. A null list is just the prefix 0.
            // For example, one entry with description 5, level 2 and count 10 becomes 2, type, 5,
            // 2, 10, 0.
            writer.Write7BitEncodedInt(2);
            foreach (var weapon in weapons)
            {
                writer.WriteUInt8((int)weapon.Type);
                writer.WriteUInt8(weapon.DescriptionId);
                writer.WriteUInt8(weapon.Level);
                writer.Write7BitEncodedInt(weapon.Count);
            }
            writer.WriteUInt8(0);
        }

        public static Weapon[] ReadWeapons(this ByteReader reader, int preVersion = -1)
        {
            // A non-negative preVersion means the stream has no prefix, and that format is
            // assumed. Format 0 yields null. In format 1 each entry's first byte is the
            // description id and the type is always Unit. In format 2 the first byte is the type
            // and a separate description byte follows. A zero first byte ends the list in both
            // formats.
            int version = preVersion < 0 ? reader.Read7BitEncodedInt() : preVersion;
            if (version == 0) return null;

            var weapons = new List<Weapon>();
            while (true)
            {
                byte b = reader.ReadUInt8();
                if (b == 0) break;
                WeaponType type = version >= 2 ? (WeaponType)b : WeaponType.Unit;
                byte descriptionId = version >= 2 ? reader.ReadUInt8() : b;
                byte level = reader.ReadUInt8();
                int count = reader.Read7BitEncodedInt();
                var weapon = new Weapon(type, descriptionId, level, count);
                weapons.Add(weapon);
            }
            return weapons.ToArray();
        }

    }
}
