using System;
using Common.Nexus;

namespace BelriNex.Model.User
{
    public partial class UserSerialization
    {
        /// <summary>
        /// Writes the current format (version 25 and later) that ReadObstacles reads: the
        /// obstacles, the generation schedule and the tutorial graves flag.
        /// </summary>
        private Boolean WriteObstacles(User user, Int32 block, ByteWriter writer)
        {
            Obstacles obstacles = user.City.Obstacles;
            writer.Write7BitEncodedInt(obstacles.Count);
            foreach (Obstacle obstacle in obstacles)
            {
                ObstacleIo.WriteObstacle(writer, obstacle);
            }
            writer.WriteArray(obstacles.NextObstacle, ByteWriterUtils.WriteDateTime);
            writer.WriteBool(obstacles.TutorialGravesAdded);
            return true;
        }
    }
}
