/*
 * One campaign level with its id, name, defender, resources and parent level ids. The owning
 * Campaign can be set only through SetCampaign, which the Campaign.Levels setter calls for each
 * level.
 */
using BelriNex.Model.Types;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class CampaignLevel
    {
        public int Id;
        public string Name;
        public Campaign Campaign { get; private set; }
        public Defender Defender;
        public Resources Resources;
        public int[] Parents;

        public void SetCampaign(Campaign campaign)
        {
            Campaign = campaign;
        }

        public override string ToString()
        {
            return string.Format("{{Id: {0}, Name: {1}, Defender: {2}, Resources: {3}, Parents: {4}}}", Id, Name,
                Defender, Resources, Output.Enumerable(Parents));
        }
    }
}
