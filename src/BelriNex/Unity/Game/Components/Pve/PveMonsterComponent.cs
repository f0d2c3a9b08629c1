/*
 * A cell model for a monster or event. It holds either a cell content or an event content, never
 * both, because setting one to non-null clears the other. Init sets the prefab and then both
 * contents in turn, so when both are given the event content wins. The start and end of a fight
 * are forwarded to a PveFightMobAnimator on the model.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using global::Common.Geometry;
    using Model.Config;
    using Model.Pve;
    using global::Unity.Utils;
    using UnityEngine;
    using Exception = System.Exception;

    public class PveMonsterComponent : PveModelComponent
    {
        private ICellContent _cellContent;
        private IPveEventContent _eventContent;
        
        public PveMonsterComponent(Vector position, PoolManager pool) :base(position, pool)
        {
        }

        public ICellContent CellContent
        {
            get { return _cellContent; }
            set
            {
                _cellContent = value;
                if (value != null)
                {
                    EventContent = null;
                }
            }
        }

        public IPveEventContent EventContent
        {
            get { return _eventContent; }
            set
            {
                _eventContent = value;
                if (value != null)
                {
                    CellContent = null;
                }
            }
        }

        public void Init(GameObject prefab, ICellContent cellContent, IPveEventContent eventContent)
        {
            Prefab = prefab;
            CellContent = cellContent;
            // Assigned last, so a non-null event content clears the cell content set just above.
            EventContent = eventContent;
        }

        public void AnimateFightStart(GameObject ship, float duration = 0, float pause = 0)
        {
            // If the model was hidden, it is shown at once, since no duration is passed.
            AnimateScale(false);
            var animator = Model.GetComponent<PveFightMobAnimator>();
            if (animator != null)
            {
                animator.AnimateFightStart(ship, duration, pause);
            }
            else
            {
                Debug.LogError("Start fight, but undefined PveFightMobAnimator at " + Model.FullName(), Model);
            }
        }

        public void AnimateFightDone(float duration)
        {
            // Does nothing when there is no model or no animator.
            if (Model != null)
            {
                var animator = Model.GetComponent<PveFightMobAnimator>();
                if (animator != null)
                {
                    animator.AnimateFightDone(duration);
                }
            }
        }

        public override string ToString()
        {
            // Prefers the event content, then the cell content, and otherwise returns the text
            // null.
            return EventContent != null
                       ? EventContent.GetType().Name + " " + EventContent
                       : CellContent != null ? CellContent.GetType().Name + " " + CellContent : "null";
        }
    }
}
