/*
 * Builds a plain-text report of a user as a string. Render always writes a header divider with the
 * user's name, rating, clan, rank, shield, country and league fields. When full is set it adds
 * resources, each weapon list with its weight, locked weight and capacity, every produced weapon
 * with its learned level, the clan weapons, and the buildings. With obstacles set it also lists
 * obstacles with the time left on any worker clearing them, then closes with a "/city" divider.
 */
using System.Text;
using Common.Nexus;

namespace BelriNex.Model.User
{
    public static class UserUtils
    {
        /// <summary>
        /// Writes a title between "=====" markers and ends the line, so each section of the report
        /// starts on its own line.
        /// </summary>
        public static void AppendDiv(this StringBuilder sb, string title)
        {
            sb.Append("===== ").Append(title).Append(" =====\n");
        }

        public static string Render(this User user, bool full, bool obstacles)
        {
            var sb = new StringBuilder();
            sb.AppendDiv("user: " + string.Format("{0}, rating: {1}, clan: {2}, rank: {3}, shield: {4}, country: {5}, league: {6}/{7}/{8}",
                user.Name, user.Rating, user.Clan, user.ClanRank, user.Shield, user.Country, user.League, user.LeagueIndex, user.UnseenLeagueChange));
            if (full)
            {
                sb.AppendDiv("resources: " + user.City.Resources.Value);
                foreach (var wl in user.City.Weapons)
                {
                    sb.AppendDiv(string.Format("{0}, weight: {1}, locked: {2}, capacity: {3}", wl.Type, wl.Weight, wl.Locked, user.City.Buildings.WeaponCapacity(wl.Type)));
                    foreach (var pw in wl)
                    {
                        // The name comes from the config description, and the level from research
                        // for this type and id rather than from the stored weapon entry.
                        Config.IWeaponDescription description = user.Config.GetWeaponDescription(wl.Type, pw.DescriptionId);
                        var level = user.City.Research.LearnedLevel(wl.Type, pw.DescriptionId);
                        sb.AppendFormat("    {0}[{1}]: {2}\n", description.Name, level, pw.Count);
                    }
                }
                sb.AppendDiv("clan weapons");
                foreach (var cw in user.City.Weapons.ClanUnits)
                {
                    Config.IWeaponDescription description = user.Config.GetWeaponDescription(cw.Type, cw.DescriptionId);
                    // Clan units carry their own level, so, unlike the weapons above, no research
                    // lookup is needed.
                    sb.AppendFormat("    {0}[{1}]: {2}\n", description.Name, cw.Level, cw.Count);
                }
                sb.AppendDiv("buildings");
                var row = 0;
                // The wall description is looked up once, and each building is compared against
                // it; walls are printed only when obstacles is true.
                var wall = user.Config.Building[Config.SpecialBuilding.Wall];
                foreach (var building in user.City.Buildings)
                {
                    if (obstacles || building.Description != wall)
                    {
                        sb.AppendFormat("   {0}) {1}\n", row, building);
                        if (building.UnderConstruction)
                        {
                            sb.AppendFormat("      {0}\n", building.BuildTimeLeft());
                        }
                        // The row advances only for printed buildings, so numbering stays
                        // contiguous: buildings A, Wall, B with obstacles false print "0) A" and
                        // "1) B".
                        row++;
                    }
                }
                if (obstacles)
                {
                    sb.AppendDiv("obstacles: " + Output.Enumerable(user.City.Obstacles.NextObstacle));
                    int obstacleRow = 0;
                    foreach (var obstacle in user.City.Obstacles)
                    {
                        sb.AppendFormat("   {0}) {1}\n", obstacleRow, obstacle);
                        // A null result means no worker is clearing this obstacle, and then no
                        // time-left line is written.
                        var worker = obstacle.Parent.Workers.Find(obstacle);
                        if (worker != null)
                        {
                            sb.AppendFormat("      {0}\n", worker.DurationLeft());
                        }
                        obstacleRow++;
                    }
                }
                sb.AppendDiv("/city");
            }
            return sb.ToString();
        }
    }
}
