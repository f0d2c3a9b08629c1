/*
 * Map icon that forwards clicks to a callback set by Init and toggles an optional tutorial arrow
 * and a set of exclamation objects.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveIcon : MonoBehaviour
  {
    public GameObject TutorialArrow;
    public GameObject[] Exclamation;

    private Action _onClick;

    /// <summary>
    /// Reads false when no arrow is assigned, and the setter then does nothing. SetActive is called
    /// only when the state changes.
    /// </summary>
    public bool ShowTutorialArrow
    {
      get { return TutorialArrow != null && TutorialArrow.activeSelf; }
      set
      {
        if (TutorialArrow != null && TutorialArrow.activeSelf != value)
          TutorialArrow.SetActive(value);
      }
    }

    public void Init(Action onClick)
    {
      _onClick = onClick;
    }

    public void UpdateExclamation(bool exclamation)
    {
      if (Exclamation != null)
      {
        foreach (GameObject ex in Exclamation)
        {
          if (ex.activeSelf != exclamation)
            ex.SetActive(exclamation);
        }
      }
    }

    public void OnClickButton()
    {
      if (_onClick != null)
        _onClick();
    }
  }
}
