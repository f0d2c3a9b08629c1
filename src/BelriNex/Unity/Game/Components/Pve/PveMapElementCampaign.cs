/*
 * Adds a stopped state to a campaign map element: setting Stopped to true hides each non-null
 * working-state object, and setting it to false shows them again.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMapElementCampaign : PveMapElement
    {
        public GameObject[] WorkingStateObjects;

        private bool _stopped;

        public bool Stopped
        {
            get
            {
                return _stopped;
            }
            set
            {
                // Only a real change refreshes the objects, so assigning the current value again
                // does not touch them.
                if (value != _stopped)
                {
                    _stopped = value;
                    UpdateState();
                }
            }
        }

        private void UpdateState()
        {
            if (WorkingStateObjects != null)
            {
                foreach (var o in WorkingStateObjects)
                {
                    if (o != null)
                    {
                        o.SetActive(!Stopped);
                    }
                }
            }
        }
    }
}
