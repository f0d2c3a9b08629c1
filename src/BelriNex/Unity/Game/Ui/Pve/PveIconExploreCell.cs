/*
 * Exploration icon that shows exactly one of three states (closed, in progress or done) by
 * switching child containers. Clicks go to the callback given to Init.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveIconExploreCell : MonoBehaviour
  {
    public GameObject ProgresContainer;
    public GameObject ProgresExclamation;

    public Slider ProgresSlider;
    public TextMeshProUGUI Text;

    public GameObject DoneContainer;
    public GameObject[] DoneExclamation;

    public GameObject ClosedContainer;
    
    public GameObject TutorialArrow;

    private Action _onClick;

    public void Init(Action onClick)
    {
      _onClick = onClick;
    }

    /// <summary>
    /// Closed wins over everything else. Otherwise a percent below 1 shows progress, and 1 or more
    /// shows done: 0.4 puts the slider at 0.4, while 1.0 shows the done container and its
    /// exclamations. TutorialArrow must be assigned, because it is toggled before any branch.
    /// </summary>
    public void UpdateIcon(float percent, string text, bool exclamation, bool closed, bool showTutorialArrow)
    {
      if (TutorialArrow.activeSelf != showTutorialArrow)
        TutorialArrow.SetActive(showTutorialArrow);

      if (closed)
        SetContainer(false, false, true);
      else if (percent < 1f)
      {
        SetContainer(true, false, false);

        if (ProgresExclamation != null && ProgresExclamation.activeSelf != exclamation)
          ProgresExclamation.SetActive(exclamation);

        ProgresSlider.value = percent;
        if (Text.text != text)
          Text.text = text;
      }
      else
      {
        SetContainer(false, true, false);

        if (DoneExclamation != null)
        {
          foreach (GameObject ex in DoneExclamation)
          {
            if (ex.activeSelf != exclamation)
              ex.SetActive(exclamation);
          }
        }
      }
    }

    public void OnClickButton()
    {
      if (_onClick != null)
        _onClick();
    }

    /// <summary>
    /// ProgresContainer and DoneContainer must be assigned; ClosedContainer may be left unset.
    /// </summary>
    private void SetContainer(bool progres, bool done, bool closed)
    {
      if (ProgresContainer.activeSelf != progres)
        ProgresContainer.SetActive(progres);

      if (DoneContainer.activeSelf != done)
        DoneContainer.SetActive(done);

      if (ClosedContainer != null && ClosedContainer.activeSelf != closed)
        ClosedContainer.SetActive(closed);
    }
  }
}
