using System;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Localization;

namespace BelriNex.Unity.Game
{
    public static class ShareUtils
    {
        public static void Push(this SceneBase scene)
        {
            Share.Scenes.Push(scene);
        }

        /// <summary>
        /// Levels come from the user's research state; weights come from the city config.
        /// </summary>
        public static int LearnedLevel(this global::BelriNex.Model.Config.IWeaponDescription desc)
        {
            return Share.City.Research.LearnedLevel(desc.Type, desc.Id);
        }
        public static int Weight(this global::BelriNex.Model.Config.IWeaponDescription desc)
        {
            return Share.ConfigCity.WeaponWeight(desc.Type, desc.Id);
        }
        /// <summary>
        /// Research entry for the level after the learned one: learned 2 gives level 3.
        /// </summary>
        public static ResearchInfo GetActualResearchInfo(this IWeaponDescription desc)
        {
            var nextLevel = desc.LearnedLevel() + 1;
            var researchInfo = Share.ConfigCity.Research.Get(desc.Type, desc.Id, nextLevel);
            return researchInfo;
        }

        /// <summary>
        /// The learned level counts only while the producer building stands at the required level;
        /// without it this gives 0.
        /// </summary>
        public static int GetCurrentUpgradeLevel(this IWeaponDescription desc)
        {
            var requirementLaboratory = desc.Producer;
            var requirementLaboratoryLevel = desc.ProducerLevel;

            return BuildingsUtils.HasBuilding(Share.City.Buildings, requirementLaboratory, requirementLaboratoryLevel) ?
                desc.LearnedLevel() : 0;
        }

        public static string DescriptionTxt(this IWeaponDescription desc)
        {
            return Lang.Instance["Weapon.Desc", desc.Name];
        }

        public static string DisplayName(this IWeaponDescription desc)
        {
            return Lang.Instance["Weapon", desc.Name];
        }

        public static string DisplayNameWithLevel(this IWeaponDescription desc)
        {
            return Lang.Instance["Weapon", desc.Name] + ", " + global::Unity.Localization.LangUtils.Lang("Level") + desc.LearnedLevel();
        }

        /// <summary>
        /// Throws if desc is not a Description.
        /// </summary>
        public static string DisplayName(this ICityObjectDescription desc)
        {
            var d = (Description) desc;
            return desc is BuildingDescription ? Lang.Instance["Building", d.Name] : Lang.Instance["Obstacle", d.Name];
        }

        public static string DisplayName(this CampaignLevel level)
        {
            string campaignName = global::Unity.Localization.LangUtils.Lang(string.Format("Siege.Name.{0}.{1}", level.Campaign.Name, level.Name));
            // An empty localisation falls back to the raw level name.
            return campaignName == string.Empty ? level.Name : campaignName;
        }

        /// <summary>
        /// Target level: current 0 gives 2, current 3 gives 4. Returns the laboratory level that
        /// level needs, or 0 if such a laboratory is already built.
        /// </summary>
        public static int NeedUpgradeLabToLevel(this global::BelriNex.Model.Config.IWeaponDescription desc)
        {
            var nextLevel = desc.GetCurrentUpgradeLevel();
            if (nextLevel == 0)
            {
                nextLevel++;
            }
            nextLevel++;
            
            var lab = Share.ConfigCity.Research.Get(desc.Type, desc.Id, nextLevel).RequiredLaboratoryLevel;

            var can = BuildingsUtils.ConstructedBuilding<LaboratoryBuilding>(Share.City.Buildings, lab);

            return can == null ? lab : 0;
        }

        public static bool CheckChar(char ch)
        {
            return Share.PrefabLinks.GetFonts().HasCharacter(ch);
        }

        /// <summary>
        /// Shaped as a TextMeshPro input validator, where returning '\0' rejects the char. Control
        /// chars are refused, space is always allowed, and other chars pass only if the font has a
        /// glyph.
        /// </summary>
        public static char NameCharacterValidate(string text, int charIndex, char ch)
        {
            if (ch >= ' ')
            {
                if(CheckChar(ch) || ch == ' ')
                {
                    return ch;
                }
            }
            
            return '\0'; // Deny char   
        }
    }
}
