using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Pve;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Client-side view of the ship's progress. It compares what the player has already seen
    /// (Map.Path.Seen) with the route and event list kept in Map.Path.
    /// </summary>
    public class PveAnimator
    {
        #region Переменные
        public TimeSpan EditPathTimelength;
       
        private PveEvent? _currentEvent;
        /// <summary>
        /// Starts at -1, so the first CurrentEvent call rebuilds the cached event unless the
        /// computed hash happens to equal -1.
        /// </summary>
        private int _lastEventsHashCode = -1;
        private int _lastSeenEventIndex = -1;

        /// <summary> Начальный фиксированный наклон корабля, чтобы его можно было сохранить </summary>
        private Rotation _lastShipRotation;
        public readonly Rotation RotationAtBase = Rotation.R180;
        #endregion

        public PveAnimator()
        {
            _lastShipRotation = RotationAtBase;
        }

        #region Свойства
        public PveMap Map { get { return Share.User.Pve.Map; } }
        public PveService Service { get { return Share.Client.Pve; } }
        public bool InAnimation
        {
            get
            {
                // Both positions are packed into one int, and the return leg adds 10000 so its
                // indices rank above outbound ones. Seen outbound index 5 gives 5, and a returning
                // path with PointIndex 3 gives 10003, so the animation keeps running.
                int seen = CalcIndexHash(Map.Path.Seen.Return, Map.Path.Seen.GetPointIndex());
                int expected = CalcIndexHash(Map.Path.Return.Count > 0, Map.Path.PointIndex);

                // The animation counts as finished at PointIndex - 1, the same limit
                // GetNextAnimationStep stops at, and only once every event has been seen.
                return seen + 1 < expected || HasNewEvents();
            }
        }

        public bool PauseAnimation
        {
            get
            {
                var ps = Share.PrimaryScenes.PveScene;
                return ps.ActiveSelectLayer || QuestsUtils.InDialog() || 
                    ps.FightResultLayer.Active || ps.CampaignLayer.Active;
            }
        }
        
        public bool EditMode
        {
            get
            {
                var path = Map.Path;
                // The route can be edited only when the status is None or Explore, the animation
                // has caught up and no events are pending.
                return (path.Status == PveStatus.Idle || path.Status == PveStatus.Explore) &&
                       !InAnimation && path.Events.Count == 0;
            }
        }

        /// <summary> То, что было в трюме до события, если оно есть. </summary>
        public Resources Hold { get { PveEvent? e = CurrentEvent(); return e == null ? Map.Ship.Hold : e.Value.HoldBeforeEvent; } }

        /// <summary> То, что было собрано до события, если оно есть. </summary>
        public IList<Weapon> Units { get { PveEvent? e = CurrentEvent(); return e == null ? Map.Ship.Units : e.Value.UnitsBeforeEvent; } }

        /// <summary> То, что было собрано до события, если оно есть. </summary>
        public IList<Weapon> ClanUnits { get { PveEvent? e = CurrentEvent(); return e == null ? Map.Ship.ClanUnits : e.Value.ClanUnitsBeforeEvent; } }
        #endregion

        /// <summary> Текущая позиция корабля </summary>
        public Vector GetPosition()
        {
            return GetPosition(Map.Path.Seen);
        }

        public void SetShipRotateInEditMode(Rotation rot)
        {
            _lastShipRotation = rot;
        }

        public Vector GetPosition(SeenPath seen)
        {
            var path = Map.Path;
            // This changes the passed seen state. It switches to the return leg at index 0 when
            // the outbound list is empty.
            if (!seen.Return && path.Points.Count == 0 && path.Return.Count > 0)
            {
                // Бывает так, что NPC улетает при запуске корабля
                // и точек в Points ноль, а в возвратном пути есть корректные точки
                seen.Return = true;
                seen.SetPointIndex(0);
            }
            
            IList<Vector> list = seen.Return ? path.Return : path.Points;

            // An index past the end of the list falls back to the path's current Position.
            if (seen.GetPointIndex() >= list.Count)
                return path.Position;

            return list[seen.GetPointIndex()];
        }

        /// <summary>
        /// Advances the seen state by one point and handles switching between legs. MoveTo sends
        /// the result to the service.
        /// </summary>
        public SeenPath GetNextAnimationStep()
        {
            var path = Map.Path;

            bool goingBack = path.Return.Count > 0;

            SeenPath seen = path.Seen;
            int index = seen.GetPointIndex() + 1;

            // Считываем, что мы пришли на базу после возврата
            if (seen.Return)
            {
                // The return leg was being shown but the path has no return route any more, so the
                // ship is at base and the outbound leg restarts at 0.
                if (!goingBack)
                {
                    seen.Return = false;
                    index = 0;
                }
            }
            else if (goingBack)
            {
                // Был какой-то косяк, когда seen.Return всегда false для Start.Disc
                // Правильно это исправлять в WriteBonus, но время дорого :) мог сломать кучу других мест
                if (path.Points.Count == 0)
                {
                    seen.Return = true;
                    // Index 0 of Return is the turning point, which is already shown, so the
                    // return leg starts at 1.
                    index = 1;
                }
                else
                {
                    // В возвратном движении мы двигаемся в начальный путь до момента обнаружения
                    // начала обратного пути - location where have started to go back
                    int ret0 = path.Points.IndexOf(path.Return[0]);
                    // A turning point missing from Points is treated as lying after the last
                    // outbound point. With 6 points and Return[0] == Points[3], index 4 switches
                    // to Return[1].
                    int ret0index = ret0 >= 0 ? ret0 : path.Points.Count;
                    if (index > ret0index)
                    {
                        seen.Return = true;
                        index = 1;
                    }
                }
            }

            // The index is clamped to PointIndex - 1 on the matching leg. PointIndex 5 allows at
            // most index 4, and PointIndex 0 gives 0.
            if (index >= path.PointIndex && seen.Return == goingBack)
            {
                // Не анимируем дальше чем обозначено в path, чтобы не было пустого возврата
                // в новом пути.
                index = path.PointIndex > 0 ? path.PointIndex - 1 : 0;
            }

            seen.SetPointIndex(index);

            return seen;
        }

        /// <summary>
        /// Only axis directions are returned. Equal X compares Y (a == b gives R180); otherwise
        /// only the sign of the X difference counts.
        /// </summary>
        public static Rotation GetDir(Vector a, Vector b)
        {
            return
                a.X == b.X ? (b.Y > a.Y ? Rotation.R0 : Rotation.R180) :
                b.X > a.X ? Rotation.R90 : Rotation.R270;
        }

        /// <summary> 
        /// Получить положение корабля.
        /// </summary>
        /// <param name="seen"></param>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        /// <param name="endAnimation">
        ///     TRUE - разворачиваться,
        ///     FALSE - ехать, тогда нужно анимировать до конца.
        /// </param>
        /// <param name="fullSpeed">
        ///     TRUE - ускоряем полет,
        ///     FALSE - медленный полет, ускоряем прогресс
        /// </param>
        public void GetShipTransform(SeenPath seen, out Vector pos, out Rotation rot, out bool endAnimation, out bool fullSpeed)
        {
            var path = Map.Path;
            // The threshold here is < 2, not == 0 as in GetPosition, because a single outbound
            // point cannot give a direction.
            if (!seen.Return && path.Points.Count < 2 && path.Return.Count > 0)
            {
                // Бывает так, что идем из точки начала, а в Points ноль, а в возвратном пути есть корректные точки (1 или больше)
                seen.Return = true;
                seen.SetPointIndex(0);
            }

            // 1) Если идем в обратную сторону, то получаем обратную последовательность
            // 2) Нужно получить текущий вектор пути index->index+1
            // 3) Получить вращение корабля
            IList<Vector> list = seen.Return ? path.Return : path.Points;

            // With no segment to follow, the last rotation is kept and the animation reports its
            // end.
            if (list == null || list.Count < 2)
            {
                pos = path.Position;
                rot = _lastShipRotation;
                endAnimation = true;
                fullSpeed = false;
                return;
            }

            int count = list.Count;

            int index = seen.GetPointIndex();
            if (index >= count)
            {
                index = count - 1;
            }
            pos = list[index];

            // At the last point the ship faces along the incoming segment. count >= 2 guarantees
            // index - 1 is valid here.
            if (index + 1 >= count)
            {
                rot = GetDir(list[index - 1], pos);
                endAnimation = true;
                fullSpeed = false;
                return;
            }

            // This needs more than one return point because Return[1] is read below, unlike the >
            // 0 checks elsewhere.
            bool goingBack = path.Return.Count > 1;    // В сейве есть маршрут обратно
            endAnimation = index + 1 >= path.PointIndex && seen.Return == goingBack;

            Vector nextPos;
            // At the turning point on the outbound leg, the ship faces Return[1] and stops, so the
            // turnaround ends this step.
            if (!seen.Return && goingBack && path.Return[0] == pos)
            {
                // ПЕРЕХОД МЕЖДУ ФО И ОБР
                nextPos = path.Return[1];
                endAnimation = true;
                fullSpeed = false;
            }
            else
            {
                nextPos = list[index + 1];
                // Full speed only when no fight is found at this step.
                fullSpeed = InFight(seen) < 0;
            }

            rot = GetDir(pos, nextPos);

            // The ship slows down on the segment that reaches HQ.
            if (fullSpeed && nextPos == path.HqPosition)
                fullSpeed = false;

            if (pos == path.HqPosition)
                rot = RotationAtBase;

            // Kept so that paths with fewer than two points reuse the last heading.
            _lastShipRotation = rot;
        }

        public void MoveTo(SeenPath newSeen)
        {
            Service.SetSeenPath(newSeen);
        }

        public bool AtLastPoint()
        {
            SeenPath seen = Map.Path.Seen;

            bool goingBack = Map.Path.Return.Count > 0;
            IList<Vector> points = seen.Return ? Map.Path.Return : Map.Path.Points;
            // True only on the leg that matches the server route and past the end of its list.
            return seen.Return == goingBack && seen.GetPointIndex() >= points.Count;
        }

        /// <summary>
        /// Returns the first monster id of a fight at the seen position, or -1.
        /// </summary>
        public int InFight(SeenPath seen)
        {
            Vector pos = GetPosition(seen);

            // Если в режиме движения вперед, то смотрим на то, что будем встречать на пути
            if (!seen.Return)
            {
                int i = FindEventAt<PveFightResult>(pos);
                if (i >= 0)
                    return ((PveFightResult) Map.Path.Events[i].Content).FirstMonsterId;
            }

            // Если долетели, то
            if (Map.Path.Status != PveStatus.Return && Map.Path.Position == pos)
            {
                // Checks the map cell only when the ship has reached the path's Position and the
                // path is not returning.
                if (Map[pos].Content is PveFight)
                    return ((PveFight) Map[pos].Content).FirstMonsterId;
            }

            return -1;
        }

        public int FindEventAt<T>(Vector pos) where T : IPveEventContent
        {
            IList<PveEvent> list = Map.Path.Events;
            // Starts from the seen event index, so only unseen events are searched.
            for (int i = Map.Path.Seen.GetEventIndex(); i < list.Count; i++)
            {
                if (list[i].Position != pos)
                    continue;
                if (!(list[i].Content is T))
                    continue;
                return i;
            }
            return -1;
        }

        #region Event list support methods

        public bool HasNewEvents()
        {
            int seen = Map.Path.Seen.GetEventIndex();
            return seen < Map.Path.Events.Count;
        }

        public IEnumerable<PveEvent> GetNewEventsAll()
        {
            IList<PveEvent> pveEvents = Map.Path.Events;
            int from = GetNextEventIndex();
            if (from < 0)
                yield break;
            for (int i = from; i < pveEvents.Count; i++)
                yield return pveEvents[i];
        }

        public bool HasEventAtShipPosition()
        {
            PveEvent? evt = CurrentEvent();
            if (evt == null) return false;
            return evt.Value.Position == GetPosition();
        }

        public int GetNextEventIndexAtShipPosition()
        {
            IList<PveEvent> pveEvents = Map.Path.Events;
            int seen = Map.Path.Seen.GetEventIndex();
            // Only the first unseen event is checked.
            if (seen < pveEvents.Count)
                if (pveEvents[seen].Position == GetPosition())
                    return seen;

            return -1;
        }

        public void MarkEventAsDone(int eventIndex)
        {
            // Negative indices, such as -1 from GetNextEventIndexAtShipPosition, are ignored.
            // Storing eventIndex + 1 marks every earlier event as seen too.
            if (eventIndex >= 0)
            {
                SeenPath seen = Map.Path.Seen;
                seen.SetEventIndex(eventIndex + 1);
                Service.SetSeenPath(seen);
            }
        }

        public void ClearEvents()
        {
            // Each service call runs only when there is something to reset.
            if (Map.Path.Events.Count > 0)
            {
                Service.ClearEvents(true);
            }
            SeenPath seen = Map.Path.Seen;
            if (seen.GetEventIndex() != 0)
            {
                seen.SetEventIndex(0);
                Service.SetSeenPath(seen);
            }
        }

        #endregion

        public int RevealedPercent = -1;

        private static int CalcIndexHash(bool returning, int index)
        {
            // The 10000 offset keeps return-leg indices above outbound ones while the outbound leg
            // has fewer than 10000 points.
            return returning ? index + 10000 : index;
        }

        private int EventsHashCode
        {
            get
            {
                IList<PveEvent> path = Map.Path.Events;
                // The cache key covers the seen point, the leg and the event count. 100000
                // separates "has events" from "no events".
                return CalcIndexHash(Map.Path.Seen.Return, Map.Path.Seen.Point) +
                       (path.Count > 0 ? 100000 + path.Count : 0);
            }
        }

        private PveEvent? CurrentEvent()
        {
            int curHash = EventsHashCode;
            int curSeenEvent = Map.Path.Seen.GetEventIndex();
            // The next event is looked up again only when the key or the seen event index changes.
            if (curHash != _lastEventsHashCode || curSeenEvent != _lastSeenEventIndex)
            {
                _lastEventsHashCode = curHash;
                _lastSeenEventIndex = curSeenEvent;
                int index = GetNextEventIndex();
                _currentEvent = index < 0 ? null : (PveEvent?)Map.Path.Events[index];
            }
            return _currentEvent;
        }

        private int GetNextEventIndex()
        {
            int seen = Map.Path.Seen.GetEventIndex();
            // -1 when every event has been seen.
            return seen >= Map.Path.Events.Count ? -1 : seen;
        }
    }
}
