/*
 * Work icon that shows either its enabled or its disabled container, toggles any exclamation
 * objects, and forwards clicks to the callback set by Init.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveIconWork : MonoBehaviour
  {
    public GameObject EnabledContainer;
    public GameObject DisabledContainer;
    public GameObject[] Exclamation;

    private Action _onClick;

    public void Init(Action onClick)
    {
      _onClick = onClick;
    }

    /// <summary>
    /// Either container may be left unset. Both are set on every call, while exclamations are
    /// touched only when their state differs.
    /// </summary>
    public void UpdateIcon(bool enable, bool exclamation)
    {
      if (EnabledContainer != null)
        EnabledContainer.SetActive(enable);

      if (DisabledContainer != null)
        DisabledContainer.SetActive(!enable);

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
