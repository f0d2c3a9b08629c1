/*
 * Campaign description that owns its levels; assigning Levels links each level back to this
 * campaign, and levels can be looked up by id or by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class Campaign : Description
    {
        private CampaignLevel[] _levels;
        public int RequireQuest;

        public CampaignLevel[] Levels
        {
            get { return _levels; }
            set
            {
                _levels = value;
                // A null array is stored without linking anything.
                if (value != null)
                    for (var i = 0; i != _levels.Length; ++i)
                        _levels[i].SetCampaign(this);
            }
        }

        public CampaignLevel FindById(int id)
        {
            // First throws InvalidOperationException when no level has this id.
            return Levels.First(level => level.Id == id);
        }

        public CampaignLevel FindByName(string name)
        {
            // Only the query is lowercased, so it matches only stored names that are already
            // lowercase; no match throws KeyNotFoundException.
            name = name.ToLower();
            foreach (var l in Levels)
                if (l.Name == name)
                    return l;
            throw new KeyNotFoundException(string.Format("Level not defined in {0}: {1}", Name, name));
        }

        protected override void AppendFields(StringBuilder sb)
        {
            sb.Append("Levels: ");
            sb.Append(Output.Enumerable(Levels));
        }
    }
}
