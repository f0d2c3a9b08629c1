/*
 * Three pieces of the PvE map UI live here. PvePathInfo polls the shared animator and the user's
 * path a few times a second to show the time left and the revealed percent. PvePathView keeps the
 * route being edited as a list of cells after the ship. It turns the edit route, the running route
 * or the return route into typed, coloured and rotated segments, lays pooled prefabs along them,
 * and drives the neighbour arrows and warnings. AddPoint and ApplyClick change the route and then
 * call Redraw, while UpdateShipPosition is fed the ship's world position separately to move the
 * circle and the shader hole. PveQuestButton shows a quest icon and toggles an info panel with its
 * progress text.
 */
using Common.Geometry;
using BelriNex.Model;
using BelriNex.Model.Pve;
using BelriNex.Unity.Game.Components.Pve;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using RotateEnum = Common.Geometry.Rotation;
using UnityEngine.EventSystems;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// Refreshes two labels by polling. All data comes from Share, so the component keeps only the
    /// last shown values, which lets it skip rewriting unchanged text.
    /// </summary>
    public class PvePathInfo : MonoBehaviour {
        public TMPro.TextMeshProUGUI Percent;
        public TMPro.TextMeshProUGUI Timer;

        /// <summary>
        /// Seconds of real time between polls, so the labels refresh about three times a second and
        /// are not affected by Time.timeScale.
        /// </summary>
        const float CheckPeriod = 0.3f;

        bool _inited;
        float _nextTimeCheck;

        TimeSpan _lastLeft;
        /// <summary>
        /// Starts at int.MinValue so the first poll compares unequal with any other percent and
        /// writes the label.
        /// </summary>
        int _lastPercent = int.MinValue;

        public PvePath PvePath { get { return Share.User.Pve.Map.Path; } }

        public void Update() {
            if (Time.realtimeSinceStartup >= _nextTimeCheck) {
                _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
                var path = PvePath;
                // While exploring, the length of the route being edited is shown; otherwise the
                // time left of the running path.
                var left = path.Status == PveStatus.Explore ? Share.PveAnimator.EditPathTimelength : path.TimeLeft(true);
                // _inited forces the first write even when the first value equals the default of
                // _lastLeft, which is a zero TimeSpan.
                if (_lastLeft != left || !_inited) {
                    _inited = true;
                    _lastLeft = left;
                    // A zero or negative span clears the label.
                    Timer.text = left > TimeSpan.Zero ? left.ToUiString() : string.Empty;
                }

                var currentPercent = Share.PveAnimator.RevealedPercent;
                if (_lastPercent != currentPercent) {
                    _lastPercent = currentPercent;
                    // A negative percent hides the label, so -1 gives an empty string while 40
                    // gives "40%".
                    Percent.text = currentPercent >= 0 ? currentPercent + "%" : string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Plain class that owns a root GameObject under the given parent. Path holds the edited cells
    /// without the ship's own cell, and each Redraw rebuilds every drawn segment from scratch.
    /// </summary>
    public class PvePathView
    {
        const string PveErrorOverload = "Pve.ErrorOverload";
        const string PveErrorNoArmy = "Pve.ErrorNoArmy";
        const string PveErrorDangerous = "Pve.ErrorDangerous";

        /// <summary>
        /// Radius packed into the third component of the shader vector in UpdateShipPosition.
        /// </summary>
        const float PathHoleCircleRadius = 2.15f;
        /// <summary>
        /// Horizontal distance from the HQ cell centre inside which the ship circle is hidden; it
        /// is compared squared.
        /// </summary>
        const float HqRadiusDisableCircle = 2f;
        /// <summary>
        /// Below this world Y the ship circle is hidden as well.
        /// </summary>
        const float MinYDisableCircle = -1f;

        /// <summary>
        /// Called with an error key and the cell it belongs to, or with null and a default Vector
        /// to clear the warning.
        /// </summary>
        readonly Action<string, Vector> _doShowWarning;

        enum PathColor
        {
            Planned = 0,
            OverSmall = 1,
            OverBig = 2,
            Done = 3,
            Back = 4,
        }

        enum PathElement
        {
            Begin = 0,
            End = 1,
            Line = 2,
            Rotate = 3,
            Action = 4,
            ActionRotate = 5,
            ActionEnd = 6,
        }

        /// <summary>
        /// Index order matters: ApplyClick maps the arrow index returned by PveArrows into this
        /// table, and Redraw passes the four arrow flags in the same order.
        /// </summary>
        public static readonly Vector[] NeighborsDelta = new[] {
            new Vector(1, 0),   // East  "Right" => "X" axis
            new Vector(0, 1),   // North "Up"    => "Y" axis
            new Vector(0, -1),  // South "Down"  => "-Y" axis
            new Vector(-1, 0),  // West  "Left"  => "-X" axis
        };

        /// <summary>
        /// Edited route, from the first cell after the ship up to the cursor. Consecutive cells are
        /// grid neighbours because AddPoint only appends cells at Manhattan distance one from the
        /// cursor.
        /// </summary>
        public readonly List<Vector> Path = new List<Vector>();

        /// <summary>
        /// Per-cell overload values filled by Map.Path.CalcPath and read by index in CalcPathType.
        /// </summary>
        readonly List<int> _tempOverloadPoints = new List<int>();

        readonly GameObject _root;
        readonly Transform _rootTransform;
        readonly PveArrows _neighborArrows;

        readonly PoolManager _pool;

        readonly GameObject _circleAroundShip;

        /// <summary>
        /// Cleared on every Redraw and passed by ref to CalcPathType, which appends to it.
        /// </summary>
        List<PathDisplay> _pathDisplay = new List<PathDisplay>();

        /// <summary>
        /// Set when the last edit redraw produced an error. While it is true, AddPoint refuses to
        /// extend the route, but cutting the route back still works.
        /// </summary>
        bool _wrongPath;

        readonly List<Vector> _tempPath = new List<Vector>();

        /// <summary>
        /// Last vector sent to the shader, kept so the global is set only when it changes.
        /// </summary>
        Vector3 _globalPathHole;

        /// <summary>
        /// One drawn piece: which prefab shape, which cell, a quarter-turn rotation, a colour set
        /// and an optional error key.
        /// </summary>
        struct PathDisplay
        {
            public PathElement Type;
            public Vector Position;
            public RotateEnum Rotation;
            public PathColor Color;
            public string Error;
        }

        public PvePathView(Transform parent, Action<string, Vector> doShowWarning) {
            _doShowWarning = doShowWarning;
            _root = new GameObject("PvePathView");
            _rootTransform = _root.transform;
            _rootTransform.SetParent(parent, false);
            _rootTransform.localPosition = new Vector3(0, -0.3f, 0);

            // The circle is optional; when its prefab link is null, UpdateShipPosition returns
            // early.
            if (Share.PrefabLinks.PveLinks.DisplayPath.CircleAroundShip != null) {
                _circleAroundShip = GameObject.Instantiate(Share.PrefabLinks.PveLinks.DisplayPath.CircleAroundShip);
                _circleAroundShip.transform.SetParent(_rootTransform, false);
            }

            _pool = new PoolManager(_rootTransform);
            var arrows = GameObject.Instantiate(Share.PrefabLinks.PveLinks.DisplayPath.Arrows);
            arrows.transform.SetParent(_rootTransform, false);
            _neighborArrows = arrows.GetComponent<PveArrows>();
        }

        public PveMap Map { get { return Share.User.Pve.Map; } }

        public PveConfig Config { get { return Share.User.Config.Pve; } }

        public Vector ShipPosition { get { return Map.Path.Position; } }

        /// <summary>
        /// Cell the next step is taken from: the route's end, or the ship when the route is empty.
        /// </summary>
        public Vector CursorPosition { get { return Path.Count > 0 ? Path[Path.Count - 1] : ShipPosition; } }

        /// <summary>
        /// Like CursorPosition, but with no edit route it falls back to the last point of the
        /// running path, unless the return leg has been seen; only then does it fall back to the
        /// ship.
        /// </summary>
        public Vector LastPosition { get {
            return Path.Count > 0 ? Path[Path.Count - 1] : !Map.Path.Seen.Return && Map.Path.Points.Count > 0 ? Map.Path.Points[Map.Path.Points.Count - 1] : ShipPosition;
        }}

        public bool HasNewPath { get { return Path.Count > 0 && Share.PveAnimator.EditMode; } }

        public void SetVisible(bool visible) {
            if (_root.activeSelf != visible)
                _root.SetActive(visible);
        }

        /// <summary>
        /// Also zeroes the edit length that PvePathInfo displays.
        /// </summary>
        public void Reset() {
            Path.Clear();
            _wrongPath = false;
            Share.PveAnimator.EditPathTimelength = TimeSpan.Zero;
        }

        /// <summary>
        /// Returns true whenever the collider is one of the neighbour arrows, even when addPoint is
        /// false or AddPoint refuses the step.
        /// </summary>
        public bool ApplyClick(Collider collider, bool addPoint) {
            var arrow = _neighborArrows.ApplyClick(collider);
            if (arrow >= 0) {
                if (addPoint) {
                    var delta = NeighborsDelta[arrow];
                    AddPoint(CursorPosition + delta);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Order matters here. The segment list is built first, then the pool is emptied and
        /// refilled, then warnings and arrows are updated; both depend on the error found while
        /// building.
        /// </summary>
        public void Redraw() {
            var edit = Share.PveAnimator.EditMode;
            var map = this.Map;
            var path = map.Path;
            var seen = path.Seen;
            // Leaving edit mode drops any unfinished route.
            if (!edit && Path.Count > 0)
                this.Reset();

            _pathDisplay.Clear();
            TimeSpan length;
            if (edit) {
                _tempPath.Clear();
                // The ship cell goes first so the route is drawn from the ship; with the default
                // nextIndex of 1, the timed tail in CalcPathType is exactly Path.
                _tempPath.Add(ShipPosition);
                _tempPath.AddRange(Path);
                _wrongPath = CalcPathType(_tempPath, false, false, ref _pathDisplay, out length);
                Share.PveAnimator.EditPathTimelength = length;
            }
            else {
                Share.PveAnimator.EditPathTimelength = TimeSpan.Zero;
                var hasReturnPath = path.Return.Count > 0;
                // The return route is drawn once it has been seen, or when the animator sits on
                // its first cell with no event pending there. Otherwise the running route is
                // drawn, with points up to the seen index marked done.
                if (seen.Return || (hasReturnPath && Share.PveAnimator.GetPosition() == path.Return[0] && !Share.PveAnimator.HasEventAtShipPosition()))
                    CalcPathType(path.Return, false, true, ref _pathDisplay, out length);
                else
                    CalcPathType(path.Points, true, false, ref _pathDisplay, out length, path.Seen.GetPointIndex() + 1);
            }

            bool hasError = false;
            var posHq = Map.Path.HqPosition;
            // The HQ piece is found again among the new elements, because the old reference may
            // point at a pooled object that is about to be reused.
            _hqCell = null;

            // Every previous piece goes back to the pool before the list is laid out again.
            _pool.ReturnAllToPool();
            foreach (var item in _pathDisplay) {
                var element = GetPathObject(item.Type, item.Color);
                element.transform.localPosition = ViewPve.CellCenter2View(item.Position);
                // The rotation enum value cast to int counts quarter turns about the vertical
                // axis.
                element.transform.localRotation = Quaternion.Euler(0f, (int)item.Rotation * 90f, 0f);
                // The end piece on the HQ cell is remembered so UpdateShipPosition can hide it
                // when the ship arrives there.
                if (item.Type == PathElement.End && item.Position == posHq)
                    _hqCell = element;

                if (item.Error != null) {
                    _doShowWarning(item.Error, item.Position);
                    hasError = true;
                }
            }

            // With no error on any piece, the warning is cleared.
            if (!hasError)
                _doShowWarning(null, default(Vector));

            // An arrow is active only while editing, with no error on the route, and only when its
            // neighbour cell passes CanMoveTo with the self-cross check.
            _neighborArrows.UpdateArrows(CursorPosition,
                !hasError && edit && this.CanMoveTo(this.CursorPosition + NeighborsDelta[0], true),
                !hasError && edit && this.CanMoveTo(this.CursorPosition + NeighborsDelta[1], true),
                !hasError && edit && this.CanMoveTo(this.CursorPosition + NeighborsDelta[2], true),
                !hasError && edit && this.CanMoveTo(this.CursorPosition + NeighborsDelta[3], true));
        }

        GameObject _hqCell;

        public void UpdateShipPosition(Vector3 shipPosition) {
            if (_circleAroundShip == null)
                return;

            var hqPos = ViewPve.CellCenter2View(Map.Path.HqPosition);

            var stop = shipPosition - hqPos;
            stop.y = 0f;
            // The circle shows only when the ship is more than 2 units from the HQ centre on the
            // ground plane (compared as squared distance against 4) and not below y = -1.
            var enableAroundShip = stop.sqrMagnitude > HqRadiusDisableCircle * HqRadiusDisableCircle && shipPosition.y >= MinYDisableCircle;

            // Vector3.back is kept when the circle is hidden, so the shader then receives (0, -1,
            // 2.15).
            var localShipPos = Vector3.back;
            if (enableAroundShip) {
                if (!_circleAroundShip.activeSelf)
                    _circleAroundShip.SetActive(true);

                localShipPos = _rootTransform.InverseTransformPoint(shipPosition);
                localShipPos.y = 0.1f;
                _circleAroundShip.transform.localPosition = localShipPos;
            }
            else {
                if (_circleAroundShip.activeSelf)
                    _circleAroundShip.SetActive(false);

                // Hiding the HQ end piece happens once: the reference is dropped, and the next
                // Redraw takes a fresh piece from the pool.
                if (_hqCell != null) {
                    _hqCell.SetActive(false);
                    _hqCell = null;
                }
            }

            // Packs the local ground-plane x and z into x and y and the radius into z; for
            // example, local (3, 0.1, 5) becomes (3, 5, 2.15).
            localShipPos.y = localShipPos.z;
            localShipPos.z = PathHoleCircleRadius;
            if (_globalPathHole != localShipPos) {
                _globalPathHole = localShipPos;
                Shader.SetGlobalVector("_gPVE_PathHole_Center_Radius", localShipPos);
            }
        }

        /// <summary>
        /// A cell must be inside the map bounds, revealed and not an isle, and no further step is
        /// allowed once a non-empty route ends on HQ. With checkSelfCross the cell must also not be
        /// the cursor, the ship or a cell already in the route. The arrows need this check, while
        /// AddPoint passes false because it handles existing cells itself.
        /// </summary>
        public bool CanMoveTo(Vector pos, bool checkSelfCross) {
            return
                Config.Map.InMap(pos) &&
                Map.Revealed(pos) &&
                !Map[pos].Isle &&
                (Path.Count <= 0 || CursorPosition != Map.Path.HqPosition) &&
                (!checkSelfCross || (pos != CursorPosition && pos != ShipPosition && !Path.Contains(pos)))
            ;
        }

        /// <summary>
        /// There are three cases: a cell already in the route cuts the route back to it, the ship
        /// cell clears the route, and any other cell must be a legal single step from the cursor.
        /// For route A,B,C, clicking B leaves A,B; clicking C returns false with no redraw.
        /// </summary>
        public bool AddPoint(Vector pos) {
            var existingIndex = Path.IndexOf(pos);
            if (existingIndex >= 0) {
                if (Path.Count == existingIndex + 1)
                    return false;

                while (Path.Count > existingIndex + 1)
                    Path.RemoveAt(Path.Count - 1);
            }
            else if (pos == ShipPosition) {
                Reset();
            }
            else {
                var dp = pos - CursorPosition;
                if (Mathf.Abs(dp.X) + Mathf.Abs(dp.Y) != 1)
                    return false;

                if (_wrongPath || !CanMoveTo(pos, false))
                    return false;

                Path.Add(pos);
            }

            // The ship faces the first route cell; after the route is cleared it is not rotated.
            if (Path.Count > 0)
                Share.PveAnimator.SetShipRotateInEditMode(PveAnimator.GetDir(ShipPosition, Path[0]));

            Redraw();
            return true;
        }

        /// <summary>
        /// Appends one PathDisplay per point and returns true if any point got an error. Fewer than
        /// two points draw nothing, and points before nextIndex count as done.
        /// </summary>
        bool CalcPathType(IList<Vector> points, bool running, bool returning,
                              ref List<PathDisplay> output, out TimeSpan timeLength, int nextIndex= 1) {
            timeLength = TimeSpan.Zero;
            var count = points.Count;
            if (count <= 1)
                return false;

            _tempOverloadPoints.Clear();
            // Timing and overload data are computed only for the edited route. The time is the
            // tail from nextIndex plus the time to explore its last cell.
            if (!returning && !running && nextIndex < count) {
                var tailPoints = points.Skip(nextIndex).ToList();
                timeLength = Map.Path.CalcPath(_tempOverloadPoints, tailPoints) + Map.Path.ExploreTime(points[count - 1]);
            }

            bool hasError = false;
            var prev = output.Count > 0 ? output[output.Count - 1].Position : default(Vector);
            for (var i = 0; i < count; ++i) {
                var pos = points[i];
                RotateEnum rotation;
                PathElement type;

                if (i == 0) {
                    type = PathElement.Begin;
                    // The first piece faces the second point.
                    rotation = PveAnimator.GetDir(pos, points[1]);
                }
                else {
                    // The return route never shows action pieces.
                    var hasAction = !returning && ActionAtPos(pos);
                    if (i == count - 1) {
                        type = hasAction ? PathElement.ActionEnd : PathElement.End;
                        rotation = PveAnimator.GetDir(prev, pos);
                    }
                    else {
                        var next = points[i + 1];
                        // Three cells sharing X form a straight run along Y, drawn at R0; three
                        // cells sharing Y form a run along X, drawn at R90.
                        if (prev.X == pos.X && pos.X == next.X) {
                            type = hasAction ? PathElement.Action : PathElement.Line;
                            rotation = RotateEnum.R0;
                        }
                        else if (prev.Y == pos.Y && pos.Y == next.Y) {
                            type = hasAction ? PathElement.Action : PathElement.Line;
                            rotation = RotateEnum.R90;
                        }
                        else {
                            type = hasAction ? PathElement.ActionRotate : PathElement.Rotate;
                            // At a corner, the direction to prev fills the low two bits and the
                            // direction to next the two bits above. Each pair of directions maps
                            // to one rotation whichever way it is travelled: directions 1 and 2
                            // give 1|8 = 9 or 2|4 = 6, both R0. Any other value throws.
                            var d = (int)PveAnimator.GetDir(pos, prev) | (int)PveAnimator.GetDir(pos, next) << 2;
                            if (d == 6 || d == 9)
                                rotation = RotateEnum.R0;
                            else if (d == 11 || d == 14)
                                rotation = RotateEnum.R90;
                            else if (d == 12 || d == 3)
                                rotation = RotateEnum.R180;
                            else if (d == 1 || d == 4)
                                rotation = RotateEnum.R270;
                            else
                                throw new Exception("Wrong path direction! " + prev + " => " + pos + " => " + next);
                        }
                    }
                }

                string error = null;
                PathColor color;
                if (returning)
                    color = PathColor.Back;
                else if (i < nextIndex)
                    color = PathColor.Done;
                else if (running)
                    color = PathColor.Planned;
                else {
                    var overload = 0;
                    // Shifts the point index into the overload list: with nextIndex 1, point 1
                    // reads entry 1. Entry 0 and out-of-range entries count as zero overload.
                    var overIndex = i - nextIndex + 1;
                    if (overIndex > 0 && overIndex < _tempOverloadPoints.Count)
                        overload = _tempOverloadPoints[overIndex];
                    // An overload of 100 or more is OverBig and also an error, 50 to 99 is
                    // OverSmall, and anything below 50 is Planned.
                    color = overload >= 100 ? PathColor.OverBig : overload >= 50 ? PathColor.OverSmall : PathColor.Planned;
                    // A dangerous cell takes priority over overload; which error key is used
                    // depends on whether the ship carries units.
                    if (i > 0 && Dangerous(pos))
                        error = Map.Ship.HasUnits ? PveErrorDangerous : PveErrorNoArmy;
                    else if (overload >= 100) {
                        error = PveErrorOverload;
                    }
                }

                output.Add(new PathDisplay() { Position = pos, Color = color, Rotation = rotation, Type = type, Error = error});
                if (error != null)
                    hasError = true;
                prev = pos;
            }

            return hasError;
        }

        /// <summary>
        /// A cell is dangerous when it holds a fight that Map.CouldDefeat says cannot be won.
        /// </summary>
        bool Dangerous(Vector pos) {
            var fight = Map[pos].Content as PveFight;
            return fight != null && !Map.CouldDefeat(fight);
        }

        /// <summary>
        /// True for treasure or fight content in the cell, or for a fight result or picked-treasure
        /// event recorded at that cell.
        /// </summary>
        bool ActionAtPos(Vector pos) {
            var cell = Map[pos];
            var content = cell.Content;
            if (content != null) {
                if (content is PveTreasure)
                    return true;

                if (content is PveFight)
                    return true;
            }

            if (Map.Path.Events != null) {
                foreach(var item in Map.Path.Events) {
                    if (item.Position == pos) {
                        if (item.Content is PveFightResult)
                            return true;

                        if (item.Content is PvePickedTreasure)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The colour picks the prefab set and the element type picks the prefab within it; unknown
        /// values throw.
        /// </summary>
        GameObject GetPathObject(PathElement type, PathColor color) {
            DrawPath detail;
            switch (color) {
                case PathColor.Planned:
                    detail = Share.PrefabLinks.PveLinks.DisplayPath.Planned;
                    break;

                case PathColor.OverSmall:
                    detail = Share.PrefabLinks.PveLinks.DisplayPath.OverSmall;
                    break;

                case PathColor.OverBig:
                    detail = Share.PrefabLinks.PveLinks.DisplayPath.OverBig;
                    break;

                case PathColor.Done:
                    detail = Share.PrefabLinks.PveLinks.DisplayPath.Done;
                    break;

                case PathColor.Back:
                    detail = Share.PrefabLinks.PveLinks.DisplayPath.Back;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("color", color, null);
            }

            GameObject prefab;
            switch (type) {
                case PathElement.Begin:
                    prefab = detail.Begin;;
                    break;

                case PathElement.End:
                    prefab = detail.End;;
                    break;

                case PathElement.Line:
                    prefab = detail.Line;
                    break;

                case PathElement.Rotate:
                    prefab = detail.Rotate;
                    break;

                case PathElement.Action:
                    prefab = detail.Action;
                    break;

                case PathElement.ActionRotate:
                    prefab = detail.ActionRotate;
                    break;

                case PathElement.ActionEnd:
                    prefab = detail.ActionEnd;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            return _pool.GetFromPool(prefab, 1);
        }

    }

    /// <summary>
    /// Quest icon button with a toggled info panel; its Animator plays the appear, shine and
    /// disappear triggers.
    /// </summary>
    public class PveQuestButton : MonoBehaviour, IEventSystemHandler, IDeselectHandler
    {
        const string TriggerAppear = "Appear";
        const string TriggerDisappear = "Disappear";
        const string TriggerAttract = "Attract";
        const string TriggerDefault = "Default";

        public UnityEngine.UI.Image Back;
        public UnityEngine.UI.Image Icon;
        public ResourceAmount Reward;
        public TMPro.TextMeshProUGUI Info;
        public TMPro.TextMeshProUGUI Current;
        public TMPro.TextMeshProUGUI Done;
        public Transform DoneList;
        public GameObject InfoBlock;
        public UnityEngine.UI.Button QButton;

        string _icon;

        public bool Removed { get; private set; }

        private int _quest = -1;

        public int Quest { get { return _quest; } }

        private Animator _animator;

        private ProgressConditionVisitor _progress;

        /// <summary>
        /// Repeated calls with the same id do nothing. An unknown id is logged but still stored in
        /// _quest.
        /// </summary>
        public void Set(int quest) {
            if (quest == _quest)
                return;

            if (_progress == null)
                _progress = new ProgressConditionVisitor(Share.Quests);

            _quest = quest;
            if (Share.ConfigCity.Quest.HasQuest(quest)) {
                var conf = Share.ConfigCity.Quest[quest];
                if (conf != null) {
                    // The sprite is reloaded only when the icon name changes.
                    if (_icon != conf.Icon) {
                        _icon = conf.Icon;
                        Icon.sprite = Share.PrefabLinks.Quests.GetButtonSprite(_icon);
                        Icon.PlaceSpriteBorders();
                    }
                }

                // Switching quests closes the info panel.
                InfoBlock.SetActive(false);
            }
            else {
                Debug.LogError("Wrong quest=" + quest);
            }
        }

        /// <summary>
        /// Fills the panel with the short info text, progress text with current and max values when
        /// the quest tracks a count, the reward, and one line per earlier quest. The _progress
        /// visitor is created in Set, so Set must run first.
        /// </summary>
        public void UpdateTexts() {
            var prevQuests = QuestsUtils.PreviousPveList(_quest);
            var quest = Share.ConfigCity.Quest[_quest];
            var key = QuestsUtils.CutName(quest.Name);

            Info.text = Lang.Instance.TryGetText("Quest.Info", key);

            var finishText = Lang.Instance.TryGetText("Quest.Info", quest.Name);

            _progress.Set(quest);
            if (_progress.Max > 0)
                finishText = string.Format(finishText, _progress.Current, _progress.Max);

            Current.text = finishText;
            // Shows only the first non-zero reward resource and its amount.
            Reward.Set(quest.Reward.FirstNonZero(), quest.Reward[quest.Reward.FirstNonZero()], false);

            // Reuses existing DoneList children by index and clones the Done template only when
            // there are too few.
            for (int i = 0; i < prevQuests.Count; i++) {
                TMPro.TextMeshProUGUI textUi;
                if (i < DoneList.childCount) {
                    textUi = DoneList.GetChild(i).GetComponent<TMPro.TextMeshProUGUI>();
                } else {
                    var newDone = Instantiate(Done.gameObject);
                    newDone.transform.SetParent(DoneList, false);
                    newDone.SetActive(true);
                    textUi = newDone.GetComponentInChildren<TMPro.TextMeshProUGUI>();
                }

                var prevQ = prevQuests[i];
                var prevQuestConfig = Share.ConfigCity.Quest[prevQ];
                var questName = prevQuestConfig.Name;
                var text = Lang.Instance.TryGetText("Quest.Info", questName);
                _progress.Set(prevQuestConfig);
                // Earlier quests are shown as complete, with max passed for both format arguments.
                if (_progress.Max > 0)
                    text = string.Format(text, _progress.Max, _progress.Max);

                textUi.text = text;
            }
        }

        /// <summary>
        /// Texts are refreshed only when the panel opens.
        /// </summary>
        public void OnClick() {
            var orginalState = InfoBlock.activeSelf;
            var needState = !orginalState;
            InfoBlock.SetActive(needState);

            if (needState)
            {
                UpdateTexts();
            }
        }

        /// <summary>
        /// Losing selection closes the panel.
        /// </summary>
        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            InfoBlock.SetActive(false);
        }

        public void AnimateShine() {
            DoTriggerAnimator(TriggerAttract);
        }

        /// <summary>
        /// Marks the button as removed and blocks clicks before the disappear animation starts;
        /// OnDisappeared destroys the object.
        /// </summary>
        public void AnimateFinish() {
            Removed = true;
            if (QButton != null) QButton.interactable = false;
            DoTriggerAnimator(TriggerDisappear);
        }

        public void AnimateCreated() {
            Debug.Log("QuestButton Animation created call");
            DoTriggerAnimator(TriggerAppear);
        }

        public void OnDisappeared() {
            Destroy(gameObject);
        }

        /// <summary>
        /// The Animator is fetched once and cached, and it is enabled after the trigger is set.
        /// </summary>
        private void DoTriggerAnimator(string trigger) {
            if (_animator == null) {
                _animator = GetComponent<Animator>();
            }
            _animator.SetTrigger(trigger);
            _animator.enabled = true;
        }
    }
}
