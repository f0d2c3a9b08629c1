/*
 * Reads and writes a ShooterDescription in binary form. The order on the wire is Cooldown,
 * HitTime, bullet speed, bullet pause, Damage, splash range, BulletType, DamageBits, MaxWeight and
 * Targeting. This order differs from the struct's declaration order, and the writer and reader
 * must keep it identical. FInt fields travel as raw integers and enums as their integer values,
 * all 7-bit encoded except the final bool.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
  public static class ShooterDescriptionUtils
  {
    #region Public members

    public static void WriteShooterDescription(this ByteWriter writer, ShooterDescription shooterDesc)
    {
      writer.Write7BitEncodedInt(shooterDesc.Cooldown);
      writer.Write7BitEncodedInt(shooterDesc.HitTime);
      writer.Write7BitEncodedInt(shooterDesc.ModelBulletSpeed.RawValue);
      writer.Write7BitEncodedInt(shooterDesc.ModelBulletPause.RawValue);
      writer.Write7BitEncodedInt(shooterDesc.Damage);
      writer.Write7BitEncodedInt(shooterDesc.ModelSplashRange.RawValue);
      writer.Write7BitEncodedInt((int) shooterDesc.BulletType);
      writer.Write7BitEncodedInt((int) shooterDesc.DamageBits);
      writer.Write7BitEncodedInt(shooterDesc.MaxWeight);
      writer.WriteBool(shooterDesc.Targeting);
    }

    public static ShooterDescription ReadShooterDescription(this ByteReader reader)
    {
      // Object initializer entries run in the order they are written, which keeps these reads in
      // stream order.
      return new ShooterDescription
        {
          Cooldown = reader.Read7BitEncodedInt(),
          HitTime = reader.Read7BitEncodedInt(),
          ModelBulletSpeed = FInt.FromRaw(reader.Read7BitEncodedInt()),
          ModelBulletPause = FInt.FromRaw(reader.Read7BitEncodedInt()),
          Damage = reader.Read7BitEncodedInt(),
          ModelSplashRange = FInt.FromRaw(reader.Read7BitEncodedInt()),
          BulletType = (BulletType) reader.Read7BitEncodedInt(),
          DamageBits = (DamageBits) reader.Read7BitEncodedInt(),
          MaxWeight = reader.Read7BitEncodedInt(),
          Targeting = reader.ReadBool()
        };
    }

    #endregion
  }
}
