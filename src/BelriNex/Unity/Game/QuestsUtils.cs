/*
 * Answers tutorial and PvE quest questions for the UI from the player's taken quests and the city
 * config. Most tutorial checks go through TutorialQuest, which returns the first taken tutorial
 * quest that exists in the config, or 0 when there is none. Extension methods on Quest decide
 * whether a quest counts as PvE and read cell markers out of its ExtraData text. The map helpers
 * collect points from taken PvE quests, and PreviousPveList walks a quest's chain of predecessors
 * that share its name stem.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Model;

namespace BelriNex.Unity.Game
{
    public static class QuestsUtils
    {
        #region Квесты по номерам

        public const int GroupQuest = 200110;
        public const int SocPermissionsQuest = 200120;

        public const int SailHomeQuest = 100168;

        public const int FirstCampaign = 1;
        #endregion
        
        public static int TutorialQuest()
        {
            // Taken quests are scanned in order, so the earliest tutorial quest with a config
            // entry wins.
            for (int i = 0; i < Share.Quests.Taken.Count; i++)
            {
                int qq = Share.Quests.Taken[i];
                if (Quest.IsTutorial(qq))
                {
                    if (Share.ConfigCity.Quest[qq] != null)
                        return qq;
                }
            }

            return 0;
        }

        public static bool InTutorial()
        {
            // Inside the editor the tutorial never counts as active.
            return !Share.IsEditor && TutorialQuest() != 0;
        }

        public static bool TutorialFirstQuest()
        {
            int qq = TutorialQuest();
            return !Share.IsEditor && qq == 100020;
        }

        public static bool TutorialAfterRobotsAttackedUs()
        {
            int qq = TutorialQuest();
            return !Share.IsEditor && qq == 100055;
        }

        public static bool TutoriaNeedSelection()
        {
            int qq = TutorialQuest();
            // Callers are expected to check that a tutorial is running, because qq is used for the
            // config lookup even when it is 0.
            Quest quest = Share.ConfigCity.Quest[qq];
            if (quest.CompleteCondition is MakeArmyCondition)
                return true;
            // A build condition only counts when its target level is 2 or higher.
            return quest.CompleteCondition is BuildCondition && ((BuildCondition)quest.CompleteCondition).Level > 1;
        }

        public static bool TutorialNeedProduce()
        {
            int qq = TutorialQuest();
            Quest quest = Share.ConfigCity.Quest[qq];
            return quest.CompleteCondition is MakeArmyCondition;
        }

        public static bool TutorialNeedUpgradeHighlight(Building bld)
        {
            int qq = TutorialQuest();
            Quest quest = Share.ConfigCity.Quest[qq];
            return quest.CompleteCondition is BuildCondition &&
                   ((BuildCondition)quest.CompleteCondition).Descriptions[0] == bld.DescriptionId;
        }

        public static Building TutorialHighlightedBuilding()
        {
            Quest quest = Share.ConfigCity.Quest[TutorialQuest()];

            // An army-making condition highlights the barracks.
            if (quest.CompleteCondition is MakeArmyCondition)
                return BuildingsUtils.FindBarracks(Share.City.Buildings);

            BuildCondition buildCond = quest.CompleteCondition as BuildCondition;
            if (buildCond != null)
            {
                Building bld = Share.City.Buildings.FindByDescripitionId(buildCond.Descriptions[0]);
                // The building is highlighted only when it is exactly one level below the target:
                // target 3 matches a building at level 2.
                if (bld != null && bld.Level == buildCond.Level - 1)
                    return bld;
            }

            return null;
        }

        public static void CompleteTutorialQuests()
        {
            // Each pass completes the current tutorial quest and then checks again, so the loop
            // ends only when InTutorial becomes false.
            while (InTutorial())
            {
                int qq = TutorialQuest();
                Share.Client.Pve.CompleteQuest(qq);
            }
        }

        public static bool InDialog()
        {
            return Share.PrimaryScenes.QuestDialog.Active;
        }

        public static bool InExtra()
        {
            return Share.PrimaryScenes.QuestDialog.Extra;
        }

        public static bool NeedTap()
        {
            int qq = TutorialQuest();
			// When qq is 0 the check stops here, before the config lookup.
			return qq != 0 && (Share.ConfigCity.Quest[qq].CompleteCondition is TapCloseCondition);	
        }

        public static bool IsTutorialSetName()
        {
            int qq = TutorialQuest();
			return qq != 0 && (Share.ConfigCity.Quest[qq].CompleteCondition is SetNameCondition);
        }

        public static bool IsTutorialWeAttackBadRobots()
        {
            if (!QuestsUtils.InTutorial()) return false;
            Quest quest = Share.ConfigCity.Quest[TutorialQuest()];
            // True for one specific quest id, or for any quest that is completed by finishing a
            // campaign level.
            return (quest != null && quest.Id == 100040 ||
                    quest != null && quest.CompleteCondition is CompleteCampaignLevelCondition);
        }

        public static int TutorialBattleLevel()
        {
            if (!QuestsUtils.InTutorial()) return 0;
            Quest quest = Share.ConfigCity.Quest[TutorialQuest()];
            CompleteCampaignLevelCondition campCon = quest.CompleteCondition as CompleteCampaignLevelCondition;
            return campCon != null ? campCon.Level : 0;
        }

        public static bool IsPve(this Quest q)
        {
            // Quests with delayed rewards are never PvE, and tutorial quests count only when their
            // ExtraData carries the "(pve)" marker.
            return q.RewardType != RewardType.Delayed && 
                  (!Quest.IsTutorial(q.Id) || q.IsTutorialPve());
        }

        public static bool IsTutorialPve(this Quest q)
        {
            return q.ExtraData.Contains("(pve)");
        }

        public static Vector? PathTo(this Quest q)
        {
            // The marker "(pathto " is 8 characters long, so i + 8 is where the cell text starts
            // and j is the closing bracket: for "(pathto X)" i is 0, j is 9 and Substring(8, 1)
            // yields "X".
            int i = q.ExtraData.IndexOf("(pathto ");
            if (i < 0)
                return null;
            int j = q.ExtraData.IndexOf(")", i);
            return Share.ConfigCity.Pve.Map.ParseCell(q.ExtraData.Substring(i + 8, j - (i + 8)));
        }

        public static Vector? Center(this Quest q)
        {
            // Same parsing as PathTo, and "(center " is also 8 characters long.
            int i = q.ExtraData.IndexOf("(center ");
            if (i < 0)
                return null;
            int j = q.ExtraData.IndexOf(")", i);
            return Share.ConfigCity.Pve.Map.ParseCell(q.ExtraData.Substring(i + 8, j - (i + 8)));
        }

        /// <summary>
        /// True when the config has that special building and its id is descriptionId.
        /// </summary>
        private static bool IsSpecial(int descriptionId, SpecialBuilding special)
        {
            var description = Share.ConfigCity.Building[special];
            return description != null && description.Id == descriptionId;
        }

        public static bool IsTutorialBuildTower()
        {
            if (!QuestsUtils.InTutorial()) return false;
            Quest quest = Share.ConfigCity.Quest[TutorialQuest()];
            BuildCondition bc = quest.CompleteCondition as BuildCondition;
            return bc != null && IsSpecial(bc.Descriptions[0], SpecialBuilding.TurretCannon);
        }

        public static bool IsTutorialRobotsAttackUs()
        {
            if (!QuestsUtils.InTutorial()) return false;
            Quest quest = Share.ConfigCity.Quest[TutorialQuest()];
            // ExtraData must equal the whole text exactly, not just contain it.
            return quest != null && quest.ExtraData == "Robots attack!";
        }

        public static bool IsTutorialAchieves()
        {
            if (!QuestsUtils.InTutorial()) return false;
            Quest quest = Share.ConfigCity.Quest[TutorialQuest()];
            return quest != null && quest.ExtraData == "achieves";
        }

        public static bool IsTutorialDup()
        {
            if (!QuestsUtils.InTutorial()) return false;

            return IsTutorialDup(TutorialQuest());
        }

        public static bool IsTutorialDup(int qq)
        {
            Quest quest = Share.ConfigCity.Quest[qq];
            // Takes an explicit quest id, so it can be used on quests other than the current
            // tutorial one.
            return quest != null && quest.ExtraData == "tap";
        }

        public static string TapText()
        {
            var qq = TutorialQuest();
			string txt = Share.ConfigCity.Quest[qq].ExtraData;
            // Missing or empty ExtraData is shown as a fixed placeholder.
            return string.IsNullOrEmpty(txt) ? "no comment" : txt;
        }

        public static bool CenterCameraRespectingNpc()
        {
            if (!QuestsUtils.InTutorial()) return false;
            int qq = TutorialQuest();
            Quest quest = Share.ConfigCity.Quest[qq];
            BuildCondition bc = quest.CompleteCondition as BuildCondition;
            if (bc != null)
            {
                // Only build targets that are the turret cannon or the HQ move the camera this
                // way.
                if (IsSpecial(bc.Descriptions[0], SpecialBuilding.TurretCannon) || IsSpecial(bc.Descriptions[0], SpecialBuilding.Hq))
                    return true;
            }
            return false;
        }

        public static void StartRobotsAttack()
        {
        }

        // Все взятые квесты, относящиеся к PvE
        public static IEnumerable<Quest> TakenPve()
        {
            // Taken ids are mapped to config quests, and ids missing from the config or not PvE
            // are skipped.
            for (int i = 0; i < Share.Quests.Taken.Count; i++)
            {
                Quest qq = Share.ConfigCity.Quest[Share.Quests.Taken[i]];
                if (qq != null && qq.IsPve())
                    yield return qq;
            }
        }

        // Список всех занятых точек карты
        public static void AllMapPlaces(List<Vector> result)
        {
            // The caller's list is emptied first, so it can be reused as a buffer, and duplicate
            // points across quests are kept.
            result.Clear();

            foreach (Quest qq in TakenPve())
            {
                // Квест имеет точки
                if (qq.Points == null) continue;
                    
                for (int i = 0; i < qq.Points.Length; i++)
                    result.Add(qq.Points[i]);
            }
        }

        public static Quest QuestForPoint(Vector p)
        {
            // Returns the first taken PvE quest whose points include p, or null if none does.
            foreach (Quest qq in TakenPve())
            {
                if (qq.Points != null && qq.Points.Contains(p))
                    return qq;
            }

            return null;
        }

        public static string CutName(string name)
        {
            // Counts the trailing digits and strips them: "Island12" has 2 digits and becomes
            // "Island".
            int digs = 0;
            while (char.IsDigit(name[name.Length - 1 - digs])) digs++;
            return name.Substring(0, name.Length - digs);
        }

        public static List<int> PreviousPveList(int quest)
        {
            List<int> result = new List<int>();

            Quest start = Share.ConfigCity.Quest[quest];
            string questName = CutName(start.Name);

            Quest q = start;
            // Steps back through each quest's predecessor, taking the first id of its
            // CompleteQuestCondition, until a quest no longer starts with the same stem followed
            // by a digit: from "Island5", "Island4" continues the walk but "Islands" stops it.
            while (q.StartCondition is CompleteQuestCondition)
            {
                int id = ((CompleteQuestCondition)q.StartCondition).Ids[0];
                q = Share.ConfigCity.Quest[id];
                // Проверяем, что название начинается с того же имени и продолжается цифрой
                if (!q.Name.StartsWith(questName) || q.Name.Length <= questName.Length ||
                    !char.IsDigit(q.Name[questName.Length]))
                    break;
                // Predecessors that are not PvE are left out, but the walk still goes past them.
                if (q.IsPve())
                    result.Add(id);
            }
            // Entries were gathered from newest to oldest, so reversing puts the earliest first,
            // and the start quest itself is never included.
            result.Reverse();

            return result;
        }

        public static void CheckForSocnetSettingsQuestCompleted(Action<bool> response)
        {
            Common.SocnetUtils.CheckForSocnetSettingsQuestCompleted(response);
        }
    }
}
