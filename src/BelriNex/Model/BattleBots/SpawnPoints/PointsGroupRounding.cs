/*
 * Models a spawn front as a path from a left to a right end around a center, with positions given
 * as a parameter from 0 to 100. The constructor first pushes both ends sideways or along the
 * center line according to ExpandType. It then adds one intermediate point per four units of
 * length, bent to keep a radius interpolated between the two ends. Filter keeps the longest run of
 * usable nodes as the allowed limits. ResetBorders picks a random window inside those limits, and
 * Next bounces a cursor back and forth inside that window, returning points on the
 * piecewise-linear path.
 */
using System;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.BattleBots.SpawnPoints {
  internal class PointsGroupRounding {
    /// <summary>
    /// Parameter scale: 0 is the left end, 100 the right end; Distance is stored in the same
    /// hundredths.
    /// </summary>
    private const int Accuracy = 100;
    private static readonly FInt ShiftLength = new FInt(1);
    private readonly FVector _left;
    private readonly FVector _right;

    private bool _clockwise;
    private int _pos;
    /// <summary>
    /// _step is the cursor move per Next call; _leftPos/_rightPos are the limits found by Filter,
    /// and _stepFrom/_stepTo are the bounce window inside them.
    /// </summary>
    private int _step;
    private int _leftPos;
    private int _rightPos;
    private int _stepFrom;
    private int _stepTo = Accuracy;

    private readonly IRandom _random;

    protected readonly int Distance;
    /// <summary>
    /// Intermediate path points and their parameter values (_poss), index-aligned.
    /// </summary>
    private readonly FVector[] _extraPoints;
    private readonly int[] _poss;
    private readonly int _length;

    public readonly IBuildingInfo BuildingInfo;
    public readonly int AverageWeight;

    /// <summary>
    /// Midpoint of the straight line between the shifted ends, not of the bent path.
    /// </summary>
    public FVector Center { get { return Lerp(50); } }

    public int Range { get { return this.Distance / Accuracy; } }

    public PointsGroupRounding(ExpandType expand, FVector left, FVector right,
        FVector center, int stepDist100, IBuildingInfo buildingInfo, int averageWeight, IRandom random,
        Func<FVector, bool> canUsePoint, Func<FVector, int> getWave) {
      _left = left;
      _right = right;
      // The left end is turned +90 and the right end -90 for sideways shifts, so Wide and Shifted
      // push the two ends in opposite directions.
      ShiftBorders(expand, ref _left, 90, center, canUsePoint, getWave);
      ShiftBorders(expand, ref _right, -90, center, canUsePoint, getWave);
      _random = random;
      // Example: ends 10 units apart give a Distance of 1000.
      Distance = (int)(((_left - _right).Magnitude * Accuracy).IntValue);
      if (Distance == 0) {
        _pos = _step = _stepFrom = _stepTo = 0;
      } else {
        ResetStep(stepDist100);
        // _rightPos is still 0 here, so this call collapses the window to 0..0; the real window
        // comes from the Filter call at the end of the constructor.
        ResetBorders();
        _clockwise = RandomUtils.Next(random, 2) == 0;
        // Runs before _extraPoints exist, while _length is still 0, so only the straight line and
        // the two ends are considered.
        ResetPos(canUsePoint);
      }
      // Example: a Distance of 1000 gives 2 intermediate points.
      _length = Distance / 400;
      _extraPoints = new FVector[_length];
      _poss = new int[_length];
      BuildingInfo = buildingInfo;
      AverageWeight = averageWeight;

      var d = (_left - center).Magnitude;
      var d2 = (_right - center).Magnitude;
      for (var i = 0; i < _length; i++) {
        // Spreads the points evenly; with _length 2, t is 33 and 66.
        var t = Accuracy * (i + 1) / (_length + 1);
        var pos = Lerp(t);
        // The radius is interpolated between the left and right ends' distances from center, so
        // the path bends around center instead of cutting straight across.
        var d1 = (d * (Accuracy - t) + d2 * t) / Accuracy;
        var p = center + (pos - center).Norm(d1);
        var j = 0;
        // Tries radii d1+1 through d1+5; if none is usable, it falls back to radius d1.
        while (!canUsePoint(p)) {
          if (j++ > 4) {
            p = center + (pos - center).Norm(d1);
            break;
          }
          p = center + (pos - center).Norm(d1 + j);
        }
        _extraPoints[i] = p;
        _poss[i] = t;
      }
      // resetBorders is true, so every node is considered regardless of the current limits.
      Filter(canUsePoint, true);
    }

    #region Changing start position (Next, post filters)
    /// <summary>
    /// Moves v one unit sideways, perpendicular to the center direction, even if that spot is
    /// unusable, and moves further only while the first spot and each next one are usable.
    /// </summary>
    private static void ShiftSide(ref FVector v, int angle, FVector center, Func<FVector, bool> canUsePos, int maxShifts = 3) {
      var dif = (v - center).Norm(ShiftLength);
      dif.RotateBy(angle);
      var newV = v + dif;
      if (canUsePos(newV)) {
        for (var i = 0; i < maxShifts; i++) {
          var p = newV + dif;
          if (!canUsePos(p)) break;
          newV = p;
        }
      }
      v = newV;
    }

    private static bool TryChangeOffset(ref FVector offset, FVector o, FVector v, int wave, Func<FVector, bool> canUsePos, Func<FVector, int> getWave) {
      var p = v + o;
      if (canUsePos(p) && getWave(p) == wave) {
        offset = o;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Tries the offset with X scaled by 1.5 and Y by 0.5, then the reverse, and accepts the first
    /// one that lands on a usable point in the same wave.
    /// </summary>
    private static bool TryChangeOffset(ref FVector offset, FVector v, int wave, Func<FVector, bool> canUsePos, Func<FVector, int> getWave) {
      return TryChangeOffset(ref offset, new FVector(offset.X*3/2, offset.Y/2), v, wave, canUsePos, getWave)
        || TryChangeOffset(ref offset, new FVector(offset.X/2, offset.Y*3/2), v, wave, canUsePos, getWave);
    }
    private static void ShiftDist(ref FVector v, FVector center, Func<FVector, bool> canUsePos, Func<FVector, int> getWave,
        bool toCenter, int waveChangesLeft = 0, int maxBrokenPoints = 4, int maxOffsets = 6) {
      var offset = center - v;
      // Scales so the larger absolute component is 1; example: (4, -2) becomes (1, -0.5).
      offset /= FInt.Max(FInt.Abs(offset.X), FInt.Abs(offset.Y));
      if (!toCenter) {
        offset *= -1;
      }
      
      var wave = getWave == null ? -1 : getWave(v);
      int brokenPoints = 0;
      var changedWave = false;
      for (var i = 0; i < maxOffsets; i++) {
        var p = v + offset;
        var canUse = canUsePos(p);
        if (canUse) {
          brokenPoints = 0;
          if (getWave != null) {
            var nextWave = getWave(p);
            if (wave != nextWave) {
              // The first wave change may be avoided once by skewing the offset; after that, each
              // change uses up waveChangesLeft and the new wave becomes the reference.
              if (!changedWave && TryChangeOffset(ref offset, v, wave, canUsePos, getWave)) {
                changedWave = true;
                p = v + offset;
              } else {
                waveChangesLeft--;
                wave = nextWave;
              }
            }
          }
        } else {
          brokenPoints++;
        }
        // The break comes before v = p, so the step that triggered it is never taken. An unusable
        // step leaves v unchanged, so the same point is tested again next time.
        if (brokenPoints > maxBrokenPoints || waveChangesLeft < 0) break;
        if (canUse) {
          v = p;
        }
      }
    }
    private static void ShiftBorders(ExpandType expand, ref FVector v, int angle, FVector center,
        Func<FVector, bool> canUsePos, Func<FVector, int> getWave) {
      // Wide: sideways up to 4 units, then toward center, stopping after 2 blocked tests and at
      // any wave change. Far: outward, allowing one wave change. FarSameTarget: outward in one
      // wave, then sideways. Shifted: sideways, then up to 3 steps outward, stopping at the first
      // blocked one.
      switch (expand) {
        case ExpandType.Wide:
          ShiftSide(ref v, angle, center, canUsePos);
          ShiftDist(ref v, center, canUsePos, getWave, true, 0, 1, 6);
          break;
        case ExpandType.Far:
          ShiftDist(ref v, center, canUsePos, getWave, false, 1, 4, 6);
          break;
        case ExpandType.FarSameTarget:
          ShiftDist(ref v, center, canUsePos, getWave, false, 0, 4, 6);
          ShiftSide(ref v, angle, center, canUsePos, 1);
          break;
        case ExpandType.Shifted:
          ShiftSide(ref v, angle, center, canUsePos, 1);
          ShiftDist(ref v, center, canUsePos, getWave, false, 0, 0, 3);
          break;
        default: break;
      }
    }
    #endregion

    private void ResetLimits(int left, int right) {
      _leftPos = left;
      _rightPos = right;
    }

    /// <summary>
    /// Picks a random window inside the limits that is at least two steps long; when the range is
    /// too short, the window collapses to 0..0 and the cursor stays at the left end.
    /// </summary>
    private void ResetBorders(int from = 0, int to = Accuracy) {
      from = Math.Max(from, _leftPos);
      to = Math.Min(to, _rightPos);
      var len = to - from;
      if (len <= _step * 2) {
        _stepFrom = _stepTo = 0;
      } else {
        int newLen = RandomUtils.Next(_random, _step*2, len - 1);
        _stepFrom = from + RandomUtils.Next(_random, len - newLen);
        _stepTo = _stepFrom + newLen;
      }
    }

    /// <summary>
    /// t is in hundredths; t 0 returns left unchanged, avoiding the rounding of the integer path.
    /// </summary>
    private static FVector Lerp(FVector left, FVector right, int t) {
      if (t == 0) return left;
      var x = ((left.X*(Accuracy - t) + right.X*t)).IntValue;
      var y = ((left.Y*(Accuracy - t) + right.Y*t)).IntValue;
      return new FVector(x, y, false)/Accuracy;
    }

    private FVector Lerp(int t) {
      return Lerp(_left, _right, t);
    }

    /// <summary>
    /// Bounces: an overshoot is clamped to the window edge and the direction flips.
    /// </summary>
    private void CalcNextPos() {
      if (_clockwise) {
        _pos += _step;
        if (_pos > _stepTo) {
          _pos = _stepTo;
          _clockwise = false;
        }
      } else {
        _pos -= _step;
        if (_pos < _stepFrom) {
          _pos = _stepFrom;
          _clockwise = true;
        }
      }
    }

    /// <summary>
    /// Converts the step to parameter units, at least 1. Example: stepDist100 20 with a Distance of
    /// 1000 gives 2, which is about 0.2 units along a 10-unit segment.
    /// </summary>
    public void ResetStep(int stepDist100) {
      if (Distance > 0) {
        _step = Math.Max(1, stepDist100 * Accuracy / Distance);
      }
    }

    /// <summary>
    /// Falls back in order to the first usable intermediate point, the left end, the right end,
    /// then a random parameter.
    /// </summary>
    public void ResetPos(Func<FVector, bool> canUsePoint) {
      _pos = RandomUtils.Next(_random, _stepFrom, _stepTo);
      if (canUsePoint != null && !canUsePoint(Position)) {
        for (var i = 0; i < _length; i++) {
          if (canUsePoint(_extraPoints[i])) {
            _pos = _poss[i];
            return;
          }
        }
        if (canUsePoint(_left)) {
          _pos = 0;
          return;
        }
        if (canUsePoint(_right)) {
          _pos = Accuracy;
          return;
        }
        _pos = RandomUtils.Next(_random, 0, Accuracy);
      }
    }

    /// <summary>
    /// Each sub-segment covers 100/(_length+1) of the parameter, so the offset times (_length+1)
    /// rescales it to 0..100. Example: _poss [33,66], pos 50 gives a t of 51 between the two
    /// intermediate points.
    /// </summary>
    private FVector GetLerpedPosition(int pos) {
      if (_length == 0) {
        return Lerp(_left, _right, pos);
      }
      if (pos <= _poss[0]) {
        return Lerp(_left, _extraPoints[0], pos * (_length + 1));
      }
      if (pos > _poss[_length - 1]) {
        return Lerp(_extraPoints[_length-1], _right, (pos-_poss[_length-1]) * (_length + 1));
      }
      for (var i = 1; i < _length; i++) {
        if (pos <= _poss[i]) {
          return Lerp(_extraPoints[i - 1], _extraPoints[i], (pos - _poss[i-1]) * (_length + 1));
        }
      }
      return FVector.Zero;
    }

    public FVector Position { get { return GetLerpedPosition(_pos); } }

    /// <summary>
    /// Returns the position before advancing the cursor.
    /// </summary>
    public FVector Next() {
      if (this.Distance == 0) {
        return _left;
      }
      var pos = _pos;
      CalcNextPos();
      return GetLerpedPosition(pos);
    }
    
    private void UpdateChainsInfo(ref int currentChainL, ref int maxL, ref int maxChainStart) {
      UpdateChainsInfo(ref currentChainL, ref maxL, ref maxChainStart, _length + 1);
    }
    /// <summary>
    /// Node indices: 0 is the left end, 1.._length are the intermediate points and _length+1 is the
    /// right end; only runs of two or more nodes are recorded.
    /// </summary>
    private void UpdateChainsInfo(ref int currentChainL, ref int maxL, ref int maxChainStart, int index) {
      currentChainL++;
      if (currentChainL > 1 && currentChainL > maxL) {
        maxL = currentChainL;
        maxChainStart = index + 1 - currentChainL;
      }
    }
    /// <summary>
    /// Unless resetBorders is set, only nodes inside the current limits can join a run; returns
    /// whether a run of two or more usable nodes exists.
    /// </summary>
    public bool Filter(Func<FVector, bool> canUsePoint, bool resetBorders) {
      var maxChainL = 0;
      var maxChainStart = -1;
      var currentChainL = 0;
      if (resetBorders || _leftPos == 0) {
        if (canUsePoint(_left)) {
          maxChainStart = 0;
          currentChainL = 1;
        }
      }
      for (var i = 0; i < _length; i++) {
        var pos = _poss[i];
        if ((resetBorders || (_leftPos <= pos && pos <= _rightPos)) && canUsePoint(_extraPoints[i])) {
          UpdateChainsInfo(ref currentChainL, ref maxChainL, ref maxChainStart, i + 1);
        } else {
          currentChainL = 0;
        }
      }
      if ((resetBorders || _rightPos == Accuracy) && canUsePoint(_right)) {
        UpdateChainsInfo(ref currentChainL, ref maxChainL, ref maxChainStart);
      }
      if (maxChainL > 0) {
        // Turns the node run into parameter limits. Example: _poss [33,66] and usable nodes 1..3
        // (start 1, length 3) give the limits 33..100.
        var left = maxChainStart == 0 ? 0 : _poss[maxChainStart - 1];
        var right = maxChainStart + maxChainL == _length + 2 ? Accuracy : _poss[maxChainStart + maxChainL - 2];
        if (this.Distance > 0) {
          ResetLimits(left, right);
          ResetBorders();
        }
        return true;
      }
      // Without a usable run, the full range is restored.
      if (this.Distance > 0) {
        ResetLimits(0, Accuracy);
        ResetBorders();
      }
      return false;
    }

    public override string ToString() {
      return string.Format("[{0} - {1}]", _left, _right);
    }
  }
}
