/*
 * Runs the home screen HUD. It wires the workers, shield and resource widgets to shop sections,
 * keeps the profile label, league badge, experience bar and shop badge current, and sends button
 * presses to other scenes. HUD visibility is worked out at most once per frame in LateUpdate,
 * after a caller raises a flag through NeedUpdateVisibility. While a tutorial quest runs, that
 * pass hides the normal HUD, shows only the button the quest needs along with its arrow, and opens
 * or closes the quest dialog. Quest events are attached on activation and detached on
 * deactivation.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Model.Messages;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Battle;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
  public class HomeSceneLayer : UiLayerBase
  {
    public UserLabelScript User;

    public GameObject Ratings;
    public GameObject Journal;
    public GameObject Settings;
    public GameObject Battle;
    public GameObject Shop;
    public GameObject BattleTutorialArrow;
    public GameObject ShopTutorialArrow;
    public GameObject AchievesTutorialArrow;
    public GameObject TutorialTap;
    public GameObject ResetCamera;
    public GameObject BaseEditorButton;

    public WorkersLayoutController WorkersController;
    public ShieldLayoutController ShieldController;
    public ResourceLayoutController GoldController, SteamController, GemsController;
    public GameObject UnseenLeagueChanged;
    public GameObject ShopButtonNotifier;
    public GameObject ArmyOverviewButton;

    public HomeAchievementsBlock AchievementsBlock;

    /// <summary>
    /// Starts at -1 so the first UpdateExperienceBar call fills the bar even when the user's
    /// experience is zero.
    /// </summary>
    private long _currentExperience = -1;
    public TextMeshProUGUI TapLabel;
    public Image ExperienceBar;

    public Image[] DisabledForMouseClick;

    protected override bool HaveCloseAnimation
    {
      get { return false; }
    }

    /// <summary>
    /// Each workers, shield or resource widget opens its matching shop section. OnReconnect then
    /// does the first refresh of user info and badges.
    /// </summary>
    public void Init()
    {
      WorkersController.Click += Share.PrimaryScenes.ShopScene.ShowResourcesCategory;
      ShieldController.Click += Share.PrimaryScenes.ShopScene.ShowShieldCategory;
      GoldController.Click += Share.PrimaryScenes.ShopScene.ShowTreasureGold;
      SteamController.Click += Share.PrimaryScenes.ShopScene.ShowTreasureSteam;
      GemsController.Click += Share.PrimaryScenes.ShopScene.ShowTreasureCategory;

      OnReconnect();
    }

    /// <summary>
    /// Callers set this flag instead of recomputing at once, so several requests in one frame cost
    /// a single pass in LateUpdate.
    /// </summary>
    private bool _needUpdateVisibility;

    public void NeedUpdateVisibility()
    {
      _needUpdateVisibility = true;
    }

    private void LateUpdate()
    {
      if (_needUpdateVisibility)
      {
        // The flag is cleared before the work, so a request raised during this pass schedules
        // another pass on the next frame.
        _needUpdateVisibility = false;
        int tutorialQuest = QuestsUtils.TutorialQuest();

        // In the editor the tutorial counts as finished, so the full HUD always shows.
        if (Share.IsEditor)
          tutorialQuest = 0;

        // The dialog's last position does not count as being in a dialog, so the HUD can come back
        // while that final line is still on screen.
        bool inLastDialogPosition = QuestsUtils.InDialog() && Share.PrimaryScenes.QuestDialog.IsLastPosition();
        bool inDialog = QuestsUtils.InDialog() && !inLastDialogPosition;

        // The normal HUD shows only when no dialog blocks it and no tutorial quest is running.
        bool normalUi = !inDialog && tutorialQuest == 0;

        User.gameObject.SetActive(normalUi);
        Ratings.gameObject.SetActive(normalUi);
        BaseEditorButton.SetActive(normalUi && Share.IsDebug);
        ShieldController.gameObject.SetActive(normalUi);
        ArmyOverviewButton.gameObject.SetActive(normalUi);

        // Settings stays reachable in debug builds even during the tutorial.
        Settings.gameObject.SetActive(normalUi || Share.IsDebug);

        HomeScene scene = (HomeScene) Scene;
        // Opening a dialog drops any building selection.
        if (inDialog && scene.SelectedCount() > 0)
          scene.SelectNone();

        Share.PrimaryScenes.Chat.Active = normalUi;


        Journal.SetActive(normalUi);
        WorkersController.gameObject.SetActive(normalUi);

        UpdateShopButtonNotifier(normalUi);

        if (tutorialQuest == 0)
        {
          Battle.SetActive(true);
          Shop.SetActive(true);
          AchievementsBlock.gameObject.SetActive(true);

          TapLabel.gameObject.SetActive(false);
          TutorialTap.SetActive(false);

          BattleTutorialArrow.SetActive(false);
          ShopTutorialArrow.SetActive(false);
          AchievesTutorialArrow.SetActive(false);
        }
        else
        {
          // From here the tutorial quest id is non-zero and has to exist in the config quest
          // table.
          Quest quest = Share.ConfigCity.Quest[tutorialQuest];

          // Battle shows only for a PvE tutorial quest, and only when no dialog is open at all,
          // including its last position. The arrow copies that state, so it must be set after the
          // button.
          Battle.SetActive(!inDialog && !QuestsUtils.InDialog() && QuestsUtils.IsPve(quest));
          BattleTutorialArrow.SetActive(Battle.activeSelf);

          bool selectedNewBuilding = scene.SelectedNewBuilding();

          BuildCondition cond = quest.CompleteCondition as BuildCondition;

          // The shop is offered only when the quest asks for a level 1 building, no workers exist
          // yet and no new building is selected. For example, a level 1 build quest with zero
          // workers and nothing selected shows both the shop button and its arrow.
          bool showShopButton = !selectedNewBuilding && cond != null && cond.Level == 1 && Share.City.Workers.Count == 0;

          Shop.SetActive(!inDialog && showShopButton);
          ShopTutorialArrow.SetActive(Shop.activeSelf);

          AchievementsBlock.gameObject.SetActive(!inDialog && QuestsUtils.IsTutorialAchieves());
          AchievesTutorialArrow.SetActive(AchievementsBlock.gameObject.activeSelf);

          // Once a worker exists, the tutorial dialog is closed.
          if (Share.City.Workers.Count > 0)
          {
            Share.PrimaryScenes.QuestDialog.Active = false;
          }

          // With no battle button, and the player either outside a dialog or in its extra part, a
          // non-PvE step with no workers and no new building selected reopens the quest's last
          // taken line.
          if (!Battle.activeSelf)
          {
            if (!QuestsUtils.InDialog() || QuestsUtils.InExtra())
            {
              if (!selectedNewBuilding && !QuestsUtils.IsPve(quest) && Share.City.Workers.Count == 0)
              {
                Share.PrimaryScenes.QuestDialog.ShowLast(QuestEventType.Taken, tutorialQuest);
              }
            }
          }

          // Selecting the exact building the quest asks for (the build condition's first
          // description id) opens the quest's extra dialog. If the quest has no extra dialog, the
          // dialog is closed instead.
          if (!inLastDialogPosition && selectedNewBuilding && cond != null && cond.Descriptions[0] == scene.SelectedBuildingId())
          {
            if (quest.ExtraDialog.Items != null)
            {
              Share.PrimaryScenes.QuestDialog.ShowLast(QuestEventType.Taken, tutorialQuest, null, true);
            }
            else
            {
              Share.PrimaryScenes.QuestDialog.Active = false;
            } 
          }

          Building highlighted = QuestsUtils.TutorialHighlightedBuilding();

          // The camera moves only when the highlighted building is not already selected, no dialog
          // blocks, and scene.TutorialArrow returns true for it.
          if (highlighted != null && 
            scene.SelectedBuildingId() != highlighted.DescriptionId &&
            !inDialog &&
            scene.TutorialArrow(highlighted))
          {
            Share.Graphics.Camera3D.MoveToEx(highlighted.Position, 0.55f, 1.0f);
          }

          TutorialTap.SetActive(false);
          TapLabel.gameObject.SetActive(false);
        }
      }
      // This runs every frame, outside the flag check, so the reset button follows camera rotation
      // all the time.
      ResetCamera.SetActive(CameraUtilsEx.Rotated);
    }

    /// <summary>
    /// The robots-attack tutorial step plays a fake replay, but only while this scene is active.
    /// Other steps open the quest's dialog, using the extra part for PvE quests and the full dialog
    /// otherwise, with TutorialDialogLast as the end callback.
    /// </summary>
    private void ShowTutorialDialog()
    {
      if (QuestsUtils.IsTutorialRobotsAttackUs())
      {
        if (Scene.Active)
          Share.PrimaryScenes.BattleScene.FakeReplay();
      }
      else
      {
        int q = QuestsUtils.TutorialQuest();
        if (QuestsUtils.IsPve(Share.ConfigCity.Quest[q]))
        {
          Share.PrimaryScenes.QuestDialog.ShowExtra(QuestEventType.Taken, q, TutorialDialogLast);
        }
        else
        {
          Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, q, true, TutorialDialogLast);
        }
        NeedUpdateVisibility();
      }
    }

    /// <summary>
    /// Called when the tutorial dialog reaches its end. It refreshes the HUD; for PvE or set-name
    /// steps it also re-enables dialog clicks and sets the last click's action to either another
    /// refresh or the rename dialog.
    /// </summary>
    private void TutorialDialogLast()
    {
      NeedUpdateVisibility();
      if (QuestsUtils.IsPve(Share.ConfigCity.Quest[QuestsUtils.TutorialQuest()]))
      {
        Share.PrimaryScenes.QuestDialog.SetClickEnabled(true);
        Share.PrimaryScenes.QuestDialog.SetLastAction(NeedUpdateVisibility);
      }

      if (QuestsUtils.IsTutorialSetName())
      {
        Share.PrimaryScenes.QuestDialog.SetClickEnabled(true);
        Share.PrimaryScenes.QuestDialog.SetLastAction(() => RenameUserLayer.ShowDialog(false));
      }
    }

    /// <summary>
    /// A completed quest can change unseen achievements and tutorial state, so both are refreshed.
    /// </summary>
    private void QuestComplete(int q)
    {
      AchievementsBlock.UpdateUnseen();
      NeedUpdateVisibility();
    }
    
    /// <summary>
    /// Attached only during the tutorial. A newly taken tutorial quest clears the selection, opens
    /// its dialog and moves the camera to the highlighted building if there is one. Any other quest
    /// only triggers a visibility refresh.
    /// </summary>
    private void QuestTaken(int q)
    {
      Share.PrimaryScenes.HomeScene.DisableTutorialArrow();

      if (Quest.IsTutorial(q))
      {
        Debug.LogFormat("quest {0} {1}", q, QuestsUtils.TutorialQuest());
        Share.PrimaryScenes.HomeScene.SelectNone();
        ShowTutorialDialog();

        if (QuestsUtils.TutorialHighlightedBuilding() != null)
          Share.Graphics.Camera3D.MoveToEx(QuestsUtils.TutorialHighlightedBuilding().Position, 0.55f, 1.0f);
      }
      else
      {
        NeedUpdateVisibility();
      }
    }

    public bool InTutorial
    {
      get
      {
        return QuestsUtils.InTutorial();
      }
    }

    protected override void OnEnterSceneStack()
    {
      base.OnEnterSceneStack();
      if (InTutorial)
      {
        ShowTutorialDialog();
      }
    }
        
    /// <summary>
    /// Handlers are attached on each activation and removed on deactivation. Removing QuestTaken
    /// when it was never attached does nothing, because removing an absent handler from a C# event
    /// is a no-op.
    /// </summary>
    protected override void ActiveChanged(bool value)
    {
      base.ActiveChanged(value);
      if (value)
      {
        NeedUpdateVisibility();
        AchievementsBlock.UpdateUnseen();

        ShieldController.Set();

        Share.PrimaryScenes.HomeScene.DisableTutorialArrow();
        Share.Quests.QuestComplete += QuestComplete;

        if (InTutorial)
        {
          // With no workers yet, any building selection is cleared.
          if (Share.City.Workers.Count == 0)
            Share.PrimaryScenes.HomeScene.SelectNone();

          Share.Quests.QuestTaken += QuestTaken;

          // The dialog is reopened only when it shows a different quest, so coming back to home
          // does not restart a dialog already showing the current step.
          if (Share.PrimaryScenes.QuestDialog.Quest != QuestsUtils.TutorialQuest())
          {
            ShowTutorialDialog();
          }
        }
      }
      else
      {
        Share.Quests.QuestTaken -= QuestTaken;
        Share.Quests.QuestComplete -= QuestComplete;
        // Leaving home in the middle of the tutorial hides the quest dialog.
        if (InTutorial)
        {
          Share.PrimaryScenes.QuestDialog.Active = false;
        }
      }
    }

    public void OnClickTutorialTap()
    {
      Share.Client.Pve.TapClose(QuestsUtils.TutorialQuest(), true);
    }

    /// <summary>
    /// During the tutorial, the direct cast requires the current quest's completion condition to be
    /// a BuildCondition, otherwise it throws. The shop then opens on that quest's first building.
    /// In the first tutorial quest the camera is reset and snapped to the HQ first.
    /// </summary>
    public void OnShop()
    {
      if (InTutorial)
      {
        int quest = QuestsUtils.TutorialQuest();
        BuildCondition cond = (BuildCondition) Share.ConfigCity.Quest[quest].CompleteCondition;

        if (QuestsUtils.TutorialFirstQuest())
        {
          Share.Graphics.Camera3D.StopTutorialMove();

          Share.Graphics.ResetCamera();

          Share.Graphics.Camera3D.MoveFast(Share.User.City.Buildings.Hq().Position);
        }

        Share.PrimaryScenes.ShopScene.ShowTutorial(cond.Descriptions[0]);
      }
      else
      {
        Share.PrimaryScenes.ShopScene.ShowCategories();
      }
    }

    public void OnSettings()
    {
      Share.PrimaryScenes.ShowSettingsScene();
    }

    public void OnAchievements()
    {
      Share.PrimaryScenes.ShowAchievementsScene();
    }

    public void OnBaseEditor()
    {
      Share.PrimaryScenes.ShowBaseEditorScene();
    }

    public void OnResetCamera()
    {
      CameraUtilsEx.ToDefault();
    }

    /// <summary>
    /// In the tutorial, a statistics event keyed by the battle level is sent, then PvE opens with
    /// true when the map path is not at home. In the editor, the city JSON is serialized and parsed
    /// back into a Dictionary&lt;string, object&gt; to start a test battle.
    /// </summary>
    public void OnBattle()
    {
      if (InTutorial)
      {
        Share.Statistic.SendEvent("invite_battle_" + QuestsUtils.TutorialBattleLevel());
        Share.PrimaryScenes.ShowPveScene(!Share.User.Pve.Map.Path.AtHome);
      }
      else if (Share.IsEditor)
      {
        Share.PrimaryScenes.ShowBattleScene().PrepareForPve(null);
        Share.Client.Editor.Test((Dictionary<string, object>) Json.Deserialize(Json.Serialize(Share.User.City.ToJson(), false)), Share.IsPveEditor);
      }
      else
      {
        Share.PrimaryScenes.ShowPveScene(false);
      }
    }

    public void OnJournal()
    {
      Share.PrimaryScenes.ShowJournalScene();
    }

    public void OnRatings()
    {
      Share.PrimaryScenes.ShowRatings();
    }

    public void OnArmyOverview()
    {
      ShareUtils.Push(Share.PrimaryScenes.ArmyScene.Overview());
    }

    /// <summary>
    /// Init also calls this. It attaches the user-info and achievement handlers, then at once
    /// refreshes the label, league badge, experience bar, achievements and shop badge.
    /// </summary>
    public void OnReconnect()
    {
      Share.User.InfoUpdated += OnInfoUpdated;
      Share.User.Achievements.Complete += AchievementsBlock.OnAchievementComplete;
      OnInfoUpdated();
      AchievementsBlock.UpdateUnseen();
      UpdateShopButtonNotifier();
    }

    private UnseenNotifierIndicator _buildingsAvailableIndicator;
    /// <summary>
    /// Counts building descriptions across all shop categories, skipping builders, whose allowed
    /// count at the current HQ level is above what the city owns. An id listed in two categories is
    /// counted twice. For example, max 3 with 1 owned adds one, and max 1 with 1 owned adds
    /// nothing. With usual set to false the count is zero.
    /// </summary>
    public void UpdateShopButtonNotifier(bool usual = true)
    {
      int buildingsAvailable = 0;
      if (usual)
      {
        Config config = Share.ConfigCity;
        Buildings userBuildings = Share.City.Buildings;

        foreach (int[] ids in config.Shop.Categories.Values)
        {
          foreach (int id in ids)
          {
            BuildingDescription desc = config.Building[id];

            if (desc.SpecialType == SpecialBuilding.Builder)
              continue;

            int max = desc.AvailableCount(userBuildings.HqLevel());
            int current = userBuildings.CountType(desc);
            if (current < max)
              buildingsAvailable++;
          }
        }
      }

      // The indicator is looked up once, including inactive children, and then cached.
      if (_buildingsAvailableIndicator == null)
      {
        _buildingsAvailableIndicator = ShopButtonNotifier.GetComponentInChildren<UnseenNotifierIndicator>(true);
      }
      _buildingsAvailableIndicator.SetCount(buildingsAvailable);
    }

    private UnseenNotifierIndicator _unseenLeagueChangedIndicator;
    private void UpdateLeagueChanged()
    {
      if (_unseenLeagueChangedIndicator == null)
      {
        _unseenLeagueChangedIndicator = UnseenLeagueChanged.GetComponentInChildren<UnseenNotifierIndicator>(true);
      }
      _unseenLeagueChangedIndicator.SetCount(Share.User.UnseenLeagueChange ? 1 : 0);
    }

    /// <summary>
    /// Thresholds are read at min(level, length) minus one and min(level + 1, length) minus one, so
    /// the level must be at least 1. With Bounds [0, 100, 300], level 2 and 200 experience, the
    /// fill is (200-100)/(300-100) = 0.5. At the top level both reads give the same value, so the
    /// bar shows full.
    /// </summary>
    private void UpdateExperienceBar()
    {
      if (Share.User == null || _currentExperience == Share.User.Experience) return;
      _currentExperience = Share.User.Experience;
      long prevLevelExp = Levels.Bounds[Math.Min(Share.User.Level, Levels.Bounds.Length) - 1];
      long nextLevelExp = Levels.Bounds[Math.Min(Share.User.Level + 1, Levels.Bounds.Length) - 1];
      
      ExperienceBar.fillAmount = nextLevelExp == prevLevelExp ? 1 : 1f * (_currentExperience - prevLevelExp) / (nextLevelExp - prevLevelExp);
    }

    /// <summary>
    /// Runs on every InfoUpdated event. It refreshes the label, the league badge and the experience
    /// bar.
    /// </summary>
    private void OnInfoUpdated()
    {
      User.SetUser(Share.Client.Auth.User);
      User.SetInteractableForUser(true);
      UpdateLeagueChanged();
      UpdateExperienceBar();
    }
    
  }
}
